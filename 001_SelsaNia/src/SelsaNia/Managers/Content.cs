/*
 * Pairs two ContentManagers, Engine for engine assets and Game for the game's own. Both stay null
 * until assigned.
 */
using Microsoft.Xna.Framework.Content;

namespace SelsaNia.Managers
{
    public class Content
    {
        private ContentManager m_engine;
        public ContentManager Engine { get { return m_engine; } set { m_engine = value; } }
        private ContentManager m_game;
        public ContentManager Game { get { return m_game; } set { m_game = value; } }


        public Content()
        {
        }
        
    }
}
