/*
 * Runs the local lobby screen, where up to four gamepads sign in, toggle whether they join, and
 * pick a session type before moving on. LoadContent builds two button menus, a help panel and four
 * player panels. UpdatePlayerGUI switches each panel between its child states according to
 * controller connection and sign-in status. Update polls the keyboard and every gamepad: it moves
 * whichever menu is visible, toggles joins with X, and passes confirmations to MenuSelect.
 * MenuSelect checks the joined count against the session limits, sets up the session and changes
 * screen. The four join flags in m_joined, indexed by player index, are the state shared by
 * MenuSelect, UpdateHelpText and GetJoinedGamers.
 */
using System.Collections.Generic;
using SelsaNia.Graphics;
using SelsaNia.GUIs;
using SelsaNia.Managers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace SelsaNia.Screens.Net
{
    public class LocalLobby : Screen
    {
        /// <summary>
        /// Holds the first menu level (Local, System Link, Xbox LIVE, Back); its visibility decides
        /// which menu input and help text apply to.
        /// </summary>
        private ButtonMenuElement m_lobbyMenu;
        /// <summary>
        /// Holds the second menu level, shown only after System Link or Xbox LIVE is chosen.
        /// </summary>
        private ButtonMenuElement m_joinCreateMenu;

        /// <summary>
        /// Holds one panel per player index, 0 to 3, added in index order so UpdatePlayerGUI can
        /// reach player i's panel by index.
        /// </summary>
        private List<GraphicalUIElement> m_playerGUI = new List<GraphicalUIElement>();
        /// <summary>
        /// Controller textures are stored in player-index order, so entry i labels player i's
        /// signed-in panel.
        /// </summary>
        private List<Texture2D> m_controllerTextures = new List<Texture2D>();

        /// <summary>
        /// Holds one join flag per player index, toggled with the X button and cleared when that
        /// pad loses its controller or profile.
        /// </summary>
        private List<bool> m_joined = new List<bool>();
        /// <summary>
        /// Counts seconds since the periodic panel refresh in Update last ran, or since a join
        /// toggle reset it.
        /// </summary>
        private float m_updateTimer = 0.0f;

        public override void LoadContent()
        {
            //Load the different controller textures
            m_controllerTextures.Add(Manager.Content.Game.Load<Texture2D>("Graphics/GUI/Controller0"));
            // These textures must load before the player panels below, which index into this list.
            m_controllerTextures.Add(Manager.Content.Game.Load<Texture2D>("Graphics/GUI/Controller1"));
            m_controllerTextures.Add(Manager.Content.Game.Load<Texture2D>("Graphics/GUI/Controller2"));
            m_controllerTextures.Add(Manager.Content.Game.Load<Texture2D>("Graphics/GUI/Controller3"));

            //Assume the players have not joined yet.
            m_joined.Add(false);
            // All four flags must exist before UpdatePlayerGUI or MenuSelect index into the list.
            m_joined.Add(false);
            m_joined.Add(false);
            m_joined.Add(false);

            #region Create the two default menus
            // The ids LOCAL, LINK, LIVE and BACK are the strings that MenuSelect and
            // UpdateHelpText switch on.
            m_lobbyMenu = new ButtonMenuElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"), new Vector2(0.21f,0.135f), new Vector2(0.2f,0.05f));
            m_lobbyMenu.AddMenu("Local", "LOCAL");
            m_lobbyMenu.AddMenu("System Link", "LINK");
            m_lobbyMenu.AddMenu("Xbox LIVE", "LIVE");
            m_lobbyMenu.AddSeperator();
            m_lobbyMenu.AddMenu("Back", "BACK");
            GUIRoot.Childs.Add("LobbyMenu",m_lobbyMenu);

            // Starts hidden; Activate and this menu's own BACK entry switch input back to the
            // lobby menu.
            m_joinCreateMenu = new ButtonMenuElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"), new Vector2(0.4f, 0.135f), new Vector2(0.15f, 0.05f));
            m_joinCreateMenu.Visible = false;
            m_joinCreateMenu.AddMenu("Create", "CREATE");
            m_joinCreateMenu.AddMenu("Quick join", "QUICKJOIN");
            m_joinCreateMenu.AddMenu("Join", "JOIN");
            m_joinCreateMenu.AddSeperator();
            m_joinCreateMenu.AddMenu("Back", "BACK");
            GUIRoot.Childs.Add("JoinCreateMenu", m_joinCreateMenu);
            #endregion
            #region Help text back standard
            // UpdateHelpText rewrites the label through the keys "HelpTextBack" and "Text", so
            // those keys must stay in step with these Add calls.
            GraphicalUIElement helpText = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
            helpText.OriginType = SpriteOriginType.TopLeft;
            helpText.Position = new Vector2(0.1f,0.5f);
            helpText.Size = new Vector2(0.39f,0.39f);
            this.GUIRoot.Childs.Add("HelpTextBack", helpText);

            TextUIElement helpTextText = new TextUIElement(Manager.Graphic.Font, "Lobby");
            helpTextText.OriginType = SpriteOriginType.TopLeft;
            helpTextText.Position = new Vector2(0.01f,0.008f);
            helpTextText.Color = Color.Black;
            helpText.Childs.Add("Text", helpTextText);
            #endregion
            #region Player GUI
            // Each panel gets three children, "NoController", "NoProfile" and "SignedIn", all
            // hidden here; UpdatePlayerGUI shows exactly one of them per player.
            for (int i = 0; i < 4; i++)
            {
                GraphicalUIElement playerGUI = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
                playerGUI.OriginType = SpriteOriginType.TopRight;
                // Panels step down by 0.2 per player (0.1, 0.3, 0.5, 0.7) and are 0.19 high, which
                // leaves a small gap between them.
                playerGUI.Position = new Vector2(0.9f,0.1f+i*0.2f);
                playerGUI.Size = new Vector2(0.4f, 0.19f);
                GUIRoot.Childs.Add("Player" + i.ToString(), playerGUI);
                m_playerGUI.Add(playerGUI);

                UIElement noController = new UIElement();
                noController.Visible = false;
                noController.Position = new Vector2(-0.2f, 0.095f);
                playerGUI.Childs.Add("NoController", noController);

                TextUIElement ncText = new TextUIElement(Manager.Graphic.Font, "No Controller");
                ncText.OriginType = SpriteOriginType.Middle;
                ncText.Color = Color.Black;
                noController.Childs.Add("Text", ncText);

                UIElement noProfile = new UIElement();
                noProfile.Visible = false;
                noProfile.Position = new Vector2(-0.2f, 0.095f);
                playerGUI.Childs.Add("NoProfile", noProfile);

                TextUIElement npText = new TextUIElement(Manager.Graphic.Font, "No profile");
                npText.OriginType = SpriteOriginType.TopRight;
                npText.Position = new Vector2(0.18f,-0.08f);
                npText.Color = Color.Black;
                noProfile.Childs.Add("Text", npText);

                // The no-profile state always shows the first controller texture, while the
                // signed-in state below uses the player's own texture.
                GraphicalUIElement npCont = new GraphicalUIElement(m_controllerTextures[0]);
                npCont.Position = new Vector2(-0.15f,-0.02f);
                npCont.Size = new Vector2(0.05f, 0.0f);
                noProfile.Childs.Add("Controller", npCont);

                TextUIElement npHelpText = new TextUIElement(Manager.Graphic.Font, "X = Sign in");
                npHelpText.OriginType = SpriteOriginType.Left;
                npHelpText.Position = new Vector2(-0.18f,0.06f);
                npHelpText.Color = Color.Black;
                noProfile.Childs.Add("Help", npHelpText);

                UIElement signIn = new UIElement();
                signIn.Visible = false;
                signIn.Position = new Vector2(-0.2f, 0.095f);
                playerGUI.Childs.Add("SignedIn", signIn);

                // This placeholder is replaced by the gamer's tag in UpdatePlayerGUI.
                TextUIElement gamerText = new TextUIElement(Manager.Graphic.Font, "Profile name");
                gamerText.OriginType = SpriteOriginType.TopRight;
                gamerText.Position = new Vector2(0.18f,-0.08f);
                gamerText.Color = Color.Black;
                signIn.Childs.Add("GamerTag", gamerText);

                GraphicalUIElement inCont = new GraphicalUIElement(m_controllerTextures[i]);
                inCont.Position = new Vector2(-0.15f,-0.02f);
                inCont.Size = new Vector2(0.05f, 0.0f);
                signIn.Childs.Add("Controller", inCont);

                TextUIElement inText = new TextUIElement(Manager.Graphic.Font, "X = Join/Leave");
                inText.OriginType = SpriteOriginType.Left;
                inText.Position = new Vector2(-0.18f,0.06f);
                inText.Color = Color.Black;
                signIn.Childs.Add("Help", inText);
            }
            #endregion
        }
        /// <summary>
        /// The base call puts this screen's GUI root in place; the panels are then refreshed, and
        /// the screen always reopens on the lobby menu.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            UpdatePlayerGUI();

            m_lobbyMenu.Visible = true;
            m_joinCreateMenu.Visible = false;

            
        }
        public override void Update(float deltaTime)
        {
            // Controllers can be plugged in, unplugged or signed in at any time, so the panels are
            // rebuilt about once a second; time beyond the second is dropped when the timer
            // resets.
            m_updateTimer += deltaTime;
            //After one second, also update the player GUI because the player can connect and disconnect the controller.
            if (m_updateTimer > 1.0f)
            {
                UpdatePlayerGUI();
                m_updateTimer = 0.0f;
            }

            #region Keyboard controls

            // The arrow keys move whichever menu is visible, and the help text follows the new
            // selection.
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Up))
            {
                if (m_lobbyMenu.Visible)
                {
                    m_lobbyMenu.MenuNext();
                }
                else
                {
                    m_joinCreateMenu.MenuNext();
                }
                UpdateHelpText();
            }
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Down))
            {
                if (m_lobbyMenu.Visible)
                {
                    m_lobbyMenu.MenuPrevious();
                }
                else
                {
                    m_joinCreateMenu.MenuPrevious();
                }
                UpdateHelpText();
            }

            if (Manager.Input.IsKeyboardButtonPressed(Keys.Enter))
            {
                MenuSelect();
            }
            #endregion
            // All four gamepads are polled every frame and drive one shared menu, so presses on
            // two pads in the same frame move the selection twice.
            for (int i = 0; i < 4; i++)
            {
                //Check if the player has a profile.
                SignedInGamer g = null;
                // Finds the signed-in gamer bound to this pad; UpdatePlayerGUI and GetJoinedGamers
                // use the same lookup.
                foreach (SignedInGamer sg in Gamer.SignedInGamers)
                {
                    if (sg.PlayerIndex == (PlayerIndex)i)
                    {
                        g = sg;
                        break;
                    }
                }
                if (g == null)
                {
                    if (Manager.Input.IsGamePadButtonPressed(i, Buttons.X))
                    {
                        // Opens the system sign-in guide with four panes, with online-only
                        // profiles not required.
                        Guide.ShowSignIn(4, false);
                    }
                }
                else
                {
                    //The player has a gamer profile, allow voting
                    if (Manager.Input.IsGamePadButtonPressed(i, Buttons.X))
                    {
                        // The panel is refreshed at once and the timer restarted, so the periodic
                        // refresh does not land right after the toggle.
                        m_joined[i] = !m_joined[i];
                        UpdatePlayerGUI();
                        m_updateTimer = 0.0f;
                    }
                }
                #region Controller controls
                if (Manager.Input.IsGamePadButtonPressed(i, Buttons.DPadUp) || Manager.Input.IsGamePadButtonPressed(i, Buttons.LeftThumbstickUp))
                {
                    if (m_lobbyMenu.Visible)
                    {
                        m_lobbyMenu.MenuNext();
                    }
                    else
                    {
                        m_joinCreateMenu.MenuNext();
                    }
                    UpdateHelpText();
                }
                if (Manager.Input.IsGamePadButtonPressed(i, Buttons.DPadDown) || Manager.Input.IsGamePadButtonPressed(i, Buttons.LeftThumbstickDown))
                {
                    if (m_lobbyMenu.Visible)
                    {
                        m_lobbyMenu.MenuPrevious();
                    }
                    else
                    {
                        m_joinCreateMenu.MenuPrevious();
                    }
                    UpdateHelpText();
                }
                // A on any pad confirms the selection, the same as Enter on the keyboard.
                if (Manager.Input.IsGamePadButtonPressed(i, Buttons.A))
                {
                    MenuSelect();
                }
                #endregion
            }

            //Update the logic.
            base.Update(deltaTime);
        }
        /**
         * One of the controllers/keyboard pressed enter for a menu selection.
         */
        private void MenuSelect()
        {
            #region Count the joined players
            // The number of joined players is counted from the flags, not from signed-in gamers;
            // UpdateHelpText repeats this count.
            int count = 0;
            foreach (bool b in m_joined)
            {
                if (b)
                {
                    count++;
                }
            }
            #endregion
            // A networked game allows one fewer local player when the total cap leaves no room
            // beyond local players: with MaxPlayers 4 and MaxLocalPlayers 4 the limit is 3, while
            // with MaxPlayers 8 it stays 4.
            int maxLimit = Manager.Session.MaxLocalPlayers;
            if (Manager.Session.MaxPlayers - Manager.Session.MaxLocalPlayers <= 0)
            {
                maxLimit--;
            }
            if (m_lobbyMenu.Visible)
            {
                switch (m_lobbyMenu.GetSelectedId())
                {
                    case "LOCAL":
                        {
                            // A local game is checked against MaxLocalPlayers directly, not
                            // against the reduced network limit.
                            if (count == 0)
                            {
                                Manager.Screen.PopUp("Need more players to join", 2.0f);
                            }
                            else if (count > Manager.Session.MaxLocalPlayers)
                            {
                                Manager.Screen.PopUp("Too many players have joined", 2.0f);
                            }
                            else
                            {
                                // The type is set before Create, so the session is built as a
                                // local one.
                                Manager.Session.Type = NetworkSessionType.Local;

                                Manager.Session.Create(GetJoinedGamers());
                                Manager.Screen.Change("GameLobby");
                            }
                        }
                        break;
                    case "LINK":
                        {
                            // System Link and Xbox LIVE only record the session type and open the
                            // second menu at its first item; the session is created later through
                            // CREATE or JOIN.
                            Manager.Session.Type = NetworkSessionType.SystemLink;

                            m_joinCreateMenu.MenuFirst();
                            m_lobbyMenu.Visible = false;
                            m_joinCreateMenu.Visible = true;
                        }
                        break;
                    case "LIVE":
                        {
                            Manager.Session.Type = NetworkSessionType.PlayerMatch;

                            m_joinCreateMenu.MenuFirst();
                            m_lobbyMenu.Visible = false;
                            m_joinCreateMenu.Visible = true;
                        }
                        break;
                    case "BACK":
                        Manager.Screen.Change("MainMenu");
                        break;
                }
            }
            else
            {
                switch (m_joinCreateMenu.GetSelectedId())
                {
                    case "CREATE":
                        {
                            if (count == 0)
                            {
                                Manager.Screen.PopUp("Need more players to join", 2.0f);
                            }
                            else if (count > maxLimit)
                            {
                                Manager.Screen.PopUp("Too many players have joined", 2.0f);
                            }
                            else
                            {
                                // Creates the session with whichever type was recorded when LINK
                                // or LIVE was chosen.
                                Manager.Session.Create(GetJoinedGamers());
                                Manager.Screen.Change("GameLobby");
                            }
                        }
                        break;
                    case "JOIN":
                        {
                            if (count == 0)
                            {
                                Manager.Screen.PopUp("Need more players to join", 2.0f);
                            }
                            else if (count > maxLimit)
                            {
                                Manager.Screen.PopUp("Too many players have joined", 2.0f);
                            }
                            else
                            {
                                // Change returns the new screen, which is cast to JoinLobby so the
                                // joined gamers can be handed to it.
                                JoinLobby joinLobby = (JoinLobby)Manager.Screen.Change("JoinLobby");
                                joinLobby.JoinedGamers = GetJoinedGamers();
                            }
                        }
                        break;
                    case "QUICKJOIN":
                        // Quick join only checks the player count here; a valid count leads to no
                        // further action.
                        if (count == 0)
                        {
                            Manager.Screen.PopUp("Need more players to join", 2.0f);
                        }
                        else if (count > maxLimit)
                        {
                            Manager.Screen.PopUp("Too many players have joined", 2.0f);
                        }
                        break;
                    case "BACK":
                        // Returns to the first menu level; the recorded session type is left as it
                        // was.
                        m_lobbyMenu.Visible = true;
                        m_joinCreateMenu.Visible = false;
                        break;
                }
            }

            // The help text is refreshed after every selection, because the visible menu or the
            // chosen option may have changed.
            UpdateHelpText();
        }
        /**
         * Updates the data of the player UI elements.
         */
        private void UpdatePlayerGUI()
        {
            for (int i = 0; i < 4; i++)
            {
                // The connection state comes from the input manager's latest gamepad states.
                if (Manager.Input.NewGamePadStates[i].IsConnected)
                {
                    //Check if the player has a gamer profile
                    SignedInGamer g = null;
                    foreach (SignedInGamer sg in Gamer.SignedInGamers)
                    {
                        if (sg.PlayerIndex == (PlayerIndex)i)
                        {
                            g = sg;
                            break;
                        }
                    }
                    // A signed-in player gets the signed-in panel showing their gamertag; their
                    // join flag is left unchanged.
                    if (g != null)
                    {
                        m_playerGUI[i].Childs["NoController"].Visible = false;
                        m_playerGUI[i].Childs["NoProfile"].Visible = false;
                        m_playerGUI[i].Childs["SignedIn"].Visible = true;
                        m_playerGUI[i].Childs["SignedIn"].Childs["GamerTag"].Text = g.Gamertag;
                    }
                    else
                    {
                        m_playerGUI[i].Childs["NoController"].Visible = false;
                        m_playerGUI[i].Childs["NoProfile"].Visible = true;
                        m_playerGUI[i].Childs["SignedIn"].Visible = false;
                        // Without a profile a player cannot stay joined, so signing out drops them
                        // at the next refresh.
                        m_joined[i] = false;
                    }
                }
                else
                {
                    m_playerGUI[i].Childs["NoController"].Visible = true;
                    m_playerGUI[i].Childs["NoProfile"].Visible = false;
                    m_playerGUI[i].Childs["SignedIn"].Visible = false;
                    // Unplugging a controller also clears its join flag.
                    m_joined[i] = false;
                }
                // The panel's tint shows join state: light green when joined, tomato otherwise.
                if (m_joined[i])
                {
                    m_playerGUI[i].Color = Color.LightGreen;
                }
                else
                {
                    m_playerGUI[i].Color = Color.Tomato;
                }
            }

            // The joined count may have changed, so the help text is rebuilt too.
            UpdateHelpText();
        }
        /**
         * Updates the text in the helper box based on what menu is selected.
         */
        private void UpdateHelpText()
        {
            // Text is built only while the lobby menu is visible; when the second menu is showing,
            // the panel is set to an empty string.
            string helpText = "";
            #region Count the joined players
            int count = 0;
            foreach (bool b in m_joined)
            {
                if (b)
                {
                    count++;
                }
            }
            #endregion
            // The same reduced limit as in MenuSelect is computed here, so the displayed maximum
            // matches the one that is enforced.
            int maxLimit = Manager.Session.MaxLocalPlayers;
            if (Manager.Session.MaxPlayers - Manager.Session.MaxLocalPlayers <= 0)
            {
                maxLimit--;
            }
            if (m_lobbyMenu.Visible)
            {
                switch (m_lobbyMenu.GetSelectedId())
                {
                    case "LOCAL":
                        helpText = "Local\n";
                        helpText += "Play a local game.\n";
                        // Local shows the full MaxLocalPlayers, while System Link and Xbox LIVE
                        // show the reduced limit.
                        helpText += "Maximum local players: " + Manager.Session.MaxLocalPlayers + "\n";
                        break;
                    case "LINK":
                        helpText = "System link\n";
                        helpText += "Play over your local area network.\n";
                        helpText += "Maximum local players: " + maxLimit + "\n";
                        break;
                    case "LIVE":
                        helpText = "Xbox LIVE\n";
                        helpText += "Play an internet match over LIVE.\n";
                        helpText += "Maximum local players: " + maxLimit + "\n";
                        break;
                    case "BACK":
                        helpText = "Return to main menu";
                        break;
                }
                helpText += "\n\n";
                // The joined count is left off for BACK, where it has no meaning.
                if (m_lobbyMenu.GetSelectedId() != "BACK")
                {
                    helpText += "Players joined: " + count + "\n";
                }
            }

            this.GUIRoot.Childs["HelpTextBack"].Childs["Text"].Text = helpText;
        }
        /**
         * Returns a collection of signed in gamer after the voting has been done
         */
        private List<SignedInGamer> GetJoinedGamers()
        {
            // The list is built in player-index order and holds only players who are both signed
            // in and flagged as joined.
            List<SignedInGamer> players = new List<SignedInGamer>();
            for (int i = 0; i < 4; i++)
            {
                SignedInGamer g = null;
                foreach (SignedInGamer sg in Gamer.SignedInGamers)
                {
                    if (sg.PlayerIndex == (PlayerIndex)i)
                    {
                        g = sg;
                        break;
                    }
                }
                if (g != null)
                {
                    if (m_joined[i])
                    {
                        players.Add(g);
                    }
                }
            }
            return players;
        }
    }
}
