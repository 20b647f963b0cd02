/*
 * Writes a file that arrives in pieces from one network gamer into a folder given at construction.
 * StartDownload creates the file, WriteData appends chunks only while a transfer is running, and
 * FinishDownload closes the file and marks the transfer done.
 */
using System.Linq;
using Microsoft.Xna.Framework.Net;
using System.IO;

using SelsaNia.Objects.Network;

namespace SelsaNia.Objects.Network
{
    public class FileDownload
    {
        public NetworkGamer From
        {
            get { return m_from; }
        }

        public bool SendingStarted
        {
            get { return m_sendingStarted; }
        }
        public bool SendingFinished
        {
            get { return m_sendingFinished; }
        }
        public string Path
        {
            get { return m_path; }
        }

        private NetworkGamer m_from;
        private bool m_sendingStarted = false;
        private bool m_sendingFinished = false;

        private FileStream m_fileStream;
        private string m_path = "";

        public FileDownload(NetworkGamer from, string path)
        {
            m_from = from;
            m_path = path;
        }

        public void StartDownload(string filename)
        {
            // Starting again while a transfer is running closes the open stream first, so only one
            // file handle is held.
            if (m_sendingStarted)
                m_fileStream.Close();
            // FileMode.Create replaces any existing file of that name in the target folder.
            m_fileStream = new FileStream(System.IO.Path.Combine(m_path, filename), FileMode.Create);
            m_sendingStarted = true;
        }

        /// <summary>
        /// Chunks that arrive before StartDownload are dropped.
        /// </summary>
        public void WriteData(byte[] bytes, int numberOfBytes)
        {
            if (m_sendingStarted)
            {
                m_fileStream.Write(bytes, 0, numberOfBytes);
            }
        }

        public void FinishDownload()
        {
            // Needs an earlier StartDownload, because the stream field is only set there.
            m_fileStream.Close();

            m_sendingStarted = false;
            m_sendingFinished = true;
        }

    }
}
