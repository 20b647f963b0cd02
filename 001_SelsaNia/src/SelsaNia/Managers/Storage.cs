/*
 * Lets a player pick a storage device through the Guide's selector and keeps the chosen device
 * while it is connected. If the Guide is already on screen, the request is only recorded, and
 * Update opens the selector once the Guide closes, so Update must keep being called while
 * IsChoosing is true. The StorageSelected callback ends the choice and stores the result.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;

namespace SelsaNia.Managers
{
    /// <summary>
    /// Manager that takes care of handling Storage choosing
    /// </summary>
    public class Storage
    {

        #region Fields

        /// <summary>
        /// Player index whose selector is shown; -1 means the selector opens without a player.
        /// </summary>
        int m_playerChoosing = -1;
        StorageDevice m_storageDevice;
        bool m_isChoosing;
        /// <summary>
        /// Set when a request arrived while the Guide was visible, so the selector still has to be
        /// opened by Update.
        /// </summary>
        bool m_waitChoose;

        #endregion

        #region Properties

        public bool IsChoosing { get { return m_isChoosing; } }

        public bool IsConnected
        {
            get { return (m_storageDevice != null && m_storageDevice.IsConnected); }
        }

        public StorageDevice StorageDevice { get { return m_storageDevice; } }

        #endregion

        #region Methods

        public Storage()
        {

        }

        public void ChooseStorage(int player)
        {
            m_playerChoosing = player;

            // The selector is opened only while the Guide is closed; otherwise the request waits
            // for Update.
            if (Guide.IsVisible)
            {
                m_waitChoose = true;
                m_isChoosing = true;
            }
            else
            {
                m_isChoosing = true;
                Guide.BeginShowStorageDeviceSelector((PlayerIndex)player, StorageSelected, "Choose storage");
            }
        }

        /// <summary>
        /// Used on loading thread from gameState
        /// </summary>
        public void ChooseStorage()
        {
            m_playerChoosing = -1;

            if (Guide.IsVisible)
            {
                m_waitChoose = true;
                m_isChoosing = true;
            }
            else
            {
                m_isChoosing = true;
                Guide.BeginShowStorageDeviceSelector(StorageSelected, "Choose storage");
            }
        }

        /// <summary>
        /// Used on loading thread
        /// </summary>
        public void Update()
        {
            // Opens a deferred selector once the Guide has closed, using the player stored by the
            // last ChooseStorage call.
            if (m_waitChoose)
            {
                if (!Guide.IsVisible)
                {
                    m_waitChoose = false;
                    if (m_playerChoosing > -1)
                    {
                        Guide.BeginShowStorageDeviceSelector((PlayerIndex)m_playerChoosing, StorageSelected, "Choose storage");
                    }
                    else
                    {
                        Guide.BeginShowStorageDeviceSelector(StorageSelected, "Choose storage");
                    }

                    m_isChoosing = true;
                }
            }

        }

        /// <summary>
        /// Ends the choice on every result; a null or disconnected device leaves the previously
        /// stored device in place.
        /// </summary>
        void StorageSelected(IAsyncResult result)
        {
            m_isChoosing = false;

            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
            if (device != null)
            {
                if (device.IsConnected)
                {
                    m_storageDevice = device;
                }
            }

        }

        #endregion
    }
}
