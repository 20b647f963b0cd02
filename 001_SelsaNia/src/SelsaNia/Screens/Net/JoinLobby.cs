/*
 * Runs a two-panel screen for finding and joining network sessions: a left menu with Refresh and
 * Back, and a right list of found sessions. Each Update reads gamepad input from every gamer in
 * JoinedGamers, and m_leftActive decides which panel receives it. It then polls Manager.Session: a
 * finished search fills the list once, a finished join moves to the GameLobby screen, and a join
 * error shows a popup. JoinedGamers must be assigned before the first Update, because it is
 * iterated without a null check.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using SelsaNia.GUIs;
using SelsaNia.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace SelsaNia.Screens.Net
{
    public class JoinLobby : Screen
    {
        public List<SignedInGamer> JoinedGamers
        {
            get { return m_joinedGamers; }
            set { m_joinedGamers = value; }
        }

        /// <summary>
        /// Which panel takes input: true for the menu, false for the session list.
        /// </summary>
        private bool m_leftActive = true;
        private ButtonMenuElement m_mainMenu;
        private ListElement m_sessionList;
		/// <summary>
		/// True only while the list holds real sessions; the right panel can be entered only then.
		/// </summary>
		private bool m_showing;
        /// <summary>
        /// Set once a finished search has been copied into the list, so FillList runs once per
        /// search rather than every frame.
        /// </summary>
        private bool m_findingDone;
        private bool m_joining;
        private List<SignedInGamer> m_joinedGamers;
        

        public override void LoadContent()
        {
            GraphicalUIElement background = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
            background.Position = new Vector2(0.1f, 0.1f);
            background.Size = new Vector2(0.3f, 0.4f);
            background.Color = Color.Gray;
            background.OriginType = SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("MenuBackground", background);

            GraphicalUIElement listBackground = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
            listBackground.Position = new Vector2(0.55f, 0.1f);
            listBackground.Size = new Vector2(0.35f, 0.8f);
            listBackground.Color = Color.Gray;
            listBackground.OriginType = SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("ListBackground", listBackground);

            m_mainMenu = new ButtonMenuElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"), new Vector2(0.21f, 0.135f), new Vector2(0.2f, 0.05f));
            m_mainMenu.AddMenu("Refresh list", "REFRESH");
            m_mainMenu.AddSeperator(); 
            m_mainMenu.AddMenu("Back", "BACK");
            GUIRoot.Childs.Add("MainMenu", m_mainMenu);

            m_sessionList = new ListElement(new Vector2(0.6f, 0.12f), 20, Manager.Graphic.Font);
            // The list starts with a prompt entry whose id is "0"; real entries use session
            // indexes as ids.
            m_sessionList.Add("Refresh list please", "0");
            m_sessionList.UpdateList();
            GUIRoot.Childs.Add("SessionList", m_sessionList);
        }

        public override void Activate()
        {
            base.Activate();
        }

        public override void Update(float deltaTime)
        {
            foreach (SignedInGamer gamer in m_joinedGamers)
            {
                // Every gamer in the list drives the same menu and list, so any of their gamepads
                // can navigate.
                int index = (int)gamer.PlayerIndex;
                if (m_leftActive)
                {
                    if (Manager.Input.IsGamePadButtonPressed(index, Buttons.DPadUp) || Manager.Input.IsGamePadButtonPressed(index, Buttons.LeftThumbstickUp))
                        m_mainMenu.MenuNext();
                    if (Manager.Input.IsGamePadButtonPressed(index, Buttons.DPadDown) || Manager.Input.IsGamePadButtonPressed(index, Buttons.LeftThumbstickDown))
                        m_mainMenu.MenuPrevious();
                    if (Manager.Input.IsGamePadButtonPressed(index, Buttons.DPadRight) || Manager.Input.IsGamePadButtonPressed(index, Buttons.LeftThumbstickRight))
                    {
						// Moving right does nothing until a search has produced at least one
						// session.
						if(m_showing)
                        	m_leftActive = false;
                    }
                    if (Manager.Input.IsGamePadButtonPressed(index, Buttons.A))
                        MenuSelect();
                }
                else
                {
                    if (Manager.Input.IsGamePadButtonPressed(index, Buttons.DPadUp) || Manager.Input.IsGamePadButtonPressed(index, Buttons.LeftThumbstickUp))
                    {
                        m_sessionList.MoveUp();
                    }
                    if (Manager.Input.IsGamePadButtonPressed(index, Buttons.DPadDown) || Manager.Input.IsGamePadButtonPressed(index, Buttons.LeftThumbstickDown))
                    {
                        m_sessionList.MoveDown();
                    }
                    if (Manager.Input.IsGamePadButtonPressed(index, Buttons.DPadLeft) || Manager.Input.IsGamePadButtonPressed(index, Buttons.LeftThumbstickLeft))
                    {
                        m_leftActive = true;
                    }
                    if (Manager.Input.IsGamePadButtonPressed(index, Buttons.A))
                        Connect();
                }

            }

            // Fills the list when no search is running, results are not already shown, the current
            // search has not been handled yet, and results exist.
            if (!Manager.Session.IsFinding && m_showing == false && m_findingDone==false)
                if (Manager.Session.AvailableSessions != null)
                    FillList();

            // A completed join that produced a session leaves this screen. Otherwise, a completed
            // join with an error reports it and moves focus to the session list.
            if (!Manager.Session.IsJoining && Manager.Session.NetworkSession != null)
                Manager.Screen.Change("GameLobby");
            else if (!Manager.Session.IsJoining && Manager.Session.HasJoinError)
            {
                Manager.Screen.PopUp("Could not join", 2f);
                m_leftActive = false;
            }

            base.Update(deltaTime);
        }

        private void MenuSelect()
        {
            switch (m_mainMenu.GetSelectedId())
            {
                case "REFRESH":
                    Refresh();
                    break;
                case "BACK":
                    Manager.Screen.Change("LocalLobby");
                    break;
            }
        }

        private void Connect()
        {
            // Joining needs at least one found session, so the prompt entries' "0" id is never
            // used as a session index while the list is empty.
            if (Manager.Session.AvailableSessions != null && Manager.Session.AvailableSessions.Count > 0)
            {
                m_showing = false;
                // The selected id is the session's index set by FillList. For example, the third
                // row has id "2" and joins AvailableSessions[2]. m_showing is cleared first, so
                // the right panel cannot be re-entered while joining.
                Manager.Session.StartJoin(int.Parse(m_sessionList.GetSelectedId()));
                m_leftActive = true;
            }
        }

        private void Refresh()
        {
            // Ignored while a search is running. Otherwise it shows a status entry, resets both
            // flags so Update loads the next finished search, and starts a search for the joined
            // gamers.
            if (!Manager.Session.IsFinding)
            {
                m_sessionList.Clear();
                m_sessionList.Add("Refreshing list", "0");
                m_sessionList.UpdateList();
                m_showing = false;
                m_findingDone = false;
                Manager.Session.StartFindSessions(m_joinedGamers); 
            }
        }

        private void FillList()
        {
            m_sessionList.Clear();
            for (int i = 0; i < Manager.Session.AvailableSessions.Count; i++)
            {
                AvailableNetworkSession session = Manager.Session.AvailableSessions[i];
                // Row text is the host gamertag, current players and total slots. For example, 2
                // players with 2 open public slots shows "2/4".
                m_sessionList.Add(session.HostGamertag + "  " + session.CurrentGamerCount + "/" + (session.CurrentGamerCount + session.OpenPublicGamerSlots).ToString(), i.ToString());
            }
            m_sessionList.UpdateList();
            m_findingDone = true;

            // With zero results m_showing stays false, so the right panel remains locked and the
            // list shows a notice instead.
            if (Manager.Session.AvailableSessions.Count > 0)
            {
                m_showing = true;
            }
            else
            {
                m_sessionList.Clear();
                m_sessionList.Add("No sessions found", "0");
                m_sessionList.UpdateList();
            }
        }
    }
}
