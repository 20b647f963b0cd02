/*
 * Runs the network game screen. Each frame it pumps the network session, goes back to the local
 * lobby if the session is gone, drains incoming packets and updates every player, and only then
 * runs the base screen update. Activate hooks the session events: the gamer-left handler removes
 * that gamer's player from the list, and the session-ended handler disconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using SelsaNia.Objects.Network;

namespace SelsaNia.Screens.Net
{
    public class InGame : Screen
    {
        /// <summary>
        /// Must be set before the first Update, which iterates it; players are linked to gamers
        /// through each gamer's Tag.
        /// </summary>
        private List<Player> m_players;

        public List<Player> Players
        {
            get { return m_players; }
            set { m_players = value; }
        }

        public override void LoadContent()
        {
        }

        public override void Activate()
        {
            base.Activate();

            // Subscribes to the current session's events; only GamerLeft and SessionEnded do any
            // work.
            Manager.Session.NetworkSession.GameStarted += new EventHandler<GameStartedEventArgs>(GameStarted);
            Manager.Session.NetworkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoined);
            Manager.Session.NetworkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(GamerLeft);
            Manager.Session.NetworkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEnded);
        }

        /// <summary>
        /// Updates the screen
        /// </summary>
        public override void Update(float deltaTime)
        {
            Manager.Session.Update();

            // Check if the session is done
            if (!Manager.Session.HasActiveSession)
            {
                Manager.Session.Disconnect();
                Manager.Screen.Change("LocalLobby");
                Manager.Screen.PopUp("Disconnected from session", 3f);
                return;
            }

            // Receiving packets
            bool first = false;
            // Packets are drained only from the first local player that has any data. A local
            // player with an empty queue does not set first, so the next local player is tried.
            // Once first is set, the queues of the remaining local players are not read this
            // frame.
            foreach (Player p in m_players)
            {
                if (p.IsLocal && !first)
                {
                    LocalNetworkGamer localGamer = (LocalNetworkGamer)p.Gamer;
                    while (localGamer.IsDataAvailable)
                    {
                        first = true;

                        PacketReader reader = new PacketReader();
                        NetworkGamer sender = null;
                        localGamer.ReceiveData(reader, out sender);

                        // Packets sent by a local gamer are taken off the queue but not parsed.
                        // For other senders the first byte selects the packet type, and the
                        // reader, now positioned after it, is passed on.
                        if (!sender.IsLocal)
                        {
                            byte packetType = reader.ReadByte();
                            GotPacket(packetType, reader, sender);
                        }
                    }
                }

                // Each player is updated right after its packet check, so a player later in the
                // list already sees packets parsed this frame.
                p.Update(deltaTime);
            }

            // Update after we have received and parsed all packets
            base.Update(deltaTime);
        }

        /// <summary>
        /// Packets were received from a player
        /// </summary>
        protected virtual void GotPacket(byte packetType, PacketReader reader, NetworkGamer sender)
        {
            // The default passes the packet to the session manager; a subclass can override this
            // to handle packet types itself.
            Manager.Session.ParsePacket(sender, packetType, reader);
        }

        /// <summary>
        /// The game has started
        /// </summary>
        private void GameStarted(object sender, GameStartedEventArgs e)
        {
        }

        /// <summary>
        /// A gamer has joined
        /// </summary>
        private void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
        }

        /// <summary>
        /// A gamer has left
        /// </summary>
        private void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            ((Player)e.Gamer.Tag).Clear();

            // The player is found through the gamer's Tag, and clearing the Tag afterwards drops
            // the gamer's link to the removed player.
            m_players.Remove((Player)e.Gamer.Tag);
            e.Gamer.Tag = null;
        }

        /// <summary>
        /// The session has been ended
        /// </summary>
        private void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            Manager.Session.Disconnect();
        }
    }
}
