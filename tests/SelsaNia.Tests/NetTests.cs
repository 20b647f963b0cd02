/*
 * Runs the networking sessions and the net screens of the game on the shared game thread. Host and
 * guests are separate Session objects in the one process, talking over local or system link
 * sessions. Each test runs its body inside GameHost.Run and begins with Fresh or Boot, which
 * disconnect every session kept in sm_sessions and rebuild the managers. Step plays one host
 * frame: it advances a shared 100 ms clock, sets four pad states, and updates and draws the
 * screens. The other machines are advanced by hand with Pump, and the tests then check the current
 * screen, popups, players and the packets the guests read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using SelsaNia.GUIs;
using SelsaNia.Objects.Network;
using SelsaNia.Screens.Net;
using Xunit;
using Session = SelsaNia.Managers.Session;

namespace SelsaNia.Tests
{
    public class NetTests
    {
        #region Helpers
        /// <summary>The hosting game's content: LocalLobby's Graphics/GUI/Controller0..3 taken from the engine's own.</summary>
        private class HostContent : ContentManager
        {
            /// <summary>
            /// Built on the running TestGame's services, so it can only be made once GameHost.Game
            /// exists, as it does inside GameHost.Run.
            /// </summary>
            public HostContent() : base(GameHost.Game.Services, "SelsaNiaContent") { }
            /// <summary>
            /// Each "Graphics/" in an asset name becomes "Graphic/", so Graphics/GUI/Controller0 is
            /// read as Graphic/GUI/Controller0 under SelsaNiaContent.
            /// </summary>
            public override T Load<T>(string assetName) { return base.Load<T>(assetName.Replace("Graphics/", "Graphic/")); }
        }

        /// <summary>
        /// Host clock for Step, in milliseconds. It is static and never reset, so it keeps rising
        /// across tests: the first Step of a run is at 1100 ms, and each Step adds 100.
        /// </summary>
        private static double sm_milliseconds = 1000;
        private static Dictionary<string, Screens.Screen> sm_screens;
        /// <summary>
        /// Every Session a test made or used, so that the next Fresh disconnects them even when a
        /// test stopped half way.
        /// </summary>
        private static readonly List<Session> sm_sessions = new List<Session>();

        private static void At(double milliseconds)
        {
            // Total time is the given value and elapsed time is always 100 ms, matching Step's
            // stride; the clock test calls this directly with fixed times.
            Manager.Update(new GameTime(TimeSpan.FromMilliseconds(milliseconds), TimeSpan.FromMilliseconds(100)));
        }

        /// <summary>Leaves the sessions an earlier test may have left open (they could be found), then fresh managers.</summary>
        private static void Fresh()
        {
            // The current session joins the list before Initialize runs, so it is disconnected
            // along with the others.
            sm_sessions.Add(Manager.Session);
            foreach (Session session in sm_sessions) session.Disconnect();
            sm_sessions.Clear();
            Manager.Initialize(GameHost.Game);
        }

        /// <summary>Fresh managers, four profiles and the five net screens, on LocalLobby.</summary>
        private static void Boot()
        {
            Fresh();
            // Set before any screen is created or shown.
            Manager.Content.Game = new HostContent();
            // Four profiles are signed in, not online only; the later tests find the pad 0 host by
            // the gamertag "Player1".
            Guide.ShowSignIn(4, false);
            // The keys match the names the screens are registered and changed under, and the same
            // instances are kept so AssertOn can compare each GUIRoot by reference.
            sm_screens = new Dictionary<string, Screens.Screen> { { "LocalLobby", new LocalLobby() }, { "JoinLobby", new JoinLobby() },
                { "GameLobby", new GameLobby() }, { "Load", new Load() }, { "InGame", new InGame() } };
            foreach (KeyValuePair<string, Screens.Screen> screen in sm_screens) Manager.Screen.Add(screen.Key, screen.Value);
            Manager.Screen.Change("LocalLobby");
        }

        /// <summary>One host frame of 0.1 s: four connected pads, the pad given holding the buttons.</summary>
        private static void Step(int pad = 0, params Buttons[] buttons)
        {
            // The clock advances before anything else, so every frame is exactly 100 ms after the
            // one before.
            At(sm_milliseconds += 100);
            Manager.Input.StartUpdate();
            // All four pads are written each frame: only the given pad gets the buttons and the
            // other three report none, so a button held last frame counts as released unless it is
            // passed again.
            for (int i = 0; i < 4; i++) Manager.Input.NewGamePadStates[i] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, i == pad ? buttons : new Buttons[0]);
            // Update and Draw run after the states are set, so the screens see this frame's
            // buttons.
            Manager.Screen.Update();
            Manager.Screen.Draw();
            Manager.Input.EndUpdate();
        }

        private static void Press(params Buttons[] buttons)
        {
            // Each button takes two frames, held on pad 0 and then released, so Press(X, A) spends
            // 400 ms and the screens see X and A as separate presses.
            foreach (Buttons button in buttons) { Step(0, button); Step(); }
        }

        /// <summary>Host frames (each followed by the other machine's part) while the screen stays current.</summary>
        private static void StepWhileOn(string screen, Action other = null)
        {
            // Stops once CurrentScreen no longer holds this screen's GUIRoot, or after 400 frames
            // (40 s of host time); a screen that never changes is caught by the AssertOn that
            // follows.
            for (int i = 0; i < 400 && Manager.GUI.Elements["CurrentScreen"] == sm_screens[screen].GUIRoot; i++)
            {
                Step();
                // The other machine's part runs after each host frame, so whatever it sends is
                // read in the next Step.
                if (other != null) other();
            }
        }

        private static void AssertOn(string screen)
        {
            Assert.Same(sm_screens[screen].GUIRoot, Manager.GUI.Elements["CurrentScreen"]);
        }

        private static void AssertPopUp(string text)
        {
            UIElement popUp = Manager.GUI.Elements["SelsaNia PopUp"];
            Assert.True(popUp.Visible);
            // Compares the whole text exactly, not just a part of it.
            Assert.Equal(text, popUp.Childs["Text"].Text);
        }

        /// <summary>A machine's main loop as InGame runs it: session update, then every packet to ParsePacket (and to the test).</summary>
        private static void Pump(Session session, Action<byte, PacketReader> seen = null)
        {
            session.Update();
            foreach (LocalNetworkGamer gamer in session.NetworkSession.LocalGamers)
            {
                // Drains each local gamer completely, so every packet waiting when this is called
                // is handled within this call.
                while (gamer.IsDataAvailable)
                {
                    PacketReader reader = session.GetPacketReader();
                    NetworkGamer sender;
                    gamer.ReceiveData(reader, out sender);
                    // Packets whose sender is local are dropped before their type byte is read.
                    if (sender.IsLocal) continue;
                    // The first byte of each packet is its type, and ParsePacket gets the reader
                    // positioned just after it.
                    byte type = reader.ReadByte();
                    session.ParsePacket(sender, type, reader);
                    // The callback gets the same reader after ParsePacket has run, so it reads on
                    // from wherever ParsePacket stopped.
                    if (seen != null) seen(type, reader);
                }
            }
        }

        /// <summary>A second machine that finds the system link session hosted by the gamertag and joins it.</summary>
        private static Session Join(string host, string gamertag, Session session = null)
        {
            // A given session is reused, as the invite test does with the session whose join
            // failed.
            session = session ?? new Session();
            // Registered before the search and join, so Fresh disconnects it even if one of them
            // throws.
            sm_sessions.Add(session);
            session.Type = NetworkSessionType.SystemLink;
            // Searches system link sessions as a PlayerIndex.Two gamer with the given gamertag;
            // Host creates its sessions with PlayerIndex.One.
            session.StartFindSessions(new List<SignedInGamer> { new SignedInGamer(gamertag, PlayerIndex.Two) });
            // Picks the available session whose host gamertag matches, by its index in
            // AvailableSessions.
            session.StartJoin(session.AvailableSessions.ToList().FindIndex(s => s.HostGamertag == host));
            return session;
        }

        private static Session Host(Session host, string gamertag)
        {
            sm_sessions.Add(host);
            host.Type = NetworkSessionType.SystemLink;
            host.Create(new List<SignedInGamer> { new SignedInGamer(gamertag, PlayerIndex.One) });
            return host;
        }
        #endregion

        #region L15 Session
        [Fact]
        public void L15_SessionIsFoundJoinedAndSharesTheHostsClock()
        {
            GameHost.Run(() =>
            {
                Fresh();
                // Two places, one for the host and one for the guest, so the count check below
                // expects exactly two gamers.
                Manager.Session.MaxPlayers = 2;
                Session host = Host(Manager.Session, "ClockHost");
                Session guest = Join("ClockHost", "ClockGuest");
                Assert.True(guest.HasActiveSession);
                Assert.Equal(2, host.NetworkSession.AllGamers.Count);

                // MaxPlayers sizes the session: a third machine finds it full
                Session third = new Session();
                third.Type = NetworkSessionType.SystemLink;
                third.StartFindSessions(new List<SignedInGamer> { new SignedInGamer("ClockThird", PlayerIndex.Three) });
                Assert.DoesNotContain(third.AvailableSessions, s => s.HostGamertag == "ClockHost");

                // TimerStart reaches the guest at 1100 ms, its ack the host at 1200 ms: half the round trip is added
                At(1000);
                // Called at 1000 ms; by 1200 ms both clocks are expected to read 200, so elapsed
                // time is counted from this call.
                host.SynchronizeClients();
                At(1100);
                Pump(guest);
                // Having read only TimerStart, the guest is not expected to start its clock until
                // it reads what the host sends after handling the ack.
                Assert.False(guest.IsTimerStarted);
                At(1200);
                Pump(host);
                Pump(guest);
                Assert.True(host.IsTimerStarted && guest.IsTimerStarted);
                Assert.Equal(200, guest.GetTimeElapsed());
                Assert.Equal(host.GetTimeElapsed(), guest.GetTimeElapsed());

                // Leaving clears the clock, so the next session synchronises again
                guest.Disconnect();
                host.Disconnect();
                Assert.False(host.IsTimerStarted || guest.IsTimerStarted);
            });
        }

        [Fact]
        public void L15_JoinInvitedFailsCleanlyAndALaterJoinWorks()
        {
            GameHost.Run(() =>
            {
                Fresh();
                Session guest = Manager.Session;
                // With no invite to accept, the join fails at once, and IsJoining is already false
                // on return.
                guest.StartJoinInvited();
                Assert.False(guest.IsJoining);
                Assert.True(guest.HasJoinError);
                // The second read is expected to be false: reading HasJoinError clears it.
                Assert.False(guest.HasJoinError);
                Assert.False(guest.HasActiveSession);

                Session host = Host(new Session(), "InviteHost");
                // The same Session whose invited join failed now joins normally.
                Join("InviteHost", "InviteGuest", guest);
                Assert.True(guest.HasActiveSession);
                host.Disconnect();
                guest.Disconnect();
            });
        }

        [Fact]
        public void L15_FilesSentByOneGamerArriveWholeAtTheOthersPath()
        {
            GameHost.Run(() =>
            {
                Fresh();
                Session host = Host(Manager.Session, "FileHost");
                Session guest = Join("FileHost", "FileGuest");
                // A unique folder under the temp path, so that runs share no files; it is deleted
                // at the end.
                string folder = Path.Combine(Path.GetTempPath(), "SelsaNiaNetTests", Guid.NewGuid().ToString());
                Directory.CreateDirectory(Path.Combine(folder, "in"));
                // 2500 bytes that cycle 0 to 255, and 1500 bytes of i*7 cut to a byte: i = 40
                // gives 280, stored as 24.
                byte[] first = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
                byte[] second = Enumerable.Range(0, 1500).Select(i => (byte)(i * 7)).ToArray();
                File.WriteAllBytes(Path.Combine(folder, "first.bin"), first);
                File.WriteAllBytes(Path.Combine(folder, "second.bin"), second);

                // One wait is set up, for id 1 from the host into the in folder; the checks below
                // expect both sent files there.
                guest.WaitForFile(1, guest.NetworkSession.RemoteGamers[0], Path.Combine(folder, "in"));
                LocalNetworkGamer from = host.NetworkSession.LocalGamers[0];
                // While second.bin is held open with FileShare.None, upload 2 is expected not to
                // finish, and to complete in the rounds after this stream is closed.
                using (new FileStream(Path.Combine(folder, "second.bin"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    host.SendFile(1, from, host.NetworkSession.RemoteGamers[0], Path.Combine(folder, "first.bin"), "first.bin");
                    host.SendFile(2, from, host.NetworkSession.RemoteGamers[0], Path.Combine(folder, "second.bin"), "second.bin");
                    Assert.False(host.IsFileUploadDone(2));
                }
                // Twelve rounds, each a host Update then a guest Pump, are expected to finish all
                // the transfers.
                for (int i = 0; i < 12; i++)
                {
                    host.Update();
                    Pump(guest);
                }
                Assert.True(host.IsFileUploadDone(1) && host.IsFileUploadDone(2) && guest.IsFileDownloadDone(1));
                Assert.Equal(first, File.ReadAllBytes(Path.Combine(folder, "in", "first.bin")));
                Assert.Equal(second, File.ReadAllBytes(Path.Combine(folder, "in", "second.bin")));

                // A file that is not there is not sent as an empty one
                host.SendFile(3, from, host.NetworkSession.RemoteGamers[0], Path.Combine(folder, "missing.bin"), "missing.bin");
                Assert.False(host.IsFileUploadDone(3));
                // The check is on the sending folder: sending a missing file must not create it
                // there.
                Assert.False(File.Exists(Path.Combine(folder, "missing.bin")));

                // A download given up half way lets its file go
                guest.WaitForFile(2, guest.NetworkSession.RemoteGamers[0], Path.Combine(folder, "in"));
                host.SendFile(4, from, host.NetworkSession.RemoteGamers[0], Path.Combine(folder, "first.bin"), "again.bin");
                // After a single pump the download has begun, so again.bin exists, which
                // FileMode.Open below needs.
                Pump(guest);
                guest.ClearFileDownloads();
                // Opening with FileShare.None succeeds only when no other handle is open, so this
                // shows ClearFileDownloads let go of the half written file.
                new FileStream(Path.Combine(folder, "in", "again.bin"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                guest.Disconnect();
                host.Disconnect();
                Directory.Delete(folder, true);
            });
        }
        #endregion

        #region L16 Net screens
        [Fact]
        public void L16_LocalSessionGoesFromLobbyThroughLoadToInGame()
        {
            GameHost.Run(() =>
            {
                Boot();
                // X joins pad 0's player, and A takes the first menu choice, which here makes a
                // Local session.
                Press(Buttons.X, Buttons.A);
                AssertOn("GameLobby");
                Assert.Equal(NetworkSessionType.Local, Manager.Session.Type);
                // DPadUp then A leaves the lobby, and the session is expected to end with it.
                Press(Buttons.DPadUp, Buttons.A);
                AssertOn("LocalLobby");
                Assert.False(Manager.Session.HasActiveSession);

                // A alone is enough now, because pad 0's player is still joined from before.
                Press(Buttons.A);
                AssertOn("GameLobby");
                Press(Buttons.A);
                // A starts nothing while a player is not ready: the popup shows and the screen
                // stays on GameLobby.
                AssertPopUp("Everyone isn't ready.");
                AssertOn("GameLobby");
                // X marks pad 0 ready, then A starts the game and the screen goes to Load.
                Press(Buttons.X, Buttons.A);
                AssertOn("Load");
                // Load runs frame by frame until it hands over to InGame, where one local gamer
                // gives one player.
                StepWhileOn("Load");
                AssertOn("InGame");
                Assert.Single(((InGame)sm_screens["InGame"]).Players);
                Manager.Session.Disconnect();
            });
        }

        [Fact]
        public void L16_LocalLobbyPlayersJoinAndLeaveWithXAndMenusCheckTheirCount()
        {
            GameHost.Run(() =>
            {
                Boot();
                // No pad has pressed X yet, so A is refused and no NetworkSession is made.
                Press(Buttons.A);
                AssertPopUp("Need more players to join");
                Assert.Null(Manager.Session.NetworkSession);

                // Four players are too many for a system link session (one place is kept for others)
                for (int pad = 0; pad < 4; pad++) { Step(pad, Buttons.X); Step(); }
                // The same buttons that make a system link host from one joined pad in the later
                // tests, refused here with four joined.
                Press(Buttons.DPadDown, Buttons.A, Buttons.A);
                AssertPopUp("Too many players have joined");
                Assert.Null(Manager.Session.NetworkSession);

                // X again: the fourth leaves, and the three others make the session
                Step(3, Buttons.X);
                Press(Buttons.A);
                AssertOn("GameLobby");
                Assert.Equal(NetworkSessionType.SystemLink, Manager.Session.Type);
                Assert.Equal(3, Manager.Session.NetworkSession.LocalGamers.Count);
            });
        }

        [Fact]
        public void L16_JoinLobbyJoinsAFoundSessionAndReturnsWhenItEnds()
        {
            GameHost.Run(() =>
            {
                Boot();
                Session first = Host(new Session(), "JoinHost");
                // It starts like the hosting path, but two DPadDown before the last A lead to
                // JoinLobby instead.
                Press(Buttons.X, Buttons.DPadDown, Buttons.A, Buttons.DPadDown, Buttons.DPadDown, Buttons.A);
                AssertOn("JoinLobby");

                // Refresh finds the session; it starts its game before we join
                Press(Buttons.A);
                Assert.Contains(Manager.Session.AvailableSessions, s => s.HostGamertag == "JoinHost");
                // Each list item reads the host gamertag, two spaces, then gamers over places: one
                // gamer of four here.
                Assert.Contains(sm_screens["JoinLobby"].GUIRoot.Childs["SessionList"].Childs.Values, item => item.Text == "JoinHost  1/4");
                first.NetworkSession.StartGame();
                // DPadRight then A tries to join the listed session; since its game has started,
                // the join fails with a popup.
                Press(Buttons.DPadRight, Buttons.A);
                AssertPopUp("Could not join");
                first.Disconnect();

                // Refresh again and join another session; its host leaves: back to LocalLobby
                Session second = Host(new Session(), "JoinHost2");
                Press(Buttons.DPadLeft, Buttons.A, Buttons.DPadRight, Buttons.A);
                AssertOn("GameLobby");
                Assert.Equal("JoinHost2", Manager.Session.NetworkSession.Host.Gamertag);
                second.Disconnect();
                // A single host frame is enough for the lobby to notice the host left.
                Step();
                AssertOn("LocalLobby");
                AssertPopUp("Disconnected from session");
            });
        }

        [Fact]
        public void L16_GuestLoadsOnTheHostsClockToInGameAndReturnsWhenTheHostLeaves()
        {
            GameHost.Run(() =>
            {
                Boot();
                Session host = Host(new Session(), "GuestHost");
                // The JoinLobby path, then A to search and DPadRight, A to join GuestHost.
                Press(Buttons.X, Buttons.DPadDown, Buttons.A, Buttons.DPadDown, Buttons.DPadDown, Buttons.A, Buttons.A, Buttons.DPadRight, Buttons.A);
                AssertOn("GameLobby");
                host.NetworkSession.StartGame();
                // Starting the game on the host moves this machine from GameLobby to Load in one
                // frame.
                Step();
                AssertOn("Load");

                // The host's part: start the clock, answer acks, and give the start time once the guest is done loading
                StepWhileOn("Load", () =>
                {
                    // SynchronizeClients is sent only until the host's clock has started, not on
                    // every frame.
                    if (!host.IsTimerStarted) host.SynchronizeClients();
                    Pump(host, (type, reader) =>
                    {
                        // Only a NetLoadDoneLoading from the guest is answered; every other packet
                        // is left to ParsePacket.
                        if (type != (byte)PacketType.NetLoadDoneLoading) return;
                        PacketWriter writer = host.GetPacketWriter((byte)PacketType.NetLoadStartGame);
                        // The start time is the host's time plus 500 ms, so an elapsed time of
                        // 3000 gives a start at 3500; it is sent to all gamers, reliable and in
                        // order.
                        writer.Write(host.GetTimeElapsedSingle() + 500);
                        host.NetworkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
                    });
                });
                AssertOn("InGame");
                Assert.True(Manager.Session.IsTimerStarted);
                // Host and guest each give InGame one player.
                Assert.Equal(2, ((InGame)sm_screens["InGame"]).Players.Count);

                host.Disconnect();
                Step();
                AssertOn("LocalLobby");
                AssertPopUp("Disconnected from session");
            });
        }

        [Fact]
        public void L16_GameLobbySharesColoursWithARemoteGuestAndLoadWaitsForIt()
        {
            GameHost.Run(() =>
            {
                Boot();
                Press(Buttons.X, Buttons.DPadDown, Buttons.A, Buttons.A);
                AssertOn("GameLobby");
                // The guest finds this lobby by Player1, the gamertag of the hosting profile.
                Session guest = Join("Player1", "LobbyGuest");
                // One host frame handles the join: both players get colours, and the host's lobby
                // data goes out to the guest.
                Step();
                NetworkSession session = Manager.Session.NetworkSession;
                Player hostPlayer = (Player)session.LocalGamers[0].Tag;
                Player guestPlayer = (Player)session.RemoteGamers[0].Tag;
                Assert.NotEqual(hostPlayer.Color, guestPlayer.Color);
                List<string> data = new List<string>();
                Action<byte, PacketReader> lobby = (type, reader) => { if (type == (byte)PacketType.NetLobbyPlayerData) data.Add(reader.ReadByte() + " " + reader.ReadColor()); };
                Pump(guest, lobby);
                // The guest is expected to have read only the host player's data so far.
                Assert.Equal(new[] { session.LocalGamers[0].Id + " " + hostPlayer.Color }, data);

                // The guest asks for another colour: the host picks a free one and tells everyone
                LocalNetworkGamer guestGamer = guest.NetworkSession.LocalGamers[0];
                Color before = guestPlayer.Color;
                // A NetLobbyChangeColor packet holds only its type byte and goes to the host
                // alone.
                guestGamer.SendData(guest.GetPacketWriter((byte)PacketType.NetLobbyChangeColor), SendDataOptions.ReliableInOrder, guest.NetworkSession.Host);
                Step();
                Assert.NotEqual(before, guestPlayer.Color);
                Assert.NotEqual(hostPlayer.Color, guestPlayer.Color);
                data.Clear();
                Pump(guest, lobby);
                // The new colour reaches the guest as one lobby data packet for the guest's own
                // gamer id.
                Assert.Equal(new[] { guestGamer.Id + " " + guestPlayer.Color }, data);

                // Two requests in one frame are both read
                for (int i = 0; i < 2; i++) guestGamer.SendData(guest.GetPacketWriter((byte)PacketType.NetLobbyChangeColor), SendDataOptions.ReliableInOrder, guest.NetworkSession.Host);
                Step();
                // Nothing is left waiting at the host after one frame, so both requests were read
                // in that frame.
                Assert.False(session.LocalGamers[0].IsDataAvailable);

                // Both ready: Load synchronises the guest's clock, waits for its "done" and tells it when to start
                guestGamer.IsReady = true;
                Press(Buttons.X, Buttons.A);
                AssertOn("Load");
                int waited = 0;
                bool started = false;
                StepWhileOn("Load", () =>
                {
                    Pump(guest, (type, reader) => started |= type == (byte)PacketType.NetLoadStartGame);
                    // waited counts only frames where Load's State is 200, since && skips the
                    // increment otherwise; the fifth such frame sends done, so Load has to keep
                    // waiting for four frames.
                    if (((Load)sm_screens["Load"]).State == 200 && ++waited == 5)
                        guestGamer.SendData(guest.GetPacketWriter((byte)PacketType.NetLoadDoneLoading), SendDataOptions.ReliableInOrder, guest.NetworkSession.Host);
                });
                AssertOn("InGame");
                // At least five counted frames show that Load did not leave before the guest's
                // done packet arrived.
                Assert.True(waited >= 5 && started && guest.IsTimerStarted);

                // Packets sent in one frame are all read in the next
                for (int i = 0; i < 3; i++) guestGamer.SendData(guest.GetPacketWriter((byte)PacketType.FileTransferFinished), SendDataOptions.ReliableInOrder, guest.NetworkSession.Host);
                Step();
                Assert.False(session.LocalGamers[0].IsDataAvailable);

                // The guest leaves during the game: InGame drops its player
                guest.Disconnect();
                Step();
                AssertOn("InGame");
                // Single shows that the guest's player was removed and the host's own Player
                // object kept.
                Assert.Same(hostPlayer, ((InGame)sm_screens["InGame"]).Players.Single());
                Manager.Session.Disconnect();
            });
        }

        [Fact]
        public void L16_GameLobbyHandsOutEveryColourFromTheFirstThenTheLastAgain()
        {
            GameHost.Run(() =>
            {
                Boot();
                // Thirteen places, more than the twelve gamers that join.
                Manager.Session.MaxPlayers = 13;
                Press(Buttons.X, Buttons.DPadDown, Buttons.A, Buttons.A);
                AssertOn("GameLobby");
                // Eleven guests, each with its own Session and gamertag, join before one host
                // frame runs.
                for (int i = 0; i < 11; i++) Join("Player1", "ColourGuest" + i);
                Step();
                AssertOn("GameLobby");
                // Twelve gamers in AllGamers order: eleven different colours, then the twelfth
                // gets the last one, PeachPuff, again.
                Assert.Equal(new[] { Color.Yellow, Color.Green, Color.Honeydew, Color.Red, Color.Blue, Color.Pink, Color.White, Color.Beige, Color.BurlyWood, Color.CornflowerBlue, Color.PeachPuff, Color.PeachPuff },
                    Manager.Session.NetworkSession.AllGamers.Select(gamer => ((Player)gamer.Tag).Color));
                Manager.Session.Disconnect();
            });
        }

        [Fact]
        public void L16_LoadWaitsForTheGuestsStillThereWhenOneThatWasDoneLeaves()
        {
            GameHost.Run(() =>
            {
                Boot();
                Press(Buttons.X, Buttons.DPadDown, Buttons.A, Buttons.A);
                // Three guests join the host by Player1 and are marked ready on their own
                // machines.
                List<Session> guests = new List<Session> { Join("Player1", "LoadGuest0"), Join("Player1", "LoadGuest1"), Join("Player1", "LoadGuest2") };
                guests.ForEach(guest => guest.NetworkSession.LocalGamers[0].IsReady = true);
                Press(Buttons.X, Buttons.A);
                AssertOn("Load");
                // Sends one NetLoadDoneLoading from the given guest to the host.
                Action<Session> done = guest => guest.NetworkSession.LocalGamers[0].SendData(guest.GetPacketWriter((byte)PacketType.NetLoadDoneLoading), SendDataOptions.ReliableInOrder, guest.NetworkSession.Host);
                Load load = (Load)sm_screens["Load"];
                int waited = 0;
                StepWhileOn("Load", () =>
                {
                    // Frames before State reaches 200 are not counted.
                    if (load.State < 200) return;
                    // On counted frames: at 5 two guests say done; at 6 the host has read both; at
                    // 8 one of those two leaves; at 12 Load is still at 200, waiting for the third
                    // guest, which then says done.
                    switch (++waited)
                    {
                        case 5: done(guests[0]); done(guests[1]); break;
                        case 6: Assert.False(Manager.Session.NetworkSession.LocalGamers[0].IsDataAvailable); break;
                        case 8: guests[0].Disconnect(); break;
                        case 12: Assert.Equal(200, load.State); done(guests[2]); break;
                    }
                });
                AssertOn("InGame");
                // More than twelve counted frames show that Load did not start the game before the
                // last remaining guest was done.
                Assert.True(waited > 12);
                Manager.Session.Disconnect();
            });
        }
        #endregion
    }
}
