/*
 * Lobby where up to four players join before a match: two keyboard slots use the gamepad ids -1
 * and -2, and controllers 0 to 3 use their own index. Update reads key and button presses, adds or
 * removes Player entries in m_addedPlayers, and calls UpdateList to refresh the name labels, the
 * select-box frame and the player colors. In trial mode it also shows a buy prompt, opens the
 * marketplace for the signed-in gamer on that pad, and limits the controller and second-keyboard
 * joins to one player. Start passes the very same list object on to LoadMapState, which in turn
 * passes it to InGameState.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SelsaNia;
using SelsaNia.Graphics;
using SelsaNia.GUIs;
using static SelsaNia.Manager;
using SelsaNia.States;
using SelsaNia.Scenes;
using FarseerGames.FarseerPhysics.Controllers;
using SpaceGame.Players;
using SpaceGame.Maps;

namespace SpaceGame.States.GameStates
{
	public class PlayerJoinState : State<SpaceGame>
	{
		private static PlayerJoinState sm_instance;

		/// <summary>
		/// Colors are handed out by position in the join list; only the first four are reachable,
		/// because every join path caps the list at four players.
		/// </summary>
		private Color[] m_colors = new Color[6];

		private UIElement m_rootElement;

		/// <summary>
		/// Instance(lastPlayers) replaces this list with one passed in from outside, so its
		/// contents can be kept from an earlier session.
		/// </summary>
		List<Player> m_addedPlayers = new List<Player>();
		
		/// <summary>
		/// Countdown for a temporary buy-text message; a value above zero means the message is
		/// showing, and when it runs out the default prompt comes back.
		/// </summary>
		private float m_changeBuyTextTime = 0.0f;
		/// <summary>
		/// Time since Enter; Enter and Start are ignored for the first 0.5 s so that a press
		/// carried over from the previous screen does not start a game at once.
		/// </summary>
		private float m_enterTimer = 0.0f;

		public static PlayerJoinState Instance()
		{
			if (sm_instance == null)
			{
				sm_instance = new PlayerJoinState();
			}
			return sm_instance;
		}

		/// <summary>
		/// Keeps the players passed in as the join list, so the lobby opens with them already
		/// joined; UpdateList in Enter shows them.
		/// </summary>
		public static PlayerJoinState Instance(List<Player> lastPlayers)
		{
			if (sm_instance == null)
			{
				sm_instance = new PlayerJoinState();
			}
			sm_instance.m_addedPlayers = lastPlayers;
			return sm_instance;
		}

		public override void Enter(SpaceGame caller)
		{
			// Only the enter timer is reset here; the player list and any running buy-text
			// countdown keep their values.
			m_enterTimer = 0.0f;
			m_colors[0] = Color.Red;
			m_colors[1] = Color.Green;
			m_colors[2] = Color.Blue;
			m_colors[3] = Color.Orange;
			m_colors[4] = Color.White;
			m_colors[5] = Color.Black;

			m_rootElement = new UIElement();
			GUI.Elements.Add("Root", m_rootElement);

			GraphicalUIElement backgroundBoxElement = new GraphicalUIElement(Content.Game.Load<Texture2D>("Graphics/PlayerSetup"), new Vector2(0.0f, 0.0f));
			backgroundBoxElement.Size = new Vector2(1.0f);
			backgroundBoxElement.OriginType = SpriteOriginType.TopLeft;
			m_rootElement.Childs.Add("BackgroundBox", backgroundBoxElement);

			GraphicalUIElement selectBoxElement = new GraphicalUIElement(Manager.Sprite.GetSpriteCopy("PlayerJoin"));
			selectBoxElement.Position = new Vector2(0.103f, 0.107f);
			selectBoxElement.OriginType = SpriteOriginType.TopLeft;
			selectBoxElement.Size = new Vector2(0.394f, 0.0f);
			selectBoxElement.Visible = false;
			m_rootElement.Childs.Add("SelectBox", selectBoxElement);

			TextUIElement buyTextElement = new TextUIElement(Graphic.Font, "Press [X] to buy this game");
			buyTextElement.Position = new Vector2(0.5f, 0.9f);
			buyTextElement.OriginType = SpriteOriginType.BottomMiddle;
			buyTextElement.Size = new Vector2(1.5f);
			// In the trial, the buy prompt is shown, and Update sets its visibility again every
			// frame, so it hides once the trial ends.
			buyTextElement.Visible = Guide.IsTrialMode;
			m_rootElement.Childs.Add("BuyText", buyTextElement);

			TextUIElement playerNameElement = new TextUIElement(Graphic.Font, "Test");
			playerNameElement.OriginType = SpriteOriginType.Left;
			playerNameElement.Size = new Vector2(1.5f);
			playerNameElement.Position = new Vector2(0.12f, 0.21f);
			m_rootElement.Childs.Add("Player1", playerNameElement);

			playerNameElement = new TextUIElement(Graphic.Font, "Test");
			playerNameElement.OriginType = SpriteOriginType.Left;
			playerNameElement.Size = new Vector2(1.5f);
			playerNameElement.Position = new Vector2(0.12f, 0.40f);
			m_rootElement.Childs.Add("Player2", playerNameElement);

			playerNameElement = new TextUIElement(Graphic.Font, "Test");
			playerNameElement.OriginType = SpriteOriginType.Left;
			playerNameElement.Size = new Vector2(1.5f);
			playerNameElement.Position = new Vector2(0.12f, 0.59f);
			m_rootElement.Childs.Add("Player3", playerNameElement);

			playerNameElement = new TextUIElement(Graphic.Font, "Test");
			playerNameElement.OriginType = SpriteOriginType.Left;
			playerNameElement.Size = new Vector2(1.5f);
			playerNameElement.Position = new Vector2(0.12f, 0.8f);
			m_rootElement.Childs.Add("Player4", playerNameElement);

			// Builds the labels from whatever players are already in the list.
			UpdateList();
		}

		public override void Exit(SpaceGame caller)
		{
			GUI.Elements.Remove("Root");
		}

		public override void Update(SpaceGame caller, float deltaTime)
		{
			m_enterTimer += deltaTime;

			m_rootElement.Childs["BuyText"].Visible = Guide.IsTrialMode;
			// Once the countdown drops below zero, the default prompt is restored and the timer is
			// clamped back to zero.
			if (m_changeBuyTextTime > 0.0f)
			{
				m_changeBuyTextTime -= deltaTime;
				if (m_changeBuyTextTime < 0.0f)
				{
					m_rootElement.Childs["BuyText"].Text = "Press [X] to buy this game";
					m_changeBuyTextTime = 0.0f;
				}
			}

			if (Input.IsKeyboardButtonPressed(Keys.B) == true)
			{
				// The first keyboard slot only checks the four-player cap, not the trial limit.
				if (IsGamePadUsed(-1) == false && m_addedPlayers.Count < 4)
				{
					// The new player's color comes from the current count, so a join taking the
					// list from 1 to 2 players gets m_colors[1].
					m_addedPlayers.Add(new Player(-1, m_colors[m_addedPlayers.Count], "Keyboard 1"));
					Sound.GetCue("Main", "MenuJoin").Play();
					UpdateList();
				}
			}

			if (Input.IsKeyboardButtonPressed(Keys.V) == true)
			{
				if (IsGamePadUsed(-1) == true)
				{
					for (int i = 0; i < m_addedPlayers.Count; i++)
					{
						if (m_addedPlayers[i].GamePad == -1)
						{
							// In trial mode the first keyboard player may only leave when it is
							// the sole player; outside trial mode it can always leave.
							if (m_addedPlayers.Count <= 1 || Guide.IsTrialMode == false)
							{
								m_addedPlayers[i].Clear();
								m_addedPlayers.RemoveAt(i);
								Sound.GetCue("Main", "MenuLeave").Play();
								UpdateList();
								break;
							}
						}
					}
				}
			}



			if (Input.IsKeyboardButtonPressed(Keys.Q) == true)
			{
				if (IsGamePadUsed(-2) == false)
				{
					// The second keyboard slot may always join an empty lobby; beyond that it
					// needs the full game and is capped at four.
					if (m_addedPlayers.Count < 1 || (Guide.IsTrialMode == false && m_addedPlayers.Count < 4))
					{
						m_addedPlayers.Add(new Player(-2, m_colors[m_addedPlayers.Count], "Keyboard 2"));
						Sound.GetCue("Main", "MenuJoin").Play();
						UpdateList();
					}
				}
			}
			if (Input.IsKeyboardButtonPressed(Keys.LeftShift) == true)
			{
				if (IsGamePadUsed(-2) == true)
				{
					for (int i = 0; i < m_addedPlayers.Count; i++)
					{
						if (m_addedPlayers[i].GamePad == -2)
						{
							m_addedPlayers[i].Clear();
							m_addedPlayers.RemoveAt(i);
							Sound.GetCue("Main", "MenuLeave").Play();
							UpdateList();
							break;
						}
					}
				}
			}



			if (Input.IsKeyboardButtonPressed(Keys.Y) == true)
			{
				caller.StateMachine.ChangeState(HelpState.Instance());
				Sound.GetCue("Main", "MenuStart").Play();
			}
			if (Input.IsKeyboardButtonPressed(Keys.Enter) == true && m_enterTimer > 0.5f)
			{
				Start(caller);
				// Start only changes state when at least one player has joined; if it did change,
				// Update returns so no more input is read for a screen that has already been left.
				if (caller.StateMachine.CurrentState != this)
					return;
			}
			

			for (int i = 0; i < 4; i++)
			{
				// Trial-only purchase path: it looks up the signed-in gamer whose PlayerIndex
				// matches this pad, and each way it can fail puts a message in place of the buy
				// text for 2 seconds.
				if (Guide.IsTrialMode)
				{
					if (Input.IsGamePadButtonPressed(i, Buttons.X) == true)
					{
						SignedInGamer gamer = null;

						foreach (SignedInGamer g in Gamer.SignedInGamers)
						{
							if ((int)g.PlayerIndex == i)
							{
								gamer = g;
								break;
							}
						}

						if (gamer != null)
						{
							if (gamer.Privileges.AllowPurchaseContent == true)
							{
								// Exceptions from ShowMarketplace are caught here and shown as a
								// message instead of being passed on.
								try
								{
									Guide.ShowMarketplace((PlayerIndex)i);
								}
								catch (Exception)
								{
									m_rootElement.Childs["BuyText"].Text = "Could not open marketplace";
									m_changeBuyTextTime = 2.0f;
								}
							}
							else
							{
								m_rootElement.Childs["BuyText"].Text = "You are not signed in to Xbox LIVE on this controller";
								m_changeBuyTextTime = 2.0f;
							}
						}
						else
						{
							m_rootElement.Childs["BuyText"].Text = "Gamepad not signed in";
							m_changeBuyTextTime = 2.0f;
						}
					}
				}

				if (Input.IsGamePadButtonPressed(i, Buttons.A) == true)
				{
					if (IsGamePadUsed(i) == false)
					{
						// When the lobby is full for the current mode, continue skips the rest of
						// this pad's checks on this frame, including B, Y, Back and Start.
						if ((m_addedPlayers.Count >= 1 && Guide.IsTrialMode == true) || m_addedPlayers.Count >= 4)
						{
							continue;
						}

						m_addedPlayers.Add(new Player(i, m_colors[m_addedPlayers.Count], "GamePad " + (i + 1)));
						Sound.GetCue("Main", "MenuJoin").Play();
						UpdateList();
					}
				}
				if (Input.IsGamePadButtonPressed(i, Buttons.B) == true)
				{
					if (IsGamePadUsed(i) == true)
					{
						for (int j = 0; j < m_addedPlayers.Count; j++)
						{
							if (m_addedPlayers[j].GamePad == i)
							{
								m_addedPlayers[j].Clear();
								m_addedPlayers.RemoveAt(j);
								Sound.GetCue("Main", "MenuLeave").Play();
								UpdateList();
								break;
							}
						}
					}
				}

				if (Input.IsGamePadButtonPressed(i, Buttons.Y) == true)
				{
					caller.StateMachine.ChangeState(HelpState.Instance());
					Sound.GetCue("Main", "MenuStart").Play();
				}
				// Back on any controller exits the whole game from the lobby.
				if (Input.IsGamePadButtonPressed(i, Buttons.Back) == true)
				{
					caller.Exit();
				}
				if (Input.IsGamePadButtonPressed(i, Buttons.Start) == true && m_enterTimer > 0.5f)
				{
					Start(caller);
					if (caller.StateMachine.CurrentState != this)
						return;
				}
			}

			GUI.Update(deltaTime);
			Sound.Update();
		}

		public override void Draw(SpaceGame caller)
		{
			caller.GraphicsDevice.Clear(Color.Black);

			GUI.Draw();
		}

		/// <summary>
		/// Does nothing with an empty list, so Enter and Start cannot begin a match with no
		/// players.
		/// </summary>
		private void Start(SpaceGame caller)
		{
			if (m_addedPlayers.Count > 0)
			{
				Sound.GetCue("Main", "MenuStart").Play();
				caller.StateMachine.ChangeState(LoadMapState.Instance(m_addedPlayers));
			}
		}

		/// <summary>
		/// A slot counts as taken when any joined player holds that gamepad id, which stops the
		/// same pad or keyboard from joining twice.
		/// </summary>
		private bool IsGamePadUsed(int gamePad)
		{
			foreach (Player player in m_addedPlayers)
			{
				if (player.GamePad == gamePad)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the whole lobby display from the list: all four labels are hidden first, and
		/// then one is shown per player in order.
		/// </summary>
		private void UpdateList()
		{
			m_rootElement.Childs["Player1"].Visible = false;
			m_rootElement.Childs["Player2"].Visible = false;
			m_rootElement.Childs["Player3"].Visible = false;
			m_rootElement.Childs["Player4"].Visible = false;

			m_rootElement.Childs["SelectBox"].Visible = false;
			// The select-box animation frame follows the player count, so two players show frame
			// 1; with nobody joined the box stays hidden.
			if (m_addedPlayers.Count >= 1)
			{
				m_rootElement.Childs["SelectBox"].Visible = true;
				((GraphicalUIElement)m_rootElement.Childs["SelectBox"]).Sprite.CurrentAnimation.CurrentFrame = m_addedPlayers.Count - 1;
			}
			
			int i = 0;
			foreach (Player player in m_addedPlayers)
			{
				// Colors are assigned again by position, so after a player leaves, everyone behind
				// it moves up one color.
				player.Color = m_colors[i];

				m_rootElement.Childs["Player" + (i + 1)].Text = player.Name;
				m_rootElement.Childs["Player" + (i + 1)].Visible = true;
				++i;
			}
		}
	}
}
