using System;
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;

namespace SelsaNia.Objects.Network
{
    /// <summary>
    /// A player may exist without a network gamer; such a player counts as local.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// The associated network gamer - null if not created using one
        /// </summary>
        private NetworkGamer m_gamer = null;

        /// <summary>
        /// The associated network gamer - null if not created using one
        /// </summary>
        public NetworkGamer Gamer
        {
            get { return m_gamer; }
            set { m_gamer = value; }
        }

        /// <summary>
        /// name of the player
        /// </summary>
        private string m_name = "Unnamed";
        /// <summary>
        /// color of the player
        /// </summary>
        private Color m_color = Color.White;
        /// <summary>
        /// Whether the player is a spectator
        /// </summary>
        private bool m_spectator = false;
        /// <summary>
        /// What gamepad is assigned to this player.
        /// </summary>
        private int m_gamePad = 0;

        /// <summary>
        /// The name of the player
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// The associated gamepad index
        /// </summary>
        public int GamePad
        {
            get { return m_gamePad; }
        }
        
        /// <summary>
        /// The color of the player
        /// </summary>
        public Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        /// <summary>
        /// Whether the player is on the local machine or not
        /// </summary>
        public bool IsLocal
        {
            get
            {
                if (m_gamer != null)
                {
                    if (m_gamer is LocalNetworkGamer)
                        return true;
                    
                    return false;
                }

                // With no gamer, the player was created locally from a name and gamepad, so it is
                // treated as local.
                return true;
            }
        }

        public Player() { }

        /// <summary>
        /// Constructor to create a player and assign gamertag (assume local)
        /// </summary>
        /// <param name="gamer"></param>
        public Player(NetworkGamer gamer)
        {
            m_gamer = gamer;
            m_name = gamer.Gamertag;
            // The tag lets the network gamer be mapped back to this player.
            gamer.Tag = this;

            // Set up the mapping between gamer and player index

            // If the gamer is a local gamer find his player index
            if (IsLocal)
                m_gamePad = (int)((LocalNetworkGamer)gamer).SignedInGamer.PlayerIndex;
        }

        public Player(String name,int gamePad)
        {
            m_name = name;
            m_gamePad = gamePad;
        }

        public virtual void Update(float deltaTime) { }

        /// <summary>
        /// Sends the data for the gamer
        /// </summary>
        /// <param name="reciever"></param>
        public void SendData(NetworkGamer reciever)
        {
            // Send the data back directing just to that guy
            PacketWriter writer = Manager.Session.GetPacketWriter((byte)PacketType.NetLobbyPlayerData);
            WritePacket(writer);
            // A null receiver sends to every gamer in the session. The cast of Host to
            // LocalNetworkGamer only succeeds on the machine hosting the session.
            if(reciever != null)
                ((LocalNetworkGamer)(Manager.Session.NetworkSession.Host)).SendData(writer, SendDataOptions.ReliableInOrder, reciever);
            else
                ((LocalNetworkGamer)(Manager.Session.NetworkSession.Host)).SendData(writer, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// Override to add more information about the player to be sent
        /// </summary>
        /// <param name="writer"></param>
        protected virtual void WritePacket(PacketWriter writer)
        {
            // Gamer must be non-null. The id comes first so the receiver can find the matching
            // player before calling ReadPacket.
            writer.Write(Gamer.Id);
            writer.Write(Color);
        }

        /// <summary>
        /// Override to add more information to be read from the player
        /// </summary>
        /// <param name="reader"></param>
        public virtual void ReadPacket(PacketReader reader)
        {
            // Reading starts at the color, so the caller must already have consumed the gamer id
            // written by WritePacket.
            m_color = reader.ReadColor();
        }

        /// <summary>
        /// Clears the gamer from the player
        /// </summary>
        public void Clear()
        {
            // Gamer.Tag still refers to this player after clearing.
            Gamer = null;
        }
    }
}
