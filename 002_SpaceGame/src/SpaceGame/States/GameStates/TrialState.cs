/*
 * A singleton state that shows the trial picture full screen. After a half-second delay, Enter or
 * Start on any of four gamepads moves on to HelpState and plays the menu-start sound. Its GUI
 * lives under the "Root" key, added in Enter and removed in Exit.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SelsaNia;
using SelsaNia.Graphics;
using SelsaNia.Objects;
using SelsaNia.Scenes;
using SelsaNia.States;
using SelsaNia.GUIs;

namespace SpaceGame.States.GameStates
{
    public class TrialState : State<SpaceGame>
    {
        private static TrialState sm_instance = null;       // Instance of the class
        private float m_enterTimer;

        /// <summary>
        /// Creates the single instance on the first call and returns the same one afterwards.
        /// </summary>
        public static TrialState Instance()
        {
            if (sm_instance == null)
            {
                sm_instance = new TrialState();
            }
            return sm_instance;              // Return a reference to the instance
        }

        public override void Enter(SpaceGame caller)
        {
            // Reset on each entry, so input in the first half second after the state appears is
            // ignored.
            m_enterTimer = 0.0f;

            UIElement root = new UIElement();
            Manager.GUI.Elements.Add("Root", root);

            GraphicalUIElement background = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphics/Trial"), new Vector2(0.0f, 0.0f));
            background.Size = new Vector2(1.0f);
            background.OriginType = SpriteOriginType.TopLeft;
            root.Childs.Add("Background", background);
        }

        public override void Exit(SpaceGame caller)
        {
            Manager.GUI.Elements.Remove("Root");
        }

        public override void Update(SpaceGame caller, float deltaTime)
        {
            m_enterTimer += deltaTime;

            if (Manager.Input.IsKeyboardButtonPressed(Keys.Enter) && m_enterTimer > 0.5f)
            {
                // Leads to HelpState, which in turn leads to PlayerJoinState.
                caller.StateMachine.ChangeState(HelpState.Instance());
                Manager.Sound.GetCue("Main", "MenuStart").Play();
                // Returning here leaves the sound and GUI update to the next state.
                return;
            }
            // Gamepad indices 0 to 3 are checked in turn; the first with Start pressed wins.
            for (int i = 0; i < 4; i++)
            {
                if (Manager.Input.IsGamePadButtonPressed(i, Buttons.Start) && m_enterTimer > 0.5f)
                {
                    caller.StateMachine.ChangeState(HelpState.Instance());
                    Manager.Sound.GetCue("Main", "MenuStart").Play();
                    return;
                }
            }

            // Sound and GUI are updated only while the state stays active.
            Manager.Sound.Update();
            Manager.GUI.Update(deltaTime);
        }

        public override void Draw(SpaceGame caller)
        {
            caller.GraphicsDevice.Clear(Color.Black);
            Manager.Graphic.Draw();
            Manager.GUI.Draw();
        }
    }
}
