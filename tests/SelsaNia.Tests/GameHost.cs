using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SelsaNia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelsaNia.Tests
{
    /// <summary>
    /// The real SpaceGame, driven frame by frame with a game time the tests choose.
    /// </summary>
    public class TestGame : SpaceGame.SpaceGame
    {
        /// <summary>
        /// Kept for the whole run, since there is only one game; each frame's total time adds to
        /// it.
        /// </summary>
        private TimeSpan m_totalTime = TimeSpan.Zero;

        /// <summary>
        /// Runs one frame (update and draw) that lasts the given seconds, as Game.Tick does.
        /// </summary>
        public void Frame(float seconds)
        {
            TimeSpan elapsed = TimeSpan.FromSeconds(seconds);
            m_totalTime += elapsed;
            GameTime gameTime = new GameTime(m_totalTime, elapsed);
            // The dispatcher is updated before Update, in the order Game.Tick uses.
            FrameworkDispatcher.Update();
            Update(gameTime);
            Draw(gameTime);
        }
    }

    /// <summary>
    /// Owns the one game of the test run on a thread of its own (OpenGL wants one thread) and runs the tests' code there.
    /// </summary>
    public static class GameHost
    {
        /// <summary>
        /// Drained only by the game thread, one action at a time, in the order added.
        /// </summary>
        private static readonly BlockingCollection<Action> sm_work = new BlockingCollection<Action>();
        private static TestGame sm_game;
        private static List<Keys> sm_keys;

        private static Thread sm_thread;

        /// <summary>
        /// Starts the game's thread and the game, once.
        /// </summary>
        private static void Start()
        {
            // The loop never ends by itself; as a background thread it does not keep the test
            // process alive.
            sm_thread = new Thread(() =>
            {
                foreach (Action action in sm_work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            sm_thread.IsBackground = true;
            sm_thread.Start();
            // Called inside Run's lock; the lock is taken again on the same thread and sm_thread
            // is already set, so Start is not entered twice.
            Run(() =>
            {
                sm_game = new TestGame();
                // One frame creates the game's window and device before any test initialises the
                // managers against it.
                sm_game.RunOneFrame();
                // Keyboard's private static key list, read by reflection so keys can be pressed
                // without window events; this throws if the field is not there.
                sm_keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            });
        }

        /// <summary>
        /// Gets the game.
        /// </summary>
        public static TestGame Game { get { return sm_game; } }

        /// <summary>
        /// Runs code on the game's thread and waits for it.
        /// </summary>
        public static void Run(Action action)
        {
            lock (sm_work)
            {
                // Under the lock, so two callers cannot both start a thread.
                if (sm_thread == null) Start();
            }
            ExceptionDispatchInfo failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                sm_work.Add(() =>
                {
                    // A failure is captured here and rethrown on the caller's thread with its
                    // stack, and done is always set, so the caller never waits forever on a
                    // failing action.
                    try { action(); }
                    catch (Exception exception) { failure = ExceptionDispatchInfo.Capture(exception); }
                    finally { done.Set(); }
                });
                // Run must not be called from inside another Run's action: the game thread would
                // wait for work only it can run.
                done.Wait();
            }
            failure?.Throw();
        }

        /// <summary>
        /// Runs frames of the game.
        /// </summary>
        public static void Frames(int count, float seconds = 1 / 60f)
        {
            for (int i = 0; i < count; i++)
            {
                sm_game.Frame(seconds);
            }
        }

        /// <summary>
        /// Holds a key down, as the window's keyboard events do.
        /// </summary>
        public static void KeyDown(Keys key)
        {
            // The check keeps a key from being listed twice, so one KeyUp always releases it.
            if (!sm_keys.Contains(key)) sm_keys.Add(key);
        }

        /// <summary>
        /// Lets a key go.
        /// </summary>
        public static void KeyUp(Keys key)
        {
            sm_keys.Remove(key);
        }

        /// <summary>
        /// Presses and releases a key over two frames.
        /// </summary>
        public static void Press(Keys key)
        {
            // Two frames, so the game sees the key both go down and come up.
            KeyDown(key);
            Frames(1);
            KeyUp(key);
            Frames(1);
        }
    }
}
