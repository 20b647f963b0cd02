/*
 * Shows the splash screen: Enter builds a GUI tree under the key "Root" with a background image
 * and a "Press START" text, and Exit removes that tree again. Each Update fades the text's alpha
 * up and down between 0 and 1 at one unit per second. Once half a second has passed since Enter,
 * the Enter key or Start on any of four gamepads moves to TrialState or HelpState, depending on
 * trial mode, and plays a menu cue. Update reads the keys that Enter adds, so Enter must run
 * first.
 */
using System.Collections.Generic;

using SelsaNia;
using SelsaNia.GUIs;
using SelsaNia.States;

using SpaceGame.Objects;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace SpaceGame.States.GameStates
{
    public class SplashScreenState : State<SpaceGame>
    {
        #region Singleton Instance
        /// <summary>
        /// Created lazily and then reused, so the fade fields below keep their values across
        /// visits; Enter does not reset them.
        /// </summary>
        private static SplashScreenState sm_instance;
        public static SplashScreenState Instance()
        {
            if (sm_instance == null)
            {
                sm_instance = new SplashScreenState();
            }

            return sm_instance;
        }
        #endregion

        #region Members
        private float m_textAlpha = 1.0f;

        private bool m_alphaUp;
        /// <summary>
        /// Seconds since Enter; a start press within the first 0.5 seconds is ignored.
        /// </summary>
        private float m_enterTimer;
        #endregion

        #region Methodes
        public override void Enter(SpaceGame caller)
        {
            // Reset so the half-second delay counts from each entry.
            m_enterTimer = 0.0f;

            UIElement rootElement = new UIElement();
            // Exit removes the tree by this key, and Update looks it up by the same key.
            Manager.GUI.Elements.Add("Root", rootElement);

            GraphicalUIElement backgroundElement = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphics/SplashScreen"), new Vector2(0, 0));
            backgroundElement.Size = new Vector2(1, 1);
            backgroundElement.OriginType = SelsaNia.Graphics.SpriteOriginType.TopLeft;
            rootElement.Childs.Add("Background", backgroundElement);

            TextUIElement pressToStartText = new TextUIElement(Manager.Graphic.Font, "Press START to continue");
            pressToStartText.Position = new Vector2(0.5f, 0.15f);
            pressToStartText.Size = new Vector2(3.5f, 3.5f);
            pressToStartText.OriginType = SelsaNia.Graphics.SpriteOriginType.Middle;
            rootElement.Childs.Add("StartText", pressToStartText);
        }

        public override void Exit(SpaceGame caller)
        {
            Manager.GUI.Elements.Remove("Root");
        }

        public override void Update(SpaceGame caller, float deltaTime)
        {
            m_enterTimer += deltaTime;

            // Alpha may overshoot by one frame's deltaTime before it is clamped; for example, 0.98
            // + 0.05 gives 1.03 on one frame, then it is set to 1 and turns down.
            if (m_textAlpha <= 0.0f)
            {
                m_alphaUp = true;
                m_textAlpha = 0.0f;
            }
            else if (m_textAlpha >= 1.0f)
            {
                m_alphaUp = false;
                m_textAlpha = 1.0f;
            }
            if (m_alphaUp)
            {
                m_textAlpha += deltaTime;
            }
            else
            {
                m_textAlpha -= deltaTime;
            }

            Manager.GUI.Elements["Root"].Childs["StartText"].Color = new Color(Color.White, m_textAlpha);

            // Sets simulated trial mode, so a later start press goes to TrialState.
            if (Manager.Input.IsKeyboardButtonPressed(Keys.T))
            {
                Guide.SimulateTrialMode = true;
            }

            // check start button
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Enter) && m_enterTimer > 0.5f)
            {
                // After a state change, the method returns at once, so the sound and GUI updates
                // below are skipped for that frame.
                if (Guide.IsTrialMode)
                {
                    caller.StateMachine.ChangeState(TrialState.Instance());
                }
                else
                {
                    caller.StateMachine.ChangeState(HelpState.Instance());
                }
                Manager.Sound.GetCue("Main", "MenuStart").Play();
                return;
            }

            // Pads 0 to 3 are checked in order, and the first one with Start pressed decides.
            for (int i = 0; i < 4; i++)
            {
                if (Manager.Input.IsGamePadButtonPressed(i, Buttons.Start) && m_enterTimer > 0.5f)
                {
                    if (Guide.IsTrialMode)
                    {
                        caller.StateMachine.ChangeState(TrialState.Instance());
                    }
                    else
                    {
                        caller.StateMachine.ChangeState(HelpState.Instance());
                    }
                    Manager.Sound.GetCue("Main", "MenuStart").Play();
                    return;
                }
            }

            Manager.Sound.Update();
            Manager.GUI.Update(deltaTime);
        }

        public override void Draw(SpaceGame caller)
        {
            // Clears the screen first, then draws graphics, then the GUI on top.
            caller.GraphicsDevice.Clear(Color.Black);
            Manager.Graphic.Draw();
            Manager.GUI.Draw();
        }
        #endregion
    }
}
