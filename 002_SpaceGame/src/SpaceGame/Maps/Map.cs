/*
 * Builds the playing field as a physics scene: a tiled background, a planet, a galaxy sprite, a
 * boundary 8 units out, then one base and one ship per player, and finally 20 asteroids. Bases and
 * asteroids are placed by random sampling that retries until no object is found within a clearance
 * radius, so the order of AddChild calls matters: every object already added can block later
 * spots. Split cameras are created from the player count before any ship is given one. The base
 * bodies feed one gravity controller, and each frame Update advances every player before the scene
 * itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using SelsaNia.Scenes;
using SpaceGame.Players;
using SpaceGame.Objects;
using SelsaNia.GUIs;
using SelsaNia;
using Microsoft.Xna.Framework.Graphics;
using SelsaNia.Graphics;
using SelsaNia.Objects;
using FarseerGames.FarseerPhysics.Controllers;

namespace SpaceGame.Maps
{
    public class Map : PhysicsScene
    {
        private List<Player> m_players;
        /// <summary>
        /// Created once in the constructor from the base bodies and registered with the physics
        /// simulator.
        /// </summary>
        private GravityController m_gravityController;

        public List<Player> Players
        {
             get { return m_players; }
            set { m_players = value; }
        }

        public Map(List<Player> players)
            : base(Vector2.Zero)
        {
            m_players = players;

            //Build the background.

            float width = 1;
            // Tiles per side; with width 1 the grid covers -3 to 3 on both axes.
            int backgroundMapWidth = 6;

            for (int i = 0; i < backgroundMapWidth; i++)
            {
                for (int i2 = 0; i2 < backgroundMapWidth; i2++)
                {
                    SpriteObject tile = new SpriteObject();
                    tile.Name = "Background " + i + "x" + i2;
                    tile.IsSearchable = false;
                    tile.SpriteOrigin = SpriteOriginType.Middle;
                    tile.Sprite = Manager.Sprite.GetSpriteCopy("Space");
                    tile.Sprite.ChangeAnimation("BASE", true);
                    // Centres each tile in its cell: for i = 0 the x is -1*(6/2) + 0.5 + 0 = -2.5,
                    // and for i = 5 it is 2.5.
                    tile.Position = new Vector2((-width * (backgroundMapWidth / 2) + (width / 2) + width * i), (-width * (backgroundMapWidth / 2) + (width / 2) + width * i2));
                    tile.Size = new Vector2(width, width);
                    tile.Depth = 1;
                    tile.CameraDistance = 0.95f;
                    Root.AddChild(tile);
                }
            }

            //Add Static Objects 

            Planet planet = new Planet("PlanetTexture", "PlanetShading", Color.OrangeRed);

            Root.AddChild(planet);

            SpriteObject galaxy = new SpriteObject();
            galaxy.Name = "Galaxy";
            galaxy.IsSearchable = false;
            galaxy.SpriteOrigin = SpriteOriginType.Middle;
            galaxy.Sprite = Manager.Sprite.GetSpriteCopy("Galaxy");
            galaxy.Sprite.ChangeAnimation("BASE", true);
            galaxy.Size = Vector2.One / 2;
            galaxy.Depth = 0.999f;
            galaxy.CameraDistance = 0.94f;
            galaxy.Position = new Vector2(-1,-1);
            Root.AddChild(galaxy);

            // Walls stand 8 units from the origin on every side, so the field is 16 by 16.
            EndUniverse endUniverse = new EndUniverse(8);
            Root.AddChild(endUniverse);


            //Create bases and ships.

            Random random = new Random();

            List<Body> swingObjects = new List<Body>();

            // The cameras must exist before the loop below attaches them to ships; a single player
            // uses the existing Cameras[0].
            if (m_players.Count == 2)
            {
                Manager.Camera.CreateSplitCameras(2);
            }
            else if (m_players.Count > 2)
            {
                Manager.Camera.CreateSplitCameras(4);
            }

            int count = 0;

            foreach (Player player in m_players)
            {
                Vector2 position = Vector2.Zero;
                List<TransformObject> list = new List<TransformObject>();
                // Rejection sampling in the 6 by 6 square around the origin: a spot is kept only
                // when nothing lies within 2 units, so each base keeps that distance from objects
                // added earlier. There is no retry limit.
                do
                {
                    list.Clear();

                    position = new Vector2(Convert.ToSingle(random.NextDouble()) * 6 - 3, Convert.ToSingle(random.NextDouble()) * 6 - 3);

                    GetObjectsInRange(ref list, Root, position, 2);
                }
                while (list.Count > 0);
                
                player.Base = new global::SpaceGame.Objects.Base(player, player.Color);
                player.Base.Position = position;
                // A static circle of radius 0.6 that ignores gravity; it is collected in
                // swingObjects as one of the gravity sources.
                player.Base.PhysicsBody = BodyFactory.CreateCircleBody(0.6f, 1);
                player.Base.PhysicsBody.IgnoreGravity = true;
                player.Base.PhysicsBody.IsStatic = true;

                swingObjects.Add(player.Base.PhysicsBody);

                player.Ship = new global::SpaceGame.Objects.Ship(player, player.Color);
                player.Ship.Position = position;
                
                // One player takes camera 0. Otherwise the player with index n (from 0) takes
                // camera n + 1, so camera 0 is left out of the split views.
                if (m_players.Count == 1)
                {
                    player.Ship.AddChild(Manager.Camera.Cameras[0]);
                    player.Camera = Manager.Camera.Cameras[0];
                    Manager.Camera.Cameras[0].Zoom = 0.2f;
                }
                else
                {
                    player.Ship.AddChild(Manager.Camera.Cameras[count + 1]);
                    player.Camera = Manager.Camera.Cameras[count + 1];
                    Manager.Camera.Cameras[count + 1].Zoom = 0.2f;
                }

                Root.AddChild(player.Ship);
                Root.AddChild(player.Base);

                // Both ship geoms get the group 25 + count, unique per player. Farseer skips
                // collisions between geoms of the same group, so a ship's parts never collide with
                // each other.
                player.Ship.GetPhysicsGeom(0).CollisionGroup = 25 + count;
                player.Ship.GetPhysicsGeom(1).CollisionGroup = 25 + count;

                count++;
            }

            // Built after the loop so it receives every base body; the Linear type makes the pull
            // change linearly with distance.
            m_gravityController = new GravityController(PhysicsSimulator, swingObjects, 0.1f, 1.5f);
            m_gravityController.GravityType = FarseerGames.FarseerPhysics.GravityType.Linear;
            PhysicsSimulator.Add(m_gravityController);

            

            //Build random asteroids.

            for (int i = 0; i < 20; i++)
            {
                // Next excludes its upper bound, so type is 0, 1 or 2.
                int type = random.Next(0, 3);
                Vector2 position = Vector2.Zero;
                List<TransformObject> list = new List<TransformObject>();
                do
                {
                    list.Clear();

                    // Samples the 14 by 14 square inside the ±8 walls with a 1-unit clearance,
                    // checked against everything added so far, including earlier asteroids.
                    position = new Vector2(Convert.ToSingle(random.NextDouble()) * 14 - 7, Convert.ToSingle(random.NextDouble()) * 14 - 7);

                    GetObjectsInRange(ref list, Root, position, 1);
                }
                while (list.Count > 0);

                Asteroid asteroid = Manager.Get<global::SpaceGame.Managers.Asteroid>("Asteroid").GetAsteroidCopy(type);
                asteroid.Position = position;
                asteroid.Rotation = Convert.ToSingle(random.NextDouble()) * (float)Math.PI * 2;
                Root.AddChild(asteroid);
            }
        }

        public override void Update(float deltaTime)
        {
            foreach (Player player in m_players)
            {
                player.Update(deltaTime);
            }

            base.Update(deltaTime);
        }
    }
}
