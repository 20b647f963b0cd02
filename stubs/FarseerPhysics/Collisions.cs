// Stand-in for Farseer Physics 2 (not served by any registry): geoms, vertices, contacts and ray tests,
// written only from how the SelsaNia engine and SpaceGame call Farseer Physics 2.
namespace FarseerGames.FarseerPhysics.Collisions
{
    using System;
    using System.Collections.Generic;
    using FarseerGames.FarseerPhysics.Dynamics;
    using FarseerGames.FarseerPhysics.Mathematics;
    using Microsoft.Xna.Framework;

    #region Vertices

    /// <summary>
    /// The corners of a polygon.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        /// <summary>
        /// Creates an empty polygon.
        /// </summary>
        public Vertices()
        {
        }

        /// <summary>
        /// Creates a polygon from corners.
        /// </summary>
        /// <param name="vertices">Corners to copy.</param>
        public Vertices(IEnumerable<Vector2> vertices)
            : base(vertices)
        {
        }

        /// <summary>
        /// Scales every corner component-wise.
        /// </summary>
        /// <param name="scale">Scale to multiply by.</param>
        public void Scale(ref Vector2 scale)
        {
            for (int index = 0; index < Count; index++)
            {
                this[index] = this[index] * scale;
            }
        }

        /// <summary>
        /// Traces the outline of the opaque pixels (alpha above 0) of a texture frame as their convex hull.
        /// The corners are in pixels, relative to the centre of the frame (the point sprites are drawn around).
        /// </summary>
        /// <param name="data">Pixels, row after row, as Texture2D.GetData&lt;uint&gt; gives them (alpha in the top byte).</param>
        /// <param name="width">Frame width in pixels.</param>
        /// <param name="height">Frame height in pixels.</param>
        /// <returns>The outline, counter-clockwise; empty if no pixel is opaque.</returns>
        public static Vertices CreatePolygon(uint[] data, int width, int height)
        {
            // Corners of the leftmost and rightmost opaque pixel of every row.
            List<Vector2> points = new List<Vector2>();
            for (int row = 0; row < height; row++)
            {
                int left = -1;
                int right = -1;
                for (int column = 0; column < width; column++)
                {
                    if ((data[row * width + column] >> 24) != 0)
                    {
                        if (left < 0)
                        {
                            left = column;
                        }

                        right = column;
                    }
                }

                if (left >= 0)
                {
                    points.Add(new Vector2(left, row));
                    points.Add(new Vector2(left, row + 1));
                    points.Add(new Vector2(right + 1, row));
                    points.Add(new Vector2(right + 1, row + 1));
                }
            }

            Vertices hull = ConvexHull(points);
            Vector2 centre = new Vector2(width / 2.0f, height / 2.0f);
            for (int index = 0; index < hull.Count; index++)
            {
                hull[index] = hull[index] - centre;
            }

            return hull;
        }

        /// <summary>
        /// The convex hull of points (monotone chain), counter-clockwise, without collinear corners.
        /// </summary>
        /// <param name="points">Points to wrap.</param>
        /// <returns>The hull.</returns>
        private static Vertices ConvexHull(List<Vector2> points)
        {
            points.Sort(delegate(Vector2 first, Vector2 second)
            {
                int compare = first.X.CompareTo(second.X);
                return compare != 0 ? compare : first.Y.CompareTo(second.Y);
            });

            Vector2[] hull = new Vector2[points.Count * 2];
            int count = 0;
            for (int index = 0; index < points.Count; index++)
            {
                while (count >= 2 && PlaneGeometry.Cross(hull[count - 1] - hull[count - 2], points[index] - hull[count - 2]) <= 0)
                {
                    count--;
                }

                hull[count++] = points[index];
            }

            int lowerCount = count + 1;
            for (int index = points.Count - 2; index >= 0; index--)
            {
                while (count >= lowerCount && PlaneGeometry.Cross(hull[count - 1] - hull[count - 2], points[index] - hull[count - 2]) <= 0)
                {
                    count--;
                }

                hull[count++] = points[index];
            }

            Vertices result = new Vertices();
            for (int index = 0; index < count - 1; index++)
            {
                result.Add(hull[index]);
            }

            return result;
        }
    }

    #endregion
    #region ContactList

    /// <summary>
    /// The world points where two geoms touch.
    /// </summary>
    public class ContactList : List<Vector2>
    {
        /// <summary>
        /// Creates an empty contact list.
        /// </summary>
        /// <param name="capacity">Initial capacity.</param>
        public ContactList(int capacity)
            : base(capacity)
        {
        }
    }

    #endregion
    #region Geom

    /// <summary>
    /// A polygon attached to a body, with an offset and rotation in the body's coordinates.
    /// </summary>
    public class Geom
    {
        #region Fields

        /// <summary>
        /// The body the geom is attached to.
        /// </summary>
        private Body m_body;

        /// <summary>
        /// Corners in geom coordinates.
        /// </summary>
        private Vertices m_localVertices;

        /// <summary>
        /// Corners in body coordinates, counter-clockwise.
        /// </summary>
        private Vector2[] m_bodyVertices;

        /// <summary>
        /// Corners in world coordinates as last computed.
        /// </summary>
        private Vector2[] m_worldVertices;

        /// <summary>
        /// Smallest corner of the world bounding box as last computed.
        /// </summary>
        private Vector2 m_worldMinimum;

        /// <summary>
        /// Largest corner of the world bounding box as last computed.
        /// </summary>
        private Vector2 m_worldMaximum;

        /// <summary>
        /// Offset of the geom in body coordinates.
        /// </summary>
        private Vector2 m_offset;

        /// <summary>
        /// Rotation of the geom relative to the body.
        /// </summary>
        private float m_rotationOffset;

        /// <summary>
        /// True when the geom takes part in collisions.
        /// </summary>
        private bool m_collisionEnabled = true;

        /// <summary>
        /// Collision group; geoms sharing a non-zero group do not collide.
        /// </summary>
        private int m_collisionGroup;

        /// <summary>
        /// Restitution (bounciness).
        /// </summary>
        private float m_restitutionCoefficient = 0.5f;

        /// <summary>
        /// User data.
        /// </summary>
        private object m_tag;

        #endregion
        #region Events

        /// <summary>
        /// Raised for each geom touching this one, this geom first; when a handler returns false the
        /// two bodies pass through each other for that step.
        /// </summary>
        public event Func<Geom, Geom, ContactList, bool> OnCollision;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a geom on a body (the factories call this).
        /// </summary>
        /// <param name="body">Body to attach to.</param>
        /// <param name="vertices">Corners in geom coordinates.</param>
        /// <param name="offset">Offset in body coordinates.</param>
        /// <param name="rotationOffset">Rotation relative to the body.</param>
        internal Geom(Body body, Vertices vertices, Vector2 offset, float rotationOffset)
        {
            m_body = body;
            m_localVertices = new Vertices(vertices);
            m_offset = offset;
            m_rotationOffset = rotationOffset;
            BuildBodyVertices();
        }

        /// <summary>
        /// Copies a geom onto another body: shape, offset, collision settings, restitution and tag
        /// (not the collision handlers).
        /// </summary>
        /// <param name="body">Body to attach the copy to.</param>
        /// <param name="toCopy">Geom to copy.</param>
        public Geom(Body body, Geom toCopy)
        {
            m_body = body;
            m_localVertices = new Vertices(toCopy.m_localVertices);
            m_offset = toCopy.m_offset;
            m_rotationOffset = toCopy.m_rotationOffset;
            m_collisionEnabled = toCopy.m_collisionEnabled;
            m_collisionGroup = toCopy.m_collisionGroup;
            m_restitutionCoefficient = toCopy.m_restitutionCoefficient;
            m_tag = toCopy.m_tag;
            BuildBodyVertices();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the body the geom is attached to.
        /// </summary>
        public Body Body { get { return m_body; } }

        /// <summary>
        /// Gets the world position of the geom (the body position plus the rotated offset).
        /// </summary>
        public Vector2 Position { get { return m_body.GetWorldPosition(m_offset); } }

        /// <summary>
        /// Gets or sets whether the geom takes part in collisions.
        /// </summary>
        public bool CollisionEnabled { get { return m_collisionEnabled; } set { m_collisionEnabled = value; } }

        /// <summary>
        /// Gets or sets the collision group; geoms sharing a non-zero group do not collide.
        /// </summary>
        public int CollisionGroup { get { return m_collisionGroup; } set { m_collisionGroup = value; } }

        /// <summary>
        /// Gets or sets the restitution (0 stops dead, 1 bounces fully).
        /// </summary>
        public float RestitutionCoefficient { get { return m_restitutionCoefficient; } set { m_restitutionCoefficient = value; } }

        /// <summary>
        /// Gets or sets user data.
        /// </summary>
        public object Tag { get { return m_tag; } set { m_tag = value; } }

        /// <summary>
        /// Gets the world corners as last computed by <see cref="UpdateWorldVertices"/>.
        /// </summary>
        internal Vector2[] WorldVertices { get { return m_worldVertices; } }

        /// <summary>
        /// Gets the smallest corner of the world bounding box as last computed.
        /// </summary>
        internal Vector2 WorldMinimum { get { return m_worldMinimum; } }

        /// <summary>
        /// Gets the largest corner of the world bounding box as last computed.
        /// </summary>
        internal Vector2 WorldMaximum { get { return m_worldMaximum; } }

        #endregion
        #region Methods

        /// <summary>
        /// Converts a world point to geom coordinates.
        /// </summary>
        /// <param name="worldPoint">Point in world coordinates.</param>
        /// <param name="localPoint">Receives the point in geom coordinates.</param>
        public void TransformToLocalCoordinates(ref Vector2 worldPoint, ref Vector2 localPoint)
        {
            Vector2 bodyPoint = m_body.GetLocalPosition(worldPoint);
            localPoint = PlaneGeometry.Rotate(bodyPoint - m_offset, -m_rotationOffset);
        }

        /// <summary>
        /// Recomputes the world corners and bounding box from the body's position and rotation.
        /// </summary>
        internal void UpdateWorldVertices()
        {
            m_worldMinimum = new Vector2(float.MaxValue);
            m_worldMaximum = new Vector2(float.MinValue);
            for (int index = 0; index < m_bodyVertices.Length; index++)
            {
                Vector2 world = m_body.GetWorldPosition(m_bodyVertices[index]);
                m_worldVertices[index] = world;
                m_worldMinimum = Vector2.Min(m_worldMinimum, world);
                m_worldMaximum = Vector2.Max(m_worldMaximum, world);
            }
        }

        /// <summary>
        /// Raises <see cref="OnCollision"/> for a touching geom.
        /// </summary>
        /// <param name="other">The other geom.</param>
        /// <param name="contactList">The contact points.</param>
        /// <returns>False if any handler asks for the bodies to pass through.</returns>
        internal bool RaiseOnCollision(Geom other, ContactList contactList)
        {
            Func<Geom, Geom, ContactList, bool> handlers = OnCollision;
            bool respond = true;
            if (handlers != null)
            {
                foreach (Func<Geom, Geom, ContactList, bool> handler in handlers.GetInvocationList())
                {
                    if (!handler(this, other, contactList))
                    {
                        respond = false;
                    }
                }
            }

            return respond;
        }

        /// <summary>
        /// Places the geom corners in body coordinates, counter-clockwise.
        /// </summary>
        private void BuildBodyVertices()
        {
            m_bodyVertices = new Vector2[m_localVertices.Count];
            for (int index = 0; index < m_localVertices.Count; index++)
            {
                m_bodyVertices[index] = m_offset + PlaneGeometry.Rotate(m_localVertices[index], m_rotationOffset);
            }

            if (PlaneGeometry.SignedArea(m_bodyVertices) < 0)
            {
                Array.Reverse(m_bodyVertices);
            }

            m_worldVertices = new Vector2[m_bodyVertices.Length];
        }

        #endregion
    }

    #endregion
    #region Ray tests

    /// <summary>
    /// A geom crossed by a line segment and the points where it is crossed.
    /// </summary>
    public class GeomPointPair
    {
        /// <summary>
        /// The crossed geom.
        /// </summary>
        private Geom m_geom;

        /// <summary>
        /// The crossing points in world coordinates.
        /// </summary>
        private List<Vector2> m_points = new List<Vector2>();

        /// <summary>
        /// Gets or sets the crossed geom.
        /// </summary>
        public Geom Geom { get { return m_geom; } set { m_geom = value; } }

        /// <summary>
        /// Gets or sets the crossing points in world coordinates.
        /// </summary>
        public List<Vector2> Points { get { return m_points; } set { m_points = value; } }
    }

    /// <summary>
    /// Line segment tests against geoms.
    /// </summary>
    public static class RayHelper
    {
        /// <summary>
        /// Finds every geom of a simulator that a line segment crosses, with the crossing points.
        /// </summary>
        /// <param name="point1">Start of the segment.</param>
        /// <param name="point2">End of the segment.</param>
        /// <param name="simulator">Simulator whose geoms are tested.</param>
        /// <param name="onlyCollisionEnabledGeoms">True to skip geoms whose collision is disabled.</param>
        /// <returns>One pair per crossed geom.</returns>
        public static List<GeomPointPair> LineSegmentAllGeomsIntersect(ref Vector2 point1, ref Vector2 point2, PhysicsSimulator simulator, bool onlyCollisionEnabledGeoms)
        {
            List<GeomPointPair> result = new List<GeomPointPair>();
            foreach (Geom geom in simulator.GeomList.ToArray())
            {
                List<Vector2> points = new List<Vector2>();
                LineSegmentGeomIntersect(ref point1, ref point2, geom, onlyCollisionEnabledGeoms, ref points);
                if (points.Count != 0)
                {
                    GeomPointPair pair = new GeomPointPair();
                    pair.Geom = geom;
                    pair.Points = points;
                    result.Add(pair);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the points where a line segment crosses the outline of one geom.
        /// </summary>
        /// <param name="point1">Start of the segment.</param>
        /// <param name="point2">End of the segment.</param>
        /// <param name="geom">Geom to test.</param>
        /// <param name="onlyIfCollisionEnabled">True to find nothing when the geom's collision is disabled.</param>
        /// <param name="intersectionPoints">Receives the crossing points in world coordinates, in outline order.</param>
        public static void LineSegmentGeomIntersect(ref Vector2 point1, ref Vector2 point2, Geom geom, bool onlyIfCollisionEnabled, ref List<Vector2> intersectionPoints)
        {
            if (onlyIfCollisionEnabled && !geom.CollisionEnabled)
            {
                return;
            }

            geom.UpdateWorldVertices();
            Vector2[] vertices = geom.WorldVertices;
            Vector2 segmentMinimum = Vector2.Min(point1, point2);
            Vector2 segmentMaximum = Vector2.Max(point1, point2);
            if (vertices.Length == 0 || segmentMaximum.X < geom.WorldMinimum.X || segmentMinimum.X > geom.WorldMaximum.X || segmentMaximum.Y < geom.WorldMinimum.Y || segmentMinimum.Y > geom.WorldMaximum.Y)
            {
                return;
            }

            for (int index = 0; index < vertices.Length; index++)
            {
                Vector2 intersection;
                if (PlaneGeometry.SegmentIntersect(point1, point2, vertices[index], vertices[(index + 1) % vertices.Length], out intersection))
                {
                    intersectionPoints.Add(intersection);
                }
            }
        }
    }

    #endregion
}
