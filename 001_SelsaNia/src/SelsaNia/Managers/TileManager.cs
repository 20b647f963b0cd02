/*
 * Loads tile definitions from an XML content asset into a two-level lookup, from theme name to
 * tile name to Tile. The expected layout is a Tiles root with Theme children, each of which holds
 * Tile elements. Every element carries a Name attribute.
 */
using System.Collections.Generic;
using System.Xml;

using SelsaNia.Objects;

namespace SelsaNia.Managers
{
    public class Tile
    {
        private Dictionary<string, Dictionary<string, Objects.Tile>> m_tiles = new Dictionary<string, Dictionary<string, Objects.Tile>>();
        public Dictionary<string, Dictionary<string, Objects.Tile>> Tiles { get { return m_tiles; } }

        public Tile()
        {
        }

        public void LoadTilesFromXML(string contentPath)
        {
            XmlDocument doc = new XmlDocument();
            // The content asset is loaded as a string and parsed as XML.
            doc.LoadXml(Manager.Content.Game.Load<string>(contentPath));
            foreach (XmlNode xmlNode in doc.ChildNodes)
            {
                if (xmlNode.Name == "Tiles")
                {
                    foreach (XmlNode themeNode in xmlNode)
                    {
                        if (themeNode.Name == "Theme")
                        {
                            string themeName = "";

                            foreach (XmlAttribute att in themeNode.Attributes)
                            {
                                switch (att.Name)
                                {
                                    case "Name":
                                        themeName = att.Value;
                                        break;
                                }
                            }
                            // Assigning through the indexer replaces any theme already stored
                            // under this name, so loading it again drops that theme's earlier
                            // tiles.
                            m_tiles[themeName] = new Dictionary<string, Objects.Tile>();
                            foreach(XmlNode tileNode in themeNode)
                            {
                                if (tileNode.Name == "Tile")
                                {
                                    string name = "";
                                    foreach (XmlAttribute att in tileNode.Attributes)
                                    {
                                        switch (att.Name)
                                        {
                                            case "Name":
                                                name = att.Value;
                                                break;
                                        }
                                    }
                                    // Tiles without a Name are skipped. A repeated tile name
                                    // within one theme throws ArgumentException from Add. Each
                                    // Tile is built from its node and its theme name.
                                    if(name != "")
                                        m_tiles[themeName].Add(name, new Objects.Tile(tileNode, themeName));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
