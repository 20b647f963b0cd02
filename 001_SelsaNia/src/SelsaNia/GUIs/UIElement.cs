/*
 * Builds a tree of screen elements that is updated and drawn from the root down. UIElement itself
 * draws nothing. Its Update asks the GUI manager to push its Position and stores the returned
 * value as GlobalPosition, updates every child while that push is in effect, then pops it. Its
 * Draw only forwards to visible children. GraphicalUIElement adds either a texture or an animated
 * sprite, advances the sprite before the base update, and draws itself before its children, so a
 * parent's GlobalPosition is refreshed ahead of its children's in each frame.
 */
#region

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SelsaNia.Graphics;

#endregion

namespace SelsaNia.GUIs
{
    public class UIElement
    {
        #region Private Fields

        /// <summary>
        ///     Dictionary containing all child elements.
        /// </summary>
        private Dictionary<string, UIElement> m_childElements = new Dictionary<string, UIElement>();

        #endregion

        #region Public Constructors

        public UIElement()
        {
        }

        public UIElement(Vector2 position)
        {
            Position = position;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Child elements of the element.
        /// </summary>
        public Dictionary<string, UIElement> Childs
        {
            // Returns the live dictionary, so callers add and remove children through it directly.
            // Keys must be unique, since Dictionary.Add throws on a duplicate key. Update and Draw
            // visit children in the dictionary's enumeration order.
            get { return m_childElements; }
        }

        /// <summary>
        ///     Position of the element.
        /// </summary>
        public Vector2 Position { get; set; } = Vector2.Zero;

        /// <summary>
        ///     Size of the element.
        /// </summary>
        public Vector2 Size { get; set; } = Vector2.One;

        private float m_rotation;

        /// <summary>
        ///     Rotation of the element.
        /// </summary>
        public float Rotation
        {
            get { return m_rotation; }
            set { m_rotation = value; }
        }

        /// <summary>
        ///     Global position of the element.
        /// </summary>
        public Vector2 GlobalPosition { get; private set; } = Vector2.Zero;

        /// <summary>
        ///     Visibility of the element.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        ///     Drawing color of the element.
        /// </summary>
        public Color Color { get; set; } = Color.White;

        private string m_text;

        /// <summary>
        ///     Text of the element (can be used to draw a string at a specific position).
        /// </summary>
        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        /// <summary>
        ///     Origin of the element (e.g. used for rescaling).
        /// </summary>
        public SpriteOriginType OriginType { get; set; } = SpriteOriginType.Middle;

        /// <summary>
        ///     Depth value of the element.
        /// </summary>
        public float Depth { get; set; } = 0.5f;

        #endregion

        #region Public Methods

        public virtual void Update(float deltaTime)
        {
            // The push happens before the children are updated and is matched by the PopPosition
            // below, so each child's GlobalPosition is computed while its parent's push is still
            // in effect.
            GlobalPosition = Manager.GUI.PushPosition(Position);

            foreach (UIElement child in m_childElements.Values)
            {
                // Children are updated whether or not they are visible; only Draw looks at
                // Visible.
                child.Update(deltaTime);
            }

            Manager.GUI.PopPosition();
        }

        public virtual void Draw()
        {
            // Only children are tested for Visible, so the caller decides whether this element is
            // drawn at all, and a hidden child's whole subtree is skipped.
            foreach (UIElement child in m_childElements.Values)
            {
                if (child.Visible)
                {
                    child.Draw();
                }
            }
        }

        #endregion
    }

    public class GraphicalUIElement : UIElement
    {
        #region Public Constructors

        public GraphicalUIElement(Texture2D texture)
            : base()
        {
            Texture = texture;
        }

        public GraphicalUIElement(Texture2D texture, Vector2 position)
            : base()
        {
            Texture = texture;
            this.Position = position;
        }

        public GraphicalUIElement(Sprite sprite)
            : base()
        {
            m_sprite = sprite;
            // The sprite is switched to its BASE animation as soon as it is attached. The texture
            // constructors leave m_sprite null, which selects the texture path in Draw.
            m_sprite.ChangeAnimation("BASE", true);
        }

        public GraphicalUIElement(Sprite sprite, Vector2 position)
            : base()
        {
            m_sprite = sprite;
            this.Position = position;
            m_sprite.ChangeAnimation("BASE", true);
        }

        #endregion

        #region Private Fields

        /// <summary>
        ///     Texture of the element.
        /// </summary>
        private Texture2D m_texture = null;

        /// <summary>
        ///     Sprite object to animate if sprite instead of texture is used.
        /// </summary>
        private Sprite m_sprite = null;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Sprite object to draw instead of a texture.
        /// </summary>
        public Sprite Sprite
        {
            get { return m_sprite; }
            set
            {
                m_sprite = value;
                // This calls ChangeAnimation on the new value at once, so the setter needs a
                // non-null sprite. Assigning a sprite always resets it to BASE, even when the same
                // sprite is assigned again.
                m_sprite.ChangeAnimation("BASE", true);
            }
        }

        /// <summary>
        ///     Texture to draw.
        /// </summary>
        public Texture2D Texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }

        #endregion

        #region Public Methods

        public override void Update(float deltaTime)
        {
            if (m_sprite != null)
            {
                // The animation advances before base.Update recomputes GlobalPosition and updates
                // the children.
                m_sprite.Update(deltaTime);
            }

            base.Update(deltaTime);
        }

        public override void Draw()
        {
            // A non-null sprite takes priority, and the texture is not drawn even if one is set.
            // Size and GlobalPosition are handed to the sprite as they are, without the viewport
            // scaling used below.
            if (m_sprite != null)
            {
                m_sprite.Draw(
                    new SingleRectangle(GlobalPosition.X, GlobalPosition.Y, Size.X, Size.Y),
                    0f,
                    0f,
                    0f,
                    Color,
                    OriginType,
                    false,
                    SpriteEffects.None);
            }
            else
            {
                // Get window scale rate for the drawing
                float screenRateX = 1f / Manager.Graphic.GraphicsDevice.Viewport.Width;
                float screenRateY = 1f / Manager.Graphic.GraphicsDevice.Viewport.Height;

                // Position and Size are treated as fractions of the viewport, because dividing by
                // 1/width multiplies by the width. On an 800x600 viewport, a GlobalPosition of
                // (0.5, 0.5) becomes pixel (400, 300). Width and Height start at 0 and are filled
                // in below.
                Rectangle rect = new Rectangle()
                {
                    X = Convert.ToInt32(GlobalPosition.X / screenRateX),
                    Y = Convert.ToInt32(GlobalPosition.Y / screenRateY)
                };

                //Scale the element if it wasn't already scaled.
                if (Size.X != 0)
                {
                    rect.Width = Convert.ToInt32(Size.X / screenRateX);
                }

                // A zero Size component is derived from the other one and the texture's aspect
                // ratio, which needs a non-null texture. With Size (0.25, 0), an 800-wide viewport
                // and a 64x32 texture, Width is 200 and Height is 200 * 32 / 64 = 100.
                if (Size.Y != 0)
                {
                    rect.Height = Convert.ToInt32(Size.Y / screenRateY);
                }
                else
                {
                    rect.Height = Convert.ToInt32(rect.Width * (m_texture.Height / Convert.ToSingle(m_texture.Width)));
                }

                // This runs after Height is known. Size (0, 0.5) on a 600-high viewport with a
                // 64x32 texture gives Height 300 and Width 600. If both components are 0, Width is
                // still 0 when Height is derived, so both end up 0.
                if (Size.X == 0)
                {
                    rect.Width = Convert.ToInt32(rect.Height * (m_texture.Width / Convert.ToSingle(m_texture.Height)));
                }

                // Sprite origin type
                Vector2 origin = new Vector2(0);

                // The origin is given in texture pixels, as SpriteBatch expects with a destination
                // rectangle. The rectangle's X and Y mark where that origin lands, and Rotation
                // turns around it. Any value not listed keeps the origin at (0, 0).
                switch (OriginType)
                {
                    case SpriteOriginType.TopLeft:
                        origin.X = 0;
                        origin.Y = 0;
                        break;
                    case SpriteOriginType.TopMiddle:
                        origin.X = m_texture.Width / 2f;
                        origin.Y = 0;
                        break;
                    case SpriteOriginType.TopRight:
                        origin.X = m_texture.Width;
                        origin.Y = 0;
                        break;
                    case SpriteOriginType.Left:
                        origin.X = 0;
                        origin.Y = m_texture.Height / 2f;
                        break;
                    case SpriteOriginType.Middle:
                        origin.X = m_texture.Width / 2f;
                        origin.Y = m_texture.Height / 2f;
                        break;
                    case SpriteOriginType.Right:
                        origin.X = m_texture.Width;
                        origin.Y = m_texture.Height / 2f;
                        break;
                    case SpriteOriginType.BottomLeft:
                        origin.X = 0;
                        origin.Y = m_texture.Height;
                        break;
                    case SpriteOriginType.BottomMiddle:
                        origin.X = m_texture.Width / 2f;
                        origin.Y = m_texture.Height;
                        break;
                    case SpriteOriginType.BottomRight:
                        origin.X = m_texture.Width;
                        origin.Y = m_texture.Height;
                        break;
                }

                Manager.GUI.SpriteBatch.Draw(m_texture, rect, null, Color, Rotation, origin, SpriteEffects.None, 0f);
            }

            // Children are drawn after the element's own texture or sprite.
            base.Draw();
        }

        #endregion
    }
}
