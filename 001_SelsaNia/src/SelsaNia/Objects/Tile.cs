namespace SelsaNia.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Microsoft.Xna.Framework;
    using SelsaNia.Graphics;

    /// <summary>
    /// Tile of a tile theme, or a tile placed on a tile map.
    /// </summary>
    public class Tile
    {
        #region Fields

        /// <summary>
        /// Name of the tile in its theme.
        /// </summary>
        private string m_cName = "";

        /// <summary>
        /// Name of the theme.
        /// </summary>
        private string m_cThemeName = "";

        /// <summary>
        /// Position on the map, in tiles.
        /// </summary>
        private int m_x;

        /// <summary>
        /// Position on the map, in tiles.
        /// </summary>
        private int m_y;

        /// <summary>
        /// Sprite drawn for this tile.
        /// </summary>
        private Sprite m_sprite;

        /// <summary>
        /// True when the tile blocks movement and sight.
        /// </summary>
        private bool m_blocked;

        /// <summary>
        /// Attributes of the tile.
        /// </summary>
        private List<string> m_attributes = new List<string>();

        /// <summary>
        /// True once the tile map calculated the position.
        /// </summary>
        private bool m_updated;

        /// <summary>
        /// Position in the world, calculated by the tile map.
        /// </summary>
        private Vector2 m_calculatedPosition = Vector2.Zero;

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor used when loading a theme from an xml file.
        /// </summary>
        /// <param name="node">Xml node representing this tile.</param>
        /// <param name="themeName">Name of the theme.</param>
        public Tile(XmlNode node, string themeName)
        {
            // Missing attributes leave the name empty, no sprite, not blocked and no attributes.
            m_cThemeName = themeName;
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Name":
                        m_cName = attribute.Value;
                        break;
                    case "Sprite":
                        m_sprite = Manager.Sprite.GetSpriteCopy(attribute.Value);
                        // Each theme tile owns one sprite copy, starting on BASE.
                        m_sprite.ChangeAnimation("BASE", true);
                        break;
                    case "Blocked":
                        // Only "True" or "False", in any case, parse; anything else throws.
                        m_blocked = bool.Parse(attribute.Value);
                        break;
                    case "Attributes":
                        // "a,,b" gives a and b. Parts are not trimmed, so "a, b" stores " b", and
                        // duplicates are kept.
                        m_attributes.AddRange(attribute.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                }
            }
        }

        /// <summary>
        /// Places a tile of a theme on the map.
        /// </summary>
        /// <param name="template">Tile of the theme.</param>
        /// <param name="x">Position on the map, in tiles.</param>
        /// <param name="y">Position on the map, in tiles.</param>
        public Tile(Tile template, int x, int y)
        {
            m_cName = template.m_cName;
            m_cThemeName = template.m_cThemeName;
            // Placed tiles share the template's sprite and attribute list. Animation state and
            // list changes show on every tile made from the same template.
            m_sprite = template.m_sprite;
            m_blocked = template.m_blocked;
            m_attributes = template.m_attributes;
            // Updated starts false and the position at zero, so the map computes the world
            // position on its next Update.
            m_x = x;
            m_y = y;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the name of the tile in its theme.
        /// </summary>
        public string Name { get { return m_cName; } }

        /// <summary>
        /// Gets the name of the theme.
        /// </summary>
        public string ThemeName { get { return m_cThemeName; } }

        /// <summary>
        /// Gets the position on the map, in tiles.
        /// </summary>
        public int X { get { return m_x; } }

        /// <summary>
        /// Gets the position on the map, in tiles.
        /// </summary>
        public int Y { get { return m_y; } }

        /// <summary>
        /// Gets the sprite drawn for this tile.
        /// </summary>
        public Sprite Sprite { get { return m_sprite; } }

        /// <summary>
        /// Gets and sets if the tile blocks movement and sight.
        /// </summary>
        public bool Blocked { get { return m_blocked; } set { m_blocked = value; } }

        /// <summary>
        /// Gets and sets if the tile map calculated the position.
        /// </summary>
        public bool Updated { get { return m_updated; } set { m_updated = value; } }

        /// <summary>
        /// Gets and sets the position in the world.
        /// </summary>
        public Vector2 CalculatedPosition { get { return m_calculatedPosition; } set { m_calculatedPosition = value; } }

        #endregion
        #region Methods

        /// <summary>
        /// Checks if the tile has an attribute.
        /// </summary>
        /// <param name="attribute">Attribute to look for.</param>
        /// <returns>True if the tile has it.</returns>
        public bool HasAttribute(string attribute)
        {
            // Exact, case-sensitive match against the untrimmed stored values.
            return m_attributes.Contains(attribute);
        }

        #endregion
    }
}
