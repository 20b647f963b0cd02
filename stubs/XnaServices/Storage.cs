// Stand-in for XNA's Microsoft.Xna.Framework.Storage (Xbox hard drives and memory units), which MonoGame lacks:
// the only device is a folder of this machine's user data under Environment.SpecialFolder.LocalApplicationData.
using System;
using System.IO;
using System.Reflection;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// A storage device chosen with Guide.BeginShowStorageDeviceSelector: here a folder of this machine's user data.
    /// </summary>
    public sealed class StorageDevice
    {
        #region Fields
        private readonly string m_folderPath;
        #endregion

        #region Constructor
        private StorageDevice(string folderPath)
        {
            m_folderPath = folderPath;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Whether the device can be used: whether its folder exists.
        /// </summary>
        public bool IsConnected
        {
            // Connected here means only that the folder exists; XNA reports whether the drive or
            // memory unit is attached.
            get { return Directory.Exists(m_folderPath); }
        }

        /// <summary>
        /// The folder the device stands for.
        /// </summary>
        internal string FolderPath
        {
            get { return m_folderPath; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The device of this machine's user data for the running game, its folder created if missing.
        /// </summary>
        internal static StorageDevice UserDataDevice()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            string gameName = entryAssembly != null ? entryAssembly.GetName().Name : "SelsaNia";
            string folderPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), gameName, "Storage");
            Directory.CreateDirectory(folderPath);
            return new StorageDevice(folderPath);
        }
        #endregion
    }
}
