/*
 * Turns input into ship commands for one player each frame, chosen by the player's GamePad value:
 * two keyboard layouts, a no-input value, and a game pad path for every other value. Each action
 * works as an edge pair: a press sends Command and a release sends CommandRelease, so the ship
 * gets start and stop events rather than a held state it would have to poll. One shared instance
 * serves all players and stores nothing per player; everything comes in through the caller
 * argument. Enter and Exit do nothing, so switching into or out of this state adds no setup or
 * cleanup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceGame.Objects;
using SpaceGame.Players;

using SelsaNia;
using SelsaNia.States;

namespace SpaceGame.States.PlayerStates
{
    public class InGameControlState : State<Player>
    {
        /// <summary>
        /// The only field; it holds no per-player data, so all players can share the instance.
        /// </summary>
        private static InGameControlState sm_instance;

        public static InGameControlState Instance()
        {
            // Created on the first call and reused after that.
            if (sm_instance == null) sm_instance = new InGameControlState();
            return sm_instance;
        }

        public override void Enter(Player caller)
        {
        }

        public override void Update(Player caller, float deltaTime)
        {
            // Layout -1: the arrow keys thrust and turn, B fires, N runs the tractor beam, M shows
            // nearby objects and V boosts.
            if (caller.GamePad == -1)
            {
                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.Up))
                {
                    caller.Ship.Command(ShipCommand.Forward);
                    // Keyboard thrust is all or nothing, so each press sets full 1.0 strength.
                    // This state never sets TurnScale for keyboard players.
                    caller.Ship.ForwardScale = 1.0f;
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.Up))
                {
                    // Press and release are chained with else-if, so in one frame a key sends at
                    // most one of the two; if both reported true, only the press would be sent.
                    caller.Ship.CommandRelease(ShipCommand.Forward);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.Left))
                {
                    // Left and right are checked on their own, so holding both sends TurnLeft and
                    // TurnRight together, and the ship decides how to combine them.
                    caller.Ship.Command(ShipCommand.TurnLeft);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.Left))
                {
                    caller.Ship.CommandRelease(ShipCommand.TurnLeft);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.Right))
                {
                    caller.Ship.Command(ShipCommand.TurnRight);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.Right))
                {
                    caller.Ship.CommandRelease(ShipCommand.TurnRight);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.B))
                {
                    // Fire is forwarded only on the press and release edges; any repeat fire while
                    // held is left to the ship.
                    caller.Ship.Command(ShipCommand.Fire);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.B))
                {
                    caller.Ship.CommandRelease(ShipCommand.Fire);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.N))
                {
                    caller.Ship.Command(ShipCommand.TractorBeam);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.N))
                {
                    caller.Ship.CommandRelease(ShipCommand.TractorBeam);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.M))
                {
                    // ShowNear is passed on like any other command. A rate limit, if any, lives on
                    // the receiving side.
                    caller.Ship.Command(ShipCommand.ShowNear);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.M))
                {
                    caller.Ship.CommandRelease(ShipCommand.ShowNear);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.V))
                {
                    // Boost, like the other commands, is released only when its own key is
                    // released, so each key tracks its own command.
                    caller.Ship.Command(ShipCommand.Boost);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.V))
                {
                    caller.Ship.CommandRelease(ShipCommand.Boost);
                }
            }
            else if (caller.GamePad == -2)
            {
                // Layout -2 mirrors -1 on the left of the keyboard: W thrusts, A and D turn, Q
                // fires, E runs the tractor beam, Tab shows nearby objects and LeftShift boosts,
                // so two players can share one keyboard.
                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.W))
                {
                    caller.Ship.Command(ShipCommand.Forward);
                    // Same full-strength thrust as layout -1.
                    caller.Ship.ForwardScale = 1.0f;
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.W))
                {
                    caller.Ship.CommandRelease(ShipCommand.Forward);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.A))
                {
                    caller.Ship.Command(ShipCommand.TurnLeft);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.A))
                {
                    caller.Ship.CommandRelease(ShipCommand.TurnLeft);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.D))
                {
                    caller.Ship.Command(ShipCommand.TurnRight);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.D))
                {
                    caller.Ship.CommandRelease(ShipCommand.TurnRight);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.Q))
                {
                    caller.Ship.Command(ShipCommand.Fire);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.Q))
                {
                    caller.Ship.CommandRelease(ShipCommand.Fire);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.E))
                {
                    caller.Ship.Command(ShipCommand.TractorBeam);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.E))
                {
                    caller.Ship.CommandRelease(ShipCommand.TractorBeam);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.Tab))
                {
                    // Tab is this layout's counterpart to M in layout -1.
                    caller.Ship.Command(ShipCommand.ShowNear);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.Tab))
                {
                    caller.Ship.CommandRelease(ShipCommand.ShowNear);
                }

                if (Manager.Input.IsKeyboardButtonPressed(Microsoft.Xna.Framework.Input.Keys.LeftShift))
                {
                    caller.Ship.Command(ShipCommand.Boost);
                }
                else if (Manager.Input.IsKeyboardButtonReleased(Microsoft.Xna.Framework.Input.Keys.LeftShift))
                {
                    caller.Ship.CommandRelease(ShipCommand.Boost);
                }
            }
            else if (caller.GamePad == -3)
            {
                // Returns before touching the ship, so a player with -3 sends no commands from
                // this state and the ship keeps the commands it last received.
                return;
            }
            else
            {

                // Any value other than -1, -2 or -3 lands here, including other negatives, so
                // GamePad must be a valid index into NewGamePadStates. The trigger depth of 0 to 1
                // is read every frame, not only on edges: a half-pulled trigger gives 0.5 thrust.
                caller.Ship.ForwardScale = Manager.Input.NewGamePadStates[caller.GamePad].Triggers.Right;
                // The stick X value runs from -1 to 1. The sign is dropped because the TurnLeft
                // and TurnRight commands below give the direction, so -0.6 and 0.6 both become a
                // TurnScale of 0.6.
                caller.Ship.TurnScale = Manager.Input.NewGamePadStates[caller.GamePad].ThumbSticks.Left.X;
                if (caller.Ship.TurnScale < 0)
                    caller.Ship.TurnScale *= -1;

                // Forward starts and stops on the trigger's digital press and release, while the
                // analog depth read above sets how strong it is.
                if (Manager.Input.IsGamePadButtonPressed(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.RightTrigger))
                {
                    caller.Ship.Command(ShipCommand.Forward);
                }
                else if (Manager.Input.IsGamePadButtonReleased(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.RightTrigger))
                {
                    caller.Ship.CommandRelease(ShipCommand.Forward);
                }

                // LeftThumbstickLeft and LeftThumbstickRight are the stick's digital directions.
                // They supply the turn start and stop edges, while TurnScale carries the strength.
                if (Manager.Input.IsGamePadButtonPressed(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft))
                {
                    caller.Ship.Command(ShipCommand.TurnLeft);
                }
                else if (Manager.Input.IsGamePadButtonReleased(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft))
                {
                    caller.Ship.CommandRelease(ShipCommand.TurnLeft);
                }

                if (Manager.Input.IsGamePadButtonPressed(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight))
                {
                    caller.Ship.Command(ShipCommand.TurnRight);
                }
                else if (Manager.Input.IsGamePadButtonReleased(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight))
                {
                    caller.Ship.CommandRelease(ShipCommand.TurnRight);
                }

                // Pad mapping: A fires, LeftShoulder runs the tractor beam, X shows nearby objects
                // and B boosts.
                if (Manager.Input.IsGamePadButtonPressed(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.A))
                {
                    caller.Ship.Command(ShipCommand.Fire);
                }
                else if (Manager.Input.IsGamePadButtonReleased(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.A))
                {
                    caller.Ship.CommandRelease(ShipCommand.Fire);
                }

                if (Manager.Input.IsGamePadButtonPressed(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.LeftShoulder))
                {
                    caller.Ship.Command(ShipCommand.TractorBeam);
                }
                else if (Manager.Input.IsGamePadButtonReleased(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.LeftShoulder))
                {
                    caller.Ship.CommandRelease(ShipCommand.TractorBeam);
                }

                if (Manager.Input.IsGamePadButtonPressed(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.X))
                {
                    caller.Ship.Command(ShipCommand.ShowNear);
                }
                else if (Manager.Input.IsGamePadButtonReleased(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.X))
                {
                    caller.Ship.CommandRelease(ShipCommand.ShowNear);
                }

                if (Manager.Input.IsGamePadButtonPressed(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.B))
                {
                    caller.Ship.Command(ShipCommand.Boost);
                }
                else if (Manager.Input.IsGamePadButtonReleased(caller.GamePad, Microsoft.Xna.Framework.Input.Buttons.B))
                {
                    caller.Ship.CommandRelease(ShipCommand.Boost);
                }
            }
        }

        /// <summary>
        /// No CommandRelease is sent here, so leaving this state leaves every command as the ship
        /// last received it.
        /// </summary>
        public override void Exit(Player caller)
        {
        }
    }
}
