/*
 * Runs the end-of-game screen. Entering tears down the map scene and its sounds, strips each
 * player of base, ship and camera, ranks the players by score, and lists names and scores over a
 * background. It then plays a winner announcement and zeroes the scores. Update waits for Enter or
 * any gamepad's Start, ignoring presses in the first half second, and returns to PlayerJoinState
 * with the same players. Exit removes the "Root" GUI element that Enter adds, so the state can be
 * entered again; Instance hands out one shared object and replaces its player list on each call.
 */
using System.Collections.Generic;
using SelsaNia.States;
using SpaceGame.Players;
using SelsaNia.GUIs;
using SelsaNia;
using static SelsaNia.Manager;
using SelsaNia.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SelsaNia.Objects;
using Microsoft.Xna.Framework.Audio;

namespace SpaceGame.States.GameStates
{
    public class EndGameState : State<SpaceGame>
    {
        private static EndGameState sm_instance;

        private List<Player> m_players;
        private UIElement m_rootElement;
        /// <summary>
        /// Seconds since Enter; confirm presses count only once this passes 0.5.
        /// </summary>
        private float m_enterTimer;

        public static EndGameState Instance(List<Player> players)
        {
            if (sm_instance == null)
            {
                sm_instance = new EndGameState();
            }

            sm_instance.m_players = players;

            return sm_instance;
        }

        public override void Enter(SpaceGame caller)
        {
            m_enterTimer = 0;

            // Clears the scene's objects and particles, then unloads it and drops the loaded
            // "SpaceMap" entry.
            SelsaNia.Manager.Scene.ActiveScene.Root.RemoveAllChildren();

            Scene.ActiveScene.ParticleContainer.RemoveAllChildren();

            Scene.ClearActiveScene();
            Scene.LoadedScenes.Remove("SpaceMap");

            Sound.Engine.GetCategory("Default").Stop(AudioStopOptions.AsAuthored);

            m_rootElement = new UIElement();
            GUI.Elements.Add("Root", m_rootElement);

            GraphicalUIElement background = new GraphicalUIElement(Content.Game.Load<Texture2D>("Graphics/EndScreen"), new Vector2(0, 0));
            background.OriginType = SpriteOriginType.TopLeft;
            background.Size = new Vector2(1, 1);
            m_rootElement.Childs.Add("Background", background);


            #region Sorting

            // Insertion sort, highest score first. A player who ties an earlier one is placed
            // before it: with scores A 5, B 7, C 5 the list grows [A], then [B, A], then [B, C,
            // A].
            LinkedList<Player> sortedPlayers = new LinkedList<Player>();

            float drawHeight = 0.25f;

            foreach (Player player in m_players)
            {
                // Releases the player's game objects and resets the state machine to no state;
                // Score is kept for the ranking.
                player.Base.RemoveAllChildren();
                player.Ship.RemoveAllChildren();
                player.Base = null;
                player.Ship = null;
                player.Camera = null;
                player.StateMachine.Enabled = true;
                player.StateMachine.ChangeState(null);

                if (sortedPlayers.Count == 0)
                {
                    sortedPlayers.AddFirst(player);
                    continue;
                }

                bool added = false;

                for (LinkedListNode<Player> sortedPlayer = sortedPlayers.First; sortedPlayer != null; sortedPlayer = sortedPlayer.Next)
                {
                    if (player.Score >= sortedPlayer.Value.Score)
                    {
                        sortedPlayers.AddBefore(sortedPlayer, player);
                        added = true;
                        break;
                    }

                    if (sortedPlayer.Next == null)
                        break;
                }

                if (!added)
                {
                    sortedPlayers.AddLast(player);
                }
            }
            #endregion

            int count = 0;

            foreach (Player player in sortedPlayers)
            {
                TextUIElement top3Name = new TextUIElement(Manager.Graphic.Font, player.Name);

                top3Name.OriginType = SpriteOriginType.Left;
                top3Name.Size = new Vector2(2, 2);
                // Rows start at 0.25 and step by 0.15. Names are left-aligned at x 0.12 in the
                // player's color, and scores are right-aligned at x 0.48.
                top3Name.Position = new Vector2(0.12f, drawHeight + 0.15f * count);
                top3Name.Color = player.Color;

                m_rootElement.Childs.Add("NameField" + count, top3Name);

                // Shows the text of the player's "Score" GUI element, not the Score number used
                // for sorting.
                TextUIElement top3Score = new TextUIElement(Manager.Graphic.Font, player.GUI.Childs["Score"].Text);

                top3Score.OriginType = SpriteOriginType.Right;
                top3Score.Size = new Vector2(2, 2);
                top3Score.Position = new Vector2(0.48f, drawHeight + 0.15f * count);

                m_rootElement.Childs.Add("ScoreField" + count, top3Score);

                count++;
            }

            //Announce playcolor winner.

            if (sortedPlayers.Count == 1)
            {
                // Needs at least one player, since First is read without a check.
                PlayColorAnnounce(sortedPlayers.First.Value.Color);
            }
            else if (sortedPlayers.First.Value.Score == sortedPlayers.First.Next.Value.Score)
            {
                // Equal top scores count as a tie and announce CornflowerBlue, which
                // PlayColorAnnounce maps to Winner 0.
                PlayColorAnnounce(Color.CornflowerBlue);
            }
            else
            {
                PlayColorAnnounce(sortedPlayers.First.Value.Color);
            }

            //Reset player scores

            foreach (Player player in m_players)
            {
                // Zeroed only after the ranking and the announcement, which both read the scores.
                player.Score = 0;
            }
        }

        public override void Exit(SpaceGame caller)
        {
            // Removing "Root" lets the next Enter add it again under the same key.
            GUI.Elements.Remove("Root");
        }

        public override void Update(SpaceGame caller, float deltaTime)
        {
            m_enterTimer += deltaTime;

            // Enter and Start on gamepads 0 to 3 do the same thing. The return skips the GUI and
            // sound update in the frame the state changes.
            if (SelsaNia.Manager.Input.IsKeyboardButtonPressed(Keys.Enter))
            {
                if (m_enterTimer > 0.5f)
                {
                    caller.StateMachine.ChangeState(PlayerJoinState.Instance(m_players));
                    Sound.GetCue("Main", "MenuStart").Play();
                    return;
                }
            }

            for (int i = 0; i < 4; i++)
            {
                if (SelsaNia.Manager.Input.IsGamePadButtonPressed(i, Buttons.Start))
                {
                    if (m_enterTimer > 0.5f)
                    {
                        caller.StateMachine.ChangeState(PlayerJoinState.Instance(m_players));
                        Sound.GetCue("Main", "MenuStart").Play();
                        return;
                    }
                }
            }

            Manager.GUI.Update(deltaTime);
            SelsaNia.Manager.Sound.Update();
        }

        public override void Draw(SpaceGame caller)
        {
            Manager.GUI.Draw();
        }

        /// <summary>
        /// Maps the winning color to the cue's "Winner" variable: CornflowerBlue 0, Red 1, Green 2,
        /// Blue 3, Orange 4. Any other color leaves the variable unset, and the cue still plays.
        /// </summary>
        private void PlayColorAnnounce(Color color)
        {
            Cue cue = Sound.GetCue("Main", "AnnouncerWinner");

            if (color == Color.CornflowerBlue)
            {
                cue.SetVariable("Winner", 0);
            }
            else if (color == Color.Red)
            {
                cue.SetVariable("Winner", 1);
            }
            else if (color == Color.Green)
            {
                cue.SetVariable("Winner", 2);
            }
            else if (color == Color.Blue)
            {
                cue.SetVariable("Winner", 3);
            }
            else if (color == Color.Orange)
            {
                cue.SetVariable("Winner", 4);
            }

            cue.Play();
        }
    }
}
