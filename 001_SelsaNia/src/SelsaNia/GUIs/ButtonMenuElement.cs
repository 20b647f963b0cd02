using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using SelsaNia.Graphics;

namespace SelsaNia.GUIs
{
    /// <summary>
    /// User Interface element for creating menus
    /// </summary>
    public class ButtonMenuElement : UIElement
    {
        #region Fields

        /// <summary>
        /// How many menu items there are
        /// </summary>
        private int m_menuCount;

        /// <summary>
        /// Selected index
        /// </summary>
        private int m_selectedItem;

        #endregion

        #region Properties

        /// <summary>
        /// The menu items list
        /// </summary>
        private List<ButtonElement> m_menuItems = new List<ButtonElement>();

        /// <summary>
        /// The color when selected
        /// </summary>
        private Color m_selectedColor = new Color(0.9f, 0.5f, 0.1f);

        /// <summary>
        /// The color when unselected
        /// </summary>
        private Color m_unselectedColor = new Color(0.6f, 0.3f, 0.03f);

        /// <summary>
        /// Direction of the menu
        /// </summary>
        private MenuDirection m_direction = MenuDirection.Vertical;

        /// <summary>
        /// The color when selected
        /// </summary>
        public Color SelectedColor
        {
            get { return m_selectedColor; }
            // Only buttons highlighted after this see the new color. The current highlight keeps
            // the old one.
            set { m_selectedColor = value; }
        }

        /// <summary>
        /// The color when unselected
        /// </summary>
        public Color UnselectedColor
        {
            get { return m_unselectedColor; }
            // Existing unselected buttons keep their old color until they are next deselected.
            set { m_unselectedColor = value; }
        }

        /// <summary>
        /// The direction of the menu
        /// </summary>
        public MenuDirection Direction {
            get { return m_direction; }
            // Direction is read only when a button is added, so changing it moves none of the
            // existing buttons.
            set { m_direction = value; }
        }

        /// <summary>
        /// The button's texture
        /// </summary>
        private Texture2D m_buttonTexture = null;

        /// <summary>
        /// The size of the button
        /// </summary>
        private Vector2 m_buttonSize = new Vector2(0.25f, 0.05f);

        /// <summary>
        /// The button's texture
        /// </summary>
        public Texture2D ButtonTexture
        {
            get { return m_buttonTexture; }
            // Read only by AddMenu. Buttons already created keep the texture they were built with.
            set { m_buttonTexture = value; }
        }

        /// <summary>
        /// The button's size
        /// </summary>
        public Vector2 ButtonSize
        {
            get { return m_buttonSize; }
            set { m_buttonSize = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ButtonMenuElement() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public ButtonMenuElement(Texture2D buttonTexture, Vector2 position, Vector2 buttonSize)
        {
            m_buttonTexture = buttonTexture;
            this.Position = position;
            m_buttonSize = buttonSize;
        }
        #endregion

        #region Method(s)

        /// <summary>
        /// Creates the button and adds the menu item
        /// </summary>
        /// <param name="text">text</param>
        /// <param name="id">id</param>
        public void AddMenu(string text, string id)
        {
            //create the button
            ButtonElement button = new ButtonElement(text, id, m_buttonTexture);
            // Each button takes the slot given by m_menuCount, and there is a 0.01 gap between
            // slots. Example: with a Y size of 0.05, the third slot (count 2) sits at Y = (0.05 +
            // 0.01) * 2 = 0.12.
            if (m_direction == MenuDirection.Vertical)
                button.Position = new Vector2(0, (m_buttonSize.Y + 0.01f) * m_menuCount);
            else
                button.Position = new Vector2((m_buttonSize.X + 0.01f) * m_menuCount, 0f);
            // Size is copied from ButtonSize at add time. Changing ButtonSize later does not
            // resize buttons already added.
            button.Size = m_buttonSize;
            
            //check if it is selected

            if (m_menuCount == 0)
                button.Color = m_selectedColor;
            else
                button.Color = m_unselectedColor;

            //add the button to the menu
            Childs.Add("Button" + m_menuCount, button);

            //add the button to my list
            m_menuItems.Add(button);

            //count++
            m_menuCount++;
        }
        
        /// <summary>
        /// Creates the button and adds the menu item
        /// </summary>
        /// <param name="text">text</param>
        /// <param name="id">id</param>
        /// <param name="sprite">sprite</param>
        public void AddMenuSprite(string text, string id, Sprite sprite)
        {
            //create the button
            ButtonElement button = new ButtonElement(text, id, sprite);
            // This layout and coloring must stay identical to AddMenu, or mixed menus will
            // misalign.
            if(m_direction == MenuDirection.Vertical)
                button.Position = new Vector2(0, (m_buttonSize.Y + 0.01f) * m_menuCount);
            else
                button.Position = new Vector2((m_buttonSize.X + 0.01f) * m_menuCount, 0f);
            button.Size = m_buttonSize;

            //check if it is selected

            if (m_menuCount == 0)
                button.Color = m_selectedColor;
            else
                button.Color = m_unselectedColor;

            //add the button to the menu
            Childs.Add("Button" + m_menuCount, button);

            //add the button to my list
            m_menuItems.Add(button);

            //count++
            m_menuCount++;
        }

        /// <summary>
        /// Adds a single Seperator
        /// </summary>
        public void AddSeperator()
        {
            // Only the slot counter moves, so the next button leaves one empty slot. Nothing joins
            // m_menuItems, so selection never lands on a separator. Child keys stay unique because
            // they use the counter.
            m_menuCount++;
        }

        /// <summary>
        /// Clears the menu
        /// </summary>
        public void Clear()
        {
            //menu count go down
            m_menuCount = 0;

            //clear list
            m_menuItems.Clear();

            //reset selected
            m_selectedItem = 0;

            //clear from UI elements
            Childs.Clear();
        }

        /// <summary>
        /// Menu up
        /// </summary>
        public void MenuNext()
        {
            //dehighlight the previous one

            m_menuItems[m_selectedItem].Color = m_unselectedColor;

            //selected minus
            m_selectedItem--;
            // Wraps from the first item to the last. On an empty menu, the indexing above throws
            // before this line runs.
            if (m_selectedItem < 0) m_selectedItem = m_menuItems.Count - 1;

            //highlight the new one

            m_menuItems[m_selectedItem].Color = m_selectedColor;
        }

        /// <summary>
        /// Menu down
        /// </summary>
        public void MenuPrevious()
        {
            //dehighlight the previous one

            m_menuItems[m_selectedItem].Color = m_unselectedColor;

            //selected plus
            m_selectedItem++;
            // Wraps from the last item back to the first. An empty menu throws on the indexing
            // above.
            if (m_selectedItem >= m_menuItems.Count) m_selectedItem = 0;

            //highlight the new one

            m_menuItems[m_selectedItem].Color = m_selectedColor;
        }

        /// <summary>
        /// Menu first
        /// </summary>
        public void MenuFirst()
        {
            //dehighlight the previous one

            m_menuItems[m_selectedItem].Color = m_unselectedColor;

            //select first
            m_selectedItem = 0;

            //highlight the new one

            m_menuItems[m_selectedItem].Color = m_selectedColor;
        }

        /// <summary>
        /// Selected id of the currently selected
        /// </summary>
        public string GetSelectedId()
        {
            // Throws when no item has been added. Clear resets the index to 0, so an item must be
            // added after Clear.
            return m_menuItems[m_selectedItem].Id;
        }
        #endregion
    }
}
