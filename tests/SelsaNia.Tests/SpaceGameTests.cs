/*
 * Plays SpaceGame through its real state machine using simulated key presses, gamepad states and
 * fixed time steps, and reads private fields by reflection where the game exposes nothing. Load
 * resets the managers and restarts the loading state. Boot, Join and Start then walk the screens
 * in order: credits, splash, trial or help, player join, and the match. Clear, Only and Add
 * control which asteroids are on the map. Tests that change the full-game answer, trial simulation
 * or signed-in gamers put them back in finally.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SelsaNia.GUIs;
using SelsaNia.Objects;
using SelsaNia.Objects.Particles;
using SelsaNia.States;
using SpaceGame.Maps;
using SpaceGame.Objects;
using SpaceGame.Players;
using SpaceGame.States.GameStates;
using SpaceGame.States.PlayerStates;
using Xunit;

namespace SelsaNia.Tests
{
    /// <summary>
    /// SpaceGame's jobs G1-G13, played through the real game's states with keys, gamepad states and frames.
    /// </summary>
    public class SpaceGameTests
    {
        #region Helpers
        /// <summary>The game's current state.</summary>
        private static State<SpaceGame.SpaceGame> Current { get { return GameHost.Game.StateMachine.CurrentState; } }

        /// <summary>A GUI element the current screen shows.</summary>
        private static UIElement Gui(string root, string child) { return Manager.GUI.Elements[root].Childs[child]; }

        /// <summary>A private field of an object, for what the game keeps to itself (sound intensity, radar marks...).</summary>
        private static T Field<T>(object owner, string name)
        {
            // With NonPublic | Instance, GetField finds only fields declared on the object's own
            // runtime type. A name that is missing there returns null, and the GetValue call then
            // throws a NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs frames of 0.1 s (or another step) for the given time.
        /// </summary>
        private static void Wait(float seconds, float step = 0.1f)
        {
            // The frame count is rounded: 0.6 s at 0.1 s gives 6 frames, and 66 s at a 1 s step
            // gives 66 frames.
            GameHost.Frames((int)Math.Round(seconds / step), step);
        }

        /// <summary>Fresh managers, the game's loading state, credits skipped with Enter: ends on the splash screen.</summary>
        private static void Boot()
        {
            Load();
            ToSplash(true);
        }

        /// <summary>The last game's cues stopped (its looping sounds would play on), fresh managers and no players, then the game's loading state until the credits.</summary>
        private static void Load()
        {
            // Before the first Load there is no engine, so cues are stopped only when one exists.
            // Cues returns a copy, so stops that change the engine's own list do not disturb this
            // loop.
            if (Manager.Sound.Engine != null) Cues().ForEach(cue => cue.Stop(AudioStopOptions.Immediate));
            Guide.SimulateTrialMode = false;
            Manager.Initialize(GameHost.Game);
            // Passing an empty list means the join screen starts with no players left over from an
            // earlier test.
            PlayerJoinState.Instance(new List<Player>());
            GameHost.Game.StateMachine.ChangeState(LoadGameState.Instance());
            // After these two frames the game is on the credits, which G1 checks right after Load.
            GameHost.Frames(2);
        }

        /// <summary>Runs the credits until the splash screen, skipping them with Enter or not.</summary>
        private static void ToSplash(bool skip)
        {
            // Runs at most 50 rounds of 0.6 s, about 30 s in all, then stops even if the splash
            // screen never came; callers check the state afterwards.
            for (int i = 0; i < 50 && !(Current is SplashScreenState); i++)
            {
                Wait(0.6f);
                // Enter is pressed only while the credits show, so it cannot also act on the
                // splash screen.
                if (skip && Current is CreditsSplash) GameHost.Press(Keys.Enter);
            }
        }

        /// <summary>The cues the game's audio engine plays.</summary>
        private static List<Cue> Cues()
        {
            // ActiveCues is a private list of the engine. It is copied so callers can stop cues
            // while going through the result.
            return new List<Cue>((List<Cue>)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager.Sound.Engine));
        }

        /// <summary>The cue of that name that the game's audio engine plays.</summary>
        private static Cue Playing(string name)
        {
            // Returns the first matching cue, or null when no cue of that name is active.
            return Cues().Find(cue => cue.Name == name);
        }

        /// <summary>Presses Enter once the screen's half second has passed.</summary>
        private static void Enter()
        {
            Wait(0.6f);
            GameHost.Press(Keys.Enter);
        }

        /// <summary>Runs the game's state machine one 0.1 s step per frame with a gamepad holding the buttons.</summary>
        private static void Pad(int index, int frames, params Buttons[] buttons)
        {
            // Each frame gets a new state with zero sticks and triggers. A call with no buttons
            // therefore releases everything, and tests use that after a press so the next press is
            // a new one.
            for (int i = 0; i < frames; i++) Pad(index, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons));
        }

        /// <summary>Runs the game's state machine one 0.1 s step with a gamepad in a state.</summary>
        private static void Pad(int index, GamePadState state)
        {
            // The pad state is written after StartUpdate, so it replaces whatever was read for
            // that index. Only the state machine runs, with a fixed 0.1 s step, before EndUpdate
            // closes the frame.
            Manager.Input.StartUpdate();
            Manager.Input.NewGamePadStates[index] = state;
            GameHost.Game.StateMachine.Update(0.1f);
            Manager.Input.EndUpdate();
        }

        /// <summary>Boots, goes on to player join and lets keys (or gamepad 1 for Buttons.A) join.</summary>
        private static List<Player> Join(bool pad, params Keys[] keys)
        {
            Boot();
            // Three Enters reach player join in either mode. In trial they go splash, trial, help,
            // join. As a full game they go splash, help, join, and the third Enter finds no
            // players and stays on join (see G3_YGoesBackToHelpAndEnterNeedsAPlayer).
            Enter();
            Enter();
            Enter();
            foreach (Keys key in keys) GameHost.Press(key);
            // Pad index 0 is "GamePad 1": one frame with A pressed, then one frame with A
            // released.
            if (pad) { Pad(0, 1, Buttons.A); Pad(0, 1); }
            // The join screen's own list is returned, so players joining or leaving later show up
            // in it.
            return Field<List<Player>>(PlayerJoinState.Instance(), "m_addedPlayers");
        }

        /// <summary>Starts the match from player join; returns the map before its first update.</summary>
        private static Map Start()
        {
            Enter();
            // Runs up to ten single frames until the match state is reached. After that the caller
            // checks the state itself.
            for (int i = 0; i < 10 && !(Current is InGameState); i++) GameHost.Frames(1);
            return (Map)Manager.Scene.ActiveScene;
        }

        /// <summary>The map's objects of a kind.</summary>
        private static List<T> Find<T>(Map map) where T : TransformObject
        {
            List<TransformObject> all = new List<TransformObject>();
            // Collects everything under the root within 1000 of the origin.
            map.GetObjectsInRange(ref all, map.Root, Vector2.Zero, 1000);
            return all.FindAll(o => o is T).ConvertAll(o => (T)o);
        }

        /// <summary>Sets the stand-in's test-only full-game answer (tests reset it in finally).</summary>
        private static void FullGame(bool full)
        {
            // TestFullGame is a private static property set by reflection. Every test that sets it
            // to true resets it to false in finally.
            typeof(Guide).GetProperty("TestFullGame", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, full);
        }

        /// <summary>Takes every asteroid off the map and puts one of a size at a place near the first ship.</summary>
        private static Asteroid Only(Map map, int sizeId, Vector2 offset)
        {
            Clear(map);
            // The offset is measured from the first player's ship.
            return Add(map, sizeId, map.Players[0].Ship.Position + offset);
        }

        /// <summary>Runs the match half a second, then takes every asteroid off the map.</summary>
        private static void Clear(Map map)
        {
            Wait(0.5f);
            foreach (Asteroid old in Find<Asteroid>(map)) map.Root.RemoveChild(old);
        }

        /// <summary>Puts an asteroid of a size on the map, as the map does.</summary>
        private static Asteroid Add(Map map, int sizeId, Vector2 position)
        {
            // Copies an asteroid from the Asteroid manager's templates for that size. G1 shows
            // sizes 0 to 3 with 1000, 500, 250 and 125 hit points.
            Asteroid asteroid = Manager.Get<SpaceGame.Managers.Asteroid>("Asteroid").GetAsteroidCopy(sizeId);
            asteroid.Position = position;
            map.Root.AddChild(asteroid);
            // One frame runs so the new asteroid is in the scene before the caller uses it.
            GameHost.Frames(1);
            return asteroid;
        }

        /// <summary>
        /// Runs an action and tells whether it made the game exit. MonoGame's Game.Exit only flags the run loop
        /// (Game.Tick quits on it), which the tests never run: the flag is read, then cleared.
        /// </summary>
        private static bool Quits(Action action)
        {
            // _shouldExit is a private field of MonoGame's Game type.
            FieldInfo shouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                action();
                return (bool)shouldExit.GetValue(GameHost.Game);
            }
            finally
            {
                // The finally clears both flags even when the action throws, so later steps and
                // tests keep updating and drawing.
                shouldExit.SetValue(GameHost.Game, false);
                typeof(Game).GetField("_suppressDraw", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GameHost.Game, false);
            }
        }
        #endregion

        /// <summary>
        /// Checks the credits, splash text, sprites, particle systems, cues and asteroid templates
        /// that loading leaves behind.
        /// </summary>
        [Fact]
        public void G1_BootLoadsEverythingAndEndsOnSplashScreen()
        {
            GameHost.Run(() =>
            {
                Load();
                Assert.IsType<CreditsSplash>(Current);
                // The music has to be playing while the credits are still on screen.
                Assert.True(Playing("Music").IsPlaying);
                // Lets the credits run to the end without skipping them.
                ToSplash(false);
                Assert.IsType<SplashScreenState>(Current);
                Assert.Equal("Press START to continue", Gui("Root", "StartText").Text);
                Assert.Equal(360, Manager.Sprite.Sprites["Ship"].Animations["Rotation"].NumberOfFrames);
                foreach (string sprite in new[] { "Base", "Asteroid1", "Asteroid2", "Asteroid3", "Shield", "Moon", "Space", "Projectile", "Locator", "ShipColor", "PlanetTexture", "PlanetShading", "Galaxy", "Buoy", "PlayerJoin" })
                    Assert.True(Manager.Sprite.Sprites.ContainsKey(sprite), sprite);
                foreach (string system in new[] { "Exhaust", "Thruster", "Explosion", "AsteroidExplosion", "Wormhole", "CaptureEffect", "Respawn", "ShipExplosion", "TractorBeam", "ProjectileTrail", "RadarBleep", "Boost", "BoostReady", "Laser" })
                    Assert.NotEmpty(Manager.Particle.GetParticleSystemCopy(system).ParticleEmitters);
                foreach (string cue in new[] { "MenuStart", "MenuJoin", "MenuLeave", "AnnouncerWinner", "ShipEngine", "ShipFireWeapon", "TractorBeam", "Boost", "Explosion", "RespawnCharge" })
                    Assert.Equal(cue, Manager.Sound.GetCue("Main", cue).Name);
                Dictionary<int, List<Asteroid>> templates = Field<Dictionary<int, List<Asteroid>>>(Manager.Get<SpaceGame.Managers.Asteroid>("Asteroid"), "m_asteroids");
                // Each of the four asteroid sizes has three templates.
                Assert.Equal(new[] { 3, 3, 3, 3 }, new[] { templates[0].Count, templates[1].Count, templates[2].Count, templates[3].Count });
                // Hit points halve with each size: 1000, 500, 250, 125.
                Assert.Equal(new[] { 1000f, 500f, 250f, 125f }, new[] { templates[0][2].HitPoints, templates[1][1].HitPoints, templates[2][0].HitPoints, templates[3][2].HitPoints });

                // Credits that faded out before show again from the start
                Load();
                Wait(1);
                Assert.IsType<CreditsSplash>(Current);
            });
        }

        /// <summary>
        /// The cases are: trial mode goes to the trial screen; a full game goes to help; a full
        /// game with T pressed on the splash screen goes to the trial screen.
        /// </summary>
        [Theory]
        [InlineData(false, false, typeof(TrialState))]
        [InlineData(true, false, typeof(HelpState))]
        [InlineData(true, true, typeof(TrialState))]
        public void G2_EnterOnSplashGoesToTrialWhileTrialModeElseHelp(bool full, bool simulateTrial, Type expected)
        {
            GameHost.Run(() =>
            {
                try
                {
                    FullGame(full);
                    Boot();
                    // Guide.SimulateTrialMode is reset in finally, together with the full-game
                    // answer.
                    if (simulateTrial) GameHost.Press(Keys.T);
                    Enter();
                    Assert.IsType(expected, Current);
                    if (Current is TrialState)
                    {
                        // Enter and a gamepad's Start in the same frame go on once
                        Wait(0.6f);
                        // Counts MenuStart cues first. The Enter and the Start together must add
                        // exactly one, and leave exactly one screen.
                        int starts = Cues().FindAll(cue => cue.Name == "MenuStart").Count;
                        // Enter is held down while one state-machine step runs with Start on pad
                        // index 1, so both inputs land in the same frame.
                        GameHost.KeyDown(Keys.Enter);
                        Pad(1, 1, Buttons.Start);
                        GameHost.KeyUp(Keys.Enter);
                        Assert.Equal(starts + 1, Cues().FindAll(cue => cue.Name == "MenuStart").Count);
                    }
                    Assert.IsType<HelpState>(Current);
                    Enter();
                    Assert.IsType<PlayerJoinState>(Current);
                }
                finally { FullGame(false); Guide.SimulateTrialMode = false; }
            });
        }

        [Fact]
        public void G2_GamepadStartGoesThroughEveryScreen()
        {
            GameHost.Run(() =>
            {
                Boot();
                // The fourth Start is pressed on player join with nobody joined, so it stays
                // there.
                Type[] screens = { typeof(TrialState), typeof(HelpState), typeof(PlayerJoinState), typeof(PlayerJoinState) };
                foreach (Type screen in screens)
                {
                    // Six empty frames (0.6 s) pass the screen's half second and make sure Start
                    // is released before the next press.
                    Pad(0, 6);
                    Pad(0, 1, Buttons.Start);
                    Assert.IsType(screen, Current);
                }
                Pad(0, 1, Buttons.A);
                Pad(0, 1, Buttons.Start);
                GameHost.Frames(2);
                Assert.IsType<InGameState>(Current);
                // Thirty-one frames of Back (3.1 s) go past the three-second hold that ends a
                // match (see G11). Start on the end screen then goes back to join.
                Pad(0, 31, Buttons.Back);
                Pad(0, 6);
                Pad(0, 1, Buttons.Start);
                Assert.IsType<PlayerJoinState>(Current);
            });
        }

        /// <summary>
        /// In trial mode, keys Q and B join but gamepad 1's A does not. The test then checks how
        /// leaving works.
        /// </summary>
        [Fact]
        public void G3_TrialJoinsOnlyTheFirstPlayer()
        {
            GameHost.Run(() =>
            {
                List<Player> players = Join(true, Keys.Q, Keys.B);
                // Players are listed and colored in join order: Q's "Keyboard 2" gets red, B's
                // "Keyboard 1" gets green.
                Assert.Equal(new[] { "Keyboard 2", "Keyboard 1" }, players.ConvertAll(p => p.Name));
                Assert.Equal(new[] { Color.Red, Color.Green }, players.ConvertAll(p => p.Color));
                Assert.Equal("Keyboard 1", Gui("Root", "Player2").Text);
                Assert.False(Gui("Root", "Player3").Visible);
                Assert.True(Gui("Root", "BuyText").Visible);
                // The first V press leaves both players in place. After Left Shift removes
                // "Keyboard 2", the next V removes "Keyboard 1".
                GameHost.Press(Keys.V);
                Assert.Equal(2, players.Count);
                GameHost.Press(Keys.LeftShift);
                Assert.Equal(new[] { "Keyboard 1" }, players.ConvertAll(p => p.Name));
                // The remaining player moves to red, the first color.
                Assert.Equal(Color.Red, players[0].Color);
                // The select box frame tracks the number of players: frame 0 here with one player,
                // and frame 3 with four players in the full-game test.
                Assert.Equal(0, ((GraphicalUIElement)Gui("Root", "SelectBox")).Sprite.CurrentAnimation.CurrentFrame);
                GameHost.Press(Keys.V);
                Assert.Empty(players);
                Assert.False(Gui("Root", "SelectBox").Visible);
            });
        }

        [Fact]
        public void G3_FullGameJoinsKeyboardsAndGamepadsAndLeaves()
        {
            GameHost.Run(() =>
            {
                try
                {
                    FullGame(true);
                    List<Player> players = Join(true, Keys.B, Keys.Q);
                    // Pads 1 and 2 (GamePad 2 and GamePad 3) each press and release A, but only
                    // four players are listed afterwards.
                    Pad(1, 1, Buttons.A); Pad(1, 1);
                    Pad(2, 1, Buttons.A); Pad(2, 1);
                    Assert.Equal(new[] { "Keyboard 1", "Keyboard 2", "GamePad 1", "GamePad 2" }, players.ConvertAll(p => p.Name));
                    Assert.Equal(3, ((GraphicalUIElement)Gui("Root", "SelectBox")).Sprite.CurrentAnimation.CurrentFrame);
                    Assert.False(Gui("Root", "BuyText").Visible);
                    // GamePad 1 leaves with B and Keyboard 1 leaves with V. The two players left
                    // are recolored red and green in order.
                    Pad(0, 1, Buttons.B); Pad(0, 1);
                    GameHost.Press(Keys.V);
                    Assert.Equal(new[] { "Keyboard 2", "GamePad 2" }, players.ConvertAll(p => p.Name));
                    Assert.Equal(new[] { Color.Red, Color.Green }, players.ConvertAll(p => p.Color));
                }
                finally { FullGame(false); }
            });
        }

        [Fact]
        public void G3_GamepadXInTrialTriesTheMarketplace()
        {
            GameHost.Run(() =>
            {
                // Gamer.SignedInGamers keeps its gamers in the private list m_gamers. It is copied
                // first and restored in finally.
                List<SignedInGamer> gamers = Field<List<SignedInGamer>>(Gamer.SignedInGamers, "m_gamers");
                List<SignedInGamer> signedIn = new List<SignedInGamer>(gamers);
                try
                {
                    gamers.Clear();
                    Guide.ShowSignIn(1, false);
                    Join(false);
                    // X on pad index 0 in trial shows the sign-in message. X on pad index 3 shows
                    // a different message.
                    Pad(0, 1, Buttons.X); Pad(0, 1);
                    Assert.Equal("You are not signed in to Xbox LIVE on this controller", Gui("Root", "BuyText").Text);
                    Pad(3, 1, Buttons.X); Pad(3, 1);
                    Assert.Equal("Gamepad not signed in", Gui("Root", "BuyText").Text);
                    // After 2.5 s without input, the buy text goes back to its default prompt.
                    Pad(3, 25);
                    Assert.Equal("Press [X] to buy this game", Gui("Root", "BuyText").Text);
                }
                finally { gamers.Clear(); gamers.AddRange(signedIn); }
            });
        }

        [Fact]
        public void G3_YGoesBackToHelpAndEnterNeedsAPlayer()
        {
            GameHost.Run(() =>
            {
                Join(false);
                // Enter with nobody joined stays on the join screen.
                Enter();
                Assert.IsType<PlayerJoinState>(Current);
                GameHost.Press(Keys.Y);
                Assert.IsType<HelpState>(Current);
                Enter();
                // B joins "Keyboard 1", so the next Enter starts the match.
                GameHost.Press(Keys.B);
                Enter();
                Assert.IsType<InGameState>(Current);
            });
        }

        [Fact]
        public void G3_GamepadBackOnPlayerJoinQuits()
        {
            GameHost.Run(() =>
            {
                Join(false);
                // Quits reads MonoGame's exit flag, because the test run loop never acts on it.
                Assert.True(Quits(() => Pad(0, 1, Buttons.Back)));
            });
        }

        /// <summary>
        /// One player gives one camera. Two give three, with cameras[0] plus one per player at
        /// index position + 1. Three players give five cameras.
        /// </summary>
        [Theory]
        [InlineData(1, 1)]
        [InlineData(2, 3)]
        [InlineData(3, 5)]
        public void G4_MatchBuildsTheMapAndGivesEveryPlayerShipControl(int count, int cameras)
        {
            GameHost.Run(() =>
            {
                try
                {
                    FullGame(true);
                    // Keys B and Q join when there is more than one player, and gamepad 1 joins
                    // only for three, in that order.
                    List<Player> players = Join(count > 2, count > 1 ? new[] { Keys.B, Keys.Q } : new[] { Keys.B });
                    Map map = Start();
                    Assert.IsType<InGameState>(Current);
                    Assert.Same(map, Manager.Scene.LoadedScenes["SpaceMap"]);
                    Assert.Equal(cameras, Manager.Camera.Cameras.Count);
                    Assert.IsType<Planet>(map.Root.TraverseNode("Planet"));
                    Assert.Equal("Galaxy", map.Root.TraverseNode("Galaxy").Name);
                    Assert.Equal("Background 5x5", map.Root.TraverseNode("Background 5x5").Name);
                    Assert.Equal(4, Find<EndUniverse>(map)[0].ChildCount);
                    List<Asteroid> asteroids = Find<Asteroid>(map);
                    Assert.Equal(20, asteroids.Count);
                    foreach (Asteroid a in asteroids)
                        foreach (Asteroid b in asteroids)
                            Assert.True(a == b || (a.Position - b.Position).Length() >= 1);
                    foreach (Player player in players)
                    {
                        Assert.IsType<InGameControlState>(player.StateMachine.CurrentState);
                        Assert.Equal(player.Base.Position, player.Ship.Position);
                        Assert.Same(player.Camera, Manager.Camera.Cameras[cameras == 1 ? 0 : players.IndexOf(player) + 1]);
                        foreach (Player other in players)
                            Assert.True(other == player || (other.Base.Position - player.Base.Position).Length() >= 2);
                    }
                    // With more than one player, the first player's viewport is half the width of
                    // camera 0's viewport.
                    Assert.Equal(Manager.Camera.Cameras[0].Viewport.Width / (count > 1 ? 2 : 1), players[0].Camera.Viewport.Width);
                    Wait(1);
                    Assert.IsType<InGameState>(Current);
                }
                finally { FullGame(false); }
            });
        }

        /// <summary>
        /// The two keyboard layouts: B with the arrows and V for Keyboard 1, and Q with W, A, D and
        /// Left Shift for Keyboard 2.
        /// </summary>
        [Theory]
        [InlineData(Keys.B, Keys.Up, Keys.Left, Keys.Right, Keys.V)]
        [InlineData(Keys.Q, Keys.W, Keys.A, Keys.D, Keys.LeftShift)]
        public void G5_ThrustTurnAndBoostOncePerTenSeconds(Keys join, Keys thrust, Keys left, Keys right, Keys boost)
        {
            GameHost.Run(() =>
            {
                Join(false, join);
                Map map = Start();
                Ship ship = map.Players[0].Ship;
                Clear(map);
                Vector2 start = ship.Position;
                GameHost.KeyDown(thrust);
                Wait(0.5f);
                // Half a second of thrust raises the private thruster intensity above 0.5 and
                // starts the exhaust particles.
                Assert.True(Field<float>(ship, "m_thrusterIntensity") > 0.5f);
                Assert.True(Field<bool>(Field<ParticleSystem>(ship, "m_exhaustParticleSystem"), "m_started"));
                GameHost.KeyUp(thrust);
                GameHost.Frames(1);
                Assert.Equal(0, ship.ForwardScale);
                Assert.False(Field<bool>(Field<ParticleSystem>(ship, "m_exhaustParticleSystem"), "m_started"));
                // At rotation 0, thrust moves the ship toward negative Y while X stays put, and
                // the ship keeps going after the key is released.
                Assert.True(ship.Position.Y < start.Y - 0.1f && Math.Abs(ship.Position.X - start.X) < 0.01f, ship.Position.ToString());
                Assert.True(ship.PhysicsBody.LinearVelocity.Y < -0.4f);
                GameHost.KeyDown(left);
                Wait(0.5f);
                GameHost.KeyUp(left);
                Assert.True(ship.PhysicsBody.AngularVelocity < 0);
                GameHost.KeyDown(right);
                // Right is held for twice as long as left so the angular velocity ends up
                // positive.
                Wait(1);
                GameHost.KeyUp(right);
                Assert.True(ship.PhysicsBody.AngularVelocity > 0);
                float[] speeds = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    // Each round restarts from rest at the start position, so the measured speed
                    // comes only from that boost.
                    ship.PhysicsBody.LinearVelocity = Vector2.Zero;
                    ship.PhysicsBody.AngularVelocity = 0;
                    ship.Position = start;
                    ship.Rotation = 0;
                    GameHost.Press(boost);
                    Wait(0.5f);
                    speeds[i] = ship.PhysicsBody.LinearVelocity.Length();
                    Wait(1.1f);
                    ship.PhysicsBody.LinearVelocity = Vector2.Zero;
                    // Boosts happen at about 0 s, 3.6 s and 11.2 s (0.5 + 1.1 + 2, then 0.5 + 1.1
                    // + 6). So only the second falls within ten seconds of the first and is
                    // expected to give no speed.
                    Wait(i == 0 ? 2 : 6);
                }
                Assert.True(speeds[0] > 1 && speeds[1] < 0.1f && speeds[2] > 1, string.Join(" ", speeds));
            });
        }

        [Fact]
        public void G5_GamepadFliesAtTriggerAndStickScale()
        {
            GameHost.Run(() =>
            {
                Join(true);
                Map map = Start();
                Ship ship = map.Players[0].Ship;
                Clear(map);
                Vector2 start = ship.Position;
                GameHost.Frames(1, 0.1f);
                // A right trigger at 0.75 sets ForwardScale to 0.75 and moves the ship toward
                // negative Y.
                for (int i = 0; i < 10; i++) Pad(0, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0.75f, Buttons.RightTrigger));
                Assert.Equal(0.75f, ship.ForwardScale);
                Assert.True(ship.Position.Y < start.Y - 0.1f && Math.Abs(ship.Position.X - start.X) < 0.01f, ship.Position.ToString());
                for (int i = 0; i < 5; i++) Pad(0, new GamePadState(new Vector2(-0.5f, 0), Vector2.Zero, 0, 0.75f, Buttons.RightTrigger));
                // A left stick at x = -0.5 gives TurnScale 0.5 and a negative angular velocity.
                Assert.Equal(0.5f, ship.TurnScale);
                Assert.True(ship.PhysicsBody.AngularVelocity < 0, ship.PhysicsBody.AngularVelocity.ToString());
                // An empty pad state stops the thrust and the exhaust in the same step.
                Pad(0, 1);
                Assert.Equal(0, ship.ForwardScale);
                Assert.False(Field<bool>(Field<ParticleSystem>(ship, "m_exhaustParticleSystem"), "m_started"));
            });
        }

        [Fact]
        public void G6_LaserDamagesThenDestroysAndSplitsAnAsteroid()
        {
            GameHost.Run(() =>
            {
                Join(false, Keys.B);
                Map map = Start();
                // A size 2 asteroid (250 hit points) one unit from the ship toward negative Y, the
                // direction the ship faces at rotation 0.
                Asteroid asteroid = Only(map, 2, new Vector2(0, -1));
                GameHost.Press(Keys.B);
                // One shot does 100 damage: 250 becomes 150.
                Assert.Equal(150, asteroid.HitPoints);
                GameHost.Press(Keys.B);
                // A second shot fired straight away does nothing. After 0.4 s the next shot brings
                // the asteroid to 50.
                Assert.Equal(150, asteroid.HitPoints);
                Wait(0.4f);
                GameHost.Press(Keys.B);
                Assert.Equal(50, asteroid.HitPoints);
                Wait(0.4f);
                GameHost.Press(Keys.B);
                List<Asteroid> pieces = Find<Asteroid>(map);
                // The fourth shot destroys it, and it splits into two pieces with 125 hit points
                // each, the smallest size's value.
                Assert.Equal(2, pieces.Count);
                Assert.DoesNotContain(asteroid, pieces);
                Assert.All(pieces, piece => Assert.Equal(125, piece.HitPoints));
            });
        }

        [Fact]
        public void G6_LaserTakesShieldThenDestroysAnotherShip()
        {
            GameHost.Run(() =>
            {
                try
                {
                    FullGame(true);
                    Join(false, Keys.B, Keys.Q);
                    Map map = Start();
                    Clear(map);
                    Ship target = map.Players[1].Ship;
                    target.Position = map.Players[0].Ship.Position + new Vector2(0, -1);
                    GameHost.Frames(1);
                    GameHost.Press(Keys.B);
                    // One shot takes the shield from 100 to 90.
                    Assert.Equal(90, target.ShieldHealth);
                    target.ShieldHealth = 10;
                    Wait(0.4f);
                    GameHost.Press(Keys.B);
                    // A shot that empties the shield leaves the ship visible. The next shot hides
                    // it and starts its respawn timer.
                    Assert.True(target.Visible && target.ShieldHealth <= 0);
                    Wait(0.4f);
                    GameHost.Press(Keys.B);
                    Assert.False(target.Visible);
                    Assert.NotEqual(0, target.RespawnTimer);
                }
                finally { FullGame(false); }
            });
        }

        [Fact]
        public void G7_TractorBeamHoldsTheNearestAsteroidWithinReach()
        {
            GameHost.Run(() =>
            {
                Join(false, Keys.B);
                Map map = Start();
                Ship ship = map.Players[0].Ship;
                Clear(map);
                // The ship is placed two units from its base.
                ship.Position = map.Players[0].Base.Position + new Vector2(0, 2);
                // At 1.6 units, 0.2 s of beam attaches nothing.
                Asteroid asteroid = Add(map, 2, ship.Position + new Vector2(1.6f, 0));
                GameHost.KeyDown(Keys.N);
                Wait(0.2f);
                Assert.Empty(asteroid.AttachedShips);
                GameHost.KeyUp(Keys.N);
                asteroid.Position = ship.Position + new Vector2(1.2f, 0);
                // With one asteroid at 1.2 and another at 1.4, only the nearer one is held. After
                // a second the beam has pulled it within 1.1 units.
                Asteroid farther = Add(map, 2, ship.Position + new Vector2(0, 1.4f));
                GameHost.KeyDown(Keys.N);
                Wait(1);
                Assert.Equal(new[] { ship }, asteroid.AttachedShips);
                Assert.Empty(farther.AttachedShips);
                Assert.True((asteroid.Position - ship.Position).Length() < 1.1f);
                GameHost.KeyUp(Keys.N);
                GameHost.Frames(1);
                // Releasing the key lets go within one frame.
                Assert.Empty(asteroid.AttachedShips);

                // A smallest asteroid destroyed while held lets the beam go
                Clear(map);
                Asteroid smallest = Add(map, 3, ship.Position + new Vector2(1.2f, 0));
                GameHost.KeyDown(Keys.N);
                Wait(0.2f);
                Assert.Equal(new[] { ship }, smallest.AttachedShips);
                // 1000 damage is more than the 125 hit points of a size 3 asteroid. The beam then
                // drops it and clears the private spring.
                smallest.TakeDamage(1000);
                GameHost.Frames(1);
                Assert.Empty(smallest.AttachedShips);
                Assert.Null(Field<object>(ship, "m_tractorBeamSpring"));
                GameHost.KeyUp(Keys.N);
            });
        }

        [Fact]
        public void G8_RadarShowsNearbyAsteroidsAndShipsOncePerTenSeconds()
        {
            GameHost.Run(() =>
            {
                try
                {
                    FullGame(true);
                    Join(false, Keys.B, Keys.Q);
                    Map map = Start();
                    Ship ship = map.Players[0].Ship;
                    Clear(map);
                    // The ship sits at (-5, -5) and the other ship at (-5, -3), 2 away. The
                    // asteroids are at distances 2, about 2.83 and about 8.49.
                    ship.Position = map.Players[0].Base.Position = new Vector2(-5, -5);
                    map.Players[1].Ship.Position = map.Players[1].Base.Position = new Vector2(-5, -3);
                    Add(map, 2, new Vector2(-3, -5));
                    Add(map, 2, new Vector2(-3, -7));
                    Add(map, 2, new Vector2(1, 1));
                    System.Collections.IList shown = Field<System.Collections.IList>(ship.Radar, "m_radarObjects");
                    Assert.Equal(1, shown.Count);
                    GameHost.Press(Keys.M);
                    // Pressing M adds three marks to the one shown before: the other ship and the
                    // two near asteroids. The far asteroid is left out.
                    Assert.Equal(4, shown.Count);
                    List<Color> colors = new List<Color>();
                    foreach (object shownObject in shown) colors.Add((Color)shownObject.GetType().GetField("Color").GetValue(shownObject));
                    Assert.Contains(Color.Green, colors);
                    Assert.Contains(Color.Gray, colors);
                    Wait(3);
                    // After 3 s one mark has ended. Both asteroid marks are expected to end
                    // together within the next 2 s.
                    Assert.Equal(3, shown.Count);
                    // Both asteroid marks end in the same frame
                    for (int i = 0; i < 20 && shown.Count == 3; i++) GameHost.Frames(1, 0.1f);
                    Assert.Equal(1, shown.Count);
                    GameHost.Press(Keys.M);
                    // M again within ten seconds shows nothing new. After 6 s more, M works again.
                    Assert.Equal(1, shown.Count);
                    Wait(6);
                    GameHost.Press(Keys.M);
                    Assert.Equal(4, shown.Count);
                }
                finally { FullGame(false); }
            });
        }

        [Fact]
        public void G9_AsteroidBroughtToTheBaseIsCapturedAndScores()
        {
            GameHost.Run(() =>
            {
                Join(false, Keys.B);
                Map map = Start();
                Player player = map.Players[0];
                Clear(map);
                player.Ship.Position = player.Base.Position + new Vector2(0, 2);
                // A size 1 asteroid is placed 0.6 units from the base, with the ship moved two
                // units away.
                Asteroid asteroid = Add(map, 1, player.Base.Position + new Vector2(0.6f, 0));
                GameHost.Frames(1);
                // One frame later the asteroid has started to shrink below full scale.
                Assert.True(asteroid.Scale.X < 1);
                Wait(5);
                Assert.Empty(Find<Asteroid>(map));
                // Five seconds later it is gone, the score is 20, and the score text shows it as
                // seven digits.
                Assert.Equal(20, player.Score);
                Assert.True(Field<bool>(Field<ParticleSystem>(player.Base, "m_captureParticleSystem"), "m_started"));
                Assert.Equal("0000020", player.GUI.Childs["Score"].Text);
            });
        }

        [Fact]
        public void G10_HitsTakeShieldThenExplodeTheShipWhichRespawnsAtItsBase()
        {
            GameHost.Run(() =>
            {
                Join(false, Keys.B);
                Map map = Start();
                Player player = map.Players[0];
                Ship ship = player.Ship;
                // Only one size 1 asteroid (500 hit points) is on the map.
                Asteroid asteroid = Only(map, 1, new Vector2(-4, 0));
                for (int i = 0; i < 3; i++)
                {
                    ship.Position = player.Base.Position + new Vector2(0, 2);
                    ship.PhysicsBody.LinearVelocity = Vector2.Zero;
                    asteroid.Position = ship.Position + new Vector2(-1.5f, 0);
                    // Each round puts the ship at rest and sends the asteroid from 1.5 units to
                    // its left at 5 units per second.
                    asteroid.PhysicsBody.LinearVelocity = new Vector2(5, 0);
                    Wait(1);
                    if (i == 0)
                    {
                        Assert.InRange(ship.ShieldHealth, 50, 95);
                        // The asteroid loses what the shield lost. For example, a shield at 80
                        // leaves the asteroid at 480 and the shield bar 0.32 wide (80 / 100 ×
                        // 0.4).
                        Assert.Equal(500 - (100 - ship.ShieldHealth), asteroid.HitPoints, 1);
                        Assert.Equal(ship.ShieldHealth / 100 * 0.4f, player.GUI.Childs["Shield"].Size.X, 3);
                        ship.ShieldHealth = 5;
                    }
                    // With the shield set to 5, the second hit leaves the ship visible and the
                    // third destroys it.
                    Assert.Equal(i < 2, ship.Visible);
                }
                Assert.False(ship.Visible);
                Assert.False(player.StateMachine.Enabled);
                // The ship is still hidden after 11 s and back after 12.5 s: at its base, with
                // full shield and controls enabled again.
                Wait(11);
                Assert.False(ship.Visible);
                Wait(1.5f);
                Assert.True(ship.Visible);
                Assert.Equal(100, ship.ShieldHealth);
                Assert.Equal(player.Base.Position, ship.Position);
                Assert.True(player.StateMachine.Enabled);
            });
        }

        [Fact]
        public void G10_WallsPushBodiesBackIntoTheUniverse()
        {
            GameHost.Run(() =>
            {
                Join(false, Keys.B);
                Map map = Start();
                // The offset cancels the ship's position, so the asteroid starts at (9, 0) moving
                // +X at 1 unit per second. Five seconds later it is expected back below x = 8.
                Asteroid asteroid = Only(map, 1, new Vector2(9, 0) - map.Players[0].Ship.Position);
                asteroid.PhysicsBody.LinearVelocity = new Vector2(1, 0);
                Wait(5);
                Assert.True(asteroid.Position.X < 8, asteroid.Position.ToString());
            });
        }

        /// <summary>
        /// In trial, the 65 s match shows "1 Minute Remaining" by 8 s (57 s left). A full game
        /// lasts 180 s and shows "2 Minutes Remaining" by 63 s (117 s left).
        /// </summary>
        [Theory]
        [InlineData(false, 65, "1 Minute Remaining", 8)]
        [InlineData(true, 180, "2 Minutes Remaining", 63)]
        public void G11_MatchEndsAfterItsTimeWithSpokenWarnings(bool full, float length, string warning, float warningAt)
        {
            GameHost.Run(() =>
            {
                try
                {
                    FullGame(full);
                    Join(false, Keys.B);
                    Clear(Start()); // whole-second frames would make collisions and respawn forces overshoot
                    Wait(warningAt, 1);
                    Assert.True(Gui("Full", "TimeText").Visible);
                    Assert.Equal(warning, Gui("Full", "TimeText").Text);
                    // Two seconds before the end the match is still on. Three seconds later it has
                    // ended.
                    Wait(length - warningAt - 2, 1);
                    Assert.IsType<InGameState>(Current);
                    Wait(3, 1);
                    Assert.IsType<EndGameState>(Current);
                }
                finally { FullGame(false); }
            });
        }

        [Fact]
        public void G11_HoldingGamepadBackThreeSecondsEndsTheMatch()
        {
            GameHost.Run(() =>
            {
                Join(true);
                Start();
                // Two seconds of Back show the exit text, and releasing Back hides it.
                Pad(0, 20, Buttons.Back);
                Assert.True(Gui("Full", "ExitText").Visible);
                Pad(0, 1);
                Assert.False(Gui("Full", "ExitText").Visible);
                Pad(0, 20, Buttons.Back);
                Assert.IsType<InGameState>(Current);
                // The hold starts over after the release: 2 s plus 1.1 s more (3.1 s) ends the
                // match, while 2 s alone did not.
                Pad(0, 11, Buttons.Back);
                Assert.IsType<EndGameState>(Current);
            });
        }

        [Fact]
        public void G11_NextMatchClockStartsWithTheMatch()
        {
            GameHost.Run(() =>
            {
                Join(true);
                Start();
                Pad(0, 31, Buttons.Back);
                Enter();
                // The game stays 66 s on the join screen, longer than the 65 s trial match. Still
                // being in the match 2 s after Start shows the clock did not run before it began.
                Wait(66, 1);
                Start();
                Wait(2);
                Assert.IsType<InGameState>(Current);
            });
        }

        [Theory]
        [InlineData(new[] { 10, 30, 20 }, "Keyboard 2,GamePad 1,Keyboard 1", 2)]
        [InlineData(new[] { 20, 20, 5 }, "Keyboard 2,Keyboard 1,GamePad 1", 0)]
        [InlineData(new[] { 15 }, "GamePad 1", 1)]
        public void G12_ScoreboardOrdersPlayersAnnouncesTheWinnerAndGoesBackToJoin(int[] scores, string order, int winner)
        {
            GameHost.Run(() =>
            {
                try
                {
                    FullGame(true);
                    List<Player> players = Join(true, scores.Length > 1 ? new[] { Keys.B, Keys.Q } : new Keys[0]);
                    Map map = Start();
                    for (int i = 0; i < scores.Length; i++) players[i].Score = scores[i];
                    // A 3.1 s Back hold ends the match. The map scene is then unloaded and no
                    // scene is active.
                    Pad(0, 31, Buttons.Back);
                    Assert.IsType<EndGameState>(Current);
                    Assert.Null(Manager.Scene.ActiveScene);
                    Assert.False(Manager.Scene.LoadedScenes.ContainsKey("SpaceMap"));
                    Assert.Equal(winner, Playing("AnnouncerWinner").GetVariable("Winner"));
                    string[] names = order.Split(',');
                    for (int i = 0; i < names.Length; i++)
                    {
                        Player player = players.Find(p => p.Name == names[i]);
                        Assert.Equal(names[i], Gui("Root", "NameField" + i).Text);
                        Assert.Equal(player.Color, Gui("Root", "NameField" + i).Color);
                        Assert.Equal(scores[players.IndexOf(player)].ToString("0000000"), Gui("Root", "ScoreField" + i).Text);
                        // Each name and score row uses the player's color and seven digits. The
                        // player's own score is back to 0 once the scoreboard shows it.
                        Assert.Equal(0, player.Score);
                    }
                    Enter();
                    Assert.IsType<PlayerJoinState>(Current);
                    // The join screen keeps the players, so the last joined name shows in label
                    // "Player" + count.
                    Assert.Equal(players[scores.Length - 1].Name, Gui("Root", "Player" + scores.Length).Text);
                    map = Start();
                    Wait(1);
                    Assert.IsType<InGameState>(Current);
                    // The next match uses the same player objects, and every ship is in the active
                    // scene.
                    Assert.Equal(players, map.Players);
                    Assert.All(players, p => Assert.True(p.Ship.IsInActiveScene));
                }
                finally { FullGame(false); }
            });
        }

        [Fact]
        public void G13_EscapeQuits()
        {
            GameHost.Run(() =>
            {
                Boot();
                // Two plain frames do not set the exit flag; one Escape press does.
                Assert.False(Quits(() => GameHost.Frames(2)));
                Assert.True(Quits(() => GameHost.Press(Keys.Escape)));
            });
        }
    }
}
