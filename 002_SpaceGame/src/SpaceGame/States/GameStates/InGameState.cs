/*
 * Runs one timed match: Instance hands over the player list and resets the announcer flags, Enter
 * builds a full-screen overlay under the GUI key "Full", and each Update counts down from the
 * match length, shows and announces fixed time marks, and watches for a held Back button. The
 * match ends by switching to EndGameState with the same player list, either when the clock reaches
 * zero or after Back has been held for three seconds. Draw renders the scene once per player
 * through that player's camera, with that player's radar and GUI switched on only for its own
 * pass, then draws the shared overlay on top. Exit removes the "Full" overlay that Enter added.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SelsaNia;
using SelsaNia.Graphics;
using SelsaNia.GUIs;
using static SelsaNia.Manager;
using SelsaNia.States;
using SpaceGame.Players;
using SpaceGame.Maps;

namespace SpaceGame.States.GameStates
{
	public class InGameState : State<SpaceGame>
	{
		/// <summary>
		/// One shared instance that is reused every time a match is entered.
		/// </summary>
		private static InGameState sm_instance;

		private float m_timeLength = 180.0f;

		/// <summary>
		/// One flag per announcer window, from index 0 for two minutes to index 8 for one second,
		/// so each cue plays once rather than on every frame spent inside its window; only Instance
		/// clears them, not Enter.
		/// </summary>
		private bool[] m_soundPlayed = new bool[9];

		private List<Player> m_players;

		private UIElement m_fullRootElement;

		private TextUIElement m_exitText;

		/// <summary>
		/// Zero means the clock has not been read yet; Enter resets it so that the first Update
		/// after entering records the start time.
		/// </summary>
		float m_startTime = 0.0f;
		/// <summary>
		/// Seconds for which Back has been held without a break; any frame without Back puts it
		/// back to zero.
		/// </summary>
		private float m_exitTimer = 0.0f;

		/// <summary>
		/// Creates the instance on first use and, on every call, replaces the player list and
		/// clears the announcer flags, so it must be called before each new match is entered.
		/// </summary>
		public static InGameState Instance(List<Player> players)
		{
			if (sm_instance == null)
			{
				sm_instance = new InGameState();
			}
			sm_instance.m_players = players;
			for (int i = 0; i < sm_instance.m_soundPlayed.Length; i++)
			{
				sm_instance.m_soundPlayed[i] = false;
			}
			return sm_instance;
		}

		public override void Enter(SpaceGame caller)
		{
			m_startTime = 0.0f;
			// Trial mode gets 65 seconds, so the 2-minute window (120 to 115) is never reached and
			// the first announcement heard is the 1-minute one.
			if (Guide.IsTrialMode == true)
			{
				m_timeLength = 65.0f;
			}
			else
			{
				m_timeLength = 180.0f;
			}

			// Hidden by default so that the per-player GUI.Draw passes skip it; Draw makes it
			// visible only for its own final pass.
			m_fullRootElement = new UIElement();
			m_fullRootElement.Visible = false;
			GUI.Elements.Add("Full", m_fullRootElement);

			// A vertical divider is added for two or more players and a horizontal one for three
			// or more, matching how the screen is split.
			if (m_players.Count > 1)
			{
				GraphicalUIElement verticalSeperatorElement = new GraphicalUIElement(Content.Game.Load<Texture2D>("Graphics/GUI_VerticalSeperatorMetal"), new Vector2(0.5f, 0.5f));
				verticalSeperatorElement.Size = new Vector2(0.01f, 1.0f);
				m_fullRootElement.Childs.Add("VerticalSeperator", verticalSeperatorElement);
			}
			if (m_players.Count > 2)
			{
				GraphicalUIElement horizontalSeperatorElement = new GraphicalUIElement(Content.Game.Load<Texture2D>("Graphics/GUI_HorizontalSeparatorMetal"), new Vector2(0.5f, 0.5f));
				horizontalSeperatorElement.Rotation = (float)Math.PI;
				horizontalSeperatorElement.Size = new Vector2(1.0f, 0.017777f);
				m_fullRootElement.Childs.Add("HorizontalSeperator", horizontalSeperatorElement);
			}

			
			// Shared countdown label; Update decides its text and visibility on every frame.
			m_fullRootElement.Childs.Add("TimeText", new TextUIElement(Graphic.Font, ""));
			m_fullRootElement.Childs["TimeText"].Position = new Vector2(0.5f, 0.5f);
			m_fullRootElement.Childs["TimeText"].Size = new Vector2(1.5f);
			m_fullRootElement.Childs["TimeText"].Visible = false;

			m_fullRootElement.Childs.Add("ExitText", new TextUIElement(Graphic.Font, "Hold [Back] for 3 seconds\nto exit."));
			m_fullRootElement.Childs["ExitText"].Position = new Vector2(0.5f, 0.25f);
			m_fullRootElement.Childs["ExitText"].Size = new Vector2(1.5f);
			m_fullRootElement.Childs["ExitText"].Visible = false;

			// Kept as a typed reference so Update can toggle the exit hint without a dictionary
			// lookup.
			m_exitText = (TextUIElement)m_fullRootElement.Childs["ExitText"];
		}

		public override void Exit(SpaceGame caller)
		{
			GUI.Elements.Remove("Full");
		}

		public override void Update(SpaceGame caller, float deltaTime)
		{
			// The start time is read inside Update, not in Enter, because GameTime comes from the
			// caller that drives Update.
			if (m_startTime == 0.0f)
			{
				m_startTime = Convert.ToSingle(caller.GameTime.TotalGameTime.TotalSeconds);
			}

			Map map = (Map)Scene.ActiveScene;

			float time = Convert.ToSingle(caller.GameTime.TotalGameTime.TotalSeconds);
			// Remaining seconds; for example, with a length of 180, a start at 10 s and a current
			// time of 72 s, this gives 180 - 62 = 118, which falls in the 2-minute window.
			float gameTime = m_timeLength - (time - m_startTime);

			// Hidden first on every frame, so the label only shows while gameTime lies inside one
			// of the windows below.
			m_fullRootElement.Childs["TimeText"].Visible = false;

			// Each window is an open interval, so a frame landing exactly on a bound such as 120.0
			// shows nothing; the sound flag makes the cue play once, while the text is set again
			// on every frame in the window.
			if (gameTime < 120.0f && gameTime > 115.0f)
			{
				if (m_soundPlayed[0] == false)
				{
					Sound.GetCue("Main", "AnnouncerTimeRemaining2M").Play();
					m_soundPlayed[0] = true;
				}

				m_fullRootElement.Childs["TimeText"].Text = "2 Minutes Remaining";
				m_fullRootElement.Childs["TimeText"].Visible = true;
			}
			if (gameTime < 60.0f && gameTime > 55.0f)
			{
				if (m_soundPlayed[1] == false)
				{
					Sound.GetCue("Main", "AnnouncerTimeRemaining1M").Play();
					m_soundPlayed[1] = true;
				}

				m_fullRootElement.Childs["TimeText"].Text = "1 Minute Remaining";
				m_fullRootElement.Childs["TimeText"].Visible = true;
			}
			if (gameTime < 30.0f && gameTime > 25.0f)
			{
				if (m_soundPlayed[2] == false)
				{
					Sound.GetCue("Main", "AnnouncerTimeRemaining30S").Play();
					m_soundPlayed[2] = true;
				}

				m_fullRootElement.Childs["TimeText"].Text = "30 Seconds Remaining";
				m_fullRootElement.Childs["TimeText"].Visible = true;
			}
			if (gameTime < 10.0f && gameTime > 9.0f)
			{
				if (m_soundPlayed[3] == false)
				{
					Sound.GetCue("Main", "AnnouncerTimeRemaining10S").Play();
					m_soundPlayed[3] = true;
				}

				m_fullRootElement.Childs["TimeText"].Text = "10 Seconds Remaining";
				m_fullRootElement.Childs["TimeText"].Visible = true;
			}
			if (gameTime < 5.0f && gameTime > 4.0f)
			{
				if (m_soundPlayed[4] == false)
				{
					Sound.GetCue("Main", "AnnouncerTimeRemaining5S").Play();
					m_soundPlayed[4] = true;
				}

				m_fullRootElement.Childs["TimeText"].Text = "5 Seconds Remaining";
				m_fullRootElement.Childs["TimeText"].Visible = true;
			}
			if (gameTime < 4.0f && gameTime > 3.0f)
			{
				if (m_soundPlayed[5] == false)
				{
					Sound.GetCue("Main", "AnnouncerTimeRemaining4S").Play();
					m_soundPlayed[5] = true;
				}

				m_fullRootElement.Childs["TimeText"].Text = "4 Seconds Remaining";
				m_fullRootElement.Childs["TimeText"].Visible = true;
			}
			if (gameTime < 3.0f && gameTime > 2.0f)
			{
				if (m_soundPlayed[6] == false)
				{
					Sound.GetCue("Main", "AnnouncerTimeRemaining3S").Play();
					m_soundPlayed[6] = true;
				}

				m_fullRootElement.Childs["TimeText"].Text = "3 Seconds Remaining";
				m_fullRootElement.Childs["TimeText"].Visible = true;
			}
			if (gameTime < 2.0f && gameTime > 1.0f)
			{
				if (m_soundPlayed[7] == false)
				{
					Sound.GetCue("Main", "AnnouncerTimeRemaining2S").Play();
					m_soundPlayed[7] = true;
				}

				m_fullRootElement.Childs["TimeText"].Text = "2 Seconds Remaining";
				m_fullRootElement.Childs["TimeText"].Visible = true;
			}
			if (gameTime < 1.0f && gameTime > 0.0f)
			{
				if (m_soundPlayed[8] == false)
				{
					Sound.GetCue("Main", "AnnouncerTimeRemaining1S").Play();
					m_soundPlayed[8] = true;
				}

				m_fullRootElement.Childs["TimeText"].Text = "1 Second Remaining";
				m_fullRootElement.Childs["TimeText"].Visible = true;
			}

			// The state change does not return early, so the exit check and the GUI, scene and
			// sound updates below still run on this frame.
			if (gameTime <= 0.0f)
			{
				caller.StateMachine.ChangeState(EndGameState.Instance(m_players));
			}

			bool exit = false;
			// Only players with a gamepad index of zero or more are checked, so keyboard players
			// (negative indices) cannot trigger the hold-to-exit.
			foreach (Player player in m_players)
			{
				if (player.GamePad >= 0)
				{
					if (Input.NewGamePadStates[player.GamePad].IsButtonDown(Buttons.Back) == true)
					{
						exit = true;
					}
				}
			}

			// Back held by any one player is enough, and the timer keeps running as long as
			// someone holds it; for example, at 60 frames per second about 180 frames of holding
			// reach 3.0.
			if (exit == true)
			{
				m_exitTimer += deltaTime;
				m_exitText.Visible = true;
				if (m_exitTimer >= 3.0f)
				{
					caller.StateMachine.ChangeState(EndGameState.Instance(m_players));
				}
			}
			else
			{
				m_exitTimer = 0.0f;
				m_exitText.Visible = false;
			}

			GUI.Update(deltaTime);
			Scene.Update(caller.GameTime);
			Sound.Update();
		}

		public override void Draw(SpaceGame caller)
		{
			// Each player's pass draws over the whole frame with its own camera, and the order
			// matters: the radar and player GUI are shown just before their draw and hidden right
			// after, so no other player's view picks them up.
			Graphic.GraphicsDevice.Clear(Color.Black);

			foreach (Player player in m_players)
			{
				player.Ship.Radar.Visible = true;
				Camera.SetActiveCamera(player.Camera);
				Graphic.Draw();
				player.Ship.Radar.Visible = false;

				player.GUI.Visible = true;
				GUI.Draw();
				player.GUI.Visible = false;
			}
			// Camera 0 is made active again once the per-player passes are done.
			Camera.SetActiveCamera(0);
			
			// The overlay is drawn last and on its own, so the separators and timer text sit on
			// top of every player's view.
			m_fullRootElement.Visible = true;
			GUI.Draw();
			m_fullRootElement.Visible = false;
		}
	}
}
