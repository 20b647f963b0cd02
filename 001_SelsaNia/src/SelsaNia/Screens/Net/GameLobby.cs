/*
 * Network lobby screen that shows up to sixteen session gamers as coloured rows and lets local
 * gamepads move through a menu, toggle ready and ask for a new colour. LoadContent builds the
 * palette, textures, menu and rows, and it must run before Activate uses them. Activate checks the
 * session, hooks four session events and builds a host or client menu, and Deactivate unhooks
 * them. The shared state is m_players: GamerJoined adds to it, GamerLeft removes from it,
 * UpdatePlayerGUI copies it onto the rows, and GameStarted passes it to the Load screen.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;

using SelsaNia.Graphics;
using SelsaNia.Objects;
using SelsaNia.Objects.Network;
using SelsaNia.GUIs;

namespace SelsaNia.Screens.Net
{
    /// <summary>
    /// Derived lobbies can override CreatePlayers, Leave and GotPacket and can reach the player
    /// list through Players.
    /// </summary>
    public class GameLobby : Screen
    {
        /// <summary>
        /// Gives derived lobbies the same list that the rows display.
        /// </summary>
        protected List<Player> Players
        {
            get { return m_players; }
        }

        private ButtonMenuElement m_mainMenu;
        /// <summary>
        /// Counts seconds since the last periodic row refresh and goes back to zero once it passes
        /// one second.
        /// </summary>
        private float m_updateTimer;

        /// <summary>
        /// Players in join order, and the player at index i is drawn in row m_playerGUI[i].
        /// </summary>
        private List<Player> m_players = new List<Player>();
        /// <summary>
        /// Holds the sixteen rows built in LoadContent; rows past the player count are hidden.
        /// </summary>
        private List<GraphicalUIElement> m_playerGUI = new List<GraphicalUIElement>();

        /// <summary>
        /// Indexed by a local player's GamePad number, so it covers pads 0 to 3.
        /// </summary>
        private List<Texture2D> m_controllerTextures = new List<Texture2D>();
        /// <summary>
        /// Index 0 is the checked (ready) image and index 1 is the unchecked one.
        /// </summary>
        private List<Texture2D> m_readyTextures = new List<Texture2D>();
        /// <summary>
        /// Index 0 is idle, 1 is talking and 2 is muted; UpdatePlayerGUI picks between the first
        /// two.
        /// </summary>
        private List<Texture2D> m_speakerTextures = new List<Texture2D>();
        /// <summary>
        /// GetAvailableColor scans this list in order, so the order decides which colour a new
        /// player gets first.
        /// </summary>
        private List<Color> m_colors = new List<Color>();

        /// <summary>
        /// Runs once to fill the lists and build the widgets that Activate, Update and
        /// UpdatePlayerGUI index into.
        /// </summary>
        public override void LoadContent()
        {
            m_colors.Add(Color.Yellow);
            m_colors.Add(Color.Green);
            m_colors.Add(Color.Honeydew);
            m_colors.Add(Color.Red);
            m_colors.Add(Color.Blue);
            m_colors.Add(Color.Pink);
            m_colors.Add(Color.White);
            m_colors.Add(Color.Beige);
            m_colors.Add(Color.BurlyWood);
            m_colors.Add(Color.CornflowerBlue);
            m_colors.Add(Color.PeachPuff);

            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller0"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller1"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller2"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller3"));

            m_readyTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Checked"));
            m_readyTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Unchecked"));

            m_speakerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Speaker"));
            m_speakerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/SpeakerActive"));
            m_speakerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/SpeakerMute"));

            m_mainMenu = new ButtonMenuElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"), new Vector2(0.21f, 0.135f), new Vector2(0.2f, 0.05f));
            GUIRoot.Childs.Add("MainMenu", m_mainMenu);

            GraphicalUIElement playerGUIBackground = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
            playerGUIBackground.Position = new Vector2(0.55f, 0.1f);
            playerGUIBackground.Size = new Vector2(0.35f, 0.8f);
            playerGUIBackground.Color = Color.Gray;
            playerGUIBackground.OriginType = SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("PlayerListBackground", playerGUIBackground);

            // UpdatePlayerGUI assumes there are no more players than these sixteen rows.
            for (int i = 0; i < 16; i++)
            {
                GraphicalUIElement guiChild = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
                // Rows are 0.046 tall with a 0.005 gap, so row i starts at 0.051 * i; for example,
                // row 3 starts at 0.153.
                guiChild.Position = new Vector2(0, 0.005f * i + (0.046f * i));
                guiChild.Size = new Vector2(0.35f, 0.046f);
                guiChild.OriginType = SpriteOriginType.TopLeft;
                guiChild.Visible = false;


                // The child keys Controller, Speaker, GamerTag and Ready added below must match
                // the names UpdatePlayerGUI looks up.
                playerGUIBackground.Childs.Add("Player" + i.ToString(), guiChild);
                m_playerGUI.Add(guiChild);

                GraphicalUIElement guiControllerChild = new GraphicalUIElement(m_controllerTextures[0]);
                guiControllerChild.OriginType = SpriteOriginType.Left;
                // A y of 0.023 is half the row height, so with a Left origin the icon is centred
                // vertically in its row.
                guiControllerChild.Position = new Vector2(0.01f, 0.023f);
                guiControllerChild.Size = new Vector2(0, 0.04f);
                guiChild.Childs.Add("Controller", guiControllerChild);

                GraphicalUIElement guiSpeakerChild = new GraphicalUIElement(m_speakerTextures[0]);
                guiSpeakerChild.OriginType = SpriteOriginType.Left;
                guiSpeakerChild.Position = new Vector2(0.04f, 0.023f);
                guiSpeakerChild.Size = new Vector2(0, 0.04f);
                guiChild.Childs.Add("Speaker", guiSpeakerChild);

                // The text GamerTag is only a placeholder until UpdatePlayerGUI writes the
                // player's name.
                TextUIElement guiTagChild = new TextUIElement(Manager.Graphic.Font, "GamerTag");
                guiTagChild.OriginType = SpriteOriginType.Left;
                guiTagChild.Position = new Vector2(0.07f, 0.023f);
                guiTagChild.Size = new Vector2(1, 1);
                guiTagChild.Color = Color.Black;
                guiChild.Childs.Add("GamerTag", guiTagChild);

                GraphicalUIElement guiReadyChild = new GraphicalUIElement(m_readyTextures[0]);
                guiReadyChild.OriginType = SpriteOriginType.Right;
                // A Right origin at x 0.34 puts the icon's right edge just inside the 0.35-wide
                // row.
                guiReadyChild.Position = new Vector2(0.34f, 0.023f);
                guiReadyChild.Size = new Vector2(0, 0.04f);
                guiChild.Childs.Add("Ready", guiReadyChild);
            }
        }

        /// <summary>
        /// If no session is active, it disconnects and goes back to LocalLobby before hooking any
        /// event.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            if (!Manager.Session.HasActiveSession)
            {
                Manager.Session.Disconnect();
                Manager.Screen.PopUp("Session was not started correctly", 3.0f);
                Manager.Screen.Change("LocalLobby");
                return;
            }

            // Listen to gamer events
            Manager.Session.NetworkSession.GameStarted += GameStarted;
            Manager.Session.NetworkSession.GamerJoined += GamerJoined;
            Manager.Session.NetworkSession.GamerLeft += GamerLeft;
            Manager.Session.NetworkSession.SessionEnded += SessionEnded;

            // The menu is rebuilt on every activation, so clearing it first keeps items from an
            // earlier visit from piling up.
            m_mainMenu.Clear();

            // Only the host gets the START and KICK items.
            if (Manager.Session.NetworkSession.IsHost)
            {
                m_mainMenu.AddMenu("Start the game", "START");
                m_mainMenu.AddMenu("Kick player", "KICK");
                m_mainMenu.AddMenu("Invite friends", "INVITE");
                m_mainMenu.AddSeperator();
                m_mainMenu.AddMenu("Leave", "LEAVE");
            }
            else
            {
                m_mainMenu.AddMenu("Invite friends", "INVITE");
                m_mainMenu.AddSeperator();
                m_mainMenu.AddMenu("Leave", "LEAVE");
            }


            // Player objects are created by GamerJoined, raised for every gamer of the new session
            m_players.Clear();

            // Update player list
            UpdatePlayerGUI();
        }

        /// <summary>
        /// Unhooks the four handlers only while a session is still active.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            // Remove the event listeners
            if (Manager.Session.HasActiveSession)
            {
                Manager.Session.NetworkSession.GameStarted -= GameStarted;
                Manager.Session.NetworkSession.GamerJoined -= GamerJoined;
                Manager.Session.NetworkSession.GamerLeft -= GamerLeft;
                Manager.Session.NetworkSession.SessionEnded -= SessionEnded;
            }
        }

        /// <summary>
        /// Each frame it pumps the session, leaves if the session is lost, refreshes the rows once
        /// a second, handles every local pad, and then drains incoming packets.
        /// </summary>
        public override void Update(float deltaTime)
        {
            // Update the network session
            Manager.Session.Update();

            // Invalid session was disconnected
            if (!Manager.Session.HasActiveSession)
            {
                Manager.Session.Disconnect();
                Manager.Screen.Change("LocalLobby");
                Manager.Screen.PopUp("Disconnected from session", 3.0f);
                return;
            }

            // Update the player gui
            m_updateTimer += deltaTime;
            // Speaker state is polled and not pushed, so rows are redrawn about once a second;
            // with 16 ms frames that happens after 63 frames (1.008 s).
            if (m_updateTimer > 1.0f)
            {
                UpdatePlayerGUI();
                m_updateTimer = 0.0f;
            }

            // Update the main menu logic
            int localGamerControllerID;
            // Every local gamer's pad drives the same shared menu.
            foreach (LocalNetworkGamer localGamer in Manager.Session.NetworkSession.LocalGamers)
            {
                // The cast turns PlayerIndex One through Four into 0 through 3 for the input
                // queries.
                localGamerControllerID = (int)localGamer.SignedInGamer.PlayerIndex;

                // Move to next menu item
                if (Manager.Input.IsGamePadButtonPressed(localGamerControllerID, Buttons.DPadUp) || Manager.Input.IsGamePadButtonPressed(localGamerControllerID, Buttons.LeftThumbstickUp))
                {
                    m_mainMenu.MenuNext();
                    UpdateHelpText();
                }

                // Move to the previous menu item
                if (Manager.Input.IsGamePadButtonPressed(localGamerControllerID, Buttons.DPadDown) || Manager.Input.IsGamePadButtonPressed(localGamerControllerID, Buttons.LeftThumbstickDown))
                {
                    m_mainMenu.MenuPrevious();
                    UpdateHelpText();
                }

                // Select menu action
                if (Manager.Input.IsGamePadButtonPressed(localGamerControllerID, Buttons.A))
                {
                    MenuSelect();
                }

                // Set our own ready state
                if (Manager.Input.IsGamePadButtonPressed(localGamerControllerID, Buttons.X))
                {
                    // Flips the gamer's session-wide ready flag, which IsEveryoneReady in
                    // MenuSelect reads.
                    localGamer.IsReady = !localGamer.IsReady;
                    UpdatePlayerGUI();
                }

                // Change color
                if (Manager.Input.IsGamePadButtonPressed(localGamerControllerID, Buttons.RightShoulder))
                {
                    // Send message to host to change our color
                    if (Manager.Session.NetworkSession.IsHost)
                    {
                        // We can change our color
                        ((Player)localGamer.Tag).Color = GetAvailableColor();
                        ((Player)localGamer.Tag).SendData(null);
                    }
                    else
                    {
                        // Send Packet to host to change our color
                        localGamer.SendData(Manager.Session.GetPacketWriter((byte)PacketType.NetLobbyChangeColor), SendDataOptions.ReliableInOrder, Manager.Session.NetworkSession.Host);
                    }
                }
            }

            // Update the player packet functions
            bool hasUpdated = false;
            // Only one local gamer's queue is drained per frame; if the first local gamer has no
            // data, hasUpdated stays false and the next local gamer is checked.
            foreach (Player p in m_players)
            {
                if (p.IsLocal && !hasUpdated)
                {
                    LocalNetworkGamer localGamer = (LocalNetworkGamer)p.Gamer;

                    while (localGamer.IsDataAvailable)
                    {
                        hasUpdated = true;

                        // Each packet is read into the reader that GetPacketReader returns.
                        PacketReader reader = Manager.Session.GetPacketReader();
                        NetworkGamer sender = null;
                        localGamer.ReceiveData(reader, out sender);

                        // Packets from a local sender, including another gamer on this machine,
                        // are taken off the queue but not parsed.
                        if (!sender.IsLocal)
                        {
                            // The first byte is the PacketType value, and GotPacket reads the
                            // rest.
                            byte packetType = reader.ReadByte();

                            GotPacket(packetType, reader, sender);
                        }

                        // Rows are redrawn after every received packet, whether it was parsed or
                        // not.
                        UpdatePlayerGUI();
                    }
                }
            }

            base.Update(deltaTime);
        }

        /// <summary>
        /// Acts on the id string of the selected item; ids with no case below do nothing.
        /// </summary>
        private void MenuSelect()
        {
            switch (m_mainMenu.GetSelectedId())
            {
                case "START":
                    // StartGame raises the session's GameStarted event, and the GameStarted
                    // handler below then switches to the Load screen.
                    if (Manager.Session.NetworkSession.IsEveryoneReady)
                    {
                        Manager.Session.NetworkSession.StartGame();
                    }
                    else
                    {
                        Manager.Screen.PopUp("Everyone isn't ready.", 2.0f);
                    }

                    break;
                case "LEAVE":
                    Leave();
                    break;
            }
        }

        /// <summary>
        /// Copies each player into the row with the same index and then hides the rest; for
        /// example, with 3 players rows 0 to 2 show and rows 3 to 15 are hidden.
        /// </summary>
        private void UpdatePlayerGUI()
        {
            int i = 0;
            foreach (Player p in m_players)
            {
                m_playerGUI[i].Visible = true;
                m_playerGUI[i].Color = p.Color;

                // Gamer Tag
                m_playerGUI[i].Childs["GamerTag"].Text = p.Name;

                // Controller ID
                if (p.IsLocal)
                {
                    ((GraphicalUIElement)m_playerGUI[i].Childs["Controller"]).Texture = m_controllerTextures[p.GamePad];
                    // Only local players show a controller icon, chosen by their GamePad index
                    // into the four controller textures.
                    m_playerGUI[i].Childs["Controller"].Visible = true;
                }
                else
                {
                    m_playerGUI[i].Childs["Controller"].Visible = false;
                }

                // Show the speaker icon if they have a microphone
                if (p.Gamer.HasVoice)
                {
                    // Update the speaker icon
                    if (p.Gamer.IsTalking)
                    {
                        ((GraphicalUIElement)m_playerGUI[i].Childs["Speaker"]).Texture = m_speakerTextures[1];
                    }
                    else
                    {
                        ((GraphicalUIElement)m_playerGUI[i].Childs["Speaker"]).Texture = m_speakerTextures[0];
                    }
                    // The speaker shows only for gamers with voice: talking uses texture 1 and
                    // silent uses texture 0.
                    m_playerGUI[i].Childs["Speaker"].Visible = true;
                }
                else
                {
                    m_playerGUI[i].Childs["Speaker"].Visible = false;
                }

                // Ready gamers get texture 0 (checked) and others get texture 1 (unchecked).
                if (p.Gamer.IsReady)
                {
                    ((GraphicalUIElement)m_playerGUI[i].Childs["Ready"]).Texture = m_readyTextures[0];
                }
                else
                {
                    ((GraphicalUIElement)m_playerGUI[i].Childs["Ready"]).Texture = m_readyTextures[1];
                }

                i++;
            }


            // i carries on from the player count, so only the unused rows are hidden.
            for (; i < m_playerGUI.Count; i++)
            {
                m_playerGUI[i].Visible = false;
            }
        }

        private void UpdateHelpText()
        {
        }

        /// <summary>
        /// Only the host assigns colours here; on clients the Player keeps the colour it was built
        /// with.
        /// </summary>
        protected virtual void CreatePlayers(List<NetworkGamer> gamers)
        {
            foreach (NetworkGamer gamer in gamers)
            {
                // Create player object
                Player newPlayer = new Player(gamer);

                if (Manager.Session.NetworkSession.IsHost)
                {
                    newPlayer.Color = GetAvailableColor();
                }

                // Adding inside the loop lets each later GetAvailableColor call see colours
                // already given in the same batch, so the batch gets distinct colours.
                m_players.Add(newPlayer);
            }
        }

        /// <summary>
        /// Returns the first palette colour that no player holds, scanning in order; for example,
        /// with Yellow and Red taken, index 0 is taken, index 1 (Green) is free, and Green is
        /// returned. If all eleven are taken, the last colour, PeachPuff, is returned even though
        /// it is in use.
        /// </summary>
        protected Color GetAvailableColor()
        {
            bool hasColor = false;
            int id = -1;

            do
            {
                hasColor = false;
                id++;
                foreach (Player p in m_players)
                {
                    if (p.Color == m_colors[id])
                    {
                        hasColor = true;
                    }
                }
            }
            while (hasColor && id < m_colors.Count - 1);

            return m_colors[id];
        }

        /// <summary>
        /// Clears the list, disconnects and returns to LocalLobby; derived lobbies can override it.
        /// </summary>
        protected virtual void Leave()
        {
            m_players.Clear();

            Manager.Session.Disconnect();
            Manager.Screen.Change("LocalLobby");
        }

        /// <summary>
        /// Receives the reader positioned just after the type byte; any other packet type is
        /// ignored.
        /// </summary>
        protected virtual void GotPacket(byte packetType, PacketReader reader, NetworkGamer sender)
        {
            switch ((PacketType)packetType)
            {
                case PacketType.NetLobbyPlayerData:
                    // The packet names its target gamer by Id, so one packet can carry any
                    // player's data; ReadPacket reads the rest.
                    byte gamerID = reader.ReadByte();
                    ((Player)Manager.Session.NetworkSession.FindGamerById(gamerID).Tag).ReadPacket(reader);

                    break;
                case PacketType.NetLobbyChangeColor:
                    // Only the host picks colours, and it sends the result with SendData(null) in
                    // the same way it does for its own change in Update.
                    if (Manager.Session.NetworkSession.IsHost)
                    {
                        ((Player)sender.Tag).Color = GetAvailableColor();
                        ((Player)sender.Tag).SendData(null);
                    }
                    break;
            }
        }

        #region XNA Events
        /// <summary>
        /// Switches to the Load screen and gives it this lobby's player list.
        /// </summary>
        private void GameStarted(object sender, GameStartedEventArgs e)
        {
            Load loadScreen = (Load)Manager.Screen.Change("Load");
            loadScreen.Players = m_players;
        }

        /// <summary>
        /// Wraps the one new gamer in a list so it can go through the overridable CreatePlayers.
        /// </summary>
        private void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Create the player object for them
            List<NetworkGamer> gamers = new List<NetworkGamer>();
            gamers.Add(e.Gamer);
            CreatePlayers(gamers);

            // On the host, once the newcomer's Player has its colour, every other player's data is
            // sent only to the newcomer.
            if (Manager.Session.NetworkSession.IsHost)
            {
                // Send the packet data for them
                // Player data will have been set by now
                foreach (Player p in m_players)
                {
                    if (p.Gamer != e.Gamer)
                    {
                        p.SendData(e.Gamer);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the leaving gamer's Player, removes it from the list and detaches it from the
        /// Tag; the rows catch up on the next refresh.
        /// </summary>
        private void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            ((Player)e.Gamer.Tag).Clear();
            m_players.Remove((Player)e.Gamer.Tag);
            e.Gamer.Tag = null;
        }

        /// <summary>
        /// Only disconnects here; Update then returns to LocalLobby once HasActiveSession is false.
        /// </summary>
        private void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            Manager.Session.Disconnect();
        }
        #endregion
    }
}
