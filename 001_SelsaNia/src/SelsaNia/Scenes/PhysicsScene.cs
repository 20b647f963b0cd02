using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Factories;

using SelsaNia.Graphics;
using SelsaNia.Managers;
using SelsaNia.Objects;

namespace SelsaNia.Scenes
{
    /// <summary>
    /// Scene that handles physics-based objects
    /// </summary>
    public class PhysicsScene : Scene
    {
        /// <summary>
        /// The Farseer Physics Simulator
        /// </summary>
        private PhysicsSimulator m_simulator;
        public PhysicsSimulator PhysicsSimulator { get { return m_simulator; } }

        /// <summary>
        /// The body factory
        /// </summary>
        public static BodyFactory BodyFactory { get { return BodyFactory.Instance; } }
        /// <summary>
        /// The geometry factory
        /// </summary>
        public static GeomFactory GeomFactory { get { return GeomFactory.Instance; } }
        /// <summary>
        /// The joint factory
        /// </summary>
        public static JointFactory JointFactory { get { return JointFactory.Instance; } }
        /// <summary>
        /// The spring factory
        /// </summary>
        public static SpringFactory SpringFactory { get { return SpringFactory.Instance; } }

        /// <summary>
        /// Create a PhysicsScene
        /// </summary>
        /// <param name="gravity">The gravity vector</param>
        public PhysicsScene(Vector2 gravity)
        {
            m_simulator = new PhysicsSimulator(gravity);
        }

        /// <summary>
        /// Get an object from a physics body
        /// </summary>
        /// <param name="nodeToSearch">The node to search</param>
        /// <param name="physicsBody">The physics body to search for</param>
        /// <returns>The object found</returns>
        public SelsaNia.Objects.TransformObject GetObjectFromPhysicsBody(SelsaNia.Objects.ContainerObject nodeToSearch, Body physicsBody)
        {
            // Descent only continues through TransformObject nodes, depth first, and returns the
            // first match. If physicsBody is null, the first node without a body matches.
            if (nodeToSearch is TransformObject)
            {
                if (((TransformObject)nodeToSearch).PhysicsBody == physicsBody)
                    return (TransformObject)nodeToSearch;
                foreach (Objects.ContainerObject child in nodeToSearch.Children)
                {
                    TransformObject result = GetObjectFromPhysicsBody(child, physicsBody);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Applies an impulse to the physics objects in range, pushing them away from a position
        /// </summary>
        /// <param name="position">The position of the explosion</param>
        /// <param name="range">The range of the explosion</param>
        /// <param name="force">The force of the explosion</param>
        public void ApplyExplosion(Vector2 position, float range, float force)
        {
            List<TransformObject> result = new List<TransformObject>();
            GetObjectsInRange(ref result, Root, position, range);

            foreach (Objects.TransformObject obj in result)
            {
                // Objects in range that have no physics body are ignored.
                if (obj.PhysicsBody != null)
                {
                    Vector2 dir = obj.GlobalPosition - position;
                    // An object exactly at the centre has no direction, and normalizing a zero
                    // vector would give NaN, so it is skipped.
                    if (dir == Vector2.Zero)
                        continue;
                    dir.Normalize();
                    float distSquared = (obj.GlobalPosition - position).LengthSquared();
                    // Falloff is on squared distance. At half range the percent is 1 - 0.25 =
                    // 0.75, and at the edge it is 0. Range must be non-zero.
                    float percent = 1.0f - distSquared / (range * range);
                    obj.PhysicsBody.ApplyImpulse(dir * force * percent);
                }
            }
        }

        /// <summary>
        /// Create vertices from a sprite
        /// </summary>
        /// <param name="spriteSheet">The sprite sheet</param>
        /// <returns>The vertices</returns>
        public static Vertices GetVerticesFromSprite(SpriteSheet spriteSheet)
        {
            uint[] textureData = new uint[spriteSheet.SpriteWidth * spriteSheet.SpriteHeight];
            Rectangle sourceRectangle = new Rectangle(0, 0, spriteSheet.SpriteWidth, spriteSheet.SpriteHeight);

            // Reads only the top-left frame of the sheet, from mip level 0, one uint per pixel.
            spriteSheet.Texture.GetData<uint>(0, sourceRectangle, textureData, 0, spriteSheet.SpriteWidth * spriteSheet.SpriteHeight);
            Vertices v = Vertices.CreatePolygon(textureData, spriteSheet.SpriteWidth, spriteSheet.SpriteHeight);

            // Both axes are divided by the height so the shape keeps its aspect and is one unit
            // tall. For example, a 64x32 sprite becomes 2x1.
            Vector2 scale = new Vector2(1.0f / spriteSheet.SpriteHeight, 1.0f / spriteSheet.SpriteHeight);
            v.Scale(ref scale);

            return v;
        }

        /// <summary>
        /// Update the PhysicsScene
        /// </summary>
        /// <param name="deltaTime">The time between frames</param>
        public override void Update(float deltaTime)
        {
            // The simulator is stepped first, so base.Update runs against bodies already advanced
            // this frame.
            m_simulator.Update(Convert.ToSingle(Manager.Scene.GameTime.ElapsedGameTime.TotalSeconds), deltaTime);
            base.Update(deltaTime);
        }
    }
}
