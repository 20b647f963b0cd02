// Stand-in for XNA's Microsoft.Xna.Framework.Net (Xbox LIVE / System Link sessions), which MonoGame lacks:
// sessions live in the memory of this process, without sockets. A NetworkSession object is one machine's view
// of a shared in-memory session: Create makes the host machine's view, and BeginJoin/EndJoin on a session found
// with BeginFind/EndFind makes the view of a new machine whose local gamers are the gamers passed to BeginFind.
// So one process can hold several machines, and the remote paths (packets from remote gamers, the host's
// messages) run. Local sessions cannot be found. Packets are queued per receiving gamer at once; events are
// raised from each view's Update. Begin/End pairs complete synchronously.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    #region Enumerations and simple types
    /// <summary>
    /// The kind of network session.
    /// </summary>
    public enum NetworkSessionType
    {
        /// <summary>All gamers play on this machine; the session cannot be found by other machines.</summary>
        Local,
        /// <summary>A session of the local network (here: of this process).</summary>
        SystemLink,
        /// <summary>An Xbox LIVE match (here: of this process).</summary>
        PlayerMatch,
    }

    /// <summary>
    /// How a packet is sent. Every packet of this stand-in arrives, in order, whatever the options.
    /// </summary>
    [Flags]
    public enum SendDataOptions
    {
        /// <summary>No guarantee asked.</summary>
        None = 0,
        /// <summary>The packet must arrive.</summary>
        Reliable = 1,
        /// <summary>The packet must not overtake earlier packets.</summary>
        InOrder = 2,
        /// <summary>The packet must arrive, in order.</summary>
        ReliableInOrder = Reliable | InOrder,
    }

    /// <summary>
    /// Properties to describe or search sessions. The project passes only null; no properties exist here.
    /// </summary>
    public sealed class NetworkSessionProperties
    {
        private NetworkSessionProperties()
        {
        }
    }

    /// <summary>
    /// Thrown when a session cannot be joined.
    /// </summary>
    public class NetworkSessionJoinException : Exception
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        /// <param name="message">Why the session cannot be joined.</param>
        public NetworkSessionJoinException(string message)
            : base(message)
        {
        }
    }
    #endregion

    #region Event arguments
    /// <summary>
    /// Arguments of <see cref="NetworkSession.GameStarted"/>.
    /// </summary>
    public class GameStartedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of <see cref="NetworkSession.GamerJoined"/>.
    /// </summary>
    public class GamerJoinedEventArgs : EventArgs
    {
        private readonly NetworkGamer m_gamer;

        /// <summary>
        /// Creates the arguments for the gamer.
        /// </summary>
        /// <param name="gamer">The gamer who joined.</param>
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            m_gamer = gamer;
        }

        /// <summary>
        /// The gamer who joined.
        /// </summary>
        public NetworkGamer Gamer
        {
            get { return m_gamer; }
        }
    }

    /// <summary>
    /// Arguments of <see cref="NetworkSession.GamerLeft"/>.
    /// </summary>
    public class GamerLeftEventArgs : EventArgs
    {
        private readonly NetworkGamer m_gamer;

        /// <summary>
        /// Creates the arguments for the gamer.
        /// </summary>
        /// <param name="gamer">The gamer who left.</param>
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            m_gamer = gamer;
        }

        /// <summary>
        /// The gamer who left.
        /// </summary>
        public NetworkGamer Gamer
        {
            get { return m_gamer; }
        }
    }

    /// <summary>
    /// Arguments of <see cref="NetworkSession.SessionEnded"/>.
    /// </summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }
    #endregion

    #region Packets
    /// <summary>
    /// Builds a packet: a binary writer into memory. Sending the packet empties the writer.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        /// <summary>
        /// Creates an empty packet writer.
        /// </summary>
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// Writes a color as its red, green, blue and alpha bytes.
        /// </summary>
        /// <param name="value">The color.</param>
        public void Write(Color value)
        {
            Write(value.R);
            Write(value.G);
            Write(value.B);
            Write(value.A);
        }

        /// <summary>
        /// Returns the written bytes and empties the writer.
        /// </summary>
        internal byte[] TakeData()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    /// <summary>
    /// Reads a received packet: a binary reader over the packet's bytes.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        /// <summary>
        /// Creates an empty packet reader.
        /// </summary>
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// Reads a color written by <see cref="PacketWriter.Write(Color)"/>.
        /// </summary>
        public Color ReadColor()
        {
            byte red = ReadByte();
            byte green = ReadByte();
            byte blue = ReadByte();
            byte alpha = ReadByte();
            return new Color(red, green, blue, alpha);
        }

        /// <summary>
        /// Replaces the content with a packet and reads it from the start.
        /// </summary>
        internal void SetData(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
    #endregion

    #region Gamers and machines
    /// <summary>
    /// A machine taking part in a session, as seen by one machine's view.
    /// </summary>
    public sealed class NetworkMachine
    {
        private readonly List<NetworkGamer> m_gamers = new List<NetworkGamer>();
        private readonly GamerCollection<NetworkGamer> m_gamerCollection;

        /// <summary>
        /// Creates a machine without gamers.
        /// </summary>
        internal NetworkMachine()
        {
            m_gamerCollection = new GamerCollection<NetworkGamer>(m_gamers);
        }

        /// <summary>
        /// The gamers playing on this machine.
        /// </summary>
        public GamerCollection<NetworkGamer> Gamers
        {
            get { return m_gamerCollection; }
        }

        /// <summary>
        /// The list behind <see cref="Gamers"/>.
        /// </summary>
        internal List<NetworkGamer> GamerList
        {
            get { return m_gamers; }
        }
    }

    /// <summary>
    /// A gamer of a session, as seen by one machine's view.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        #region Fields
        private readonly NetworkSession m_session;
        private readonly SharedGamer m_sharedGamer;
        private readonly NetworkMachine m_machine;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the view's object for a gamer of the shared session.
        /// </summary>
        internal NetworkGamer(NetworkSession session, SharedGamer sharedGamer, NetworkMachine machine)
            : base(sharedGamer.Gamertag)
        {
            m_session = session;
            m_sharedGamer = sharedGamer;
            m_machine = machine;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The gamer's number, the same on every machine of the session.
        /// </summary>
        public byte Id
        {
            get { return m_sharedGamer.Id; }
        }

        /// <summary>
        /// Whether the gamer plays on the machine of this view.
        /// </summary>
        public bool IsLocal
        {
            get { return m_sharedGamer.Owner == m_session; }
        }

        /// <summary>
        /// Whether the gamer said to be ready in the lobby.
        /// </summary>
        public bool IsReady
        {
            get { return m_sharedGamer.IsReady; }
        }

        /// <summary>
        /// Always false: there is no voice chat.
        /// </summary>
        public bool HasVoice
        {
            get { return false; }
        }

        /// <summary>
        /// Always false: there is no voice chat.
        /// </summary>
        public bool IsTalking
        {
            get { return false; }
        }

        /// <summary>
        /// The machine the gamer plays on.
        /// </summary>
        public NetworkMachine Machine
        {
            get { return m_machine; }
        }

        /// <summary>
        /// The view this object belongs to.
        /// </summary>
        internal NetworkSession Session
        {
            get { return m_session; }
        }

        /// <summary>
        /// The gamer's state shared by all views.
        /// </summary>
        internal SharedGamer SharedGamer
        {
            get { return m_sharedGamer; }
        }
        #endregion
    }

    /// <summary>
    /// A gamer playing on the machine of the view: can say it is ready, send and receive packets.
    /// </summary>
    public class LocalNetworkGamer : NetworkGamer
    {
        #region Fields
        private readonly Queue<KeyValuePair<NetworkGamer, byte[]>> m_packets = new Queue<KeyValuePair<NetworkGamer, byte[]>>();
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the view's object for one of its own gamers.
        /// </summary>
        internal LocalNetworkGamer(NetworkSession session, SharedGamer sharedGamer, NetworkMachine machine)
            : base(session, sharedGamer, machine)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// The profile the gamer plays with.
        /// </summary>
        public SignedInGamer SignedInGamer
        {
            get { return SharedGamer.SignedInGamer; }
        }

        /// <summary>
        /// Whether the gamer said to be ready in the lobby; every machine sees the change at once.
        /// </summary>
        public new bool IsReady
        {
            get { return SharedGamer.IsReady; }
            set { SharedGamer.IsReady = value; }
        }

        /// <summary>
        /// Whether a received packet waits to be read.
        /// </summary>
        public bool IsDataAvailable
        {
            get { return m_packets.Count > 0; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sends the packet to every gamer of the session, this one included, and empties the writer.
        /// </summary>
        /// <param name="data">The packet.</param>
        /// <param name="options">How to send it (every packet arrives, in order).</param>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.Send(this, data, null);
        }

        /// <summary>
        /// Sends the packet to one gamer and empties the writer.
        /// </summary>
        /// <param name="data">The packet.</param>
        /// <param name="options">How to send it (every packet arrives, in order).</param>
        /// <param name="recipient">The gamer to send it to.</param>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            if (recipient == null)
            {
                throw new ArgumentNullException("recipient");
            }
            Session.Send(this, data, recipient);
        }

        /// <summary>
        /// Puts the oldest received packet into the reader, to be read from its start.
        /// </summary>
        /// <param name="data">The reader to fill.</param>
        /// <param name="sender">The gamer who sent the packet, or null if there was none.</param>
        /// <returns>The packet's length in bytes; 0 if no packet was waiting.</returns>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (m_packets.Count == 0)
            {
                data.SetData(new byte[0]);
                sender = null;
                return 0;
            }
            KeyValuePair<NetworkGamer, byte[]> packet = m_packets.Dequeue();
            data.SetData(packet.Value);
            sender = packet.Key;
            return packet.Value.Length;
        }

        /// <summary>
        /// Queues a packet for this gamer.
        /// </summary>
        internal void Enqueue(NetworkGamer sender, byte[] data)
        {
            m_packets.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, data));
        }
        #endregion
    }
    #endregion

    #region Finding sessions
    /// <summary>
    /// A session found by <see cref="NetworkSession.EndFind"/>, described as it was when found.
    /// </summary>
    public sealed class AvailableNetworkSession
    {
        #region Fields
        private readonly SharedNetworkSession m_session;
        private readonly List<SignedInGamer> m_localGamers;
        private readonly string m_hostGamertag;
        private readonly int m_currentGamerCount;
        private readonly int m_openPublicGamerSlots;
        #endregion

        /// <summary>
        /// Describes the session for the gamers who looked for it.
        /// </summary>
        internal AvailableNetworkSession(SharedNetworkSession session, List<SignedInGamer> localGamers)
        {
            m_session = session;
            m_localGamers = localGamers;
            m_hostGamertag = session.HostGamer.Gamertag;
            m_currentGamerCount = session.Gamers.Count;
            m_openPublicGamerSlots = session.OpenPublicGamerSlots;
        }

        #region Properties
        /// <summary>
        /// The gamertag of the session's host.
        /// </summary>
        public string HostGamertag
        {
            get { return m_hostGamertag; }
        }

        /// <summary>
        /// How many gamers were in the session.
        /// </summary>
        public int CurrentGamerCount
        {
            get { return m_currentGamerCount; }
        }

        /// <summary>
        /// How many public places were free.
        /// </summary>
        public int OpenPublicGamerSlots
        {
            get { return m_openPublicGamerSlots; }
        }

        /// <summary>
        /// The shared session.
        /// </summary>
        internal SharedNetworkSession Session
        {
            get { return m_session; }
        }

        /// <summary>
        /// The gamers who looked for the session, who join it.
        /// </summary>
        internal List<SignedInGamer> LocalGamers
        {
            get { return m_localGamers; }
        }
        #endregion
    }

    /// <summary>
    /// The sessions found by <see cref="NetworkSession.EndFind"/>.
    /// </summary>
    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        /// <summary>
        /// Wraps the found sessions.
        /// </summary>
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }
    }
    #endregion

    #region Sessions
    /// <summary>
    /// One machine's view of a network session.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        #region Fields
        private const string FindOperation = "NetworkSession.BeginFind";
        private const string JoinOperation = "NetworkSession.BeginJoin";
        private const string JoinInvitedOperation = "NetworkSession.BeginJoinInvited";

        private static readonly List<SharedNetworkSession> sm_findableSessions = new List<SharedNetworkSession>();

        private readonly SharedNetworkSession m_session;
        private readonly List<LocalNetworkGamer> m_localGamers = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> m_remoteGamers = new List<NetworkGamer>();
        private readonly List<NetworkGamer> m_allGamers = new List<NetworkGamer>();
        private readonly GamerCollection<LocalNetworkGamer> m_localGamerCollection;
        private readonly GamerCollection<NetworkGamer> m_remoteGamerCollection;
        private readonly GamerCollection<NetworkGamer> m_allGamerCollection;
        private readonly Dictionary<NetworkSession, NetworkMachine> m_machines = new Dictionary<NetworkSession, NetworkMachine>();
        private readonly Queue<Action> m_pendingEvents = new Queue<Action>();
        private bool m_isDisposed;
        #endregion

        #region Events
        /// <summary>Raised from <see cref="Update"/> after the host started the game.</summary>
        public event EventHandler<GameStartedEventArgs> GameStarted;

        /// <summary>Raised from <see cref="Update"/> for every gamer who is or comes into the session, local ones included.</summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        /// <summary>Raised from <see cref="Update"/> for every gamer of another machine who left.</summary>
        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        /// <summary>Raised from <see cref="Update"/> after the host left, which ends the session.</summary>
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
        #endregion

        #region Constructor
        private NetworkSession(SharedNetworkSession session)
        {
            m_session = session;
            m_localGamerCollection = new GamerCollection<LocalNetworkGamer>(m_localGamers);
            m_remoteGamerCollection = new GamerCollection<NetworkGamer>(m_remoteGamers);
            m_allGamerCollection = new GamerCollection<NetworkGamer>(m_allGamers);
        }
        #endregion

        #region Properties
        /// <summary>Whether this view was disposed (left the session).</summary>
        public bool IsDisposed
        {
            get { return m_isDisposed; }
        }

        /// <summary>Whether this view's machine hosts the session.</summary>
        public bool IsHost
        {
            get { return m_session.HostMachine == this; }
        }

        /// <summary>The gamer who hosts the session (a <see cref="LocalNetworkGamer"/> on the host machine).</summary>
        public NetworkGamer Host
        {
            get { return FindGamer(m_session.HostGamer); }
        }

        /// <summary>The gamers playing on this view's machine.</summary>
        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get { return m_localGamerCollection; }
        }

        /// <summary>The gamers playing on other machines.</summary>
        public GamerCollection<NetworkGamer> RemoteGamers
        {
            get { return m_remoteGamerCollection; }
        }

        /// <summary>All gamers of the session.</summary>
        public GamerCollection<NetworkGamer> AllGamers
        {
            get { return m_allGamerCollection; }
        }

        /// <summary>Whether every gamer of the session is ready.</summary>
        public bool IsEveryoneReady
        {
            get
            {
                foreach (NetworkGamer gamer in m_allGamers)
                {
                    if (!gamer.IsReady)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        #endregion

        #region Creating, finding and joining
        /// <summary>
        /// Creates a session hosted by this machine and returns the host machine's view.
        /// </summary>
        /// <param name="sessionType">The kind of session; Local sessions cannot be found by other machines.</param>
        /// <param name="localGamers">The profiles playing on this machine.</param>
        /// <param name="maxGamers">How many gamers the session holds.</param>
        /// <param name="privateGamerSlots">How many places are kept for invited gamers.</param>
        /// <param name="sessionProperties">Not used (the project passes null).</param>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            List<SignedInGamer> gamers = ToGamerList(localGamers);
            if (maxGamers < gamers.Count || maxGamers > 31)
            {
                throw new ArgumentOutOfRangeException("maxGamers");
            }
            if (privateGamerSlots < 0 || privateGamerSlots > maxGamers)
            {
                throw new ArgumentOutOfRangeException("privateGamerSlots");
            }
            SharedNetworkSession session = new SharedNetworkSession(sessionType, maxGamers, privateGamerSlots);
            NetworkSession view = new NetworkSession(session);
            session.AddMachine(view, gamers);
            if (sessionType != NetworkSessionType.Local)
            {
                sm_findableSessions.Add(session);
            }
            return view;
        }

        /// <summary>
        /// Looks for the open sessions of the kind in this process. Completes at once and calls <paramref name="callback"/> before returning.
        /// </summary>
        /// <param name="sessionType">The kind of session; no Local session is ever found.</param>
        /// <param name="localGamers">The profiles who want to join; they join the session chosen.</param>
        /// <param name="searchProperties">Not used (the project passes null).</param>
        /// <param name="callback">Called with the completed result.</param>
        /// <param name="asyncState">The caller's state object.</param>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            List<SignedInGamer> gamers = ToGamerList(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (SharedNetworkSession session in sm_findableSessions)
            {
                if (session.Type == sessionType && !session.IsGameStarted && session.OpenPublicGamerSlots >= gamers.Count)
                {
                    found.Add(new AvailableNetworkSession(session, gamers));
                }
            }
            return CompletedAsyncResult.Complete(FindOperation, callback, asyncState, new AvailableNetworkSessionCollection(found), null);
        }

        /// <summary>
        /// Returns the sessions found by <see cref="BeginFind"/>.
        /// </summary>
        /// <param name="result">What BeginFind returned.</param>
        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)CompletedAsyncResult.End(result, FindOperation);
        }

        /// <summary>
        /// Joins a found session with the gamers who looked for it, as a new machine. Completes at once and
        /// calls <paramref name="callback"/> before returning.
        /// </summary>
        /// <param name="availableSession">The session, from <see cref="EndFind"/>.</param>
        /// <param name="callback">Called with the completed result.</param>
        /// <param name="asyncState">The caller's state object.</param>
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            if (availableSession == null)
            {
                throw new ArgumentNullException("availableSession");
            }
            SharedNetworkSession session = availableSession.Session;
            NetworkSession view = null;
            Exception error = null;
            if (session.IsEnded)
            {
                error = new NetworkSessionJoinException("The session no longer exists.");
            }
            else if (session.IsGameStarted)
            {
                error = new NetworkSessionJoinException("The session's game has already started.");
            }
            else if (session.OpenPublicGamerSlots < availableSession.LocalGamers.Count)
            {
                error = new NetworkSessionJoinException("The session is full.");
            }
            else
            {
                view = new NetworkSession(session);
                session.AddMachine(view, availableSession.LocalGamers);
            }
            return CompletedAsyncResult.Complete(JoinOperation, callback, asyncState, view, error);
        }

        /// <summary>
        /// Returns the new machine's view of the joined session.
        /// </summary>
        /// <param name="result">What BeginJoin returned.</param>
        /// <exception cref="NetworkSessionJoinException">The session could not be joined.</exception>
        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)CompletedAsyncResult.End(result, JoinOperation);
        }

        /// <summary>
        /// Would join the session the gamer was invited to. No invitation is ever pending, so
        /// <see cref="EndJoinInvited"/> fails. Completes at once and calls <paramref name="callback"/> before returning.
        /// </summary>
        /// <param name="maxLocalGamers">How many local gamers may join.</param>
        /// <param name="callback">Called with the completed result.</param>
        /// <param name="asyncState">The caller's state object.</param>
        public static IAsyncResult BeginJoinInvited(int maxLocalGamers, AsyncCallback callback, object asyncState)
        {
            Exception error = new NetworkSessionJoinException("No invitation is pending.");
            return CompletedAsyncResult.Complete(JoinInvitedOperation, callback, asyncState, null, error);
        }

        /// <summary>
        /// Always fails: no invitation is ever pending.
        /// </summary>
        /// <param name="result">What BeginJoinInvited returned.</param>
        /// <exception cref="NetworkSessionJoinException">Always.</exception>
        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return (NetworkSession)CompletedAsyncResult.End(result, JoinInvitedOperation);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Raises the events that happened since the last update (GamerJoined, GamerLeft, GameStarted, SessionEnded).
        /// </summary>
        public void Update()
        {
            ThrowIfDisposed();
            while (m_pendingEvents.Count > 0 && !m_isDisposed)
            {
                m_pendingEvents.Dequeue()();
            }
        }

        /// <summary>
        /// Starts the game on every machine (only the host may).
        /// </summary>
        public void StartGame()
        {
            ThrowIfDisposed();
            if (!IsHost)
            {
                throw new InvalidOperationException("Only the host can start the game.");
            }
            if (m_session.IsGameStarted || m_session.IsEnded)
            {
                throw new InvalidOperationException("The session is not in its lobby.");
            }
            m_session.IsGameStarted = true;
            foreach (NetworkSession view in m_session.Machines)
            {
                view.QueueGameStarted();
            }
        }

        /// <summary>
        /// Returns the gamer with the id, or null.
        /// </summary>
        /// <param name="gamerId">The gamer's <see cref="NetworkGamer.Id"/>.</param>
        public NetworkGamer FindGamerById(byte gamerId)
        {
            foreach (NetworkGamer gamer in m_allGamers)
            {
                if (gamer.Id == gamerId)
                {
                    return gamer;
                }
            }
            return null;
        }

        /// <summary>
        /// Leaves the session. When the host leaves, the session ends for every machine.
        /// </summary>
        public void Dispose()
        {
            if (m_isDisposed)
            {
                return;
            }
            m_isDisposed = true;
            m_pendingEvents.Clear();
            if (IsHost)
            {
                sm_findableSessions.Remove(m_session);
            }
            m_session.RemoveMachine(this);
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Adds this view's object for a gamer of the shared session and queues GamerJoined.
        /// </summary>
        internal void AddGamer(SharedGamer sharedGamer)
        {
            NetworkMachine machine;
            if (!m_machines.TryGetValue(sharedGamer.Owner, out machine))
            {
                machine = new NetworkMachine();
                m_machines.Add(sharedGamer.Owner, machine);
            }
            NetworkGamer gamer;
            if (sharedGamer.Owner == this)
            {
                LocalNetworkGamer localGamer = new LocalNetworkGamer(this, sharedGamer, machine);
                m_localGamers.Add(localGamer);
                gamer = localGamer;
            }
            else
            {
                gamer = new NetworkGamer(this, sharedGamer, machine);
                m_remoteGamers.Add(gamer);
            }
            machine.GamerList.Add(gamer);
            m_allGamers.Add(gamer);
            m_pendingEvents.Enqueue(delegate { OnGamerJoined(gamer); });
        }

        /// <summary>
        /// Removes this view's object for a gamer who left and queues GamerLeft.
        /// </summary>
        internal void RemoveGamer(SharedGamer sharedGamer)
        {
            NetworkGamer gamer = FindGamer(sharedGamer);
            if (gamer == null)
            {
                return;
            }
            m_remoteGamers.Remove(gamer);
            m_allGamers.Remove(gamer);
            gamer.Machine.GamerList.Remove(gamer);
            m_pendingEvents.Enqueue(delegate { OnGamerLeft(gamer); });
        }

        /// <summary>
        /// Queues GameStarted.
        /// </summary>
        internal void QueueGameStarted()
        {
            m_pendingEvents.Enqueue(OnGameStarted);
        }

        /// <summary>
        /// Queues SessionEnded.
        /// </summary>
        internal void QueueSessionEnded()
        {
            m_pendingEvents.Enqueue(OnSessionEnded);
        }

        /// <summary>
        /// Sends a packet from a gamer of this view to everyone (recipient null) or to one gamer, and empties the writer.
        /// </summary>
        internal void Send(LocalNetworkGamer sender, PacketWriter data, NetworkGamer recipient)
        {
            ThrowIfDisposed();
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            byte[] packet = data.TakeData();
            if (m_session.IsEnded)
            {
                return;
            }
            foreach (NetworkSession view in m_session.Machines)
            {
                if (recipient == null || recipient.SharedGamer.Owner == view)
                {
                    view.Deliver(packet, sender.SharedGamer, recipient == null ? null : recipient.SharedGamer);
                }
            }
        }

        /// <summary>
        /// Queues a packet for this view's gamers (or only the recipient), with the sender as this view sees him.
        /// </summary>
        private void Deliver(byte[] packet, SharedGamer sender, SharedGamer recipient)
        {
            NetworkGamer senderGamer = FindGamer(sender);
            foreach (LocalNetworkGamer localGamer in m_localGamers)
            {
                if (recipient == null || localGamer.SharedGamer == recipient)
                {
                    localGamer.Enqueue(senderGamer, packet);
                }
            }
        }

        private NetworkGamer FindGamer(SharedGamer sharedGamer)
        {
            foreach (NetworkGamer gamer in m_allGamers)
            {
                if (gamer.SharedGamer == sharedGamer)
                {
                    return gamer;
                }
            }
            return null;
        }

        private void OnGamerJoined(NetworkGamer gamer)
        {
            EventHandler<GamerJoinedEventArgs> handler = GamerJoined;
            if (handler != null)
            {
                handler(this, new GamerJoinedEventArgs(gamer));
            }
        }

        private void OnGamerLeft(NetworkGamer gamer)
        {
            EventHandler<GamerLeftEventArgs> handler = GamerLeft;
            if (handler != null)
            {
                handler(this, new GamerLeftEventArgs(gamer));
            }
        }

        private void OnGameStarted()
        {
            EventHandler<GameStartedEventArgs> handler = GameStarted;
            if (handler != null)
            {
                handler(this, new GameStartedEventArgs());
            }
        }

        private void OnSessionEnded()
        {
            EventHandler<NetworkSessionEndedEventArgs> handler = SessionEnded;
            if (handler != null)
            {
                handler(this, new NetworkSessionEndedEventArgs());
            }
        }

        private void ThrowIfDisposed()
        {
            if (m_isDisposed)
            {
                throw new ObjectDisposedException("NetworkSession");
            }
        }

        private static List<SignedInGamer> ToGamerList(IEnumerable<SignedInGamer> localGamers)
        {
            if (localGamers == null)
            {
                throw new ArgumentNullException("localGamers");
            }
            List<SignedInGamer> gamers = new List<SignedInGamer>();
            foreach (SignedInGamer gamer in localGamers)
            {
                if (gamer == null)
                {
                    throw new ArgumentException("A local gamer is null.", "localGamers");
                }
                gamers.Add(gamer);
            }
            if (gamers.Count < 1 || gamers.Count > 4)
            {
                throw new ArgumentOutOfRangeException("localGamers", "Between 1 and 4 local gamers are needed.");
            }
            return gamers;
        }
        #endregion
    }

    /// <summary>
    /// A gamer's state shared by the views of all machines.
    /// </summary>
    internal sealed class SharedGamer
    {
        private readonly byte m_id;
        private readonly NetworkSession m_owner;
        private readonly SignedInGamer m_signedInGamer;
        private bool m_isReady;

        public SharedGamer(byte id, NetworkSession owner, SignedInGamer signedInGamer)
        {
            m_id = id;
            m_owner = owner;
            m_signedInGamer = signedInGamer;
        }

        /// <summary>The id, the same on every machine.</summary>
        public byte Id { get { return m_id; } }

        /// <summary>The view of the machine the gamer plays on.</summary>
        public NetworkSession Owner { get { return m_owner; } }

        /// <summary>The profile the gamer plays with.</summary>
        public SignedInGamer SignedInGamer { get { return m_signedInGamer; } }

        /// <summary>The gamertag of the profile.</summary>
        public string Gamertag { get { return m_signedInGamer.Gamertag; } }

        /// <summary>Whether the gamer is ready.</summary>
        public bool IsReady
        {
            get { return m_isReady; }
            set { m_isReady = value; }
        }
    }

    /// <summary>
    /// The in-memory session that the views of all machines share.
    /// </summary>
    internal sealed class SharedNetworkSession
    {
        #region Fields
        private readonly NetworkSessionType m_type;
        private readonly int m_maxGamers;
        private readonly int m_privateGamerSlots;
        private readonly List<NetworkSession> m_machines = new List<NetworkSession>();
        private readonly List<SharedGamer> m_gamers = new List<SharedGamer>();
        private NetworkSession m_hostMachine;
        private SharedGamer m_hostGamer;
        private byte m_nextGamerId;
        private bool m_isGameStarted;
        private bool m_isEnded;
        #endregion

        public SharedNetworkSession(NetworkSessionType type, int maxGamers, int privateGamerSlots)
        {
            m_type = type;
            m_maxGamers = maxGamers;
            m_privateGamerSlots = privateGamerSlots;
        }

        #region Properties
        /// <summary>The kind of session.</summary>
        public NetworkSessionType Type { get { return m_type; } }

        /// <summary>The views of the machines still in the session.</summary>
        public List<NetworkSession> Machines { get { return m_machines; } }

        /// <summary>The gamers of the session, in the order they came.</summary>
        public List<SharedGamer> Gamers { get { return m_gamers; } }

        /// <summary>The view of the machine that created the session.</summary>
        public NetworkSession HostMachine { get { return m_hostMachine; } }

        /// <summary>The first gamer of the host machine.</summary>
        public SharedGamer HostGamer { get { return m_hostGamer; } }

        /// <summary>How many public places are free.</summary>
        public int OpenPublicGamerSlots
        {
            get { return Math.Max(0, m_maxGamers - m_privateGamerSlots - m_gamers.Count); }
        }

        /// <summary>Whether the host started the game.</summary>
        public bool IsGameStarted
        {
            get { return m_isGameStarted; }
            set { m_isGameStarted = value; }
        }

        /// <summary>Whether the host left, ending the session.</summary>
        public bool IsEnded { get { return m_isEnded; } }
        #endregion

        #region Methods
        /// <summary>
        /// Adds a machine (its view) with its gamers; the first machine is the host.
        /// </summary>
        public void AddMachine(NetworkSession view, List<SignedInGamer> signedInGamers)
        {
            List<SharedGamer> newGamers = new List<SharedGamer>();
            foreach (SignedInGamer signedInGamer in signedInGamers)
            {
                SharedGamer gamer = new SharedGamer(NextFreeGamerId(), view, signedInGamer);
                m_gamers.Add(gamer);
                newGamers.Add(gamer);
            }
            if (m_hostMachine == null)
            {
                m_hostMachine = view;
                m_hostGamer = newGamers[0];
            }
            foreach (NetworkSession otherView in m_machines)
            {
                foreach (SharedGamer gamer in newGamers)
                {
                    otherView.AddGamer(gamer);
                }
            }
            m_machines.Add(view);
            foreach (SharedGamer gamer in m_gamers)
            {
                view.AddGamer(gamer);
            }
        }

        /// <summary>
        /// Removes a machine that left: its gamers leave the other views; if it was the host, the session ends.
        /// </summary>
        public void RemoveMachine(NetworkSession view)
        {
            m_machines.Remove(view);
            if (view == m_hostMachine)
            {
                if (!m_isEnded)
                {
                    m_isEnded = true;
                    foreach (NetworkSession otherView in m_machines)
                    {
                        otherView.QueueSessionEnded();
                    }
                }
                return;
            }
            if (m_isEnded)
            {
                return;
            }
            List<SharedGamer> leavingGamers = m_gamers.FindAll(delegate(SharedGamer gamer) { return gamer.Owner == view; });
            foreach (SharedGamer gamer in leavingGamers)
            {
                m_gamers.Remove(gamer);
                foreach (NetworkSession otherView in m_machines)
                {
                    otherView.RemoveGamer(gamer);
                }
            }
        }

        private byte NextFreeGamerId()
        {
            while (m_gamers.Exists(delegate(SharedGamer gamer) { return gamer.Id == m_nextGamerId; }))
            {
                m_nextGamerId++;
            }
            byte id = m_nextGamerId;
            m_nextGamerId++;
            return id;
        }
        #endregion
    }
    #endregion
}
