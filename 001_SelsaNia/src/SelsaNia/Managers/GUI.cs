using System.Collections.Generic;
using System.Linq;

using SelsaNia.GUIs;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SelsaNia.Managers
{
    /// <summary>
    /// Holds the top-level UI elements by name and owns the SpriteBatch they draw through.
    /// </summary>
    public class GUI
    {
        private SpriteBatch m_spriteBatch;
        private Dictionary<string, UIElement> m_elements = new Dictionary<string, UIElement>();
        private bool m_isDrawing = false;
        /// <summary>
        /// A stack of accumulated parent offsets. The constructor seeds it with zero so that Peek
        /// always has a base. Every push must be paired with a pop, and the base entry must stay.
        /// </summary>
        private Stack<Vector2> m_positionStack = new Stack<Vector2>();
        
        /// <summary>
        /// Spritebatch to be used for the GUI.
        /// </summary>
        public SpriteBatch SpriteBatch { get { return m_spriteBatch; } }
        /// <summary>
        /// Collection of UIElements that are in the GUI.
        /// </summary>
        public Dictionary<string, UIElement> Elements { get { return m_elements; } }
        /// <summary>
        /// True if the GUI is drawing.
        /// </summary>
        public bool IsDrawing { get { return m_isDrawing; } }

        /// <summary>
        /// Initialize the GUI with the needed data.
        /// </summary>
        public void Initialize()
        {
            // Needs the graphics device to exist, and must run before Draw.
            m_spriteBatch = new SpriteBatch(Manager.Graphic.GraphicsDevice);
        }

        /// <summary>
        /// Push a new position on the position stack, meaning these positions will be added.
        /// Use this with childs to have them on their own position based of the parent's position.
        /// </summary>
        /// <param name="position">Position to add.</param>
        /// <returns>Result position.</returns>
        public Vector2 PushPosition(Vector2 position)
        {
            // Example: a parent at (0.1, 0.2) is pushed, then a child at (0, 0.05) gives (0.1,
            // 0.25).
            Vector2 nPosition = position + m_positionStack.Peek();
            m_positionStack.Push(nPosition);
            return nPosition;
        }

        /// <summary>
        /// Pop the last position from the position stack.
        /// </summary>
        public void PopPosition()
        {
            m_positionStack.Pop();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GUI()
        {
            m_positionStack.Push(Vector2.Zero);
        }

        /// <summary>
        /// Update the GUI.
        /// </summary>
        /// <param name="deltaTime">Time that passed since last update.</param>
        public void Update(float deltaTime)
        {
            // Elements must not be added or removed here, because the dictionary is being
            // enumerated.
            foreach (UIElement element in m_elements.Values)
            {
                element.Update(deltaTime);
            }
        }

        /// <summary>
        /// Draw the GUI.
        /// </summary>
        public void Draw()
        {
            // While this is set, SpriteSheet.Draw adds to this batch instead of opening its own.
            m_isDrawing = true;
            m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            // Ordered by ascending Depth. Deferred mode draws in call order, so higher Depth
            // paints on top.
            var elementsByDepth = from k in m_elements.Keys orderby m_elements[k].Depth select k;
            foreach(string key in elementsByDepth)
            {
                if (m_elements[key].Visible)
                {
                    m_elements[key].Draw();
                }
            }
            m_spriteBatch.End();
            m_isDrawing = false;
        }
    }
}
