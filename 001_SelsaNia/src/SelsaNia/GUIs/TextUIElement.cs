/*
 * Draws a string with a SpriteFont at a position given as a fraction of the viewport. Draw turns
 * that position into pixels, picks a pivot point inside the measured text from OriginType, and
 * hands both to the GUI sprite batch with Size as the scale. The font must be set before Draw
 * runs, since the text is measured there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SelsaNia.Graphics;

namespace SelsaNia.GUIs
{
    /// <summary>
    /// User Interface element for Text
    /// </summary>
    public class TextUIElement : UIElement
    {
        #region Fields

        /// <summary>
        /// The font
        /// </summary>
        SpriteFont m_font;
        #endregion

        #region Properties

        /// <summary>
        /// The font
        /// </summary>
        public SpriteFont Font
        {
            get { return m_font; }
            set { m_font = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public TextUIElement(SpriteFont font, string text)
        {
            m_font = font;
            this.Text = text;
            // Size is passed to DrawString as the scale, so Vector2.One draws the text at the
            // font's own size instead of stretching it.
            this.Size = Vector2.One;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TextUIElement(SpriteFont font, string text, Vector2 position)
        {
            // Position is read by Draw as a fraction of the viewport, not as pixels.
            m_font = font;
            this.Text = text;
            this.Position = position;
            this.Size = Vector2.One;
        }
        #endregion

        #region Method(s)

        /// <summary>
        /// Draws the text
        /// </summary>
        public override void Draw()
        {
            // Each rate is one pixel as a fraction of the viewport, so dividing a fractional
            // position by it gives pixels.
            float screenRateX = 1 / (float)Manager.Graphic.GraphicsDevice.Viewport.Width;
            float screenRateY = 1 / (float)Manager.Graphic.GraphicsDevice.Viewport.Height;

            //Calculate the total size

            Vector2 textSize = m_font.MeasureString(this.Text);
            
            //Calculate position

            Vector2 calculatedGlobalPosition = new Vector2();
            // For example, on an 800-pixel-wide viewport a GlobalPosition.X of 0.5 becomes 0.5 /
            // (1/800) = 400 pixels.
            calculatedGlobalPosition.X = this.GlobalPosition.X / screenRateX;
            calculatedGlobalPosition.Y = this.GlobalPosition.Y / screenRateY;

            //text position calculation
            Vector2 textPosition = new Vector2(0f);
            // The origin is in pixels of the measured text, and DrawString puts that point at the
            // computed position; Middle with text measuring 120 by 20 gives (60, 10), centring the
            // text there. Any value not listed leaves the origin at zero, the same as TopLeft.
            switch (this.OriginType)
            {
                case SpriteOriginType.TopLeft:
                    textPosition.X = 0f;
                    textPosition.Y = 0f;
                    break;
                case SpriteOriginType.TopMiddle:
                    textPosition.X = textSize.X / 2;
                    textPosition.Y = 0f;
                    break;
                case SpriteOriginType.TopRight:
                    textPosition.X = textSize.X;
                    textPosition.Y = 0f;
                    break;
                case SpriteOriginType.Left:
                    textPosition.X = 0f;
                    textPosition.Y = textSize.Y / 2;
                    break;
                case SpriteOriginType.Middle:
                    textPosition.X = textSize.X / 2;
                    textPosition.Y = textSize.Y / 2;
                    break;
                case SpriteOriginType.Right:
                    textPosition.X = textSize.X;
                    textPosition.Y = textSize.Y / 2;
                    break;
                case SpriteOriginType.BottomLeft:
                    textPosition.X = 0f;
                    textPosition.Y = textSize.Y;
                    break;
                case SpriteOriginType.BottomMiddle:
                    textPosition.X = textSize.X / 2;
                    textPosition.Y = textSize.Y;
                    break;
                case SpriteOriginType.BottomRight:
                    textPosition.X = textSize.X;
                    textPosition.Y = textSize.Y;
                    break;
            }

            //Draw the text

            Manager.GUI.SpriteBatch.DrawString(m_font, this.Text, calculatedGlobalPosition, this.Color, 0f, textPosition, this.Size, SpriteEffects.None, 0);
            base.Draw();
        }
        #endregion
    }
}
