/*
 * Runs the game loop. The constructor asks for a 1280x720 windowed back buffer with vsync and a
 * variable time step. Initialize sets up the shared Manager and moves the state machine into the
 * loading state. Each frame, Update brackets all state and component updates between the input
 * manager's StartUpdate and EndUpdate calls, and Escape exits the game before any state runs. Draw
 * hands rendering to whatever state is current.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SelsaNia;
using SelsaNia.States;

using SpaceGame.States.GameStates;

namespace SpaceGame
{
    public class SpaceGame : Game
    {
        private GraphicsDeviceManager m_graphics;
        /// <summary>
        /// Shared by all game states; they reach it through the StateMachine property to switch
        /// from one to another.
        /// </summary>
        private StateMachine<SpaceGame> m_stateMachine;
        private GameTime m_gameTime;

        #region Properties
        public StateMachine<SpaceGame> StateMachine
        {
            get { return m_stateMachine; }
        }

        public GameTime GameTime
        {
            get { return m_gameTime; }
        }
        #endregion

        public SpaceGame()
            : base()
        {
            m_graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            m_stateMachine = new StateMachine<SpaceGame>(this);

            m_graphics.SynchronizeWithVerticalRetrace = true;
            m_graphics.PreferredBackBufferWidth = 1280;
            m_graphics.PreferredBackBufferHeight = 720;
            m_graphics.IsFullScreen = false;
            // With the fixed time step off, Update runs once per frame, so the seconds passed to
            // states change with the frame rate.
            IsFixedTimeStep = false;

            Components.Add(new GamerServicesComponent(this));
        }

        protected override void Initialize()
        {
            Manager.Initialize(this);
            // Runs after Manager.Initialize, so the loading state already has the manager in place
            // when it is entered.
            m_stateMachine.ChangeState(LoadGameState.Instance());
            base.Initialize();
        }

        protected override void LoadContent()
        {
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            Manager.Input.StartUpdate();
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Escape))
                Exit();

            // Stored before the state update, so states read this frame's GameTime through the
            // property.
            m_gameTime = gameTime;
            // States take elapsed time as float seconds; at 60 frames per second this is about
            // 0.0167.
            m_stateMachine.Update(Convert.ToSingle(gameTime.ElapsedGameTime.TotalSeconds));

            base.Update(gameTime);
            // Called last, after every user of input this frame has run, so all of them see the
            // same pressed and released results.
            Manager.Input.EndUpdate();
        }

        protected override void Draw(GameTime gameTime)
        {
            m_stateMachine.Draw();
            base.Draw(gameTime);
        }
    }
}
