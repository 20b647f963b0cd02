/*
 * Sets up an XNA game with a 1280x720 back buffer, initializes the shared Manager, registers six
 * named screens and opens on LocalLobby. Each frame, Manager is updated first, then the screen
 * update runs between the input StartUpdate and EndUpdate calls, and Draw forwards to the screen
 * manager. MainMenu shows one text line and changes to LocalLobby when Enter or pad 0's A is
 * pressed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using SelsaNia.Graphics;
using SelsaNia.GUIs;
using SelsaNia.Screens;
using SelsaNia.Screens.Net;

namespace SelsaNia.Example
{
    /// <summary>
    /// The smallest main menu: LocalLobby's Back comes here, Enter or A goes back to the lobby.
    /// </summary>
    public class MainMenu : Screen
    {
        public override void LoadContent()
        {
            TextUIElement text = new TextUIElement(Manager.Graphic.Font, "Main menu - Enter / A: network lobby");
            text.OriginType = SpriteOriginType.Middle;
            // Both coordinates are 0.5, and with the Middle origin the text's centre sits at that
            // point.
            text.Position = new Vector2(0.5f);
            GUIRoot.Childs.Add("Text", text);
        }

        public override void Update(float deltaTime)
        {
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Enter) || Manager.Input.IsGamePadButtonPressed(0, Buttons.A))
            {
                // The name must match the key registered in ExampleGame.Initialize, or the change
                // finds no screen.
                Manager.Screen.Change("LocalLobby");
            }
            base.Update(deltaTime);
        }
    }

    /// <summary>
    /// Hosts SelsaNia's network screens: the host game's part and no more.
    /// </summary>
    public class ExampleGame : Game
    {
        private GraphicsDeviceManager m_graphics;

        public ExampleGame()
        {
            m_graphics = new GraphicsDeviceManager(this);
            m_graphics.PreferredBackBufferWidth = 1280;
            m_graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            base.Initialize();
            Manager.Initialize(this);
            Manager.Screen.Add("MainMenu", new MainMenu());
            Manager.Screen.Add("LocalLobby", new LocalLobby());
            Manager.Screen.Add("JoinLobby", new JoinLobby());
            Manager.Screen.Add("GameLobby", new GameLobby());
            Manager.Screen.Add("Load", new Load());
            Manager.Screen.Add("InGame", new InGame());
            // LocalLobby is shown first, so MainMenu is reached only through a Change to its name.
            Manager.Screen.Change("LocalLobby");
        }

        protected override void Update(GameTime gameTime)
        {
            Manager.Update(gameTime);
            Manager.Input.StartUpdate();
            Manager.Screen.Update();
            Manager.Input.EndUpdate();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            Manager.Screen.Draw();
            base.Draw(gameTime);
        }

        public static void Main()
        {
            // The using block disposes the game once Run returns.
            using (ExampleGame game = new ExampleGame())
            {
                game.Run();
            }
        }
    }
}
