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
            doc.LoadXml(Manager.Content.Game.Load<string>(contentPath));
            foreach (XmlNode xmlNode in doc.ChildNodes)
            {
                if (xmlNode.Name == "Tiles")
                {
                    foreach (XmlNode xmlNode2 in xmlNode)
                    {
                        if (xmlNode2.Name == "Theme")
                        {
                            string themeName = "";

                            foreach (XmlAttribute att in xmlNode2.Attributes)
                            {
                                switch (att.Name)
                                {
                                    case "Name":
                                        themeName = att.Value;
                                        break;
                                }
                            }
                            m_tiles[themeName] = new Dictionary<string, Objects.Tile>();
                            foreach(XmlNode xmlNode3 in xmlNode2)
                            {
                                if (xmlNode3.Name == "Tile")
                                {
                                    string name = "";
                                    foreach (XmlAttribute att in xmlNode3.Attributes)
                                    {
                                        switch (att.Name)
                                        {
                                            case "Name":
                                                name = att.Value;
                                                break;
                                        }
                                    }
                                    if(name != "")
                                        m_tiles[themeName].Add(name, new Objects.Tile(xmlNode3, themeName));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
