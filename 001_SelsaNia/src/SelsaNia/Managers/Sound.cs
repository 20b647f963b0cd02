using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using SelsaNia.Objects.Sound;

namespace SelsaNia.Managers
{
    /// <summary>
    /// Sound upper class which simplifies the sound process of XNA.
    /// </summary>
    public class Sound
    {
        private AudioEngine m_engine;
        private List<WaveBank> m_waveBanks = new List<WaveBank>();
        private Dictionary<string, SoundBank> m_soundBanks = new Dictionary<string, SoundBank>();
        /// <summary>
        /// Positions averaged by GetAverageListener.
        /// </summary>
        private List<SoundListener> m_activeListeners = new List<SoundListener>();

        /// <summary>
        /// AudioEngine being used.
        /// </summary>
        public AudioEngine Engine { get { return m_engine; } }

        /// <summary>
        /// List off all the active listeners in the world.
        /// </summary>
        public List<SoundListener> ActiveListeners
        {
            get { return m_activeListeners; }
            set { m_activeListeners = value; }
        }

        public Sound()
        {
        }

        /// <summary>
        /// Load the sound engine with the specified xgs file.
        /// </summary>
        /// <param name="filePath">Path to the .xgs file.</param>
        public void LoadEngine(string filePath)
        {
            // Must run before any bank is loaded, since every bank is built on this engine.
            m_engine = new AudioEngine(filePath);
        }

        /// <summary>
        /// Load a wave bank.
        /// </summary>
        /// <param name="filePath">Path to the .xwb file</param>
        /// <param name="streaming">True if it is a streaming file, meaning it will be continuesly loaded.</param>
        public void LoadWaveBank(string filePath, bool streaming)
        {
            if (streaming)
            {
                // Streaming bank with offset 0 and packet size 4.
                m_waveBanks.Add(new WaveBank(m_engine, filePath, 0, 4));
            }
            else
            {
                m_waveBanks.Add(new WaveBank(m_engine, filePath));
            }
        }

        /// <summary>
        /// Load a sound bank.
        /// </summary>
        /// <param name="name">Name of the soundbank</param>
        /// <param name="filePath">Path to the .xsb file.</param>
        public void LoadSoundBank(string name, string filePath)
        {
            // Add throws on a repeated bank name.
            m_soundBanks.Add(name, new SoundBank(m_engine, filePath));
        }

        /// <summary>
        /// Get a cue from a specific soundbank.
        /// </summary>
        /// <param name="soundBankName">Name of the soundbank the cue is in.</param>
        /// <param name="cueName">Name of the cue.</param>
        /// <returns>Cue.</returns>
        public Cue GetCue(string soundBankName, string cueName)
        {
            // Throws KeyNotFoundException for an unknown bank name.
            return m_soundBanks[soundBankName].GetCue(cueName);
        }

        /// <summary>
        /// Get a soundbank.
        /// </summary>
        /// <param name="soundBankName">Name of the soundbank to get.</param>
        /// <returns>Soundbank.</returns>
        public SoundBank GetSoundBank(string soundBankName)
        {
            return m_soundBanks[soundBankName];
        }

        /// <summary>
        /// Update the sound engine, needed for continous sounds.
        /// </summary>
        public void Update()
        {
            // Does nothing until LoadEngine has run.
            if (m_engine != null)
            {
                m_engine.Update();
            }
        }

        /// <summary>
        /// Get the average listener based on all listeners.
        /// </summary>
        /// <returns>AudioListener with the averaged position of all listeners.</returns>
        public AudioListener GetAverageListener()
        {
            AudioListener listener = new AudioListener();
            // With no listeners, a default listener is returned. With one, it is returned as is,
            // including velocity and orientation. With several, only X and Z are averaged, Y is 0,
            // and the other fields keep their defaults. Example: (0,5,0) and (4,1,2) give (2,0,1).
            if (m_activeListeners.Count == 1)
            {
                listener = m_activeListeners[0].Listener;
            }
            else if (m_activeListeners.Count > 1)
            {
                Vector2 averageLocation = Vector2.Zero;
                foreach (SoundListener sListener in m_activeListeners)
                {
                    averageLocation += new Vector2(sListener.Listener.Position.X, sListener.Listener.Position.Z);
                }
                averageLocation /= m_activeListeners.Count;
                listener.Position = new Vector3(averageLocation.X, 0.0f, averageLocation.Y);
            }
            return listener;
        }
    }
}
