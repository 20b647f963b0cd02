// Stand-in for Farseer Physics 2 (not served by any registry): factories for bodies, geoms, springs and joints,
// written only from how the SelsaNia engine and SpaceGame call Farseer Physics 2.
namespace FarseerGames.FarseerPhysics.Factories
{
    using System;
    using FarseerGames.FarseerPhysics.Collisions;
    using FarseerGames.FarseerPhysics.Dynamics;
    using FarseerGames.FarseerPhysics.Dynamics.Springs;
    using FarseerGames.FarseerPhysics.Mathematics;
    using Microsoft.Xna.Framework;

    #region BodyFactory

    /// <summary>
    /// Creates bodies (not added to any simulator).
    /// </summary>
    public class BodyFactory
    {
        /// <summary>
        /// The single instance.
        /// </summary>
        private static BodyFactory sm_instance = new BodyFactory();

        /// <summary>
        /// Only the single instance exists.
        /// </summary>
        private BodyFactory()
        {
        }

        /// <summary>
        /// Gets the single instance.
        /// </summary>
        public static BodyFactory Instance { get { return sm_instance; } }

        /// <summary>
        /// Creates a body with a given mass and moment of inertia.
        /// </summary>
        /// <param name="mass">Mass (may be infinite).</param>
        /// <param name="momentOfInertia">Moment of inertia.</param>
        /// <returns>The body.</returns>
        public Body CreateBody(float mass, float momentOfInertia)
        {
            return new Body(mass, momentOfInertia);
        }

        /// <summary>
        /// Creates a body with the moment of inertia of a uniform disc.
        /// </summary>
        /// <param name="radius">Radius of the disc.</param>
        /// <param name="mass">Mass.</param>
        /// <returns>The body.</returns>
        public Body CreateCircleBody(float radius, float mass)
        {
            return new Body(mass, mass * radius * radius / 2);
        }

        /// <summary>
        /// Creates a body with the moment of inertia of a uniform polygon about the body position.
        /// </summary>
        /// <param name="vertices">Polygon corners in body coordinates.</param>
        /// <param name="mass">Mass.</param>
        /// <returns>The body.</returns>
        public Body CreatePolygonBody(Vertices vertices, float mass)
        {
            float momentOfInertia = PlaneGeometry.PolygonMomentOfInertia(vertices, mass);
            if (momentOfInertia <= 0)
            {
                momentOfInertia = mass;
            }

            return new Body(mass, momentOfInertia);
        }
    }

    #endregion
    #region GeomFactory

    /// <summary>
    /// Creates geoms on bodies (not added to any simulator).
    /// </summary>
    public class GeomFactory
    {
        /// <summary>
        /// The single instance.
        /// </summary>
        private static GeomFactory sm_instance = new GeomFactory();

        /// <summary>
        /// Only the single instance exists.
        /// </summary>
        private GeomFactory()
        {
        }

        /// <summary>
        /// Gets the single instance.
        /// </summary>
        public static GeomFactory Instance { get { return sm_instance; } }

        /// <summary>
        /// Creates a polygon geom centred on the body.
        /// </summary>
        /// <param name="body">Body to attach to.</param>
        /// <param name="vertices">Polygon corners in body coordinates.</param>
        /// <param name="collisionPrecision">Precision hint of the original library; unused by the stand-in.</param>
        /// <returns>The geom.</returns>
        public Geom CreatePolygonGeom(Body body, Vertices vertices, float collisionPrecision)
        {
            return new Geom(body, vertices, Vector2.Zero, 0);
        }

        /// <summary>
        /// Creates a circle geom centred on the body, as a regular polygon.
        /// </summary>
        /// <param name="body">Body to attach to.</param>
        /// <param name="radius">Radius.</param>
        /// <param name="numberOfEdges">Number of polygon edges.</param>
        /// <returns>The geom.</returns>
        public Geom CreateCircleGeom(Body body, float radius, int numberOfEdges)
        {
            Vertices vertices = new Vertices();
            int edges = Math.Max(3, numberOfEdges);
            for (int index = 0; index < edges; index++)
            {
                float angle = MathHelper.TwoPi * index / edges;
                vertices.Add(new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius);
            }

            return new Geom(body, vertices, Vector2.Zero, 0);
        }

        /// <summary>
        /// Creates a rectangle geom with an offset and rotation relative to the body.
        /// </summary>
        /// <param name="body">Body to attach to.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="offset">Centre of the rectangle in body coordinates.</param>
        /// <param name="rotationOffset">Rotation of the rectangle relative to the body.</param>
        /// <param name="collisionPrecision">Precision hint of the original library; unused by the stand-in.</param>
        /// <returns>The geom.</returns>
        public Geom CreateRectangleGeom(Body body, float width, float height, Vector2 offset, float rotationOffset, float collisionPrecision)
        {
            Vertices vertices = new Vertices();
            vertices.Add(new Vector2(-width / 2, -height / 2));
            vertices.Add(new Vector2(width / 2, -height / 2));
            vertices.Add(new Vector2(width / 2, height / 2));
            vertices.Add(new Vector2(-width / 2, height / 2));
            return new Geom(body, vertices, offset, rotationOffset);
        }
    }

    #endregion
    #region SpringFactory

    /// <summary>
    /// Creates springs (not added to any simulator).
    /// </summary>
    public class SpringFactory
    {
        /// <summary>
        /// The single instance.
        /// </summary>
        private static SpringFactory sm_instance = new SpringFactory();

        /// <summary>
        /// Only the single instance exists.
        /// </summary>
        private SpringFactory()
        {
        }

        /// <summary>
        /// Gets the single instance.
        /// </summary>
        public static SpringFactory Instance { get { return sm_instance; } }

        /// <summary>
        /// Creates a damped spring between a point on each of two bodies; its rest length is their current distance.
        /// </summary>
        /// <param name="body1">First body.</param>
        /// <param name="attachPoint1">Attach point on the first body, in its coordinates.</param>
        /// <param name="body2">Second body.</param>
        /// <param name="attachPoint2">Attach point on the second body, in its coordinates.</param>
        /// <param name="springConstant">Stiffness.</param>
        /// <param name="dampingConstant">Damping.</param>
        /// <returns>The spring.</returns>
        public LinearSpring CreateLinearSpring(Body body1, Vector2 attachPoint1, Body body2, Vector2 attachPoint2, float springConstant, float dampingConstant)
        {
            return new LinearSpring(body1, attachPoint1, body2, attachPoint2, springConstant, dampingConstant);
        }
    }

    #endregion
    #region JointFactory

    /// <summary>
    /// The joint factory; the engine exposes it but no caller creates a joint.
    /// </summary>
    public class JointFactory
    {
        /// <summary>
        /// The single instance.
        /// </summary>
        private static JointFactory sm_instance = new JointFactory();

        /// <summary>
        /// Only the single instance exists.
        /// </summary>
        private JointFactory()
        {
        }

        /// <summary>
        /// Gets the single instance.
        /// </summary>
        public static JointFactory Instance { get { return sm_instance; } }
    }

    #endregion
}
