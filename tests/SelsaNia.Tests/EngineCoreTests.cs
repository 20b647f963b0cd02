/*
 * Runs the engine's managers, scene tree, sprite drawing, GUI, input, particles, physics and state
 * machine end to end, each test inside GameHost.Run against a live graphics device. Start rebuilds
 * every manager and registers an empty (or given) scene as the active one under the name Test, so
 * each test begins from fresh global state. Step then drives that scene through the scene manager
 * for one frame. Sheet, MakeSprite and Square build flat-coloured sprites without content files.
 * Render draws into an off-screen target and returns a pixel lookup, so tests can assert colours
 * at fractions of the viewport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SelsaNia.Graphics;
using SelsaNia.GUIs;
using SelsaNia.Objects;
using SelsaNia.Objects.Collision;
using SelsaNia.Objects.Particles;
using SelsaNia.Scenes;
using SelsaNia.States;
using Xunit;

namespace SelsaNia.Tests;

public class EngineCoreTests
{
    /// <summary>Fresh managers and an active empty scene (a physics scene if asked).</summary>
    internal static Scene Start(Scene scene = null)
    {
        // Reinitialising drops every manager, including custom ones added earlier (as L1 shows),
        // so no scene or sprite carries over from one test into the next.
        Manager.Initialize(GameHost.Game);
        scene = scene ?? new Scene();
        scene.Name = "Test";
        // The scene has to be in LoadedScenes before SetActiveScene can find it by name.
        Manager.Scene.LoadedScenes.Add("Test", scene);
        Manager.Scene.SetActiveScene("Test");
        return scene;
    }

    /// <summary>Updates the active scene through the scene manager.</summary>
    internal static void Step(float seconds = 0.02f)
    {
        // Only the elapsed time is used here and total time stays zero; the default 0.02 s serves
        // as one frame in most tests.
        Manager.Scene.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
    }

    /// <summary>A sheet of 8x8 frames, one flat colour each, left to right.</summary>
    static SpriteSheet Sheet(string name, params Color[] frames)
    {
        // One row of 8x8 frames: a sheet of n colours is 8n pixels wide and 8 high, 64n pixels in
        // all.
        Texture2D texture = new Texture2D(Manager.Graphic.GraphicsDevice, 8 * frames.Length, 8);
        // Pixel i lies in column i % 8n, and column / 8 picks its frame colour. With three frames
        // (width 24), pixel 30 is column 6, frame 0, and pixel 40 is column 16, frame 2.
        texture.SetData(Enumerable.Range(0, 64 * frames.Length).Select(i => frames[i % (8 * frames.Length) / 8]).ToArray());
        SpriteSheet sheet = new SpriteSheet(texture, 8, 8);
        sheet.Name = name;
        return sheet;
    }

    static void MakeSprite(string name, Color color)
    {
        // The returned sheet is discarded and the animation below names it only by string, so the
        // test expects a named sheet to be found without further registration.
        Sheet(name, color);
        Sprite sprite = new Sprite(name);
        // BASE is the animation name Square switches to.
        new SpriteAnimation(sprite, "BASE").Sheet = name;
        // Registered by name so Square can take a copy through GetSpriteCopy.
        Manager.Sprite.Sprites.Add(name, sprite);
    }

    static SpriteObject Square(string sprite, Vector2 position, float depth)
    {
        SpriteObject square = new SpriteObject();
        // Each square gets its own copy of the registered sprite rather than sharing it.
        square.Sprite = Manager.Sprite.GetSpriteCopy(sprite);
        square.Sprite.ChangeAnimation("BASE", true);
        // 0.2 world units across; one unit spans the viewport height in the pixel checks below, so
        // the square covers a fifth of the height.
        square.Size = new Vector2(0.2f);
        square.Position = position;
        square.Depth = depth;
        return square;
    }

    /// <summary>Draws into a target the size of the active camera's viewport; gives the colour at a point (0 to 1).</summary>
    static Func<float, float, Color> Render(Action draw)
    {
        // The target matches the active camera's viewport, so fractions from 0 to 1 land on the
        // same pixels the camera draws into.
        Viewport view = Manager.Camera.ActiveCamera.Viewport;
        GraphicsDevice device = Manager.Graphic.GraphicsDevice;
        using (RenderTarget2D target = new RenderTarget2D(device, view.Width, view.Height))
        {
            device.SetRenderTarget(target);
            // Black is the background; every colour check and Drawn treat black as nothing drawn.
            device.Clear(Color.Black);
            draw();
            // The back buffer is bound again before the target is read with GetData.
            device.SetRenderTarget(null);
            Color[] pixels = new Color[view.Width * view.Height];
            target.GetData(pixels);
            // Row-major lookup. For an 800x600 viewport, (0.5, 0.5) reads row 300, column 400,
            // index 300 * 800 + 400 = 240400. The pixel array outlives the disposed target, so the
            // returned function stays usable.
            return (x, y) => pixels[(int)(y * view.Height) * view.Width + (int)(x * view.Width)];
        }
    }

    /// <summary>True if a 40x16 pixel box from a point (0 to 1) holds anything drawn.</summary>
    static bool Drawn(Func<float, float, Color> pixel, float x, float y)
    {
        Viewport view = Manager.Camera.ActiveCamera.Viewport;
        // Samples 640 pixels: i % 40 steps right one pixel at a time and i / 40 steps down one
        // row, so the box is 40 columns by 16 rows from (x, y); any non-black sample counts.
        return Enumerable.Range(0, 640).Any(i => pixel(x + i % 40f / view.Width, y + i / 40 / (float)view.Height) != Color.Black);
    }

    [Fact]
    public void L1_InitializeJoinsEveryManagerAndCustomOnes() => GameHost.Run(() =>
    {
        Manager.Initialize(GameHost.Game);
        // After initialisation the first camera covers the whole device viewport.
        Assert.Equal(Manager.Graphic.GraphicsDevice.Viewport.Bounds, Manager.Camera.ActiveCamera.Viewport.Bounds);
        // Initialize also loads the engine's particle sprites; the cartoon cloud sheet uses
        // 64-pixel frames.
        Assert.Equal(64, Manager.Particle.ParticleSprites["Particle_CartoonCloud"].Animations["BASE"].SpriteSheet.SpriteWidth);
        Assert.NotNull(Manager.Graphic.Font);
        CustomManager custom = new CustomManager();
        // A manager added under a key is returned by Get until the next Initialize rebuilds the
        // set without it, after which the lookup throws.
        Manager.Add("Custom", custom);
        Assert.Same(custom, Manager.Get<CustomManager>("Custom"));
        Manager.Initialize(GameHost.Game);
        Assert.Throws<KeyNotFoundException>(() => Manager.Get<CustomManager>("Custom"));
    });

    [Fact]
    public void L2_AnimationStepsAtItsRateThenTheQueuedOneIsDrawn() => GameHost.Run(() =>
    {
        Start();
        // Game content and engine content are read through separate content managers; each sheet
        // must hold the very texture instance its manager caches.
        Manager.Sprite.LoadSpriteSheet("Ship", "Graphics/SpaceShip1", 100, 100, true);
        Manager.Sprite.LoadSpriteSheetEngine("Dot", "Graphic/Particles/Dot", 64, 64);
        Assert.Same(Manager.Content.Game.Load<Texture2D>("Graphics/SpaceShip1"), Manager.Sprite.GetSpriteCopy("Ship").Animations["BASE"].SpriteSheet.Texture);
        Assert.Same(Manager.Content.Engine.Load<Texture2D>("Graphic/Particles/Dot"), Manager.Sprite.GetSpriteCopy("Dot").Animations["BASE"].SpriteSheet.Texture);

        // Frames 0, 1 and 2 are red, lime and blue.
        Sheet("Frames", Color.Red, Color.Lime, Color.Blue);
        Sprite sprite = new Sprite("Runner");
        SpriteAnimation run = new SpriteAnimation(sprite, "Run");
        run.Sheet = "Frames";
        // Run shows three frames at 10 per second, 0.1 s each.
        run.FramesPerSecond = 10;
        run.NumberOfFrames = 3;
        SpriteAnimation still = new SpriteAnimation(sprite, "Still");
        still.Sheet = "Frames";
        // Run starts with the flag off and Still is queued with it on; the test expects Still to
        // take over once Run has played through.
        sprite.ChangeAnimation("Run", false);
        sprite.QueueAnimation("Still", true);
        // 0.15 s at 10 frames per second is 1.5 frames, so frame 1 (lime) is current.
        sprite.Update(0.15f);
        // Drawn at the viewport centre with size 0.2, and the centre pixel is read back.
        Assert.Equal(Color.Lime, Render(() => sprite.Draw(new SingleRectangle(0.5f, 0.5f, 0.2f, 0.2f), 0, 0, 0, Color.White, SpriteOriginType.Middle, false, SpriteEffects.None))(0.5f, 0.5f));
        // 0.35 s in total is past Run's three frames (0.3 s), so the queued Still is now current.
        sprite.Update(0.2f);
        Assert.Same(still, sprite.CurrentAnimation);
        // Frame 2 (blue) is set by hand, and the test expects it still shown after a further
        // second.
        still.CurrentFrame = 2;
        sprite.Update(1);
        // The Vector2 overload places the sprite at world origin, which the camera shows at the
        // viewport centre.
        Func<float, float, Color> world = Render(() => sprite.Draw(Vector2.Zero, new Vector2(0.2f), 0, 0, 0, Color.White, SpriteOriginType.Middle, true, SpriteEffects.None));
        Assert.Equal(Color.Blue, world(0.5f, 0.5f));
    });

    [Fact]
    public void L2_SpritesAndSheetsSavedToXmlAreReadBack() => GameHost.Run(() =>
    {
        Start();
        // Loading under one name creates both the sheet and the sprite called Base, which the
        // lines below look up.
        Manager.Sprite.LoadSpriteSheet("Base", "Graphics/Base", 200, 200, true);
        SpriteAnimation rotation = new SpriteAnimation(Manager.Sprite.Sprites["Base"], "Rotation");
        rotation.Sheet = "Base";
        rotation.NumberOfFrames = 90;
        rotation.FramesPerSecond = 12.5f;
        StringWriter text = new StringWriter();
        XmlTextWriter writer = new XmlTextWriter(text);
        // Both elements go under one Data root so the XML has a single document element, and they
        // are read back in the order written.
        writer.WriteStartElement("Data");
        Manager.Sprite.Sheets["Base"].Save(writer);
        Manager.Sprite.Sprites["Base"].Save(writer);
        writer.WriteEndElement();

        // Start again wipes the managers, so whatever is found afterwards must come from the XML.
        Start();
        XmlDocument document = new XmlDocument();
        document.LoadXml(text.ToString());
        // Constructing from a node is enough to register the result; the return values are not
        // kept.
        new SpriteSheet(document.DocumentElement.ChildNodes[0]);
        new Sprite(document.DocumentElement.ChildNodes[1]);
        SpriteAnimation loaded = Manager.Sprite.GetSpriteCopy("Base").Animations["Rotation"];
        // Frame count, rate and the sheet's frame width all survive the round trip.
        Assert.Equal(new object[] { 90, 12.5f, 200 }, new object[] { loaded.NumberOfFrames, loaded.FramesPerSecond, loaded.SpriteSheet.SpriteWidth });
        Assert.Equal(Manager.Content.Game.Load<Texture2D>("Graphics/Base"), loaded.SpriteSheet.Texture);
    });

    /// <summary>
    /// Counts its own updates and runs Act first, letting a test change the tree from inside a
    /// scene update.
    /// </summary>
    class Hook : TransformObject
    {
        public Action Act;
        public int Updates;
        public override void Update(float deltaTime)
        {
            Updates++;
            if (Act != null) Act();
            // The normal transform update still runs after the count and the action.
            base.Update(deltaTime);
        }
    }

    [Fact]
    public void L3_ObjectsAddedAndRemovedDuringUpdateWaitForItsEnd() => GameHost.Run(() =>
    {
        Scene scene = Start();
        Hook first = new Hook(), second = new Hook(), late = new Hook();
        scene.Root.AddChild(first);
        scene.Root.AddChild(second);
        // first updates before second. Its action removes second and adds late mid-update, and
        // HasChild already reports second gone even though the removal itself waits.
        first.Act = () => { scene.Root.RemoveChild(second); scene.Root.AddChild(late); Assert.False(scene.Root.HasChild(second)); };
        Step();
        // second still got its update in that frame, and late, added during it, did not.
        Assert.Equal(new[] { 1, 1, 0 }, new[] { first.Updates, second.Updates, late.Updates });
        // Once the update ends, the removal is applied: no parent and out of the scene tree.
        Assert.Null(second.Parent);
        Assert.False(second.IsInSceneTree);
        first.Act = null;
        Step();
        // late now updates like any other child, and second stays out.
        Assert.Equal(new[] { 2, 1, 1 }, new[] { first.Updates, second.Updates, late.Updates });
        // late is already a child, so adding it again throws.
        Assert.Throws<Exception>(() => scene.Root.AddChild(late));

        // A child still waiting to be added is removed too, outside and during an update, alone or with all
        Hook pending = new Hook(), pendingInUpdate = new Hook(), pendingAll = new Hook();
        // Added and removed outside an update, before any step could take it in.
        scene.Root.AddChild(pending);
        scene.Root.RemoveChild(pending);
        // The same pair of calls made inside an update.
        first.Act = () => { scene.Root.AddChild(pendingInUpdate); scene.Root.RemoveChild(pendingInUpdate); };
        Step();
        first.Act = null;
        Step();
        scene.Root.AddChild(pendingAll);
        // RemoveAllChildren also drops a child that is still pending.
        scene.Root.RemoveAllChildren();
        Step();
        // None of the three was ever updated, and none keeps a parent.
        Assert.Equal(new[] { 0, 0, 0 }, new[] { pending.Updates, pendingInUpdate.Updates, pendingAll.Updates });
        Assert.All(new[] { pending, pendingInUpdate, pendingAll }, hook => Assert.Null(hook.Parent));
    });

    [Fact]
    public void L3_PathsAttributesRangeAndHitTests() => GameHost.Run(() =>
    {
        Scene scene = Start();
        TransformObject ship = new TransformObject(), gun = new TransformObject();
        ship.Name = "Ship";
        gun.Name = "Gun";
        ship.Position = new Vector2(2, 0);
        // gun's world position is ship's plus its own: (2, 1).
        gun.Position = new Vector2(0, 1);
        gun.Attributes.Add("Weapon");
        ship.AddChild(gun);
        scene.Root.AddChild(ship);
        // Paths are dot-separated names from the node asked; Parent and Root step up to the parent
        // and to the scene root.
        Assert.Same(gun, scene.Root.TraverseNode("Ship.Gun"));
        Assert.Same(ship, gun.TraverseNode("Parent"));
        Assert.Same(gun, gun.TraverseNode("Root.Ship.Gun"));
        // An unknown name on the path throws.
        Assert.Throws<Exception>(() => scene.Root.TraverseNode("Ship.Nose"));
        Step();
        List<ContainerObject> armed = new List<ContainerObject>();
        scene.Root.GetObjectsWithAttribute("Weapon", ref armed);
        Assert.Equal(new ContainerObject[] { gun }, armed);
        List<TransformObject> near = new List<TransformObject>();
        // gun at (2, 1) is 0.2 from (2, 1.2), inside the 0.5 range; ship at (2, 0) is 1.2 away and
        // is left out.
        scene.GetObjectsInRange(ref near, scene.Root, new Vector2(2, 1.2f), 0.5f);
        Assert.Equal(new[] { gun }, near);
        // Offset -0.5 and size 1 put ship's box from (1.5, -0.5) to (2.5, 0.5).
        ship.HitBox = new HitBox(new Vector2(-0.5f), Vector2.One);
        ship.HitBoxEnabled = true;
        Vector2 point = new Vector2(2.2f, 0.1f);
        // (2.2, 0.1) lies inside; hitting from the top gives the top edge at the same x, y = -0.5.
        HitTestResult hit = scene.Root.HitTest(ref point, HitTestDirection.Top);
        Assert.Same(ship, hit.Object);
        Assert.Equal(new Vector2(2.2f, -0.5f), hit.Position);
        point.X = 3;
        // x = 3 lies past the box's 2.5 edge, so nothing is hit.
        Assert.Null(scene.Root.HitTest(ref point, HitTestDirection.Top));
    });

    [Fact]
    public void L3_ObjectsOfTheSceneLeftBehindAreNoLongerHit() => GameHost.Run(() =>
    {
        Scene first = Start();
        TransformObject wall = new TransformObject();
        wall.HitBox = new HitBox(new Vector2(-0.5f), Vector2.One);
        wall.HitBoxEnabled = true;
        first.Root.AddChild(wall);
        Vector2 origin = Vector2.Zero;
        List<CollisionResult> hits;
        // CheckClose looks within radius 1 of the origin and finds the wall of the active scene.
        Manager.Collision.CheckClose(ref origin, 1, out hits);
        Assert.Single(hits);
        Manager.Scene.LoadedScenes.Add("Second", new Scene());
        // The wall's scene stays in LoadedScenes but is no longer active, so its hit box is no
        // longer found.
        Manager.Scene.SetActiveScene("Second");
        Manager.Collision.CheckClose(ref origin, 1, out hits);
        Assert.Empty(hits);
    });

    [Fact]
    public void L3_ActiveSceneDrawsByDepthWithLinesAndText() => GameHost.Run(() =>
    {
        Scene scene = Start();
        MakeSprite("Red", Color.Red);
        MakeSprite("Blue", Color.Blue);
        // Red at depth 0.2 and blue at depth 0.8 overlap from x 0 to 0.1; the test expects red at
        // the centre, so the lower depth wins where they overlap.
        scene.Root.AddChild(Square("Red", Vector2.Zero, 0.2f));
        scene.Root.AddChild(Square("Blue", new Vector2(0.1f, 0), 0.8f));
        TextObject text = new TextObject();
        text.Text = "WWWW";
        text.Position = new Vector2(-0.8f, -0.4f);
        scene.Root.AddChild(text);
        Step();
        Func<float, float, Color> pixel = Render(() =>
        {
            // The scene is drawn, then a lime line across the viewport at height 0.9, in viewport
            // fractions, as the lime check at (0.3, 0.9) reads it.
            Manager.Graphic.Draw();
            Manager.Graphic.DrawLine(new Vector2(0, 0.9f), new Vector2(1, 0.9f), 0.02f, Color.Lime, false);
    });
    Assert.Equal(Color.Red, pixel(0.5f, 0.5f));
    Viewport view = Manager.Camera.ActiveCamera.Viewport;
    // World x 0.18 lies only under blue, because red ends at 0.1. One world unit spans the
    // viewport height, so 0.18 units is 0.18 * Height / Width of the width right of centre.
    Assert.Equal(Color.Blue, pixel(0.5f + 0.18f * view.Height / view.Width, 0.5f));
    Assert.Equal(Color.Lime, pixel(0.3f, 0.9f));
    // Text at world (-0.8, -0.4) lands at x = 0.5 - 0.8 * Height / Width and y = 0.5 - 0.4 = 0.1;
    // Drawn looks for any glyph pixels there.
    Assert.True(Drawn(pixel, 0.5f - 0.8f * view.Height / view.Width, 0.1f));
    });

    [Fact]
    public void L3_SceneSavedAndLoadedWithWaypoints_AStarTakesTheShortWay() => GameHost.Run(() =>
    {
        Scene scene = Start();
        MakeSprite("Red", Color.Red);
        SpriteObject rock = Square("Red", new Vector2(1.5f, -2), 0.3f);
        rock.Name = "Rock";
        scene.Root.AddChild(rock);
        // Four waypoints: 0 (0,0), 1 (1,0), 2 (1,1), 3 (-3,3), linked both ways along 0-1, 1-2,
        // 2-3 and 3-0.
        Vector2[] points = { Vector2.Zero, new Vector2(1, 0), new Vector2(1, 1), new Vector2(-3, 3) };
        foreach (Vector2 point in points) scene.Waypoints.Add(new Waypoint(point));
        int[][] links = { new[] { 1, 3 }, new[] { 0, 2 }, new[] { 1, 3 }, new[] { 0, 2 } };
        for (int i = 0; i < 4; i++) scene.Waypoints[i].Neighbours.AddRange(links[i].Select(j => scene.Waypoints[j]));
        Step();
        // late is added after the last step and saved anyway; the test expects it in the loaded
        // scene.
        TransformObject late = new TransformObject();
        late.Name = "Late";
        scene.Root.AddChild(late);
        string path = Path.GetTempFileName();
        scene.StartSave(path, true);
        // With LoadedScenes cleared, the load below has to register the scene again under its
        // saved name, Test.
        Manager.Scene.LoadedScenes.Clear();

        Scene loaded = Manager.Scene.LoadFromXML(path, false);
        Assert.Same(loaded, Manager.Scene.LoadedScenes["Test"]);
        SpriteObject loadedRock = (SpriteObject)loaded.Root.TraverseNode("Rock");
        // Position, depth and sprite name are written and read back.
        Assert.Equal(new object[] { new Vector2(1.5f, -2), 0.3f, "Red" }, new object[] { loadedRock.Position, loadedRock.Depth, loadedRock.Sprite.Name });
        Assert.Equal(points, loaded.Waypoints.Select(w => w.Position));
        Assert.Equal("Late", loaded.Root.TraverseNode("Late").Name);
        // (1, 1) is about 0.22 from (0.9, 1.2), nearer than any other waypoint.
        Assert.Same(loaded.Waypoints[2], loaded.GetClosestWaypoint(new Vector2(0.9f, 1.2f)));
        // From 0 to 2, going through 1 costs 1 + 1 = 2, while going through 3 costs about 4.24 +
        // 4.47 = 8.71. The path lists the steps after the start, ending at the goal.
        Assert.Equal(new[] { loaded.Waypoints[1], loaded.Waypoints[2] }, loaded.GetAStarPath(loaded.Waypoints[0], loaded.Waypoints[2]));
        // With 1 and 3 stripped of neighbours, nothing leads out of 1, so the search returns null.
        loaded.Waypoints[1].Neighbours.Clear();
        loaded.Waypoints[3].Neighbours.Clear();
        Assert.Null(loaded.GetAStarPath(loaded.Waypoints[1], loaded.Waypoints[3]));

        // A waypoint first reached the long way round is taken by the shorter way found later
        Waypoint[] graph = new[] { Vector2.Zero, new Vector2(6, 0), new Vector2(3, 3), new Vector2(5, 3), new Vector2(10, 0) }.Select(point => new Waypoint(point)).ToArray();
        // Roads are one-way here: 0 to 1 and 2, 1 to 3, 2 to 3, 3 to 4.
        int[][] roads = { new[] { 1, 2 }, new[] { 3 }, new[] { 3 }, new[] { 4 }, new int[0] };
        for (int i = 0; i < 5; i++) graph[i].Neighbours.AddRange(roads[i].Select(j => graph[j]));
        // Through 1, waypoint 3 costs 6 + √10 ≈ 9.16; through 2 it costs √18 + 2 ≈ 6.24, and 3 to
        // 4 adds √34 ≈ 5.83. Waypoints that belong to no scene can still be searched through a
        // scene's method.
        Assert.Equal(new[] { graph[2], graph[3], graph[4] }, loaded.GetAStarPath(graph[0], graph[4]));
        File.Delete(path);

        // A copy is drawn as its original is
        rock.Color = Color.Lime;
        rock.SpriteOrigin = SpriteOriginType.TopLeft;
        rock.FlipHorizontal = true;
        rock.CameraDistance = 2;
        rock.Visible = false;
        rock.BlendMode = BlendState.Additive;
        rock.LeaveInDrawList = true;
        // The copy constructor carries over colour, origin, flip, camera distance, visibility,
        // blend state and draw-list flag.
        SpriteObject copy = new SpriteObject(rock);
        Assert.Equal(new object[] { Color.Lime, SpriteOriginType.TopLeft, true, 2f, false, BlendState.Additive, true }, new object[] { copy.Color, copy.SpriteOrigin, copy.FlipHorizontal, copy.CameraDistance, copy.Visible, copy.BlendMode, copy.LeaveInDrawList });
    });

    [Fact]
    public void L4_SplitViewportsZoomAndAxisLocks() => GameHost.Run(() =>
    {
        Scene scene = Start();
        Rectangle full = Manager.Camera.Cameras[0].Viewport.Bounds;
        // Splitting again replaces the earlier split: after 4 then 2 there are three cameras, the
        // full one plus left and right halves.
        Manager.Camera.CreateSplitCameras(4);
        Manager.Camera.CreateSplitCameras(2);
        Assert.Equal(new[] { full, new Rectangle(0, 0, full.Width / 2, full.Height), new Rectangle(full.Width / 2, 0, full.Width / 2, full.Height) }, Manager.Camera.Cameras.Select(c => c.Viewport.Bounds));
        Manager.Camera.CreateSplitCameras(4);
        // With 4, index 4 is the bottom-right quarter, so the quarters follow index 0 left to
        // right, top to bottom.
        Assert.Equal(new Rectangle(full.Width / 2, full.Height / 2, full.Width / 2, full.Height / 2), Manager.Camera.Cameras[4].Viewport.Bounds);
        Manager.Camera.SetActiveCamera(3);
        // Activating a camera sets the device viewport to it.
        Assert.Equal(Manager.Camera.Cameras[3].Viewport.Bounds, Manager.Graphic.GraphicsDevice.Viewport.Bounds);

        // A new window size reaches every split camera and the device
        Manager.Camera.UpdateViewports(400, 300);
        // 400x300 splits into 200x150 quarters; active camera 3 is bottom-left, and the device
        // viewport follows it.
        Assert.Equal(new[] { new Rectangle(0, 0, 400, 300), new Rectangle(0, 0, 200, 150), new Rectangle(200, 0, 200, 150), new Rectangle(0, 150, 200, 150), new Rectangle(200, 150, 200, 150) }, Manager.Camera.Cameras.Select(c => c.Viewport.Bounds));
        Assert.Equal(new Rectangle(0, 150, 200, 150), Manager.Graphic.GraphicsDevice.Viewport.Bounds);
        // Restores the real size for the drawing below.
        Manager.Camera.UpdateViewports(full.Width, full.Height);

        Manager.Camera.SetActiveCamera(0);
        Objects.Camera camera = Manager.Camera.ActiveCamera;
        camera.Zoom = 2;
        MakeSprite("Red", Color.Red);
        SpriteObject square = Square("Red", new Vector2(0.2f, 0), 0.5f);
        square.Size = new Vector2(0.05f);
        scene.Root.AddChild(square);
        Step();
        // With zoom 2 the square at world x 0.2 shows 0.4 units right of centre, which is 0.4 *
        // Height / Width of the width.
        Assert.Equal(Color.Red, Render(Manager.Graphic.Draw)(0.5f + 0.4f * full.Height / full.Width, 0.5f));

        camera.Position = new Vector2(1, 2);
        camera.LockY = true;
        camera.Position = new Vector2(5, 6);
        camera.Update(0);
        // Update undoes the Y change made while LockY is on: the position takes the new x of 5 and
        // keeps y at 2.
        Assert.Equal(new Vector2(5, 2), camera.Position);
    });

    [Fact]
    public void L5_GuiTreeDrawsTextureSpriteAndTextRelativeToParents() => GameHost.Run(() =>
    {
        Start();
        Texture2D red = Sheet("Red", Color.Red).Texture;
        UIElement root = new UIElement(new Vector2(0.25f, 0.25f));
        GraphicalUIElement box = new GraphicalUIElement(red, new Vector2(0.25f, 0.25f));
        box.Size = new Vector2(0.1f);
        box.OriginType = SpriteOriginType.TopLeft;
        // Root at (0.25, 0.25) and box at (0.25, 0.25) relative to it put box's corner at (0.5,
        // 0.5) in viewport fractions; with size 0.1 it covers 0.5 to 0.6.
        root.Childs.Add("Box", box);
        MakeSprite("Blue", Color.Blue);
        // icon sits at box + (0.125, -0.25) = (0.625, 0.25).
        GraphicalUIElement icon = new GraphicalUIElement(Manager.Sprite.GetSpriteCopy("Blue"), new Vector2(0.125f, -0.25f));
        icon.Size = new Vector2(0.1f);
        box.Childs.Add("Icon", icon);
        // Text at root + (-0.125, 0.125) = (0.125, 0.375), the corner Drawn checks.
        TextUIElement text = new TextUIElement(Manager.Graphic.Font, "WWWW", new Vector2(-0.125f, 0.125f));
        text.OriginType = SpriteOriginType.TopLeft;
        root.Childs.Add("Text", text);
        Manager.GUI.Elements.Add("Root", root);
        // Global positions are worked out by the update before they are read.
        Manager.GUI.Update(0);
        Assert.Equal(new Vector2(0.625f, 0.25f), icon.GlobalPosition);
        Func<float, float, Color> pixel = Render(Manager.GUI.Draw);
        Assert.Equal(Color.Red, pixel(0.55f, 0.55f));
        Assert.Equal(Color.Blue, pixel(0.625f, 0.25f));
        Assert.True(Drawn(pixel, 0.125f, 0.375f));
    });

    [Fact]
    public void L5_ButtonMenuAndListMoveTheirSelection() => GameHost.Run(() =>
    {
        Start();
        ButtonMenuElement menu = new ButtonMenuElement(Sheet("Red", Color.Red).Texture, Vector2.Zero, new Vector2(0.2f, 0.1f));
        // Three buttons around a separator: Start, Join and Quit, each with its own id.
        menu.AddMenu("Start", "start");
        menu.AddSeperator();
        menu.AddMenu("Join", "join");
        menu.AddMenu("Quit", "quit");
        Assert.Equal(0.33, menu.Childs["Button3"].Position.Y, 5);
        List<string> seen = new List<string>();
        // Each move is applied, then the selected id recorded.
        Action<Action> move = action => { action(); seen.Add(menu.GetSelectedId()); };
        move(menu.MenuNext);
        move(menu.MenuPrevious);
        move(menu.MenuPrevious);
        move(menu.MenuFirst);
        // From start, MenuNext gives quit, MenuPrevious goes back to start and then on to join,
        // and MenuFirst returns to start.
        Assert.Equal(new[] { "quit", "start", "join", "start" }, seen);
        // After MenuFirst only the first button has the selected colour.
        Assert.Equal(new[] { menu.SelectedColor, menu.UnselectedColor, menu.UnselectedColor }, menu.Childs.Values.Select(b => b.Color));

        ListElement list = new ListElement(Vector2.Zero, 3, Manager.Graphic.Font);
        for (int i = 0; i < 6; i++) list.Add("Item " + i, "id" + i);
        // Six items in a list that shows three rows; UpdateList lays the rows out before any move.
        list.UpdateList();
        for (int i = 0; i < 3; i++) list.MoveDown();
        // Three steps down from id0 select id3, and the shown window has scrolled to items 2 to 4.
        Assert.Equal("id3", list.GetSelectedId());
        Assert.Equal(new[] { "Item 2", "Item 3", "Item 4" }, list.Childs.Values.Where(e => e.Visible).Select(e => e.Text));
        // Item3 is the second of the three shown rows, at 0.025.
        Assert.Equal(0.025f, list.Childs["Item3"].Position.Y);
        for (int i = 0; i < 4; i++) list.MoveUp();
        // After four steps up, the test expects items 3 to 5 shown.
        Assert.Equal(new[] { "Item 3", "Item 4", "Item 5" }, list.Childs.Values.Where(e => e.Visible).Select(e => e.Text));
    });

    [Fact]
    public void L6_KeyboardAndGamepadPressAndReleaseEdges() => GameHost.Run(() =>
    {
        Manager.Initialize(GameHost.Game);
        Managers.Input input = Manager.Input;
        GamePadState padA = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A);
        List<bool> seen = new List<bool>();
        for (int frame = 0; frame < 3; frame++)
        {
            // N is held in frames 0 and 1 and released in frame 2, and pad 3 holds A for the same
            // frames.
            if (frame == 0) GameHost.KeyDown(Keys.N);
            if (frame == 2) GameHost.KeyUp(Keys.N);
            input.StartUpdate();
            // Written after StartUpdate so it stands as pad 3's new state for this frame.
            input.NewGamePadStates[3] = frame < 2 ? padA : new GamePadState();
            // Five flags a frame: N pressed, N released, pad 3 A pressed, pad 3 A released, pad 2
            // A pressed.
            seen.AddRange(new[] { input.IsKeyboardButtonPressed(Keys.N), input.IsKeyboardButtonReleased(Keys.N), input.IsGamePadButtonPressed(3, Buttons.A), input.IsGamePadButtonReleased(3, Buttons.A), input.IsGamePadButtonPressed(2, Buttons.A) });
            input.EndUpdate();
        }
        // Frame 0 has both presses, frame 1 is held with no edges, and frame 2 has both releases;
        // pad 2 never reports A.
        Assert.Equal(new[] { true, false, true, false, false, false, false, false, false, false, false, true, false, true, false }, seen);
    });

    [Fact]
    public void L7_SystemFromContentSpawnsIntoTheSceneAndReusesPooledParticles() => GameHost.Run(() =>
    {
        Scene scene = Start();
        Manager.Particle.LoadParticleSystem("Exhaust", "Particles/Fire", true);
        ParticleSystem system = Manager.Particle.GetParticleSystemCopy("Exhaust");
        // Particles spawn into the scene's ParticleContainer, not under the system.
        scene.Root.AddChild(system);
        system.Start();
        for (int i = 0; i < 10; i++) Step();
        int spawned = scene.ParticleContainer.ChildCount;
        Assert.True(spawned > 3);
        system.Stop();
        // Twenty steps after Stop empty the container, and the pool then holds at least as many
        // particles as were spawned.
        for (int i = 0; i < 20; i++) Step();
        Assert.Equal(0, scene.ParticleContainer.ChildCount);
        int pooled = Manager.Particle.ParticlePool.Count;
        Assert.True(pooled >= spawned);
        system.Start();
        for (int i = 0; i < 4; i++) Step();
        Assert.True(scene.ParticleContainer.ChildCount > 0);
        // The pool shrinks by exactly the number alive, so the restarted particles come from the
        // pool.
        Assert.Equal(pooled - scene.ParticleContainer.ChildCount, Manager.Particle.ParticlePool.Count);
    });

    [Fact]
    public void L7_TimedEmitterEndsAndTheSystemRemovesItself() => GameHost.Run(() =>
    {
        Scene scene = Start();
        Manager.Particle.LoadParticleSystem("Explosion", "Particles/Explosion", true);
        ParticleSystem configured = Manager.Particle.GetParticleSystemCopy("Explosion");
        configured.RemoveWhenDone = true;
        // RemoveWhenDone is set on one copy and a second copy is made from it, so the flag has to
        // survive the copy constructor.
        ParticleSystem system = new ParticleSystem(configured);
        scene.Root.AddChild(system);
        system.Start();
        for (int i = 0; i < 6; i++) Step();
        // After six steps particles are out and the system is still under Root; by sixteen the
        // timed emitter has ended and the system has left the tree.
        Assert.True(scene.ParticleContainer.ChildCount > 0);
        Assert.Same(scene.Root, system.Parent);
        for (int i = 0; i < 10; i++) Step();
        Assert.Null(system.Parent);

        // The delay left over is counted with the limit the particles were counted by, not the next one
        ParticleEmitter emitter = new ParticleEmitter(0) { MinDelayTime = 1, MaxDelayTime = 1 };
        // With MinDelayTime and MaxDelayTime both 1, the test expects 10 from a 0.001 s call and
        // then 1 from a 1.2 s call.
        Assert.Equal(new[] { 10, 1 }, new[] { emitter.Delayer(0.001f), emitter.Delayer(1.2f) });
    });

    [Fact]
    public void L7_SystemSavedToXmlLoadsBackWithChildSystem() => GameHost.Run(() =>
    {
        Start();
        ParticleSystem system = new ParticleSystem(4);
        ParticleEmitter emitter = new ParticleEmitter(0);
        emitter.Sprite = Manager.Particle.ParticleSprites["Particle_Ring"];
        emitter.Loop = true;
        emitter.StartDirection = 90;
        emitter.StartColor1 = Color.Red;
        emitter.EndAlpha = 0.25f;
        // The emitter carries a child system with its own emitter, so saving has to nest it.
        emitter.ChildParticleSystem = new ParticleSystem(5);
        emitter.ChildParticleSystem.ParticleEmitters.Add(new ParticleEmitter(1) { Sprite = emitter.Sprite });
        system.ParticleEmitters.Add(emitter);
        string path = Path.GetTempFileName();
        // Written straight to a temp file, then loaded by path with the flag off.
        using (XmlWriter writer = XmlWriter.Create(path)) system.Save(writer);
        Manager.Particle.LoadParticleSystem("Ring", path, false);
        File.Delete(path);
        // Sprite name, loop, direction, start colour, end alpha and child system name must match
        // the original.
        Func<ParticleEmitter, object[]> values = e => new object[] { e.Sprite.Name, e.Loop, e.StartDirection, e.StartColor1, e.EndAlpha, e.ChildParticleSystem.Name };
        Assert.Equal(values(emitter), values(Manager.Particle.GetParticleSystemCopy("Ring").ParticleEmitters[0]));
    });

    [Fact]
    public void L11_BodiesFollowTheirObjectsAndExplosionsPushThem() => GameHost.Run(() =>
    {
        // A physics scene with zero gravity, so only the explosion moves the rock.
        PhysicsScene scene = (PhysicsScene)Start(new PhysicsScene(Vector2.Zero));
        TransformObject rock = new TransformObject();
        rock.PhysicsBody = PhysicsScene.BodyFactory.CreateCircleBody(0.1f, 1);
        Geom geom = PhysicsScene.GeomFactory.CreateCircleGeom(rock.PhysicsBody, 0.1f, 8);
        rock.AddPhysicsGeom(geom);
        rock.Position = new Vector2(1, 0);
        // Joining the physics scene puts the object's geom into the simulator.
        scene.Root.AddChild(rock);
        Assert.Contains(geom, scene.PhysicsSimulator.GeomList);
        Step();
        // The body maps back to its object through a search from Root.
        Assert.Same(rock, scene.GetObjectFromPhysicsBody(scene.Root, rock.PhysicsBody));
        // An explosion at the origin with radius 2 and strength 1 pushes the rock at (1, 0)
        // outward; after 0.1 s its x lies between 1.05 and 1.1.
        scene.ApplyExplosion(Vector2.Zero, 2, 1);
        Step(0.1f);
        Assert.InRange(rock.Position.X, 1.05f, 1.1f);
        StringWriter saved = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(saved)) rock.Save(writer, true);
        // The saved X is the body-driven position, written in invariant culture.
        Assert.Contains("X=\"" + rock.Position.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\"", saved.ToString());
        // Translate moves the object together with its body by 1.
        rock.Translate(new Vector2(1, 0));
        Assert.InRange(rock.Position.X, 2.05f, 2.1f);
        // Once removed from the tree, the geom leaves the simulator and a step no longer moves the
        // rock.
        scene.Root.RemoveChild(rock);
        Assert.DoesNotContain(geom, scene.PhysicsSimulator.GeomList);
        float x = rock.Position.X;
        Step(0.1f);
        Assert.Equal(x, rock.Position.X);
        rock.PhysicsBody = PhysicsScene.BodyFactory.CreateCircleBody(0.1f, 1);
        scene.Root.AddChild(rock);
        // With a new body, and the geom added after joining the tree, the geom still reaches the
        // simulator.
        rock.AddPhysicsGeom(geom = PhysicsScene.GeomFactory.CreateCircleGeom(rock.PhysicsBody, 0.1f, 8));
        Assert.Contains(geom, scene.PhysicsSimulator.GeomList);
    });

    [Fact]
    public void L11_PolygonTracedFromTheFirstFramesAlpha() => GameHost.Run(() =>
    {
        Start();
        Texture2D texture = new Texture2D(Manager.Graphic.GraphicsDevice, 20, 10);
        // Two 10x10 frames: pixel i is column i % 20 and row i / 20. Frame 1 is fully opaque;
        // frame 0 is opaque only in columns 2 to 7, rows 3 to 6.
        texture.SetData(Enumerable.Range(0, 200).Select(i => i % 20 >= 10 || (i % 20 >= 2 && i % 20 < 8 && i / 20 >= 3 && i / 20 < 7) ? Color.White : Color.Transparent).ToArray());
        // Only frame 0 is traced. Its opaque block has edges 3 pixels either side of the frame
        // centre (5) across and 2 above and below, which the test expects as ±0.3 and ±0.2, pixels
        // divided by 10.
        Vertices vertices = PhysicsScene.GetVerticesFromSprite(new SpriteSheet(texture, 10, 10));
        Assert.Equal(0.3f, vertices.Max(v => v.X), 3);
        Assert.Equal(-0.3f, vertices.Min(v => v.X), 3);
        Assert.Equal(-0.2f, vertices.Min(v => v.Y), 3);
        Assert.Equal(0.2f, vertices.Max(v => v.Y), 3);
    });

    class Recorder : State<List<string>>
    {
        public string Id;
        public override void Enter(List<string> log) { log.Add(Id + "+"); }
        public override void Update(List<string> log, float deltaTime) { log.Add(Id); }
        public override void Exit(List<string> log) { log.Add(Id + "-"); }
    }

    [Fact]
    public void L12_CurrentAndGlobalStatesRunWhileEnabled()
    {
        List<string> log = new List<string>();
        // The log is the object handed to every Enter, Update and Exit.
        StateMachine<List<string>> machine = new StateMachine<List<string>>(log);
        Recorder global = new Recorder { Id = "G" };
        machine.ChangeState(new Recorder { Id = "A" });
        machine.AddGlobalState(global);
        machine.Update(0);
        machine.ChangeState(new Recorder { Id = "B" });
        global.Remove = true;
        machine.Update(0);
        machine.Update(0);
        machine.Enabled = false;
        machine.Update(0);
        machine.Enabled = true;
        machine.AddGlobalState(global);
        machine.RemoveGlobalState(global);
        machine.Update(0);
        // ChangeState logs A+, AddGlobalState G+, and an update runs the current state, then
        // globals (A G). ChangeState exits A and enters B. With Remove set, the global is updated
        // once more, then exited (B G G-). Next comes B alone, then nothing while disabled. Adding
        // and removing the global logs G+ G-, and the last update runs B only.
        Assert.Equal("A+ G+ A G A- B+ B G G- B G+ G- B", string.Join(" ", log));
    }
}
