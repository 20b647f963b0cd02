namespace SelsaNia.Objects
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Object drawing avtive text.
    /// </summary>
    public class TextObject : DrawableObject
    {
        #region Fields

        /// <summary>
        /// Text to diplay.
        /// </summary>
        private string m_text;

        /// <summary>
        /// Text color
        /// </summary>
        private Color m_color = Color.White;

        #endregion
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TextObject()
        {
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets and sets the text to display.
        /// </summary>
        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        /// <summary>
        /// Gets and sets the text color.
        /// </summary>
        public Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Draws this object.
        /// </summary>
        public override void Draw()
        {
            Vector3 scale, translation;
            Quaternion rotation;
            GlobalMatrix.Decompose(out scale, out rotation, out translation);

            // Rotation from the matrix is ignored, so text is always drawn unrotated. The color's
            // alpha is replaced by Alpha.
            Manager.Graphic.DrawText(m_text, new Vector2(translation.X, translation.Y), new Vector2(scale.X, scale.Y), new Color(m_color, Alpha), true);
        }

        #endregion
    }
}
