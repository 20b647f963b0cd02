/*
 * Holds one player's match data: ship, base, camera, color, name, score, and a state machine that
 * drives the player each update. The constructor registers a hidden GUI element under "Player"
 * plus the pad number, with a score text and a shield bar as children, and Clear removes it under
 * the same key. Setting Score rewrites the score text. Update runs the state machine first and
 * then resizes the shield bar from the ship's shield health.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SelsaNia;
using SelsaNia.Objects;
using SelsaNia.GUIs;
using SelsaNia.States;

using SpaceGame.Objects;
using SpaceGame.States.PlayerStates;

namespace SpaceGame.Players
{
    public class Player
    {
        private StateMachine<Player> m_stateMachine;
        private Ship m_ship;
        private Base m_base;
        /// <summary>
        /// Chooses the input source in InGameControlState: -1 and -2 are keyboard layouts, -3 means
        /// no input, and any other value is used as a game pad index.
        /// </summary>
        private int m_gamePad;
        private Camera m_camera;
        private Color m_color = Color.White;
        private UIElement m_gui;
        private int m_score;
        /// <summary>
        /// Placeholder default; the constructor always replaces it.
        /// </summary>
        private string m_name = "Test";

        #region Properties
        public StateMachine<Player> StateMachine
        {
            get { return m_stateMachine; }
            set { m_stateMachine = value; }
        }

        public Ship Ship
        {
            get { return m_ship; }
            set { m_ship = value; }
        }

        public Base Base
        {
            get { return m_base; }
            set { m_base = value; }
        }

        public int GamePad
        {
            get { return m_gamePad; }
        }

        public Camera Camera
        {
            get { return m_camera; }
            set { m_camera = value; }
        }

        public Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public UIElement GUI
        {
            get { return m_gui; }
            set { m_gui = value; }
        }

        public int Score
        {
            get { return m_score;  }
            set 
            { 
                m_score = value;
                string showScore = "";
                // Pads to seven characters with leading zeros: score 42 has length 2, so five
                // zeros give "0000042". Scores of seven or more digits get no padding. Relies on
                // the "Score" child added in the constructor.
                for (int i = 0; i < 7 - m_score.ToString().Length; i++)
                    showScore += "0";
                showScore += m_score.ToString();
                m_gui.Childs["Score"].Text = showScore;
            }
        }

        public string Name
        {
            get { return m_name;  }
            set { m_name = value; }
        }
        #endregion

        public Player(int gamePad, Color color, string name)
        {
            m_stateMachine = new StateMachine<Player>(this);
            m_gamePad = gamePad;
            m_color = color;
            m_name = name;

            m_gui = new UIElement();
            m_gui.Visible = false;
            // Clear removes the element by this same key, and GamePad has no setter, so the key
            // stays stable for the player's lifetime.
            Manager.GUI.Elements.Add("Player" + gamePad, m_gui);

            // The initial text matches what the Score setter produces for 0.
            TextUIElement score = new TextUIElement(Manager.Graphic.Font, "0000000");
            score.Position = new Vector2(0.5f, 0.18f);
            score.Size = new Vector2(1.1f, 1.1f);
            m_gui.Childs.Add("Score", score);

            GraphicalUIElement shieldHealth = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
            shieldHealth.Position = new Vector2(0.5f, 0.12f);
            shieldHealth.Size = new Vector2(0.4f, 0.02f);
            m_gui.Childs.Add("Shield", shieldHealth);
        }

        public void Clear()
        {
            Manager.GUI.Elements.Remove("Player" + m_gamePad);
        }

        public void Update(float deltaTime)
        {
            m_stateMachine.Update(deltaTime);

            Vector2 shieldSize = new Vector2(0.4f, 0.02f);
            // The width grows linearly with shield health out of 100: full health gives the whole
            // 0.4, and 50 gives 0.2. The height stays 0.02. Ship must be set before the first
            // Update.
            shieldSize.X = m_ship.ShieldHealth / 100.0f * 0.4f;
            m_gui.Childs["Shield"].Size = shieldSize;
        }
    }
}
