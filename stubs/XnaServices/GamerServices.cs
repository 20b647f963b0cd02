// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (Xbox LIVE profiles, the Guide overlay and the
// Marketplace), which MonoGame lacks: profiles are local offline profiles "Player1".."Player4" signed in by
// Guide.ShowSignIn, there is no Guide overlay, the game always runs as an unpaid trial, the Marketplace refuses,
// and the storage device selector picks a folder of this machine's user data at once.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Game component that XNA games add to use gamer services. Here there is nothing to pump.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        /// <summary>
        /// Creates the component for the game.
        /// </summary>
        /// <param name="game">The game the component belongs to.</param>
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    /// <summary>
    /// The system overlay: sign-in, Marketplace and storage device selection.
    /// </summary>
    public static class Guide
    {
        #region Fields
        private const string ShowStorageDeviceSelectorOperation = "Guide.BeginShowStorageDeviceSelector";

        private static bool sm_simulateTrialMode;
        private static bool sm_testFullGame;
        #endregion

        #region Properties
        /// <summary>
        /// Always false: there is no Guide overlay that could cover the game.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Whether the game runs as a trial. Always true: nothing here can tell that the game was paid for.
        /// Only a test's own call to <see cref="TestFullGame"/> gives the full-game answer.
        /// </summary>
        public static bool IsTrialMode
        {
            // The default answer here is trial mode, unlike XNA on Windows, where IsTrialMode is
            // false unless SimulateTrialMode is set.
            get { return sm_simulateTrialMode || !sm_testFullGame; }
        }

        /// <summary>
        /// Forces trial mode on. It can only add trial mode; clearing it never makes the game a full game.
        /// </summary>
        public static bool SimulateTrialMode
        {
            get { return sm_simulateTrialMode; }
            set { sm_simulateTrialMode = value; }
        }

        /// <summary>
        /// Test-only: when true (and <see cref="SimulateTrialMode"/> is false), <see cref="IsTrialMode"/> answers
        /// false. Only tests set it; nothing in the game, its settings or its environment does.
        /// </summary>
        internal static bool TestFullGame
        {
            get { return sm_testFullGame; }
            set { sm_testFullGame = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Would open the Marketplace offer of the game. There is no Marketplace, so it always refuses.
        /// </summary>
        /// <param name="player">The controller of the buying gamer.</param>
        /// <exception cref="InvalidOperationException">Always.</exception>
        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new InvalidOperationException("There is no Marketplace: the game cannot be bought from here (player " + player + ").");
        }

        /// <summary>
        /// Signs in a local offline profile ("Player1".."Player4") for every player index of the first
        /// <paramref name="paneCount"/> that has none. Offline profiles are not LIVE profiles, so when
        /// <paramref name="onlineOnly"/> is true nobody is signed in.
        /// </summary>
        /// <param name="paneCount">How many player indices are offered (1 to 4).</param>
        /// <param name="onlineOnly">Whether only Xbox LIVE profiles may sign in.</param>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            // This accepts 3 panes, unlike XNA, which allows only 1, 2 or 4.
            if (paneCount < 1 || paneCount > 4)
            {
                throw new ArgumentOutOfRangeException("paneCount");
            }
            if (onlineOnly)
            {
                return;
            }
            // The profiles are signed in before this method returns, unlike XNA, where ShowSignIn
            // only opens the overlay and sign-in happens later.
            for (int index = 0; index < paneCount; index++)
            {
                PlayerIndex playerIndex = (PlayerIndex)index;
                if (Gamer.SignedInGamers[playerIndex] == null)
                {
                    Gamer.SignedInGamers.SignIn(new SignedInGamer("Player" + (index + 1), playerIndex));
                }
            }
        }

        /// <summary>
        /// Selects the storage device for a player. Completes at once and calls <paramref name="callback"/> before returning.
        /// </summary>
        /// <param name="player">The controller of the choosing player.</param>
        /// <param name="callback">Called with the completed result.</param>
        /// <param name="state">The caller's state object.</param>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return CompletedAsyncResult.Complete(ShowStorageDeviceSelectorOperation, callback, state, StorageDevice.UserDataDevice(), null);
        }

        /// <summary>
        /// Selects the storage device for any player. Completes at once and calls <paramref name="callback"/> before returning.
        /// </summary>
        /// <param name="callback">Called with the completed result.</param>
        /// <param name="state">The caller's state object.</param>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return CompletedAsyncResult.Complete(ShowStorageDeviceSelectorOperation, callback, state, StorageDevice.UserDataDevice(), null);
        }

        /// <summary>
        /// Returns the selected device: a connected folder of this machine's user data.
        /// </summary>
        /// <param name="result">What BeginShowStorageDeviceSelector returned.</param>
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)CompletedAsyncResult.End(result, ShowStorageDeviceSelectorOperation);
        }
        #endregion
    }

    /// <summary>
    /// A gamer: a signed-in profile or a member of a network session.
    /// </summary>
    public abstract class Gamer
    {
        #region Fields
        private static readonly SignedInGamerCollection sm_signedInGamers = new SignedInGamerCollection();

        private readonly string m_gamertag;
        private object m_tag;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a gamer with the given gamertag.
        /// </summary>
        internal Gamer(string gamertag)
        {
            m_gamertag = gamertag;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The profiles signed in on this machine, in player index order.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return sm_signedInGamers; }
        }

        /// <summary>
        /// The gamer's name.
        /// </summary>
        public string Gamertag
        {
            get { return m_gamertag; }
        }

        /// <summary>
        /// Any object the game wants to attach to the gamer.
        /// </summary>
        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }
        #endregion
    }

    /// <summary>
    /// A profile signed in on this machine with a controller.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        #region Fields
        private readonly PlayerIndex m_playerIndex;
        private readonly GamerPrivileges m_privileges = new GamerPrivileges();
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an offline profile. Tests may create profiles of a second simulated machine with it.
        /// </summary>
        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            m_playerIndex = playerIndex;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The controller the profile is signed in with.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return m_playerIndex; }
        }

        /// <summary>
        /// What the profile may do. Offline profiles may do nothing that needs Xbox LIVE.
        /// </summary>
        public GamerPrivileges Privileges
        {
            get { return m_privileges; }
        }
        #endregion
    }

    /// <summary>
    /// What a signed-in profile may do.
    /// </summary>
    public class GamerPrivileges
    {
        /// <summary>
        /// Creates the privileges of an offline profile.
        /// </summary>
        internal GamerPrivileges()
        {
        }

        /// <summary>
        /// Always false: offline profiles cannot buy from the Marketplace.
        /// </summary>
        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    /// <summary>
    /// A read-only, live view of a list of gamers.
    /// </summary>
    /// <typeparam name="T">The kind of gamer.</typeparam>
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        /// <summary>
        /// Wraps the list; later changes to the list show through.
        /// </summary>
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }

    /// <summary>
    /// The profiles signed in on this machine, in player index order.
    /// </summary>
    public class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        #region Fields
        private readonly List<SignedInGamer> m_gamers;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the empty collection.
        /// </summary>
        internal SignedInGamerCollection()
            : this(new List<SignedInGamer>())
        {
        }

        private SignedInGamerCollection(List<SignedInGamer> gamers)
            : base(gamers)
        {
            m_gamers = gamers;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The profile signed in with the controller, or null if there is none.
        /// </summary>
        /// <param name="playerIndex">The controller.</param>
        public SignedInGamer this[PlayerIndex playerIndex]
        {
            get
            {
                foreach (SignedInGamer gamer in m_gamers)
                {
                    if (gamer.PlayerIndex == playerIndex)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds a profile, keeping player index order.
        /// </summary>
        internal void SignIn(SignedInGamer gamer)
        {
            int position = 0;
            while (position < m_gamers.Count && m_gamers[position].PlayerIndex < gamer.PlayerIndex)
            {
                position++;
            }
            m_gamers.Insert(position, gamer);
        }
        #endregion
    }
}
