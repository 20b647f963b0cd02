// Stand-in for Farseer Physics 2 (not served by any registry): controllers run by the simulator,
// written only from how the SelsaNia engine and SpaceGame call Farseer Physics 2.
namespace FarseerGames.FarseerPhysics.Controllers
{
    using System;
    using System.Collections.Generic;
    using FarseerGames.FarseerPhysics.Dynamics;
    using Microsoft.Xna.Framework;

    #region Controller

    /// <summary>
    /// Something the simulator runs every sub-step, before integrating the bodies.
    /// </summary>
    public abstract class Controller
    {
        /// <summary>
        /// Runs the controller for one sub-step.
        /// </summary>
        /// <param name="step">Sub-step length in seconds.</param>
        internal abstract void Update(float step);
    }

    #endregion
    #region GravityController

    /// <summary>
    /// Pulls the simulator's bodies toward a set of point bodies within a radius.
    /// </summary>
    public class GravityController : Controller
    {
        #region Fields

        /// <summary>
        /// Simulator whose bodies are pulled.
        /// </summary>
        private PhysicsSimulator m_simulator;

        /// <summary>
        /// Bodies that pull.
        /// </summary>
        private List<Body> m_points;

        /// <summary>
        /// Strength of the pull.
        /// </summary>
        private float m_strength;

        /// <summary>
        /// Distance beyond which a point body does not pull.
        /// </summary>
        private float m_radius;

        /// <summary>
        /// How the pull depends on distance.
        /// </summary>
        private GravityType m_gravityType = GravityType.Linear;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a gravity controller.
        /// </summary>
        /// <param name="simulator">Simulator whose bodies are pulled.</param>
        /// <param name="points">Bodies that pull.</param>
        /// <param name="strength">Strength of the pull.</param>
        /// <param name="radius">Distance beyond which a point body does not pull.</param>
        public GravityController(PhysicsSimulator simulator, List<Body> points, float strength, float radius)
        {
            m_simulator = simulator;
            m_points = points;
            m_strength = strength;
            m_radius = radius;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets how the pull depends on distance.
        /// </summary>
        public GravityType GravityType { get { return m_gravityType; } set { m_gravityType = value; } }

        #endregion
        #region Methods

        /// <summary>
        /// Pulls every non-static body that does not ignore gravity toward each point body within the radius:
        /// force = strength * mass * point mass / distance (the linear fall-off).
        /// </summary>
        /// <param name="step">Sub-step length in seconds.</param>
        internal override void Update(float step)
        {
            foreach (Body point in m_points)
            {
                float pointMass = float.IsInfinity(point.Mass) ? 1 : point.Mass;
                foreach (Body body in m_simulator.BodyList)
                {
                    if (body == point || body.IsStatic || body.IgnoreGravity || body.InverseMass == 0)
                    {
                        continue;
                    }

                    Vector2 difference = point.Position - body.Position;
                    float distance = difference.Length();
                    if (distance == 0 || distance > m_radius)
                    {
                        continue;
                    }

                    body.ApplyForceAtWorldPoint(difference / distance * (m_strength * body.Mass * pointMass / distance), body.Position);
                }
            }
        }

        #endregion
    }

    #endregion
    #region ScalingController

    /// <summary>
    /// Keeps the simulation's time step between a preferred and a maximum length by splitting each update
    /// into sub-steps no longer than the maximum and holding back updates shorter than the preferred length.
    /// </summary>
    public class ScalingController : Controller
    {
        #region Fields

        /// <summary>
        /// Shortest time step worth simulating.
        /// </summary>
        private float m_preferredUpdateInterval;

        /// <summary>
        /// Longest time step allowed.
        /// </summary>
        private float m_maximumUpdateInterval;

        /// <summary>
        /// Time held back from updates shorter than the preferred interval.
        /// </summary>
        private float m_pendingTime;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a scaling controller.
        /// </summary>
        /// <param name="preferredUpdateInterval">Shortest time step worth simulating, in seconds.</param>
        /// <param name="maximumUpdateInterval">Longest time step allowed, in seconds.</param>
        public ScalingController(float preferredUpdateInterval, float maximumUpdateInterval)
        {
            m_preferredUpdateInterval = preferredUpdateInterval;
            m_maximumUpdateInterval = maximumUpdateInterval;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Does nothing per sub-step; the simulator asks <see cref="SplitUpdate"/> for its sub-steps.
        /// </summary>
        /// <param name="step">Sub-step length in seconds.</param>
        internal override void Update(float step)
        {
        }

        /// <summary>
        /// Splits an update into sub-steps.
        /// </summary>
        /// <param name="deltaTime">Time to simulate, in seconds.</param>
        /// <param name="step">Receives the sub-step length.</param>
        /// <returns>The number of sub-steps (0 when the time is held back).</returns>
        internal int SplitUpdate(float deltaTime, out float step)
        {
            float time = deltaTime + m_pendingTime;
            if (time < m_preferredUpdateInterval)
            {
                m_pendingTime = time;
                step = 0;
                return 0;
            }

            m_pendingTime = 0;
            int count = 1;
            if (m_maximumUpdateInterval > 0 && time > m_maximumUpdateInterval)
            {
                count = (int)Math.Ceiling(time / m_maximumUpdateInterval);
            }

            step = time / count;
            return count;
        }

        #endregion
    }

    #endregion
}
