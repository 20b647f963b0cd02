/*
 * Pairs a background element, built from a texture or a sprite, with a text label child and an id
 * string. Both constructors build the same label from the graphics manager's font and add it to
 * Childs under "Text". ButtonText reads and writes straight through to that label, so the button
 * has no text field of its own. The id is kept separate from the shown text, so the label can
 * change while the id stays fixed.
 */
using SelsaNia.GUIs;
using SelsaNia.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace SelsaNia.GUIs
{
    public class ButtonElement : GraphicalUIElement
    {
        public string ButtonText
        {
            get
            {
                return m_textElement.Text;
            }
            set
            {
                m_textElement.Text = value;
            }
        }
        private TextUIElement m_textElement;

        public string Id
        {
            set
            {
                m_id = value;
            }
            get
            {
                return m_id;
            }
        }
        private string m_id;

        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;
            }
        }
        /// <summary>
        /// Buttons start enabled; within this class the flag is only stored and returned.
        /// </summary>
        private bool m_enabled = true;

        public ButtonElement(string text, string id, Texture2D buttonTexture)
            :base(buttonTexture)
        {
            // The graphics manager's font is read when the button is built, so it must be loaded
            // before any button exists.
            m_textElement = new TextUIElement(Manager.Graphic.Font, text);
            this.Childs.Add("Text", m_textElement);

            m_id = id;
        }
        public ButtonElement(string text, string id, Sprite buttonSprite)
            :base(buttonSprite)
        {
            m_textElement = new TextUIElement(Manager.Graphic.Font, text);
            this.Childs.Add("Text", m_textElement);

            m_id = id;
        }
    }
}
