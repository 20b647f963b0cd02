/*
 * Shows a "Loading..." screen, then builds the match: Draw paints the text and sets m_drawed, and
 * the next Update creates the Map, registers it as the active scene "SpaceMap", puts every player
 * into in-game control, adds a ScalingController to the map's physics simulator, and switches to
 * InGameState with the same player list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SelsaNia;
using SelsaNia.Graphics;
using SelsaNia.GUIs;
using static SelsaNia.Manager;
using SelsaNia.Scenes;
using SelsaNia.States;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Controllers;
using SpaceGame.Players;
using SpaceGame.Maps;

namespace SpaceGame.States.GameStates
{
	public class LoadMapState : State<SpaceGame>
	{
		private static LoadMapState sm_instance;

		/// <summary>
		/// Set by Draw, so the map is only built after at least one frame with the loading text has
		/// been shown.
		/// </summary>
		private bool m_drawed = false;

		private List<Player> m_players;

		public LoadMapState()
		{

		}

		public static LoadMapState Instance(List<Player> players)
		{
			if (sm_instance == null)
			{
				sm_instance = new LoadMapState();
			}

			sm_instance.m_players = players;

			return sm_instance;
		}

		public override void Enter(SpaceGame caller)
		{
			// Reset on every entry so that each visit shows the loading text again before doing
			// the work.
			m_drawed = false;

			UIElement rootElement = new UIElement();
			GUI.Elements.Add("Root", rootElement);

			TextUIElement loadingText = new TextUIElement(Graphic.Font, "Loading...");
			loadingText.OriginType = SpriteOriginType.Middle;
			loadingText.Position = new Vector2(0.5f, 0.5f);
			loadingText.Size = new Vector2(2.0f);
			rootElement.Childs.Add("LoadingText", loadingText);
		}

		public override void Exit(SpaceGame caller)
		{
			GUI.Elements.Remove("Root");
		}

		public override void Update(SpaceGame caller, float deltaTime)
		{
			// The heavy map creation runs inside Update, after Draw has already presented the
			// loading text, so the screen does not sit blank while the map loads.
			if (m_drawed == true)
			{
				Map map = new Map(m_players);
				Manager.Scene.LoadedScenes.Add("SpaceMap", map);
				Manager.Scene.SetActiveScene("SpaceMap");

				foreach (Player player in m_players)
				{
					player.StateMachine.ChangeState(PlayerStates.InGameControlState.Instance());
				}
				
            	// The controller is added after the map and the player states are in place and
            	// before InGameState takes over.
            	map.PhysicsSimulator.Add(new ScalingController(1.0f / (1000f*1), 1.0f / (100f*1)));

				caller.StateMachine.ChangeState(InGameState.Instance(m_players));
			}

			GUI.Update(deltaTime);
			Sound.Update();
		}

		public override void Draw(SpaceGame caller)
		{
			caller.GraphicsDevice.Clear(Color.Black);
			
			Graphic.Draw();
			GUI.Draw();

			// Setting the flag at the end of Draw sets up the next Update to build the map.
			m_drawed = true;
		}
	}
}
