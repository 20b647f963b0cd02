/*
 * Scenes are loaded from XML, kept by name, and the one active scene is driven each frame.
 * LoadFromXML reads either a content-pipeline string asset or a file, builds a Scenes.Scene from
 * the root "Scene" element and registers it. SetActiveScene selects a registered scene, and
 * ClearActiveScene deselects it. Both call Root.UpdateChildInfoFromParent on the scene that leaves
 * and, when switching, on the one that becomes active. Update converts elapsed time to seconds and
 * passes it on to the active scene only.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SelsaNia.Scenes;
using Microsoft.Xna.Framework;

namespace SelsaNia.Managers
{
    public class Scene
    {
        private Dictionary<string, Scenes.Scene> m_loadedScenes = new Dictionary<string, Scenes.Scene>();
        public Dictionary<string, Scenes.Scene> LoadedScenes { get { return m_loadedScenes; } }
        private Scenes.Scene m_activeScene = null;
        public Scenes.Scene ActiveScene { get { return m_activeScene; } }

 
        /// <summary>
        /// A placeholder until the first Update replaces it with the frame's GameTime.
        /// </summary>
        private GameTime m_gameTime = new GameTime();
        public GameTime GameTime { get { return m_gameTime; } }

        private float m_deltaTime = 0;       

        
       
        public Scene()
        {
           
        }                            

        /// <summary>
        /// When fromContent is true, mapName is loaded as a string asset through the game's
        /// ContentManager and parsed. Otherwise it is treated as a file path. Only top-level
        /// element nodes are examined, so the document root must be named "Scene".
        /// </summary>
        public Scenes.Scene LoadFromXML(string mapName, bool fromContent)
        {
            Scenes.Scene scene = null;

            XmlDocument xml = new XmlDocument(  );
            if(fromContent)
            {
                string text = Manager.Content.Game.Load<string>( mapName );
                xml.LoadXml( text );
            }
            else
            {
                xml.Load( mapName );
            }
            foreach( XmlNode node in xml.ChildNodes )
            {
                if( node.NodeType == XmlNodeType.Element )
                {                    
                        switch( node.Name )
                        {
                            
                            case "Scene":
                                scene = new Scenes.Scene( node );
                             break;
                        
                        }                
                }
            }

            // If the root was not "Scene", scene is still null here and this line throws a
            // NullReferenceException. A scene name that is already loaded throws an
            // ArgumentException from Dictionary.Add.
            m_loadedScenes.Add(scene.Name, scene);

            return scene;
        }

        /// <summary>
        /// Uses the same loading path as LoadFromXML but neither builds nor registers a scene. It
        /// returns the raw "Scene" root node, or null when the root has another name.
        /// </summary>
        public XmlNode LoadXmlAndGetNode(string path, bool fromContent)
        {
            XmlDocument xml = new XmlDocument( );
            if ( fromContent )
            {
                string text = Manager.Content.Game.Load<string>( path );
                xml.LoadXml( text );
            }
            else
            {
                xml.Load( path );
            }
            foreach ( XmlNode node in xml.ChildNodes )
            {
                if ( node.NodeType == XmlNodeType.Element )
                {
                    switch ( node.Name )
                    {

                        case "Scene":
                            return node;


                    }
                }
            }
            return null;
        }

        public void ClearActiveScene()
        {
            Scenes.Scene previousScene = m_activeScene;
            // The field is cleared before the old root is refreshed, so that refresh runs while no
            // scene is active.
            m_activeScene = null;
            if(previousScene!=null)
                previousScene.Root.UpdateChildInfoFromParent( );
        }

        public void SetActiveScene( string name )
        {
            Scenes.Scene previousScene = m_activeScene;
            // An unknown name throws KeyNotFoundException here, before anything changes.
            // Reselecting the current scene skips the "previous" refresh, so that root is
            // refreshed only once.
            m_activeScene = m_loadedScenes[ name ];
            if(previousScene!=null && previousScene !=m_activeScene)
                previousScene.Root.UpdateChildInfoFromParent( );
            if ( m_activeScene != null )
                m_activeScene.Root.UpdateChildInfoFromParent( );
        }

        public void Update(GameTime gameTime)
        {
            m_gameTime = gameTime;
            // Converts elapsed time to float seconds; for example, a 16.67 ms frame becomes about
            // 0.0167f. With no active scene, only the time values are stored.
            m_deltaTime = Convert.ToSingle(gameTime.ElapsedGameTime.TotalSeconds);
            if(m_activeScene!=null)           
                m_activeScene.Update( m_deltaTime );
        }

        
    }
}
