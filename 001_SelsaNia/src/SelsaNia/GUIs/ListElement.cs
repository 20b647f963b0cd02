using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SelsaNia.Graphics;

namespace SelsaNia.GUIs
{
    /// <summary>
    /// A scrolling list of text items that shows at most m_visibleItems rows at once, chosen around
    /// the selected item. Rows are stacked 0.025 apart, starting at the list's own position.
    /// </summary>
    public class ListElement : UIElement
    {
        private List<ListItemElement> m_listItems = new List<ListItemElement>();
        private Color m_selectedColor = new Color(1.0f, 1.0f, 1.0f);
        private Color m_unselectedColor = new Color(0.6f, 0.6f, 0.6f);
        private int m_visibleItems = 8;
        /// <summary>
        /// Used for the child keys "Item0", "Item1", and so on. Clear resets it, so the keys start
        /// again from "Item0".
        /// </summary>
        private int m_itemCount = 0;
        /// <summary>
        /// Stays 0 on an empty list. MoveUp, MoveDown and GetSelectedId need at least one item.
        /// </summary>
        private int m_selectedItem = 0;
        private SpriteFont m_font;

        /// <summary>
        /// The color to use for the selected item.
        /// </summary>
        public Color SelectedColor { get { return m_selectedColor; } set { m_selectedColor = value; } }
        /// <summary>
        /// The color to use for the unselected items.
        /// </summary>
        public Color UnselectedColor { get { return m_unselectedColor; } set { m_unselectedColor = value; } }
        /// <summary>
        /// SpriteFont to use for the list.
        /// </summary>
        public SpriteFont Font { get { return m_font; } set { m_font = value; } }

        /// <summary>
        /// Creates a new instance of the ListElement and fills it with the required fields.
        /// </summary>
        /// <param name="visibleItems">Number of items that are visible simultaneous</param>
        public ListElement(int visibleItems)
        {
            m_visibleItems = visibleItems;
        }

        /// <summary>
        /// Creates a new instance of the ListElement and fills it with the required fields.
        /// </summary>
        /// <param name="position">Position of the list.</param>
        /// <param name="visibleItems">Number of items that are visible simultaneous</param>
        /// <param name="font">SpriteFont to use for the list.</param>
        public ListElement(Vector2 position, int visibleItems, SpriteFont font)
        {
            Position = position;
            m_visibleItems = visibleItems;
            m_font = font;
        }

        /// <summary>
        /// Add an item to the list.
        /// </summary>
        /// <param name="text">Text to show.</param>
        /// <param name="id">Id of the item.</param>
        public void Add(string text, string id)
        {
            // New items start hidden, and UpdateList decides which ones are shown. TopLeft origin
            // lets the 0.025 row offsets stack downward.
            ListItemElement item = new ListItemElement(m_font, text, id);
            item.Visible = false;
            item.OriginType = SpriteOriginType.TopLeft;
            m_listItems.Add(item);
            Childs.Add("Item" + m_itemCount, item);
            m_itemCount++;
        }

        /// <summary>
        /// Clear all items from this list.
        /// </summary>
        public void Clear()
        {
            m_listItems.Clear();
            // This empties every child of the element, not only the list items.
            Childs.Clear();
            m_itemCount = 0;
            m_selectedItem = 0;
        }

        /// <summary>
        /// Change the selected item to an item higher up in the list.
        /// </summary>
        public void MoveUp()
        {
            // The old item is unmarked before the index moves. Moving up from the first item wraps
            // to the last one.
            m_listItems[m_selectedItem].Color = m_unselectedColor;
            m_selectedItem--;
            if (m_selectedItem < 0)
            {
                m_selectedItem = m_listItems.Count - 1;
            }
            m_listItems[m_selectedItem].Color = m_selectedColor;
            // Scrolls the visible window so it follows the new selection.
            UpdateList();
        }

        /// <summary>
        /// Change the selected item to an item lower down in the list.
        /// </summary>
        public void MoveDown()
        {
            m_listItems[m_selectedItem].Color = m_unselectedColor;
            m_selectedItem++;
            if (m_selectedItem >= m_listItems.Count)
            {
                m_selectedItem = 0;
            }
            m_listItems[m_selectedItem].Color = m_selectedColor;
            UpdateList();
        }

        /// <summary>
        /// Get the id of the currently selected list item.
        /// </summary>
        /// <returns>Item id</returns>
        public string GetSelectedId()
        {
            return m_listItems[m_selectedItem].Id;
        }

        /// <summary>
        /// Update the elements in the list.
        /// </summary>
        public void UpdateList()
        {
            // There are three windows: near the top, rows start at item 0; near the bottom, the
            // last m_visibleItems items are shown; otherwise the selection sits halfVisibleItems
            // rows down. Example with 8 visible and 20 items (half 4): selected 2 shows 0 to 7,
            // selected 17 shows 12 to 19, selected 10 shows 6 to 13.
            int halfVisibleItems = m_visibleItems / 2;
            foreach (ListItemElement listItem in m_listItems)
            {
                listItem.Visible = false;
            }
            if (m_selectedItem <= halfVisibleItems)
            {
                for (int i = 0; i < m_visibleItems && i < m_itemCount; i++)
                {
                    m_listItems[i].Position = new Vector2(0.0f, 0.025f * i);
                    if (m_selectedItem == i)
                    {
                        m_listItems[i].Color = m_selectedColor;
                    }
                    else
                    {
                        m_listItems[i].Color = m_unselectedColor;
                    }
                    m_listItems[i].Visible = true;
                }
            }
            else if (m_selectedItem >= m_itemCount - halfVisibleItems)
            {
                int iToStart = m_itemCount - m_visibleItems;
                // Clamped so that a list shorter than the window starts at item 0.
                if (iToStart < 0)
                    iToStart = 0;
                for (int i = iToStart, u = 0; i < m_itemCount; i++, u++)
                {
                    m_listItems[i].Position = new Vector2(0.0f, 0.025f * u);
                    if (m_selectedItem == i)
                    {
                        m_listItems[i].Color = m_selectedColor;
                    }
                    else
                    {
                        m_listItems[i].Color = m_unselectedColor;
                    }
                    m_listItems[i].Visible = true;
                }
            }
            else
            {
                int beginAt = m_selectedItem - halfVisibleItems;
                // Stays in range because this branch only runs when m_selectedItem < m_itemCount -
                // halfVisibleItems.
                for (int i = beginAt, u = 0; i < m_selectedItem - halfVisibleItems + m_visibleItems; i++, u++)
                {
                    m_listItems[i].Position = new Vector2(0.0f, 0.025f * u);
                    if (m_selectedItem == i)
                    {
                        m_listItems[i].Color = m_selectedColor;
                    }
                    else
                    {
                        m_listItems[i].Color = m_unselectedColor;
                    }
                    m_listItems[i].Visible = true;
                }
            }
        }
    }
}
