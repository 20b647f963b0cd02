// Stand-in for Farseer Physics 2 (not served by any registry): the simulator,
// written only from how the SelsaNia engine and SpaceGame call Farseer Physics 2.
namespace FarseerGames.FarseerPhysics
{
    using System;
    using System.Collections.Generic;
    using FarseerGames.FarseerPhysics.Collisions;
    using FarseerGames.FarseerPhysics.Controllers;
    using FarseerGames.FarseerPhysics.Dynamics;
    using FarseerGames.FarseerPhysics.Dynamics.Springs;
    using FarseerGames.FarseerPhysics.Mathematics;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// How a gravity controller's pull depends on distance.
    /// </summary>
    public enum GravityType
    {
        /// <summary>
        /// The pull falls off with the distance (strength * masses / distance).
        /// </summary>
        Linear,
    }

    /// <summary>
    /// Moves bodies under forces, impulses, gravity, drag, controllers and springs, and makes their geoms collide.
    /// </summary>
    public class PhysicsSimulator
    {
        #region Fields

        /// <summary>
        /// Part of the overlap corrected each sub-step.
        /// </summary>
        private const float CorrectionPercent = 0.8f;

        /// <summary>
        /// Overlap left uncorrected to keep resting contacts steady.
        /// </summary>
        private const float CorrectionSlop = 0.005f;

        /// <summary>
        /// Gravity pulling every body that does not ignore it.
        /// </summary>
        private Vector2 m_gravity;

        /// <summary>
        /// Simulated bodies.
        /// </summary>
        private List<Body> m_bodyList = new List<Body>();

        /// <summary>
        /// Colliding geoms.
        /// </summary>
        private List<Geom> m_geomList = new List<Geom>();

        /// <summary>
        /// Controllers run every sub-step.
        /// </summary>
        private List<Controller> m_controllerList = new List<Controller>();

        /// <summary>
        /// Springs applied every sub-step.
        /// </summary>
        private List<LinearSpring> m_springList = new List<LinearSpring>();

        /// <summary>
        /// Geoms removed during the current collision pass (their pairs are skipped).
        /// </summary>
        private HashSet<Geom> m_removedGeoms = new HashSet<Geom>();

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a simulator.
        /// </summary>
        /// <param name="gravity">Gravity acceleration.</param>
        public PhysicsSimulator(Vector2 gravity)
        {
            m_gravity = gravity;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the colliding geoms.
        /// </summary>
        public List<Geom> GeomList { get { return m_geomList; } }

        /// <summary>
        /// Gets the simulated bodies.
        /// </summary>
        internal List<Body> BodyList { get { return m_bodyList; } }

        #endregion
        #region Add and remove

        /// <summary>
        /// Adds a body (once).
        /// </summary>
        /// <param name="body">Body to simulate.</param>
        public void Add(Body body)
        {
            if (!m_bodyList.Contains(body))
            {
                m_bodyList.Add(body);
            }
        }

        /// <summary>
        /// Adds a geom (once).
        /// </summary>
        /// <param name="geom">Geom to collide.</param>
        public void Add(Geom geom)
        {
            m_removedGeoms.Remove(geom);
            if (!m_geomList.Contains(geom))
            {
                m_geomList.Add(geom);
            }
        }

        /// <summary>
        /// Adds a controller (once).
        /// </summary>
        /// <param name="controller">Controller to run.</param>
        public void Add(Controller controller)
        {
            if (!m_controllerList.Contains(controller))
            {
                m_controllerList.Add(controller);
            }
        }

        /// <summary>
        /// Adds a spring (once).
        /// </summary>
        /// <param name="spring">Spring to apply.</param>
        public void Add(LinearSpring spring)
        {
            if (!m_springList.Contains(spring))
            {
                m_springList.Add(spring);
            }
        }

        /// <summary>
        /// Removes a body.
        /// </summary>
        /// <param name="body">Body to remove.</param>
        public void Remove(Body body)
        {
            m_bodyList.Remove(body);
        }

        /// <summary>
        /// Removes a geom; safe inside a collision handler.
        /// </summary>
        /// <param name="geom">Geom to remove.</param>
        public void Remove(Geom geom)
        {
            if (m_geomList.Remove(geom))
            {
                m_removedGeoms.Add(geom);
            }
        }

        /// <summary>
        /// Removes a spring.
        /// </summary>
        /// <param name="spring">Spring to remove.</param>
        public void Remove(LinearSpring spring)
        {
            m_springList.Remove(spring);
        }

        #endregion
        #region Update

        /// <summary>
        /// Advances the simulation. A scaling controller, if added, splits the time into sub-steps; each sub-step
        /// runs the controllers and springs, integrates the bodies and resolves the geoms' collisions.
        /// Forces and torques applied by callers act for the whole update and are then cleared.
        /// </summary>
        /// <param name="deltaTime">Time to simulate, in seconds.</param>
        /// <param name="realDeltaTime">Real time elapsed, in seconds (not used by the stand-in).</param>
        public void Update(float deltaTime, float realDeltaTime)
        {
            if (!(deltaTime > 0))
            {
                return;
            }

            int stepCount = 1;
            float step = deltaTime;
            foreach (Controller controller in m_controllerList)
            {
                ScalingController scalingController = controller as ScalingController;
                if (scalingController != null)
                {
                    stepCount = scalingController.SplitUpdate(deltaTime, out step);
                    break;
                }
            }

            if (stepCount == 0)
            {
                return;
            }

            for (int stepIndex = 0; stepIndex < stepCount; stepIndex++)
            {
                Step(step);
            }

            foreach (Body body in m_bodyList.ToArray())
            {
                body.EndUpdate();
            }
        }

        /// <summary>
        /// Runs one sub-step.
        /// </summary>
        /// <param name="step">Sub-step length in seconds.</param>
        private void Step(float step)
        {
            Body[] bodies = m_bodyList.ToArray();
            foreach (Body body in bodies)
            {
                body.BeginStep();
            }

            foreach (Controller controller in m_controllerList.ToArray())
            {
                controller.Update(step);
            }

            m_springList.RemoveAll(delegate(LinearSpring spring) { return spring.IsDisposed; });
            foreach (LinearSpring spring in m_springList.ToArray())
            {
                spring.Update();
            }

            foreach (Body body in bodies)
            {
                body.Integrate(m_gravity, step);
            }

            Collide();
        }

        #endregion
        #region Collision

        /// <summary>
        /// Finds every touching pair of geoms, raises their collision events and, unless a handler refuses,
        /// pushes the bodies apart.
        /// </summary>
        private void Collide()
        {
            m_removedGeoms.Clear();
            Geom[] geoms = m_geomList.ToArray();
            foreach (Geom geom in geoms)
            {
                geom.UpdateWorldVertices();
            }

            for (int first = 0; first < geoms.Length; first++)
            {
                for (int second = first + 1; second < geoms.Length; second++)
                {
                    Geom geom1 = geoms[first];
                    Geom geom2 = geoms[second];
                    if (!CanCollide(geom1, geom2))
                    {
                        continue;
                    }

                    ContactList contactList = new ContactList(4);
                    Vector2 normal;
                    float depth;
                    if (!FindContacts(geom1, geom2, contactList, out normal, out depth))
                    {
                        continue;
                    }

                    bool respond1 = geom1.RaiseOnCollision(geom2, contactList);
                    bool respond2 = geom2.RaiseOnCollision(geom1, contactList);
                    if (!respond1 || !respond2 || m_removedGeoms.Contains(geom1) || m_removedGeoms.Contains(geom2))
                    {
                        continue;
                    }

                    Vector2 contactPoint = Vector2.Zero;
                    foreach (Vector2 point in contactList)
                    {
                        contactPoint += point;
                    }

                    contactPoint /= contactList.Count;
                    float restitution = (geom1.RestitutionCoefficient + geom2.RestitutionCoefficient) / 2;
                    Resolve(geom1.Body, geom2.Body, contactPoint, normal, depth, restitution);
                }
            }
        }

        /// <summary>
        /// True when two geoms may touch: both enabled and present, on different bodies, not sharing a non-zero
        /// group, not both immovable, and with overlapping bounding boxes.
        /// </summary>
        /// <param name="geom1">First geom.</param>
        /// <param name="geom2">Second geom.</param>
        /// <returns>True if the pair must be tested.</returns>
        private bool CanCollide(Geom geom1, Geom geom2)
        {
            if (!geom1.CollisionEnabled || !geom2.CollisionEnabled || geom1.Body == geom2.Body)
            {
                return false;
            }

            if (m_removedGeoms.Contains(geom1) || m_removedGeoms.Contains(geom2))
            {
                return false;
            }

            if (geom1.CollisionGroup != 0 && geom1.CollisionGroup == geom2.CollisionGroup)
            {
                return false;
            }

            if (geom1.Body.InverseMass == 0 && geom2.Body.InverseMass == 0 && geom1.Body.InverseMomentOfInertia == 0 && geom2.Body.InverseMomentOfInertia == 0)
            {
                return false;
            }

            return geom1.WorldMaximum.X >= geom2.WorldMinimum.X && geom2.WorldMaximum.X >= geom1.WorldMinimum.X
                && geom1.WorldMaximum.Y >= geom2.WorldMinimum.Y && geom2.WorldMaximum.Y >= geom1.WorldMinimum.Y;
        }

        /// <summary>
        /// Finds the corners of each geom inside the other.
        /// </summary>
        /// <param name="geom1">First geom.</param>
        /// <param name="geom2">Second geom.</param>
        /// <param name="contactList">Receives the corners inside the other geom, in world coordinates.</param>
        /// <param name="normal">Receives the contact normal, pointing from the first geom to the second.</param>
        /// <param name="depth">Receives the deepest overlap.</param>
        /// <returns>True if the geoms touch.</returns>
        private static bool FindContacts(Geom geom1, Geom geom2, ContactList contactList, out Vector2 normal, out float depth)
        {
            Vector2 normalSum = Vector2.Zero;
            depth = 0;
            Vector2[] vertices1 = geom1.WorldVertices;
            Vector2[] vertices2 = geom2.WorldVertices;

            foreach (Vector2 vertex in vertices1)
            {
                if (PlaneGeometry.PolygonContains(vertices2, vertex))
                {
                    Vector2 edgeNormal;
                    depth = Math.Max(depth, PlaneGeometry.NearestEdge(vertices2, vertex, out edgeNormal));
                    normalSum -= edgeNormal;
                    contactList.Add(vertex);
                }
            }

            foreach (Vector2 vertex in vertices2)
            {
                if (PlaneGeometry.PolygonContains(vertices1, vertex))
                {
                    Vector2 edgeNormal;
                    depth = Math.Max(depth, PlaneGeometry.NearestEdge(vertices1, vertex, out edgeNormal));
                    normalSum += edgeNormal;
                    contactList.Add(vertex);
                }
            }

            normal = Vector2.Zero;
            if (contactList.Count == 0)
            {
                return false;
            }

            if (normalSum.LengthSquared() > 0)
            {
                normal = Vector2.Normalize(normalSum);
            }
            else
            {
                Vector2 between = geom2.Body.Position - geom1.Body.Position;
                normal = between.LengthSquared() > 0 ? Vector2.Normalize(between) : Vector2.UnitY;
            }

            return true;
        }

        /// <summary>
        /// Applies a restitution impulse at the contact point and moves the bodies out of each other.
        /// </summary>
        /// <param name="body1">First body.</param>
        /// <param name="body2">Second body.</param>
        /// <param name="contactPoint">Contact point in world coordinates.</param>
        /// <param name="normal">Normal pointing from the first body to the second.</param>
        /// <param name="depth">Overlap depth.</param>
        /// <param name="restitution">Restitution of the pair.</param>
        private static void Resolve(Body body1, Body body2, Vector2 contactPoint, Vector2 normal, float depth, float restitution)
        {
            float inverseMass1 = body1.InverseMass;
            float inverseMass2 = body2.InverseMass;
            float inverseMomentOfInertia1 = body1.InverseMomentOfInertia;
            float inverseMomentOfInertia2 = body2.InverseMomentOfInertia;

            Vector2 relativeVelocity = body2.GetVelocityAtWorldPoint(contactPoint) - body1.GetVelocityAtWorldPoint(contactPoint);
            float normalVelocity = Vector2.Dot(relativeVelocity, normal);
            if (normalVelocity < 0)
            {
                float arm1 = PlaneGeometry.Cross(contactPoint - body1.Position, normal);
                float arm2 = PlaneGeometry.Cross(contactPoint - body2.Position, normal);
                float denominator = inverseMass1 + inverseMass2 + arm1 * arm1 * inverseMomentOfInertia1 + arm2 * arm2 * inverseMomentOfInertia2;
                if (denominator > 0)
                {
                    Vector2 impulse = normal * (-(1 + restitution) * normalVelocity / denominator);
                    body1.ApplyImmediateImpulse(-impulse, contactPoint);
                    body2.ApplyImmediateImpulse(impulse, contactPoint);
                }
            }

            float inverseMassSum = inverseMass1 + inverseMass2;
            if (inverseMassSum > 0 && depth > CorrectionSlop)
            {
                Vector2 correction = normal * ((depth - CorrectionSlop) * CorrectionPercent / inverseMassSum);
                body1.Translate(-correction * inverseMass1);
                body2.Translate(correction * inverseMass2);
            }
        }

        #endregion
    }
}
