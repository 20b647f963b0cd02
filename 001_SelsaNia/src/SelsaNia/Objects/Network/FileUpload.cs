using System;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework.Net;
using SelsaNia.Managers;

namespace SelsaNia.Objects.Network
{
    /// <summary>
    /// Sends one file to a single gamer. Each SendData call sends at most one packet, so it must be
    /// called repeatedly until SendingFinished is true.
    /// </summary>
    public class FileUpload
    {
        private LocalNetworkGamer m_from;
        private NetworkGamer m_to;
        private bool m_sendingStarted = false;
        private bool m_sendingFinished = false;
        private bool m_queued = true;
        private string m_filename = "";
        private FileStream m_fileStream = null;
        private int m_sentBytes = 0;
        private string m_path = "";

        /// <summary>
        /// To who this file should be uploaded.
        /// </summary>
        public NetworkGamer To { get { return m_to; } }
        /// <summary>
        /// True if the upload of the file has started.
        /// </summary>
        public bool SendingStarted { get { return m_sendingStarted; } }
        /// <summary>
        /// True if the upload of the file has finished.
        /// </summary>
        public bool SendingFinished { get { return m_sendingFinished; } }
        /// <summary>
        /// Always starts at true. If it is successfully queued it should change to false.
        /// </summary>
        public bool Queued { get { return m_queued; } }
        /// <summary>
        /// Filename of this file upload.
        /// </summary>
        public string Filename { get { return m_filename; } }

        /// <summary>
        /// Create a new instance filled with needed fields.
        /// </summary>
        /// <param name="from">From who this file should be uploaded.</param>
        /// <param name="to">To who this file should be uploaded.</param>
        public FileUpload(LocalNetworkGamer from, NetworkGamer to)
        {
            m_from = from;
            m_to = to;
        }

        /// <summary>
        /// Method to start uploading a file.
        /// </summary>
        /// <param name="filename">The filename of the file to be uploaded.</param>
        /// <param name="path">The path of the file to be uploaded.</param>
        public void StartUpload(string filename, string path)
        {
            // The path and filename are stored before the open attempt so StartUploadRetry can
            // reopen the same file.
            m_path = path;
            m_filename = filename;
            // Check if file path is valid.
            try
            {
                // Access the file.
                m_fileStream = new FileStream(m_path, FileMode.Open);
            }
            catch (System.Exception)
            {
                // If unable to access file, then the file is missing or still in use.
                m_queued = true;
                // No packet is sent and Queued stays true, which tells the caller to try again
                // later with StartUploadRetry.
                return;
            }
            m_queued = false;
            m_sendingStarted = true;
            // The start packet carries only the filename; the file length is never sent, so the
            // end is signalled only by the finished packet.
            PacketWriter pWriter = Manager.Session.GetPacketWriter((byte)Objects.Network.PacketType.FileTransferStarted);
            pWriter.Write(m_filename);
            m_from.SendData(pWriter, SendDataOptions.Reliable | SendDataOptions.InOrder, m_to);
        }

        /// <summary>
        /// Retries uploading the file. Needed if the file was unable to be accessed during retrieve.
        /// </summary>
        public void StartUploadRetry()
        {
            // Check if file path is valid.
            try
            {
                // Access the file.
                m_fileStream = new FileStream(m_path, FileMode.Open);
            }
            catch (System.Exception)
            {
                // If unable to access file, then the file is missing or still in use.
                m_queued = true;
                return;
            }
            m_queued = false;
            m_sendingStarted = true;
            PacketWriter pWriter = Manager.Session.GetPacketWriter((byte)Objects.Network.PacketType.FileTransferStarted);
            pWriter.Write(m_filename);
            m_from.SendData(pWriter, SendDataOptions.Reliable | SendDataOptions.InOrder, m_to);
        }

        /// <summary>
        /// Called for sending the next bit of data of the uploading file.
        /// </summary>
        public void SendData()
        {
            // Before a successful start, and after finishing (which clears this flag), calls do
            // nothing.
            if (m_sendingStarted)
            {
                // The end check runs on the call after the last chunk, so the finished packet goes
                // out one call later. An empty file sends only the finished packet.
                if (m_sentBytes == m_fileStream.Length)
                {
                    // Close file since we are done with sending the file now.
                    m_fileStream.Close();
                    m_sendingStarted = false;
                    m_sendingFinished = true;

                    // Notify the gamer we have finished sending the file.
                    PacketWriter pWriter = Manager.Session.GetPacketWriter((byte)Objects.Network.PacketType.FileTransferFinished);
                    m_from.SendData(pWriter, SendDataOptions.Reliable | SendDataOptions.InOrder, m_to);
                }
                else
                {
                    // A 2500-byte file goes out as 1024, 1024 and 452 bytes, followed by the
                    // finished packet on the fourth call.
                    int bytesLeftToBeSent = 1024;

                    // Check if we can send 1024 bytes (1kb) of data per packet or if we have to
                    // send less data because the file remaining is lower.
                    if ((m_fileStream.Length - m_sentBytes) < 1024)
                        bytesLeftToBeSent = Convert.ToInt32(m_fileStream.Length) - m_sentBytes;

                    byte[] fileBytes = new byte[bytesLeftToBeSent];
                    m_fileStream.Read(fileBytes, 0, bytesLeftToBeSent);

                    // Send the remaining data.
                    PacketWriter pWriter = Manager.Session.GetPacketWriter((byte)Objects.Network.PacketType.FileTransferBytes);
                    // The count is written before the bytes so the receiver knows how many to
                    // read.
                    pWriter.Write(bytesLeftToBeSent);
                    pWriter.Write(fileBytes);
                    m_from.SendData(pWriter, SendDataOptions.Reliable | SendDataOptions.InOrder, m_to);

                    m_sentBytes += bytesLeftToBeSent;
                }
            }
        }
    }
}
