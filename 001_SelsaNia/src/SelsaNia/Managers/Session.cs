/*
 * Wraps one XNA network session and the traffic around it: creating, finding and joining sessions,
 * a shared match timer, and file transfers between gamers. Finding and joining run asynchronously.
 * StartFindSessions, StartJoin and StartJoinInvited only set flags, and the callbacks EndFind and
 * EndJoin fill in the results that callers poll through IsFinding, IsJoining, AvailableSessions
 * and HasJoinError. Update must be called every frame to pump the session and push pending
 * uploads. The caller hands each received packet to ParsePacket, which drives downloads and the
 * three-step timer handshake that SynchronizeClients starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;

using SelsaNia.Objects.Network;

namespace SelsaNia.Managers
{
    /// <summary>
    /// Manager that takes care of network sessions
    /// </summary>
    public class Session
    {
        #region Fields
        /// <summary>
        /// Session kind used by Create and by both the find and join calls, so set it before
        /// starting either.
        /// </summary>
        NetworkSessionType m_sessionType;
        int m_maxLocalPlayers = 4;
        int m_maxPlayers = 4;

        NetworkSession m_session;
        /// <summary>
        /// Result of the last find: null while a find is running or after one failed, and the list
        /// that StartJoin indexes into.
        /// </summary>
        AvailableNetworkSessionCollection m_availableSessions;
        bool m_isFinding;
        bool m_isJoining;
        bool m_isJoiningInvited;

        bool m_hasJoinError;

        /// <summary>
        /// Local game time in milliseconds at which the shared timer started; zero means not
        /// started, which ParsePacket and IsTimerStarted rely on.
        /// </summary>
        double m_timerStart = 0;
        /// <summary>
        /// True once this machine's start time has been corrected for latency, or straight away on
        /// the host.
        /// </summary>
        bool m_timerAdjusted;

        List<NetworkGamer> m_lastTopList;

        /// <summary>
        /// One writer is reused for every outgoing packet; see GetPacketWriter.
        /// </summary>
        PacketWriter m_packetWriter = new PacketWriter();
        PacketReader m_packetReader = new PacketReader();

        Dictionary<int, FileDownload> m_fileDownloads = new Dictionary<int, FileDownload>();
        Dictionary<int, FileUpload> m_fileUploads = new Dictionary<int, FileUpload>();
        /// <summary>
        /// Transfers are keyed by a caller-chosen id, and uploads that StartUpload left Queued wait
        /// here until Update moves them into m_fileUploads.
        /// </summary>
        Dictionary<int, FileUpload> m_fileUploadQueue = new Dictionary<int, FileUpload>();


        #endregion

        #region Properties

        public NetworkSessionType Type
        {
            get { return m_sessionType; }
            set
            {
                m_sessionType = value;
            }
        }

        public int MaxLocalPlayers
        {
            get { return m_maxLocalPlayers; }
            // Ignored while a session object exists, so the limits cannot change under a live
            // session.
            set { if (m_session == null) m_maxLocalPlayers = value; }
        }

        public int MaxPlayers
        {
            get { return m_maxPlayers; }
            set { if (m_session == null) m_maxPlayers = value; }
        }

        public NetworkSession NetworkSession { get { return m_session; } }

        public AvailableNetworkSessionCollection AvailableSessions { get { return m_availableSessions; } }

        public bool IsFinding
        {
            get { return m_isFinding; }
        }

        public bool IsJoining
        {
            get { return m_isJoining; }
        }

        public bool HasJoinError
        {
            get
            {
                // Reading the flag clears it, so a join failure is reported only to the first
                // caller that asks.
                bool hasJoinError = m_hasJoinError;
                m_hasJoinError = false;
                return hasJoinError;
            }
        }

        /// <summary>
        /// Both conditions are needed: a client has a start time as soon as TimerStart arrives, but
        /// it counts as started only after the TimerAdjust correction.
        /// </summary>
        public bool IsTimerStarted { get { return (m_timerStart != 0 && m_timerAdjusted); } }

        public bool HasActiveSession
        {
            get
            {
                if (m_session != null)
                {
                    if (!m_session.IsDisposed) return true;
                    else return false;
                }
                else return false;
            }
        }

        public List<NetworkGamer> LastTopList
        {
            get { return m_lastTopList; }
            set { m_lastTopList = value; }
        }
        #endregion

        #region Methods

        public Session()
        {

        }

        public void Create(List<SignedInGamer> players)
        {
            if (m_session == null)
            {
                // Uses zero private slots and no session properties, and does nothing if a session
                // already exists, so Disconnect must come first before creating a new one.
                m_session = NetworkSession.Create(m_sessionType, players, m_maxPlayers, 0, null);
            }
        }

        public void Disconnect()
        {
            if (m_session != null)
            {
                m_session.Dispose();
                m_session = null;
            }
            // Clearing the timer here makes IsTimerStarted false for the next session.
            ClearTimer();
        }

        public void StartFindSessions(List<SignedInGamer> players)
        {
            // Cleared first so that callers never read the results of an earlier search while
            // m_isFinding is true.
            m_availableSessions = null;
            m_isFinding = true;
            NetworkSession.BeginFind(m_sessionType, players, null, EndFind, "Finding sessions");
        }

        /// <summary>
        /// Callback for BeginFind; any exception leaves AvailableSessions null, so a finished find
        /// with a null list means the search failed.
        /// </summary>
        void EndFind(IAsyncResult result)
        {
            try
            {
                m_availableSessions = NetworkSession.EndFind(result);
            }
            catch (Exception)
            {
                m_availableSessions = null;
            }

            m_isFinding = false;
        }

        public void StartJoin(int index)
        {
            m_isJoining = true;
            m_hasJoinError = false;
            // index refers to AvailableSessions from the last completed find, so that list must be
            // non-null and the index must be below its Count.
            NetworkSession.BeginJoin(m_availableSessions[index], EndJoin, "Joining session");
        }

        public void StartJoinInvited()
        {
            m_isJoining = true;
            // m_isJoiningInvited tells the shared EndJoin callback which End method matches this
            // request.
            m_isJoiningInvited = true;
            m_hasJoinError = false;
            NetworkSession.BeginJoinInvited(Gamer.SignedInGamers.Count, EndJoin, "Joining session invited");
        }

        /// <summary>
        /// Shared callback for both join kinds: a NetworkSessionJoinException becomes HasJoinError
        /// with no session, and IsJoining is cleared after success or that exception.
        /// </summary>
        void EndJoin(IAsyncResult result)
        {
            try
            {
                if (m_isJoiningInvited)
                {
                    m_isJoiningInvited = false;
                    m_session = NetworkSession.EndJoinInvited(result);
                }
                else m_session = NetworkSession.EndJoin(result);
            }
            catch (NetworkSessionJoinException)
            {
                m_session = null;
                m_hasJoinError = true;
            }
            m_isJoining = false;
        }

        public void Update()
        {
            if (m_session != null)
            {
                // The session is pumped first, so incoming packets and gamer changes are processed
                // before uploads send more data.
                m_session.Update();

                // Updates file uploads

                foreach (KeyValuePair<int, FileUpload> fileUpload in m_fileUploads)
                {
                    // Each unfinished upload sends its next chunk every frame.
                    if (!fileUpload.Value.SendingFinished)
                        fileUpload.Value.SendData();
                    else
                    {
                        // The loop breaks right after this removal because the dictionary changed
                        // during enumeration; so at most one finished upload is retired per
                        // Update, and uploads later in the order skip sending this frame.
                        m_fileUploads.Remove(fileUpload.Key);

                        // Retry queued ones
                        if (m_fileUploadQueue.Count > 0)
                        {

                            foreach (KeyValuePair<int, FileUpload> uploadQueue in m_fileUploadQueue)
                            {
                                // Each queued upload gets a retry in turn, and the first one that
                                // is no longer Queued moves to the active uploads; the break again
                                // follows a change to the collection being enumerated.
                                uploadQueue.Value.StartUploadRetry();
                                if (!uploadQueue.Value.Queued)
                                {
                                    m_fileUploads.Add(uploadQueue.Key, uploadQueue.Value);
                                    m_fileUploadQueue.Remove(uploadQueue.Key);
                                    break;
                                }
                            }
                        }

                        break;
                    }
                }
            }
        }

        public void ParsePacket(NetworkGamer sender, byte packetType, PacketReader reader)
        {

            // Get a filedownload if there is one
            FileDownload download = null;
            // If several downloads come from the same sender, the last one in enumeration order
            // wins; file packets from a sender with no download are ignored.
            foreach (KeyValuePair<int, FileDownload> fileDownload in m_fileDownloads)
            {
                if (fileDownload.Value.From == sender)
                    download = fileDownload.Value;
            }

            PacketWriter writer = null;
            switch ((PacketType)packetType)
            {
                case PacketType.FileTransferStarted:
                    if (download != null)
                    {
                        string filename = reader.ReadString();
                        download.StartDownload(filename);
                    }
                    break;
                case PacketType.FileTransferBytes:
                    if (download != null)
                    {
                        // Bytes arrive as an Int32 length followed by that many bytes.
                        int byteCount = reader.ReadInt32();
                        download.WriteData(reader.ReadBytes(byteCount), byteCount);
                    }
                    break;
                case PacketType.FileTransferFinished:
                    if (download != null)
                    {
                        download.FinishDownload();
                    }
                    break;
                case PacketType.TimerStart:
                    // Client side of the handshake: the start is taken from local game time on
                    // arrival, and later TimerStart packets are ignored until ClearTimer resets it
                    // to zero.
                    if (m_timerStart == 0)
                    {
                        m_timerStart = Manager.GameTime.TotalGameTime.TotalMilliseconds;
                        writer = GetPacketWriter((byte)PacketType.TimerStartAck);
                        m_session.LocalGamers[0].SendData(
                            writer, SendDataOptions.Reliable, sender);
                    }
                    break;
                case PacketType.TimerStartAck:
                    // Host side: the time since the host started is the round trip to this client,
                    // and half of it estimates the one-way delay; for example, an ack arriving 80
                    // ms after the start sends an adjustment of 40.
                    double diff = GetTimeElapsed();
                    diff /= 2;
                    writer = GetPacketWriter((byte)PacketType.TimerAdjust);
                    writer.Write(diff);
                    ((LocalNetworkGamer)NetworkSession.Host).SendData(
                        writer, SendDataOptions.Reliable, sender);
                    break;
                case PacketType.TimerAdjust:
                    if (!m_timerAdjusted)
                    {
                        double adjust = reader.ReadDouble();
                        // Moving the start back by the delay makes this client's elapsed time run
                        // ahead by that amount, close to the host's; with adjust 40, a start of
                        // 5000 becomes 4960. Only the first adjustment is applied.
                        m_timerStart -= adjust;
                        m_timerAdjusted = true;
                    }
                    break;
            }
        }

        public void SynchronizeClients()
        {
            // Only the host starts the timer, and it counts as adjusted at once because its clock
            // is the reference; with no recipient given, TimerStart goes to every gamer in the
            // session.
            if (m_session.IsHost)
            {
                m_timerStart = Manager.GameTime.TotalGameTime.TotalMilliseconds;
                m_timerAdjusted = true;
                PacketWriter writer = GetPacketWriter((byte)PacketType.TimerStart);
                ((LocalNetworkGamer)NetworkSession.Host).SendData(
                    writer, SendDataOptions.Reliable);
            }
        }

        public double GetTimeElapsed()
        {
            // Milliseconds since the timer start on this machine's game clock; the value is
            // meaningful only once the timer has started.
            return Manager.GameTime.TotalGameTime.TotalMilliseconds - m_timerStart;
        }

        public float GetTimeElapsedSingle()
        {
            return Convert.ToSingle( GetTimeElapsed() );            
        }

        public void ClearTimer()
        {
            m_timerStart = 0;
            m_timerAdjusted = false;
        }

        public PacketWriter GetPacketWriter(byte type)
        {
            // Each call appends the type byte to the one shared writer, so each packet must be
            // built and sent before the next call.
            m_packetWriter.Write(type);
            return m_packetWriter;
        }

        public PacketReader GetPacketReader()
        {
            return m_packetReader;
        }

        public void WaitForFile(int id, NetworkGamer from, string path)
        {
            // Register the download before the sender starts, since ParsePacket ignores file
            // packets from a sender with no download; Dictionary.Add throws on a duplicate id.
            m_fileDownloads.Add(id, new FileDownload(from, path));
        }

        public bool IsFileDownloadDone(int id)
        {
            // Throws for an id never passed to WaitForFile.
            return m_fileDownloads[id].SendingFinished;
        }

        public void ClearFileDownloads()
        {
            // FinishDownload runs for each download that has started before all records are
            // dropped.
            foreach (KeyValuePair<int, FileDownload> fileDownload in m_fileDownloads)
                if (fileDownload.Value.SendingStarted)
                    fileDownload.Value.FinishDownload();
            m_fileDownloads.Clear();
        }

        public void SendFile(int id, LocalNetworkGamer from, NetworkGamer to, string path, string filename)
        {
            FileUpload fileUpload = new FileUpload(from, to);
            fileUpload.StartUpload(filename, path);

            // StartUpload decides whether the upload can begin now or must wait in the queue for
            // Update.
            if (fileUpload.Queued) m_fileUploadQueue.Add(id, fileUpload);
            else m_fileUploads.Add(id, fileUpload);
        }

        public bool IsFileUploadDone(int id)
        {
            FileUpload fileUpload;
            // An id in neither dictionary counts as done, which covers uploads that Update already
            // retired as well as ids never sent.
            if (!m_fileUploads.TryGetValue(id, out fileUpload))
                return !m_fileUploadQueue.ContainsKey(id);
            return fileUpload.SendingFinished;
        }

        public void ClearFileUploads()
        {
            // Drops all uploads and queued uploads without sending anything more.
            m_fileUploads.Clear();
            m_fileUploadQueue.Clear();
        }

        #endregion
    }
}
