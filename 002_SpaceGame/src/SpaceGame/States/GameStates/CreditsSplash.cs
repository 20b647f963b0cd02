/*
 * Shows a full-screen credits image that fades in and out, then hands control to
 * SplashScreenState. Enter builds a GUI root holding the image at zero alpha and starts the music,
 * Update advances the fade and polls for skip input, and Exit removes the root again. A single
 * shared instance is reused, so Enter resets every fade field on each visit.
 */
using Microsoft.Xna.Framework;
using SelsaNia.GUIs;
using static SelsaNia.Manager;
using SelsaNia.States;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.States.GameStates
{
    public class CreditsSplash : State<SpaceGame>
    {
        /// <summary>
        /// Created lazily by Instance and kept for the rest of the run.
        /// </summary>
        private static CreditsSplash sm_instance;

        private float m_textAlpha;
        private bool m_alphaUp = true;
        private bool m_started;


        public static CreditsSplash Instance()
        {
            if (sm_instance == null)
                sm_instance = new CreditsSplash();

            return sm_instance;
        }

        /// <summary>
        /// Creates a new instance of the CreditsSplash class.
        /// </summary>
        public CreditsSplash()
        { }

        /// <summary>
        /// Seconds since Enter; skip input is ignored until it passes 0.5.
        /// </summary>
        private float m_enterTimer;

        public override void Enter(SpaceGame caller)
        {
            m_enterTimer = 0;
            m_textAlpha = 0;
            m_alphaUp = true;
            m_started = false;

            Sound.GetSoundBank("Main").PlayCue("Music");

            UIElement rootElement = new UIElement();
            GUI.Elements.Add("Root", rootElement);

            GraphicalUIElement background = new GraphicalUIElement(Content.Game.Load<Texture2D>("Graphics/Credits"), new Vector2(0.0f,0.0f));
            background.Size = new Vector2(1, 1);
            background.OriginType = SelsaNia.Graphics.SpriteOriginType.TopLeft;
            background.Color = new Color(Color.White, 0f);
            rootElement.Childs.Add("Background", background);
        }

        public override void Exit(SpaceGame caller)
        {
            GUI.Elements.Remove("Root");
        }

        public override void Update(SpaceGame caller, float deltaTime)
        {
            m_enterTimer += deltaTime;
            // Alpha does not move on the first Update after Enter, because m_started only becomes
            // true at the end of that call.
            if (m_started)
            {
                // Leaving happens only on the way down: alpha rises from 0 to 2 over 4 seconds at
                // 0.5 per second, is reset to 1, then falls below 0 after about 2 more seconds.
                if (m_textAlpha < 0.0f)
                {
                    caller.StateMachine.ChangeState(SplashScreenState.Instance());
                    return;
                }
                else if (m_textAlpha >= 2.0f)
                {
                    m_alphaUp = false;
                    m_textAlpha = 1.0f;
                }
                if (m_alphaUp)
                    m_textAlpha += deltaTime * 0.5f;
                else
                    m_textAlpha -= deltaTime * 0.5f;
            }
            // Reapplied every frame, since the background's color is the only thing carrying the
            // fade.
            GUI.Elements["Root"].Childs["Background"].Color = new Color(Color.White, m_textAlpha);

            // Skipping needs the image partly visible and the 0.5 second delay both met; Enter or
            // Start on any of the four pads switches state at once.
            if (m_textAlpha > 0.2f)
            {
                if (Input.IsKeyboardButtonPressed(Keys.Enter) && m_enterTimer > 0.5f)
                {
                    caller.StateMachine.ChangeState(SplashScreenState.Instance());
                    Sound.GetCue("Main", "MenuStart").Play();
                    return;
                }
                for (int i = 0; i < 4; i++)
                {
                    if (Input.IsGamePadButtonPressed(i, Buttons.Start) && m_enterTimer > 0.5f)
                    {
                        caller.StateMachine.ChangeState(SplashScreenState.Instance());
                        Sound.GetCue("Main", "MenuStart").Play();
                        return;
                    }
                }
            }
            Sound.Update();

            GUI.Update(deltaTime);

            if (!m_started)
                m_started = !m_started;
        }

        public override void Draw(SpaceGame caller)
        {
            caller.GraphicsDevice.Clear(Color.Black);
            Graphic.Draw();
            GUI.Draw();
        }
    }
}
