using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SelsaNia.Objects;

namespace SelsaNia.Managers
{
    /// <summary>
    /// Graphic manager: sprite batch, default font, matrix stack and the draw list of the active scene.
    /// </summary>
    public class Graphic
    {
        #region Fields

        private GraphicsDevice m_graphicsDevice;
        private SpriteBatch m_spriteBatch;
        private SpriteFont m_font;
        private Texture2D m_pixel;
        /// <summary>
        /// True only while Draw runs, so DrawLine and DrawText called from a drawable go into the
        /// scene batch instead of opening their own.
        /// </summary>
        private bool m_isDrawing = false;
        private Stack<Matrix> m_matrixStack = new Stack<Matrix>();
        private List<DrawableObject> m_drawList = new List<DrawableObject>();

        #endregion
        #region Properties

        /// <summary>
        /// Gets the graphics device.
        /// </summary>
        public GraphicsDevice GraphicsDevice { get { return m_graphicsDevice; } }

        /// <summary>
        /// Gets the sprite batch used to draw the scene.
        /// </summary>
        public SpriteBatch SpriteBatch { get { return m_spriteBatch; } }

        /// <summary>
        /// Gets and sets the font used for text; the engine's default font until a game sets its own.
        /// </summary>
        public SpriteFont Font { get { return m_font; } set { m_font = value; } }

        /// <summary>
        /// Gets true while the scene is being drawn.
        /// </summary>
        public bool IsDrawing { get { return m_isDrawing; } }

        #endregion
        #region Constructors

        /// <summary>
        /// Creates the graphic manager and loads the engine's default font.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device to draw with.</param>
        public Graphic(GraphicsDevice graphicsDevice)
        {
            m_graphicsDevice = graphicsDevice;
            m_spriteBatch = new SpriteBatch(graphicsDevice);
            m_font = Manager.Content.Engine.Load<SpriteFont>("Graphic/Font/Default");
            m_pixel = Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel");
            // The identity at the bottom gives the first PushMatrix a parent to peek, and its
            // result is the local matrix itself. Every PopMatrix must pair with a PushMatrix to
            // keep this entry.
            m_matrixStack.Push(Matrix.Identity);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Pushes a local matrix on the matrix stack.
        /// </summary>
        /// <param name="local">Local matrix of the object.</param>
        /// <returns>Resulting global matrix.</returns>
        public Matrix PushMatrix(Matrix local)
        {
            // XNA uses row vectors, so the local transform applies first and then the parent's.
            // Example: local translation (1,0) under a parent scale of 2 puts the object's origin
            // at (2,0).
            Matrix global = local * m_matrixStack.Peek();
            m_matrixStack.Push(global);
            return global;
        }

        /// <summary>
        /// Pops the last matrix from the matrix stack.
        /// </summary>
        public void PopMatrix()
        {
            m_matrixStack.Pop();
        }

        /// <summary>
        /// Adds an object to the draw list.
        /// </summary>
        /// <param name="drawable">Object to draw.</param>
        public void AddToDrawList(DrawableObject drawable)
        {
            m_drawList.Add(drawable);
        }

        /// <summary>
        /// Removes an object from the draw list.
        /// </summary>
        /// <param name="drawable">Object to stop drawing.</param>
        public void RemoveFromDrawList(DrawableObject drawable)
        {
            m_drawList.Remove(drawable);
        }

        /// <summary>
        /// Draws the drawables of the active scene, the furthest (highest depth) first, through the active camera.
        /// </summary>
        public void Draw()
        {
            // With no active scene nothing is drawn and IsDrawing stays false.
            Scenes.Scene scene = Manager.Scene.ActiveScene;
            if (scene == null)
            {
                return;
            }

            m_isDrawing = true;
            BlendState blendMode = null;
            // ToList copies the filtered list, so a drawable may add or remove entries while it
            // draws. Highest depth comes first and lower depths paint over it. OrderByDescending
            // is stable, so equal depths keep the order in which they were added.
            foreach (DrawableObject drawable in m_drawList.Where(d => d.Scene == scene && d.Visible).OrderByDescending(d => d.Depth).ToList())
            {
                // A batch is restarted only when the blend state object changes. Example: alpha,
                // alpha, additive in depth order gives two batches.
                if (drawable.BlendMode != blendMode)
                {
                    // Before the first drawable no batch is open yet, so there is nothing to end.
                    if (blendMode != null)
                    {
                        m_spriteBatch.End();
                    }
                    blendMode = drawable.BlendMode;
                    m_spriteBatch.Begin(SpriteSortMode.Deferred, blendMode);
                }
                drawable.Draw();
            }
            // Nothing has begun a batch, so one is opened for the waypoints and for the End below.
            if (blendMode == null)
            {
                m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            }
            // Waypoints go last, on top of every drawable, in the batch that is still open.
            if (scene.RenderWaypoints)
            {
                for (int i = 0; i < scene.Waypoints.Count; i++)
                {
                    scene.Waypoints[i].Draw(i);
                }
            }
            m_spriteBatch.End();
            m_isDrawing = false;
        }

        /// <summary>
        /// Draws a line.
        /// </summary>
        /// <param name="start">Start of the line.</param>
        /// <param name="end">End of the line.</param>
        /// <param name="width">Width of the line.</param>
        /// <param name="color">Color of the line.</param>
        /// <param name="cameraRelative">True for world coordinates, false for screen coordinates (0 to 1).</param>
        public void DrawLine(Vector2 start, Vector2 end, float width, Color color, bool cameraRelative)
        {
            Vector2 screenStart = ToScreen(start, cameraRelative);
            Vector2 screenEnd = ToScreen(end, cameraRelative);
            Vector2 direction = screenEnd - screenStart;
            // Clamped to one pixel so thin lines stay visible when zoomed out.
            float screenWidth = Math.Max(1.0f, ToScreenLength(width, cameraRelative));
            float rotation = (float)Math.Atan2(direction.Y, direction.X);

            DrawInBatch(delegate(SpriteBatch batch)
            {
                // The pixel texture is stretched to the line's length along X and to its width
                // along Y. The origin (0, 0.5) centres the width on the start point. A zero-length
                // line has a zero X scale and rotation 0.
                batch.Draw(m_pixel, screenStart, null, color, rotation, new Vector2(0, 0.5f), new Vector2(direction.Length(), screenWidth), SpriteEffects.None, 0);
            });
        }

        /// <summary>
        /// Draws text with the current font.
        /// </summary>
        /// <param name="text">Text to draw.</param>
        /// <param name="position">Position of the text.</param>
        /// <param name="scale">Scale of the text.</param>
        /// <param name="color">Color of the text.</param>
        /// <param name="cameraRelative">True for world coordinates, false for screen coordinates (0 to 1).</param>
        public void DrawText(string text, Vector2 position, Vector2 scale, Color color, bool cameraRelative)
        {
            Vector2 screenPosition = ToScreen(position, cameraRelative);
            DrawInBatch(delegate(SpriteBatch batch)
            {
                batch.DrawString(m_font, text, screenPosition, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            });
        }

        /// <summary>
        /// Draws into the running batch, or in a batch of its own.
        /// </summary>
        private void DrawInBatch(Action<SpriteBatch> draw)
        {
            // Order of preference: the running scene batch, then the GUI batch, then a Begin/End
            // pair just for this draw.
            if (m_isDrawing)
            {
                draw(m_spriteBatch);
            }
            else if (Manager.GUI.IsDrawing)
            {
                draw(Manager.GUI.SpriteBatch);
            }
            else
            {
                m_spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                draw(m_spriteBatch);
                m_spriteBatch.End();
            }
        }

        /// <summary>
        /// Maps a position to the active camera's viewport, as SpriteSheet.Draw does.
        /// </summary>
        private Vector2 ToScreen(Vector2 position, bool cameraRelative)
        {
            Objects.Camera camera = Manager.Camera.ActiveCamera;
            if (!cameraRelative)
            {
                // Screen coordinates run from 0 to 1 on each axis. Example: (0.5, 0.5) in an
                // 800x600 viewport maps to (400, 300).
                return new Vector2(camera.Viewport.Width * position.X, camera.Viewport.Height * position.Y);
            }
            // Both axes are scaled by the viewport height so world units stay square. The offset
            // from the camera is zoomed and then centred. Example: 800x600, zoom 1, camera at
            // (0,0), point (0.5,0) maps to (700, 300). Width / 2 is integer division.
            return new Vector2(camera.Viewport.Height * (position.X - camera.GlobalPosition.X) * camera.Zoom + camera.Viewport.Width / 2,
                camera.Viewport.Height * (position.Y - camera.GlobalPosition.Y) * camera.Zoom + camera.Viewport.Height / 2);
        }

        /// <summary>
        /// Maps a length to the active camera's viewport.
        /// </summary>
        private float ToScreenLength(float length, bool cameraRelative)
        {
            Objects.Camera camera = Manager.Camera.ActiveCamera;
            // Zoom applies only to world lengths. Example: height 600, length 0.01, zoom 2 gives
            // 12 pixels.
            return camera.Viewport.Height * length * (cameraRelative ? camera.Zoom : 1.0f);
        }

        #endregion
    }
}
