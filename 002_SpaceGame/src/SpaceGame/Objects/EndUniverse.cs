/*
 * Encloses the field in four wall zones around a square of half-size m_lengthToWall and pushes
 * bodies back inside with a spring-like force. When a body touches a wall geom, OnCollision
 * records it in that wall's list and raises a ship's drag. The contact itself is not resolved, so
 * the body moves into the zone. Each Update then pushes every listed body toward the field in
 * proportion to how far it is past the line, and drops it once it is back inside. The boundary is
 * drawn as four red lines whose alpha pulses between 0 and 1, with a buoy at each corner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics.Dynamics;
using SelsaNia.Objects;
using SelsaNia.Scenes;
using SelsaNia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Collisions;
using SelsaNia.Graphics;
using FarseerGames.FarseerPhysics;

namespace SpaceGame.Objects
{
    public class EndUniverse : DrawableObject
    {
        /// <summary>
        /// Half the side of the square field; the walls' inner edges, the drawn lines and the buoys
        /// all sit at ±this value.
        /// </summary>
        private float m_lengthToWall;

        /// <summary>
        /// One list per wall, indexed like the geoms: 0 top, 1 bottom, 2 left, 3 right. OnCollision
        /// fills the lists and Update drains them.
        /// </summary>
        List<List<Body>> m_swingObjects = new List<List<Body>>();

        /// <summary>
        /// Set by OnCollision when a body is newly listed. While it is true, each loop in Update
        /// handles only its first body; Update clears it afterwards.
        /// </summary>
        bool m_added = false;
        /// <summary>
        /// Current line opacity, kept between 0 and 1; m_addAlpha tells whether it is rising or
        /// falling.
        /// </summary>
        float m_alpha = 0;
        bool m_addAlpha = true;

        SpriteObject[] m_buoys = new SpriteObject[4];

        public EndUniverse(float lengthToWall)
        {
            m_lengthToWall = lengthToWall;

            m_swingObjects.Add(new List<Body>());
            m_swingObjects.Add(new List<Body>());
            m_swingObjects.Add(new List<Body>());
            m_swingObjects.Add(new List<Body>());

            BlendMode = BlendState.Additive;
        }

        #region DrawableObject

        protected override void AddedToScene()
        {
            // Infinite mass and static, so bodies that touch or are pushed never move the walls.
            PhysicsBody = PhysicsScene.BodyFactory.CreateBody(float.PositiveInfinity, 1);
            PhysicsBody.IsStatic = true;
            PhysicsBody.Tag = this;

            // Each wall is a rectangle 5 units thick whose inner edge lies on the boundary. With
            // length 8 the top one is 32 wide and centred at y = -10.5, so it spans -13 to -8 in
            // y. The 4× length makes the walls overlap at the corners.
            AddPhysicsGeom(PhysicsScene.GeomFactory.CreateRectangleGeom(PhysicsBody, m_lengthToWall * 4, 5, new Vector2(0, -m_lengthToWall - 2.5f), 0, 4));
            AddPhysicsGeom(PhysicsScene.GeomFactory.CreateRectangleGeom(PhysicsBody, m_lengthToWall * 4, 5, new Vector2(0, m_lengthToWall + 2.5f), 0, 4));
            AddPhysicsGeom(PhysicsScene.GeomFactory.CreateRectangleGeom(PhysicsBody, 5, m_lengthToWall * 4, new Vector2(-m_lengthToWall - 2.5f, 0), 0, 4));
            AddPhysicsGeom(PhysicsScene.GeomFactory.CreateRectangleGeom(PhysicsBody, 5, m_lengthToWall * 4, new Vector2(m_lengthToWall + 2.5f, 0), 0, 4));

            GetPhysicsGeom(0).RestitutionCoefficient = 0.9f;
            GetPhysicsGeom(1).RestitutionCoefficient = 0.9f;
            GetPhysicsGeom(2).RestitutionCoefficient = 0.9f;
            GetPhysicsGeom(3).RestitutionCoefficient = 0.9f;

            // String tags name each wall, but OnCollision tells the walls apart by comparing geom
            // instances.
            GetPhysicsGeom(0).Tag = "Top";
            GetPhysicsGeom(1).Tag = "Bottom";
            GetPhysicsGeom(2).Tag = "Left";
            GetPhysicsGeom(3).Tag = "Right";

            // All four walls share one handler, so the order of the geoms must match the indexes
            // of m_swingObjects.
            GetPhysicsGeom(0).OnCollision += OnCollision;
            GetPhysicsGeom(1).OnCollision += OnCollision;
            GetPhysicsGeom(2).OnCollision += OnCollision;
            GetPhysicsGeom(3).OnCollision += OnCollision;

            base.AddedToScene();

            for (int i = 0; i < 4; i++)
            {
                m_buoys[i] = new SpriteObject();
                m_buoys[i].Size = new Vector2(0.9f, 0.9f);
                m_buoys[i].Depth = 0.4f;
                m_buoys[i].Sprite = Manager.Sprite.GetSpriteCopy("Buoy");
                m_buoys[i].Sprite.ChangeAnimation("BASE", true);
                m_buoys[i].SpriteOrigin = SpriteOriginType.Middle;
                AddChild(m_buoys[i]);

                // Buoys mark the four corners, for example (-8, -8) through (8, 8) for length 8.
                switch (i)
                {
                    case 0:
                        m_buoys[i].Position = new Vector2(-m_lengthToWall, -m_lengthToWall);
                        break;
                    case 1:
                        m_buoys[i].Position = new Vector2(m_lengthToWall, -m_lengthToWall);
                        break;
                    case 2:
                        m_buoys[i].Position = new Vector2(-m_lengthToWall, m_lengthToWall);
                        break;
                    case 3:
                        m_buoys[i].Position = new Vector2(m_lengthToWall, m_lengthToWall);
                        break;
                }
            }
        }

        public override void Update(float deltaTime)
        {
            // Top wall: a body beyond -length gets a push toward +y of 100 per unit of depth, so y
            // = -9 with length 8 gives (0, 100). Once the body is back inside it is removed and a
            // ship's drag returns to 0. The break after Remove is required because continuing the
            // foreach after changing the list would throw, so at most one body leaves each wall
            // per frame.
            foreach (Body body in m_swingObjects[0])
            {
                if (body.Position.Y < -m_lengthToWall)
                {
                    body.ApplyForce(new Vector2(0, (-body.Position.Y - m_lengthToWall) * 100));
                }
                else
                {
                    m_swingObjects[0].Remove(body);

                    if (body.Tag is Ship)
                    {
                        body.LinearDragCoefficient = 0;
                    }

                    break;
                }

                if (m_added)
                    break;
            }

            // The bottom wall mirrors the top: y = 9 with length 8 gives (0, -100).
            foreach (Body body in m_swingObjects[1])
            {
                if (body.Position.Y > m_lengthToWall)
                {
                    body.ApplyForce(new Vector2(0, (-body.Position.Y + m_lengthToWall) * 100));
                }
                else
                {
                    m_swingObjects[1].Remove(body);

                    if (body.Tag is Ship)
                    {
                        body.LinearDragCoefficient = 0;
                    }

                    break;
                }

                if (m_added)
                    break;
            }

            // Left wall, along x: x = -10 with length 8 gives (200, 0).
            foreach (Body body in m_swingObjects[2])
            {
                if (body.Position.X < -m_lengthToWall)
                {
                    body.ApplyForce(new Vector2((-body.Position.X - m_lengthToWall) * 100, 0));
                }
                else
                {
                    m_swingObjects[2].Remove(body);

                    if (body.Tag is Ship)
                    {
                        body.LinearDragCoefficient = 0;
                    }

                    break;
                }

                if (m_added)
                    break;
            }

            // Right wall, along x: x = 10 with length 8 gives (-200, 0).
            foreach (Body body in m_swingObjects[3])
            {
                if (body.Position.X > m_lengthToWall)
                {
                    body.ApplyForce(new Vector2((-body.Position.X + m_lengthToWall) * 100, 0));
                }
                else
                {
                    m_swingObjects[3].Remove(body);

                    if (body.Tag is Ship)
                    {
                        body.LinearDragCoefficient = 0;
                    }

                    break;
                }

                if (m_added)
                    break;
            }

            // Cleared here so the next frame's loops run in full unless new collisions arrive.
            m_added = false;

            // Triangle wave: alpha rises by deltaTime up to 1, then falls to 0, so a full cycle
            // takes about 2 seconds.
            if (m_addAlpha)
            {
                m_alpha += deltaTime;
                if (m_alpha > 1)
                {
                    m_alpha = 1;
                    m_addAlpha = false;
                }
            }
            else
            {
                m_alpha -= deltaTime;

                if (m_alpha < 0)
                {
                    m_alpha = 0;
                    m_addAlpha = true;
                }
            }

            base.Update(deltaTime);
        }

        /// <summary>
        /// Traces the square's edges clockwise from the top-left corner, each 0.2 thick, in red
        /// with the pulsing alpha.
        /// </summary>
        public override void Draw()
        {
            Manager.Graphic.DrawLine(new Vector2(-m_lengthToWall, -m_lengthToWall), new Vector2(m_lengthToWall, -m_lengthToWall), 0.2f, new Color(Color.Red, m_alpha), true);
            Manager.Graphic.DrawLine(new Vector2(m_lengthToWall, -m_lengthToWall), new Vector2(m_lengthToWall, +m_lengthToWall), 0.2f, new Color(Color.Red, m_alpha), true);
            Manager.Graphic.DrawLine(new Vector2(m_lengthToWall, m_lengthToWall), new Vector2(-m_lengthToWall, +m_lengthToWall), 0.2f, new Color(Color.Red, m_alpha), true);
            Manager.Graphic.DrawLine(new Vector2(-m_lengthToWall, m_lengthToWall), new Vector2(-m_lengthToWall, -m_lengthToWall), 0.2f, new Color(Color.Red, m_alpha), true);
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Projectiles are ignored. Any other body touching a wall geom is added once to that
        /// wall's list. Returning false in every case tells Farseer not to resolve the contact, so
        /// the walls never bounce bodies back and the force in Update does that work instead.
        /// </summary>
        private bool OnCollision(Geom geom1, Geom geom2, ContactList contactList)
        {
            if (geom2.Tag is Projectile)
                return false;

            if (geom1 == GetPhysicsGeom(0) && (!m_swingObjects[0].Contains(geom2.Body)))
            {
                m_swingObjects[0].Add(geom2.Body);
                m_added = true;
            }

            if (geom1 == GetPhysicsGeom(1) && (!m_swingObjects[1].Contains(geom2.Body)))
            {
                m_swingObjects[1].Add(geom2.Body);
                m_added = true;
            }

            if (geom1 == GetPhysicsGeom(2) && (!m_swingObjects[2].Contains(geom2.Body)))
            {
                m_swingObjects[2].Add(geom2.Body);
                m_added = true;
            }

            if (geom1 == GetPhysicsGeom(3) && (!m_swingObjects[3].Contains(geom2.Body)))
            {
                m_swingObjects[3].Add(geom2.Body);
                m_added = true;
            }

            // Ships get drag 13 while they are in a wall zone; Update sets it back to 0 when they
            // leave.
            if (m_added && (geom2.Body.Tag is Ship))
            {
                geom2.Body.LinearDragCoefficient = 13;
            }

            return false;
        }
        #endregion
    }
}
