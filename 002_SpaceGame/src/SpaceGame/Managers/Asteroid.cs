/*
 * Keeps ready-built template asteroids grouped by a size id and hands out new asteroids copied
 * from a randomly chosen template of the requested size. Add sets up each template's sprite,
 * rotation animations, hit points and a polygon physics body traced from its sprite sheet, then
 * files it under its size id. GetAsteroidCopy clones one of those templates, so a size must be
 * registered before any copy of it is asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaNia;
using SelsaNia.Objects;
using SelsaNia.Graphics;
using SelsaNia.Scenes;
using Microsoft.Xna.Framework;
using SpaceGame.Objects;

namespace SpaceGame.Managers
{
    public class Asteroid : CustomManager
    {
        /// <summary>
        /// Maps each size id to its templates. A list is created on the first Add for an id, so no
        /// list here is ever empty.
        /// </summary>
        Dictionary<int, List<global::SpaceGame.Objects.Asteroid>> m_asteroids = new Dictionary<int, List<global::SpaceGame.Objects.Asteroid>>();

        public Asteroid()
        {
        }

        public void Add(int sizeId, Sprite sprite, Vector2 size, float mass, float hitPoints)
        {
            global::SpaceGame.Objects.Asteroid asteroid = new global::SpaceGame.Objects.Asteroid(sizeId);
            asteroid.ConnectFrameNumberWithRotation = true;
            asteroid.RotationAnimations.Add("Rotation1");
            asteroid.RotationAnimations.Add("Rotation2");
            asteroid.Depth = 0.6f;
            asteroid.HitPoints = hitPoints;
            asteroid.Size = size;
            asteroid.SpriteOrigin = SpriteOriginType.Middle;
            asteroid.Sprite = sprite;
            asteroid.Sprite.ChangeAnimation("BASE", false);
            // The collision outline comes from the sprite sheet and is scaled by size, so a
            // template of size 0.5 gets a body half as wide as one of size 1.
            FarseerGames.FarseerPhysics.Collisions.Vertices vertices = PhysicsScene.GetVerticesFromSprite(sprite.CurrentAnimation.SpriteSheet);
            vertices.Scale(ref size);
            asteroid.PhysicsBody = PhysicsScene.BodyFactory.CreatePolygonBody(vertices, mass);
            asteroid.AddPhysicsGeom(PhysicsScene.GeomFactory.CreatePolygonGeom(asteroid.PhysicsBody, vertices, 0.01f));

            if (!m_asteroids.ContainsKey(sizeId))
                m_asteroids.Add(sizeId, new List<global::SpaceGame.Objects.Asteroid>());
            m_asteroids[sizeId].Add(asteroid);
        }
        public global::SpaceGame.Objects.Asteroid GetAsteroidCopy(int sizeId)
        {
            // Next's upper bound is exclusive, so with three templates the index is 0, 1 or 2. An
            // id never passed to Add throws KeyNotFoundException.
            return new global::SpaceGame.Objects.Asteroid(m_asteroids[sizeId][new Random().Next(0, m_asteroids[sizeId].Count)]);
        }
    }
}
