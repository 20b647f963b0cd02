/*
 * Text element that also carries a string id, separate from its displayed text, so a list can tell
 * its items apart.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SelsaNia.GUIs
{
    /// <summary>
    /// Element for ListElement
    /// </summary>
    public class ListItemElement : TextUIElement
    {
        #region Fields

        /// <summary>
        /// Id
        /// </summary>
        private string m_id;
        #endregion

        #region Properties

        /// <summary>
        /// Id
        /// </summary>
        public string Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Font and text go to the TextUIElement constructor, which also sets Size to Vector2.One.
        /// </summary>
        public ListItemElement(SpriteFont font, string text, string id) : base(font, text)
        {
            m_id = id;
        }
        #endregion 
    }
}
