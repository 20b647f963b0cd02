using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SelsaNia.Graphics;
using SelsaNia.Screens;
using SelsaNia.GUIs;

namespace SelsaNia.Managers
{
    /// <summary>
    /// Manages Screens
    /// </summary>
    public class Screen
    {
        #region Fields

        /// <summary>
        /// Screens keyed by id. Adding a duplicate id throws, and LoadContent has already run by
        /// then.
        /// </summary>
        private Dictionary<string, SelsaNia.Screens.Screen> m_loadedScreens = new Dictionary<string, SelsaNia.Screens.Screen>();
        private SelsaNia.Screens.Screen m_currentScreen = null;
        /// <summary>
        /// For the popup
        /// </summary>
        private GraphicalUIElement m_popupBackground = null;
        
        /// <summary>
        /// How long it will be shown in seconds
        /// </summary>
        private float m_popupTimeLimit;
        
        /// <summary>
        /// Timer for the pop up
        /// </summary>
        private float m_popupTimer;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public Screen()
        {
            
        }

        /// <summary>
        /// Initializes the screen
        /// </summary>
        public void Initialize()
        {
            //load pop up

            m_popupBackground = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>(@"Graphic/Misc/Pixel"));
            m_popupBackground.Color = Color.Tomato;
            m_popupBackground.OriginType = SpriteOriginType.Middle;
            // A Middle origin at (0.5, 0.5) centers the popup. It covers half the width and 0.3 of
            // the height.
            m_popupBackground.Position = new Vector2(0.5f);
            m_popupBackground.Size = new Vector2(0.5f, 0.3f);
            m_popupBackground.Depth = 1;
            m_popupBackground.Visible = false;
            Manager.GUI.Elements.Add("SelsaNia PopUp", m_popupBackground);

            //text
            TextUIElement text = new TextUIElement(Manager.Graphic.Font, "test");
            text.Color = Color.Black;
            text.OriginType = SpriteOriginType.Middle;
            text.Position = Vector2.Zero;
            m_popupBackground.Childs.Add("Text", text);
        }

        /// <summary>
        /// Pop Ups a message
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="time">Time in seconds it will stay</param>
        public void PopUp(string text, float time)
        {
            ((TextUIElement)m_popupBackground.Childs["Text"]).Font = Manager.Graphic.Font;

            // Breaks are inserted from the highest index down, so each insert does not shift the
            // positions still to be checked. Example: a 90-character text gets breaks after
            // characters 80 and 40. At most five breaks are added.
            if (text.Length > 200) text = text.Insert(200, "\n");
            if (text.Length > 160) text = text.Insert(160, "\n");
            if (text.Length > 120) text = text.Insert(120, "\n");
            if (text.Length > 80) text = text.Insert(80, "\n");
            if (text.Length > 40) text = text.Insert(40, "\n");

            m_popupBackground.Childs["Text"].Text = text;
            m_popupBackground.Visible = true;
            m_popupTimeLimit = time;
            // Restarting the timer means a new popup replaces the current one and gets its full
            // time.
            m_popupTimer = 0f;
        }
        #endregion

        #region Method

        /// <summary>
        /// Adds a Screen with a key
        /// </summary>
        /// <param name="id">key of the screen</param>
        /// <param name="screen">screen</param>
        public void Add(string id, SelsaNia.Screens.Screen screen)
        {
            //load the content
            screen.LoadContent();

            //add to the list
            m_loadedScreens.Add(id, screen);
        }

        /// <summary>
        /// Changes the screen with a key
        /// </summary>
        /// <param name="id">key of the screen</param>
        /// <returns>screen</returns>
        public SelsaNia.Screens.Screen Change(string id)
        {
            if (m_currentScreen != null)
            {
                m_currentScreen.Deactivate();
            }

            // An unknown id throws KeyNotFoundException after the old screen has already been
            // deactivated.
            m_currentScreen = m_loadedScreens[id];

            // This is only null if a null screen was added under this id.
            if (m_currentScreen != null)
            {
                m_currentScreen.Activate();
            }

            return m_currentScreen;
        }

        /// <summary>
        /// Updates the screen
        /// </summary>
        public void Update()
        {
            // Elapsed time in seconds. Initialize must have run first, because the popup element
            // is read below.
            float deltaTime = Convert.ToSingle(Manager.GameTime.ElapsedGameTime.TotalSeconds);

            //pop up managing
            if (m_popupBackground.Visible)
            {
                m_popupTimer += deltaTime;
                // Strictly greater, so a time of 0 hides on the next update with any elapsed time.
                if (m_popupTimer > m_popupTimeLimit)
                {
                    m_popupBackground.Visible = false;
                }
            }

            //screen update
            if (m_currentScreen != null)
            {
                m_currentScreen.Update(deltaTime);
            }
        }

        /// <summary>
        /// Draws the screen
        /// </summary>
        public void Draw()
        {
            if (m_currentScreen != null)
            {
                m_currentScreen.Draw();
            }
        }
        #endregion
    }
}
