/*
 * Covers tile maps, tile field of view, collision, screens, pop-ups and storage, each test inside
 * GameHost.Run after reinitialising the managers. LoadMap swaps game content for TilesContent,
 * which hands the tile manager a fixed XML string of Cave tiles. It then writes a scene holding
 * one tile map to a temp file, loads it, makes it active and updates it once, so each tile test
 * starts from tiles parsed from XML. Drawn counts sprites from the device metrics, and WaitFor
 * polls background field-of-view work while pumping updates.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SelsaNia.Objects;
using SelsaNia.Objects.Collision;
using Xunit;

namespace SelsaNia.Tests
{
    public class EngineWorldTests
    {
        /// <summary>
        /// The game's tile themes, served as the content pipeline serves a string asset.
        /// </summary>
        private class TilesContent : ContentManager
        {
            /// <summary>
            /// Built on the game's services, as a ContentManager needs.
            /// </summary>
            public TilesContent() : base(GameHost.Game.Services) { }

            public override T Load<T>(string assetName)
            {
                // Every asset name gets the same Cave theme: Wall and Glass block, Floor does not.
                // The cast through object lets one string stand for any T, so only loads as string
                // succeed.
                return (T)(object)("<Tiles><Theme Name=\"Cave\">"
                    + "<Tile Name=\"Wall\" Sprite=\"Particle_Dot\" Blocked=\"true\" Attributes=\"Stone,Dark\"/>"
                    + "<Tile Name=\"Glass\" Sprite=\"Particle_Dot\" Blocked=\"true\" Attributes=\"Clear\"/>"
                    + "<Tile Name=\"Floor\" Sprite=\"Particle_Dot\" Blocked=\"false\"/></Theme></Tiles>");
            }
        }

        private class TestScreen : Screens.Screen
        {
            public bool Loaded;

            public override void LoadContent() { Loaded = true; }
        }

        private static string T(string name, int x, int y)
        {
            // One tile element of theme Cave at grid cell x, y.
            return "<Tile Name=\"" + name + "\" ThemeName=\"Cave\" X=\"" + x + "\" Y=\"" + y + "\"/>";
        }

        /// <summary>
        /// Fresh engine, the tile themes loaded, and scene "S" read from a file with tile map "Map" (tiles 0.1 wide), active and updated once.
        /// </summary>
        private static TileMap LoadMap(string tiles)
        {
            Manager.Initialize(GameHost.Game);
            // Content.Game is replaced after Initialize and before the themes load, so
            // LoadTilesFromXML reads the string above.
            Manager.Content.Game = new TilesContent();
            Manager.Tile.LoadTilesFromXML("Tiles");
            string path = Path.GetTempFileName();
            // Tiles are 0.1 by 0.1, so cell x sits at world x 0.1 times x.
            File.WriteAllText(path, "<Scene Name=\"S\"><Children><TileMap Name=\"Map\" TileWidth=\"0.1\" TileHeight=\"0.1\" MinX=\"0\" MaxX=\"1\" MinY=\"0\" MaxY=\"1\"><Tiles>"
                + tiles + "</Tiles></TileMap></Children></Scene>");
            Scenes.Scene scene = Manager.Scene.LoadFromXML(path, false);
            Manager.Scene.SetActiveScene("S");
            // One update so the loaded map is live before tests draw or query it.
            scene.Update(0.1f);
            return (TileMap)scene.Root.TraverseNode("Map");
        }

        /// <summary>
        /// Counts the sprites the graphics device drew while running the code.
        /// </summary>
        private static long Drawn(Action draw)
        {
            // Device metrics keep a running sprite count, so the difference is what draw alone
            // added.
            long before = Manager.Graphic.GraphicsDevice.Metrics.SpriteCount;
            draw();
            return Manager.Graphic.GraphicsDevice.Metrics.SpriteCount - before;
        }

        /// <summary>
        /// Waits for the field of view computed on a worker thread, as a game's updates do.
        /// </summary>
        private static void WaitFor(Func<bool> done, Action update)
        {
            // At most 500 polls 10 ms apart, about five seconds, with an update between polls so a
            // finished result can be taken up.
            for (int i = 0; i < 500 && !done(); i++)
            {
                Thread.Sleep(10);
                update();
            }
            Assert.True(done());
        }

        [Fact]
        public void L9_TileMapFromSceneDrawsVisibleTilesAndSavesBack()
        {
            GameHost.Run(() =>
            {
                // Two tiles near the origin, plus a Wall at cell 50, which is 5 world units out.
                TileMap map = LoadMap(T("Wall", 0, 0) + T("Floor", 1, 0) + T("Wall", 50, 0));

                Assert.Equal(new[] { true, false, true }, map.Tiles.Select(tile => tile.Blocked));
                Assert.True(map.Tiles[0].HasAttribute("Dark"));
                // Cell 1 is centred at x 0.1.
                Assert.Equal(0.1f, map.Tiles[1].CalculatedPosition.X, 4);
                // Only the two tiles near the origin are drawn; the one 5 units out is not.
                Assert.Equal(2, Drawn(Manager.Graphic.Draw));
                Assert.Equal(6, Drawn(map.DrawGrid));

                string path = Path.GetTempFileName();
                // Renamed so the saved scene loads beside S; the far tile at 50 saves and loads
                // too.
                map.Scene.Name = "Saved";
                map.Scene.StartSave(path, true);
                TileMap loaded = (TileMap)Manager.Scene.LoadFromXML(path, false).Root.TraverseNode("Map");
                Assert.Equal(0.1f, loaded.TileHeight);
                Assert.Equal(new[] { "Wall0,0", "Floor1,0", "Wall50,0" }, loaded.Tiles.Select(tile => tile.Name + tile.X + "," + tile.Y));
                Assert.True(loaded.Tiles[2].Blocked);
            });
        }

        [Fact]
        public void L9_FieldOfViewHidesTilesBehindWalls()
        {
            GameHost.Run(() =>
            {
                // The viewer stands on the empty cell 0,0; the wall at 2,0 is behind the one at 1,0.
                TileMap map = LoadMap(T("Wall", -2, 0) + T("Floor", -1, 0) + T("Wall", 1, 0) + T("Wall", 2, 0));
                map.UseTileFov = true;
                // With tile FOV on but nothing calculated yet, all four tiles are drawn.
                Assert.Equal(4, Drawn(Manager.Graphic.Draw));

                map.CalculateFov();
                // Once an update takes up the background result, the wall at 2,0 behind the one at
                // 1,0 is hidden.
                WaitFor(() => Drawn(Manager.Graphic.Draw) == 3, () => map.Scene.Update(0.1f));

                // Rows are as high as the tiles, not as wide
                map.TileHeight = 0.2f;
                map.TileFovPosition = new Vector2(0, 0.08f);
                Assert.Equal(3, Drawn(Manager.Graphic.Draw));
                // With rows 0.2 high, (0.04, 0.25) gives column 0.04 / 0.1 = 0.4, so 0, and row
                // 0.25 / 0.2 = 1.25, so 1; y 0.08 stays in row 0, so the same three tiles show.
                Assert.Equal(new TileFovPosition(0, 1), map.ConvertPositionToTileFovPosition(new Vector2(0.04f, 0.25f)));
            });
        }

        [Theory]
        [InlineData(null, true, true, false)]
        [InlineData(null, false, false, false)]
        [InlineData("Clear", true, true, true)]
        public void L9_TileFovSavedAndLoaded(string avoid, bool seeWalls, bool seesGlass, bool seesWallBehind)
        {
            GameHost.Run(() =>
            {
                // Viewer at 0,0: Glass at 1,0 with a Wall behind it at 2,0, and Walls at 0,1 and
                // 0,2.
                TileMap map = LoadMap(T("Wall", -2, 0) + T("Floor", -1, 0) + T("Glass", 1, 0) + T("Wall", 2, 0) + T("Wall", 0, 1) + T("Wall", 0, 2));
                TileFov fov = new TileFov();
                string path = Path.GetTempFileName();
                // Saving before any calculation writes no file.
                File.Delete(path);
                fov.Save(path);
                Assert.False(File.Exists(path));

                // avoid lists attributes given to the calculation; in the Clear row a tile with
                // that attribute no longer hides what lies behind it. seeWalls decides whether
                // blocking tiles themselves count as seen.
                fov.StartCalculateFov(map.Tiles, avoid == null ? null : new[] { avoid }.ToList(), seeWalls);
                WaitFor(fov.CheckCalculationDone, fov.Update);
                fov.Save(path);
                TileFov loaded = new TileFov();
                loaded.Load(path);

                TileFovPosition viewer = new TileFovPosition(0, 0);
                // Visibility for two viewers survives the save and load.
                Assert.Equal(fov.GetVisibilityList(viewer), loaded.GetVisibilityList(viewer));
                Assert.Equal(fov.GetVisibilityList(new TileFovPosition(-1, 0)), loaded.GetVisibilityList(new TileFovPosition(-1, 0)));
                Assert.Equal(seesGlass, loaded.GetVisibilityList(viewer).Contains(new TileFovPosition(1, 0)));
                Assert.Equal(seesWallBehind, loaded.GetVisibilityList(viewer).Contains(new TileFovPosition(2, 0)));
                Assert.Equal(seeWalls, loaded.GetVisibilityList(viewer).Contains(new TileFovPosition(0, 1)));
                // In every row, 0,2 stays hidden behind the wall at 0,1.
                Assert.DoesNotContain(new TileFovPosition(0, 2), loaded.GetVisibilityList(viewer));
                // A cell with no entry gives null, not an empty list.
                Assert.Null(loaded.GetVisibilityList(new TileFovPosition(9, 9)));
            });
        }

        [Theory]
        [InlineData(HitTestDirection.Top, 0.12f, 0.05f)]
        [InlineData(HitTestDirection.Bottom, 0.12f, 0.15f)]
        [InlineData(HitTestDirection.Left, 0.05f, 0.12f)]
        [InlineData(HitTestDirection.Right, 0.15f, 0.12f)]
        public void L9_TileHitTestGivesTheSideOfABlockedTile(HitTestDirection direction, float x, float y)
        {
            GameHost.Run(() =>
            {
                // The Wall at cell 1,1 is centred at (0.1, 0.1) and spans 0.05 to 0.15 on both
                // axes.
                TileMap map = LoadMap(T("Wall", 1, 1) + T("Floor", 0, 0));
                // (0.12, 0.12) lies inside it; each direction reports the matching edge and keeps
                // the other coordinate, so Top gives (0.12, 0.05).
                Vector2 position = new Vector2(0.12f, 0.12f);
                Vector2[] positions = new[] { Vector2.Zero, position };

                // The single-point and array overloads must agree; the array's first point, the
                // origin, is on Floor.
                foreach (HitTestResult result in new[] { map.HitTest(ref position, direction), map.HitTest(ref positions, direction) })
                {
                    Assert.Same(map.Tiles[0], result.Object);
                    Assert.Equal(x, result.Position.X, 4);
                    Assert.Equal(y, result.Position.Y, 4);
                }
                Vector2 onFloor = Vector2.Zero;
                // Floor is not blocked, so nothing is hit.
                Assert.Null(map.HitTest(ref onFloor, direction));
            });
        }

        /// <summary>
        /// Fresh engine with active scene "A" holding a 1x1 hit box at 2,0, and a mover of the same size.
        /// </summary>
        private static TransformObject HitBoxScene(out TransformObject mover)
        {
            Manager.Initialize(GameHost.Game);
            foreach (string name in new[] { "A", "B" })
            {
                // Scene B is loaded but not active, giving the scene-switch case somewhere to go.
                Manager.Scene.LoadedScenes.Add(name, new Scenes.Scene());
            }
            Manager.Scene.SetActiveScene("A");
            TransformObject box = new TransformObject();
            box.HitBox = new HitBox(Vector2.Zero, Vector2.One);
            box.HitBoxEnabled = true;
            box.Position = new Vector2(2, 0);
            Manager.Scene.ActiveScene.Root.AddChild(box);
            Manager.Scene.ActiveScene.Update(0);
            mover = new TransformObject();
            mover.HitBox = new HitBox(Vector2.Zero, Vector2.One);
            return box;
        }

        [Fact]
        public void L10_CollisionChecksHitBoxes()
        {
            GameHost.Run(() =>
            {
                TransformObject mover;
                TransformObject box = HitBoxScene(out mover);

                // The ray below meets the box at x 1.5 and 2.5. A mover at 1.5 spans 1.0 to 2.0
                // and overlaps it; one at 0.9 spans 0.4 to 1.4 and does not.
                Assert.Same(box, Manager.Collision.Check(mover, new Vector2(1.5f, 0), 0).Object);
                Assert.Null(Manager.Collision.Check(mover, new Vector2(0.9f, 0), 0));
                // The box checked at its own position finds nothing.
                Assert.Null(Manager.Collision.Check(box, new Vector2(2, 0), 0));
                Assert.Same(box, Manager.Collision.Check(mover, new Vector2(1.5f, 0), 1).Object);
                Assert.Null(Manager.Collision.Check(mover, new Vector2(1.5f, 0), 0.2f));
                Assert.Null(Manager.Collision.Check(mover, new Vector2(1.5f, 0), -1));

                // A box inside a moved parent is hit, and reported, where it stands in the world
                TransformObject parent = new TransformObject();
                parent.Position = new Vector2(0, 4);
                box.Scene.Root.RemoveChild(box);
                parent.AddChild(box);
                Manager.Scene.ActiveScene.Root.AddChild(parent);
                Manager.Scene.ActiveScene.Update(0);
                // box now stands at (2, 4) in the world, and both checks report that world
                // position.
                Assert.Equal(new Vector2(2, 4), Manager.Collision.Check(mover, new Vector2(2, 3.5f), 0).Position);
                Assert.Equal(new Vector2(2, 4), Manager.Collision.Check(mover, new Vector2(2, 3.5f), 1).Position);
                parent.RemoveChild(box);
                Manager.Scene.ActiveScene.Root.AddChild(box);
                Manager.Scene.ActiveScene.Update(0);

                Vector2 position = Vector2.Zero;
                System.Collections.Generic.List<CollisionResult> results;
                // The box's near edge is 1.5 from the origin: radius 1.5 finds it, radius 1 does
                // not.
                Manager.Collision.CheckClose(ref position, 1.5f, out results);
                Assert.Same(box, results.Single().Object);
                Manager.Collision.CheckClose(ref position, 1, out results);
                Assert.Empty(results);

                // A ray along y 0.1 meets the box at x 1.5 and 2.5; with the flag off both are
                // reported.
                Assert.True(Manager.Collision.CheckRay(new Vector2(0, 0.1f), new Vector2(5, 0.1f), out results, false, 0));
                Assert.Equal(new[] { 2.5f, 1.5f }, results.Select(result => result.HitPosition.X).OrderByDescending(value => value));
                // With the flag on, one result comes back when the last value is 5 and none when
                // it is 3.
                Assert.True(Manager.Collision.CheckRay(new Vector2(0, 0.1f), new Vector2(5, 0.1f), out results, true, 5));
                Assert.Same(box, results.Single().Object);
                Assert.False(Manager.Collision.CheckRay(new Vector2(0, 0.1f), new Vector2(5, 0.1f), out results, true, 3));
                // y 0.6 lies outside the box's -0.5 to 0.5 band.
                Assert.False(Manager.Collision.CheckRay(new Vector2(0, 0.6f), new Vector2(5, 0.6f), out results, false, 0));

                Vector2 start = new Vector2(0, 0), end = new Vector2(2, 2), start2 = new Vector2(0, 2), end2 = new Vector2(2, 0), crossing;
                // The diagonals of the 2x2 square cross at (1, 1). The second call pairs the sides
                // x = 0 and x = 2, which never meet.
                Assert.True(Manager.Collision.CheckLineIntersection(ref start, ref end, ref start2, ref end2, out crossing));
                Assert.Equal(new Vector2(1, 1), crossing);
                Assert.False(Manager.Collision.CheckLineIntersection(ref start, ref start2, ref end, ref end2, out crossing));
            });
        }

        [Theory]
        [InlineData("disable")]
        [InlineData("remove")]
        [InlineData("clear")]
        [InlineData("other scene")]
        public void L10_ObjectsLeaveCollisionOutsideTheActiveScene(string leave)
        {
            GameHost.Run(() =>
            {
                TransformObject mover;
                TransformObject box = HitBoxScene(out mover);
                // Four ways out: disable the hit box, remove the box from the tree, clear the
                // active scene, or switch to B.
                switch (leave)
                {
                    case "disable": box.HitBoxEnabled = false; break;
                    case "remove": box.Scene.Root.RemoveChild(box); break;
                    case "clear": Manager.Scene.ClearActiveScene(); break;
                    case "other scene": Manager.Scene.SetActiveScene("B"); break;
                }
                Assert.Null(Manager.Collision.Check(mover, new Vector2(2, 0), 0));
            });
        }

        [Fact]
        public void L10_CollisionChecksBlockedTilesOfTileMaps()
        {
            GameHost.Run(() =>
            {
                TileMap map = LoadMap(T("Wall", 1, 0) + T("Floor", 0, 0));
                // The Wall at cell 1,0 spans x 0.05 to 0.15; the map's hit box must be enabled for
                // its tiles to collide.
                map.HitBoxEnabled = true;
                TransformObject mover = new TransformObject();
                mover.HitBox = new HitBox(Vector2.Zero, new Vector2(0.1f));

                // A 0.1 mover at x 0.15 overlaps the wall. The test expects a hit with 0 and 0.01
                // as the last value, none with 0.001, and none over the Floor at 0.
                Assert.Same(map.Tiles[0], Manager.Collision.Check(mover, new Vector2(0.15f, 0), 0).Object);
                Assert.Same(map.Tiles[0], Manager.Collision.Check(mover, new Vector2(0.15f, 0), 0.01f).Object);
                Assert.Null(Manager.Collision.Check(mover, new Vector2(0.15f, 0), 0.001f));
                Assert.Null(Manager.Collision.Check(mover, new Vector2(0, 0), 0));

                Vector2 position = Vector2.Zero;
                System.Collections.Generic.List<CollisionResult> results;
                Manager.Collision.CheckClose(ref position, 0.1f, out results);
                Assert.Same(map.Tiles[0], results.Single().Object);

                Assert.True(Manager.Collision.CheckRay(new Vector2(0, 0.01f), new Vector2(1, 0.01f), out results, false, 0));
                // Rounding to 4 places lets the float edges compare exactly as 0.05 and 0.15.
                Assert.Equal(new[] { 0.05f, 0.15f }, results.Select(result => (float)Math.Round(result.HitPosition.X, 4)).OrderBy(value => value));
                Assert.True(Manager.Collision.CheckRay(new Vector2(0, 0.01f), new Vector2(1, 0.01f), out results, true, 0.1f));
                Assert.Same(map.Tiles[0], results.Single().Object);
            });
        }

        [Fact]
        public void L13_ScreensAddedAndChanged()
        {
            GameHost.Run(() =>
            {
                Manager.Initialize(GameHost.Game);
                TestScreen first = new TestScreen(), second = new TestScreen();
                Manager.Screen.Add("First", first);
                Manager.Screen.Add("Second", second);
                // Add loads each screen's content at once.
                Assert.True(first.Loaded && second.Loaded);

                // Change returns the screen and puts its GUIRoot under the CurrentScreen key.
                Assert.Same(first, Manager.Screen.Change("First"));
                Assert.Same(first.GUIRoot, Manager.GUI.Elements["CurrentScreen"]);
                Manager.Screen.Change("Second");
                Assert.Same(second.GUIRoot, Manager.GUI.Elements["CurrentScreen"]);

                Manager.Update(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.1)));
                Manager.Screen.Update();
                // Only the current screen is updated.
                Assert.True(second.IsUpdated);
                Assert.False(first.IsUpdated);
            });
        }

        [Fact]
        public void L13_PopUpShowsForItsTime()
        {
            GameHost.Run(() =>
            {
                Manager.Initialize(GameHost.Game);
                Manager.Screen.Add("Screen", new TestScreen());
                Manager.Screen.Change("Screen");
                string text = new string('a', 45);
                Manager.Screen.PopUp(text, 1);
                GUIs.UIElement popUp = Manager.GUI.Elements["SelsaNia PopUp"];
                // A 45-character message gets a line break after character 40.
                Assert.Equal(text.Insert(40, "\n"), popUp.Childs["Text"].Text);

                // The frame time is 0.6 s. The test expects the 1 s pop-up shown and drawn after
                // one Screen.Update, and hidden with nothing drawn after the second.
                Manager.Update(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.6)));
                Manager.Screen.Update();
                Assert.True(popUp.Visible);
                Assert.True(Drawn(Manager.Screen.Draw) > 1);
                Manager.Screen.Update();
                Assert.False(popUp.Visible);
                Assert.Equal(0, Drawn(Manager.Screen.Draw));
            });
        }

        [Theory]
        [InlineData(1)]
        [InlineData(-1)]
        public void L14_StorageChosenForAPlayerOrAny(int player)
        {
            GameHost.Run(() =>
            {
                Manager.Initialize(GameHost.Game);
                // Nothing is connected before a choice.
                Assert.False(Manager.Storage.IsConnected);
                // -1 stands for the parameterless call, and 1 picks storage for that player.
                if (player < 0)
                {
                    Manager.Storage.ChooseStorage();
                }
                else
                {
                    Manager.Storage.ChooseStorage(player);
                }
                // A single Update completes the choice and connects a device.
                Manager.Storage.Update();
                Assert.False(Manager.Storage.IsChoosing);
                Assert.True(Manager.Storage.IsConnected);
                Assert.NotNull(Manager.Storage.StorageDevice);
            });
        }
    }
}
