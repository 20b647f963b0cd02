using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

using SelsaNia.GUIs;
using SelsaNia.Managers;
using SelsaNia.Graphics;
using SelsaNia.Objects.Network;

namespace SelsaNia.Screens.Net
{
    /// <summary>
    /// Screen for loading network games.
    /// </summary>
    public class Load : Screen
    {
        private TextUIElement m_loadingText;
        /// <summary>
        /// Value of SelsaNiaNetLoadState. It is changed only by NextState and reset to 0 on
        /// Activate.
        /// </summary>
        private byte m_state = 0;
        /// <summary>
        /// Seconds spent in the current state. It is reset whenever a state's wait ends.
        /// </summary>
        private float m_waitTimer = 0.0f;
        /// <summary>
        /// Bool to check if the loading text has changed.
        /// </summary>
        private bool m_textChanged = false;
        private List<Player> m_players;
        /// <summary>
        /// Gamers known to be done loading. This is the host's own machine plus the gamer count of
        /// each machine that reported. It is compared with AllGamers.Count.
        /// </summary>
        private int m_playersDoneLoading = 0;
        /// <summary>
        /// The remote machines whose gamers are counted as done loading.
        /// </summary>
        private List<NetworkMachine> m_machinesDoneLoading = new List<NetworkMachine>();
        private bool m_sentDoneLoading = false;
        /// <summary>
        /// Session time at which the game starts, in the units of GetTimeElapsedSingle. 0 means not
        /// yet scheduled.
        /// </summary>
        private float m_startGameAt = 0.0f;

        /// <summary>
        /// Current state of the loading.
        /// </summary>
        public byte State { get { return m_state; } }

        /// <summary>
        /// Text to show with the loading screen.
        /// </summary>
        public string LoadingText { set { m_loadingText.Text = value; m_textChanged = true; } }

        /// <summary>
        /// True if the text for loading was changed.
        /// </summary>
        public bool TextChanged { get { return m_textChanged; } }

        /// <summary>
        /// List of players that are loading.
        /// </summary>
        public List<Player> Players
        {
            get { return m_players; }
            set { m_players = value; }
        }

        /// <summary>
        /// Method called when content needs to be loaded.
        /// </summary>
        public override void LoadContent()
        {
            m_loadingText = new TextUIElement(Manager.Graphic.Font, "Loading...");
            m_loadingText.OriginType = SpriteOriginType.Middle;
            m_loadingText.Position = new Vector2(0.5f);
            m_loadingText.Size = new Vector2(2.0f);
            GUIRoot.Childs.Add("LoadingText", m_loadingText);
        }

        /// <summary>
        /// Called when screen needs to be activated after beginning frozen loading.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            // Handlers are hooked on every activation and unhooked in Deactivate. The fields are
            // reset so each load starts from the first state.
            Manager.Session.NetworkSession.GameStarted += new System.EventHandler<Microsoft.Xna.Framework.Net.GameStartedEventArgs>(GameStarted);
            Manager.Session.NetworkSession.GamerJoined += new System.EventHandler<Microsoft.Xna.Framework.Net.GamerJoinedEventArgs>(GamerJoined);
            Manager.Session.NetworkSession.GamerLeft += new System.EventHandler<Microsoft.Xna.Framework.Net.GamerLeftEventArgs>(GamerLeft);
            Manager.Session.NetworkSession.SessionEnded += new System.EventHandler<Microsoft.Xna.Framework.Net.NetworkSessionEndedEventArgs>(SessionEnded);
            m_state = 0;
            m_textChanged = false;
            m_waitTimer = 0.0f;
            m_playersDoneLoading = 0;
            m_machinesDoneLoading.Clear();
            m_sentDoneLoading = false;
            m_startGameAt = 0.0f;
        }

        /// <summary>
        /// Called when the screen is left: stops listening to the session's events.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            // NetworkSession is only touched while a session is active.
            if (Manager.Session.HasActiveSession)
            {
                Manager.Session.NetworkSession.GameStarted -= GameStarted;
                Manager.Session.NetworkSession.GamerJoined -= GamerJoined;
                Manager.Session.NetworkSession.GamerLeft -= GamerLeft;
                Manager.Session.NetworkSession.SessionEnded -= SessionEnded;
            }
        }

        /// <summary>
        /// Called every update to update this screen.
        /// </summary>
        /// <param name="deltaTime">Time that passed since the last update.</param>
        public override void Update(float deltaTime)
        {
            Manager.Session.Update();
            if (!Manager.Session.HasActiveSession)
            {
                Manager.Session.Disconnect();
                Manager.Screen.Change("LocalLobby");
                Manager.Screen.PopUp("Disconnected from session", 3.0f);
                return;
            }
            // The state runs before this frame's packets are read, so a packet received now only
            // takes effect in the next RunState.
            RunState(deltaTime);
            bool stop = false;
            foreach (Player player in m_players)
            {
                // As in InGame, the queue of only one local gamer is drained per frame.
                if (player.IsLocal && !stop)
                {
                    LocalNetworkGamer localGamer = (LocalNetworkGamer)player.Gamer;
                    while (localGamer.IsDataAvailable)
                    {
                        stop = true;
                        PacketReader pReader = Manager.Session.GetPacketReader();
                        NetworkGamer sender = null;
                        localGamer.ReceiveData(pReader, out sender);
                        if (!sender.IsLocal)
                        {
                            byte packetType = pReader.ReadByte();
                            GotPacket(packetType, pReader, sender);
                        }
                    }
                }
            }
            base.Update(deltaTime);
        }

        /// <summary>
        /// Run the current state of loading.
        /// </summary>
        /// <param name="deltaTime">Time that passed since last update.</param>
        public virtual void RunState(float deltaTime)
        {
            // Each state first sets its text. Because NextState clears TextChanged, the state's
            // work starts on the following frame.
            switch ((SelsaNiaNetLoadState)State)
            {
                case SelsaNiaNetLoadState.LoadStart:
                    if (!TextChanged)
                        LoadingText = "Loading started";
                    else
                    {
                        m_waitTimer += deltaTime;
                        // Each stage shows for at least one second.
                        if (m_waitTimer > 1.0f)
                        {
                            m_waitTimer = 0.0f;
                            NextState();
                        }
                    }
                    break;
                case SelsaNiaNetLoadState.Synchronize:
                    if (!TextChanged)
                        LoadingText = "Synchronizing";
                    else
                    {
                        // Start the synchronise process by starting the game timer if the host.
                        if (Manager.Session.NetworkSession.IsHost && !Manager.Session.IsTimerStarted)
                        {
                            // Only the host starts synchronizing, and only once. Clients wait
                            // until IsTimerStarted becomes true.
                            Manager.Session.SynchronizeClients();
                        }
                        if (Manager.Session.IsTimerStarted)
                        {
                                // We are on our own.
                            if (Manager.Session.NetworkSession.RemoteGamers.Count == 0)
                            {
                                NextState();
                            }
                            else
                            {
                                // With remote gamers, it waits one more second after the timer
                                // starts before moving on.
                                m_waitTimer += deltaTime;
                                if (m_waitTimer > 1.0f)
                                {
                                    m_waitTimer = 0.0f;
                                    NextState();
                                }
                            }
                        }
                    }
                    break;
                case SelsaNiaNetLoadState.WaitingForOther:
                    if (!TextChanged)
                        LoadingText = "Waiting for other players";
                    else
                    {
                        if (Manager.Session.NetworkSession.IsHost)
                        {
                            if (!m_sentDoneLoading)
                            {
                                // The host counts its own machine's gamers once. Clients report
                                // through NetLoadDoneLoading packets counted in GotPacket.
                                m_playersDoneLoading += Manager.Session.NetworkSession.Host.Machine.Gamers.Count;
                                m_sentDoneLoading = true;
                            }
                            // The host leaves this state when the count equals the session's gamer
                            // count. Clients never advance here; they advance when
                            // NetLoadStartGame arrives.
                            if (m_playersDoneLoading == Manager.Session.NetworkSession.AllGamers.Count)
                            {
                                NextState();
                            }
                        }
                        else
                        {
                            if (!m_sentDoneLoading)
                            {
                                PacketWriter pWriter = Manager.Session.GetPacketWriter((byte)PacketType.NetLoadDoneLoading);
                                // Sent once, from the first local gamer, reliably and in order, to
                                // the host only.
                                Manager.Session.NetworkSession.LocalGamers[0].SendData(pWriter, SendDataOptions.ReliableInOrder, Manager.Session.NetworkSession.Host);
                                m_sentDoneLoading = true;
                            }
                        }
                    }
                    break;
                case SelsaNiaNetLoadState.Start:
                    if (!TextChanged)
                        LoadingText = "Starting game";
                    else
                    {
                        // 0 means unscheduled. The host schedules the start here, and clients
                        // receive it from NetLoadStartGame.
                        if (m_startGameAt == 0.0f)
                        {
                            if (Manager.Session.NetworkSession.IsHost)
                            {
                                    // Wait 2 seconds for everyone to get ready.
                                m_startGameAt = Manager.Session.GetTimeElapsedSingle() + 2000;
                                // The start time goes to every gamer in the session. For example,
                                // elapsed time 15000 schedules the start at 17000.
                                PacketWriter pWriter = Manager.Session.GetPacketWriter((byte)PacketType.NetLoadStartGame);
                                pWriter.Write(m_startGameAt);
                                ((LocalNetworkGamer)Manager.Session.NetworkSession.Host).SendData(pWriter, SendDataOptions.ReliableInOrder);
                            }
                        }
                        else
                        {
                            // Each machine switches to InGame once its own session time passes the
                            // shared start, passing over the same player list.
                            if (Manager.Session.GetTimeElapsedSingle() > m_startGameAt)
                            {
                                InGame screen = (InGame)Manager.Screen.Change("InGame");
                                screen.Players = m_players;
                            }
                        }
                    }
                    break;
                default:
                    // Any state value without a case advances straight to the next one.
                    NextState();
                    break;
            }
        }

        protected void NextState()
        {
            // Clearing the flag makes the new state set its text before doing any work.
            m_state++;
            m_textChanged = false;
        }

        protected virtual void GotPacket(byte packetType, PacketReader reader, NetworkGamer sender)
        {
            switch ((PacketType)packetType)
            {
                case PacketType.NetLoadDoneLoading:
                    // Adds every gamer on the sender's machine. The machine is recorded so that a
                    // gamer leaving from it is taken off the count.
                    m_playersDoneLoading += sender.Machine.Gamers.Count;
                    m_machinesDoneLoading.Add(sender.Machine);
                    break;
                case PacketType.NetLoadStartGame:
                    // The client adopts the host's start time and advances a state. Because
                    // m_startGameAt is already set, the Start state only waits for that time.
                    m_startGameAt = reader.ReadSingle();
                    NextState();
                    break;
                default:
                    Manager.Session.ParsePacket(sender, packetType, reader);
                    break;
            }
        }

        #region NetworkSession Event Handling
        /// <summary>
        /// Event that gets fired when the game starts.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void GameStarted(object sender, GameStartedEventArgs e)
        {
        }

        /// <summary>
        /// Event that gets fired when a player has joined our lobby.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
        }

        /// <summary>
        /// Event that gets fired when a player has left our lobby.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // A gamer counted as done loading is no longer waited for
            if (m_machinesDoneLoading.Contains(e.Gamer.Machine))
                m_playersDoneLoading--;

            ((Player)e.Gamer.Tag).Clear();
            // Same cleanup as in InGame: clear the Player, remove it from the list, then unlink
            // the Tag.
            m_players.Remove((Player)e.Gamer.Tag);
            e.Gamer.Tag = null;
        }

        /// <summary>
        /// Event that gets fired when the session has ended, meaning we disconnected from the session.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            Manager.Session.Disconnect();
        }
        #endregion
    }
}
