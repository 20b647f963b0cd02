// Stand-in for Farseer Physics 2 (not served by any registry): the linear spring,
// written only from how the SelsaNia engine and SpaceGame call Farseer Physics 2.
namespace FarseerGames.FarseerPhysics.Dynamics.Springs
{
    using System;
    using FarseerGames.FarseerPhysics.Dynamics;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// A damped spring between a point on one body and a point on another.
    /// </summary>
    public class LinearSpring : IDisposable
    {
        #region Fields

        /// <summary>
        /// First body.
        /// </summary>
        private Body m_body1;

        /// <summary>
        /// Second body.
        /// </summary>
        private Body m_body2;

        /// <summary>
        /// Attach point on the first body, in its coordinates.
        /// </summary>
        private Vector2 m_attachPoint1;

        /// <summary>
        /// Attach point on the second body, in its coordinates.
        /// </summary>
        private Vector2 m_attachPoint2;

        /// <summary>
        /// Stiffness: force per unit of stretch.
        /// </summary>
        private float m_springConstant;

        /// <summary>
        /// Damping: force per unit of stretching speed.
        /// </summary>
        private float m_dampingConstant;

        /// <summary>
        /// Length at which the spring pulls nothing.
        /// </summary>
        private float m_restLength;

        /// <summary>
        /// True once disposed.
        /// </summary>
        private bool m_isDisposed;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a spring whose rest length is the current distance between the attach points
        /// (the spring factory calls this).
        /// </summary>
        /// <param name="body1">First body.</param>
        /// <param name="attachPoint1">Attach point on the first body, in its coordinates.</param>
        /// <param name="body2">Second body.</param>
        /// <param name="attachPoint2">Attach point on the second body, in its coordinates.</param>
        /// <param name="springConstant">Stiffness.</param>
        /// <param name="dampingConstant">Damping.</param>
        internal LinearSpring(Body body1, Vector2 attachPoint1, Body body2, Vector2 attachPoint2, float springConstant, float dampingConstant)
        {
            m_body1 = body1;
            m_body2 = body2;
            m_attachPoint1 = attachPoint1;
            m_attachPoint2 = attachPoint2;
            m_springConstant = springConstant;
            m_dampingConstant = dampingConstant;
            m_restLength = Vector2.Distance(body1.GetWorldPosition(attachPoint1), body2.GetWorldPosition(attachPoint2));
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the first body.
        /// </summary>
        public Body Body1 { get { return m_body1; } }

        /// <summary>
        /// Gets the second body.
        /// </summary>
        public Body Body2 { get { return m_body2; } }

        /// <summary>
        /// Gets or sets the length at which the spring pulls nothing.
        /// </summary>
        public float RestLength { get { return m_restLength; } set { m_restLength = value; } }

        /// <summary>
        /// Gets whether the spring has been disposed (the simulator then drops it).
        /// </summary>
        internal bool IsDisposed { get { return m_isDisposed; } }

        #endregion
        #region Methods

        /// <summary>
        /// Disposes the spring; it stops acting and the simulator drops it.
        /// </summary>
        public void Dispose()
        {
            m_isDisposed = true;
        }

        /// <summary>
        /// Applies the spring and damping forces to both bodies for one sub-step.
        /// </summary>
        internal void Update()
        {
            if (m_isDisposed)
            {
                return;
            }

            Vector2 worldPoint1 = m_body1.GetWorldPosition(m_attachPoint1);
            Vector2 worldPoint2 = m_body2.GetWorldPosition(m_attachPoint2);
            Vector2 difference = worldPoint2 - worldPoint1;
            float length = difference.Length();
            if (length == 0)
            {
                return;
            }

            Vector2 direction = difference / length;
            Vector2 relativeVelocity = m_body2.GetVelocityAtWorldPoint(worldPoint2) - m_body1.GetVelocityAtWorldPoint(worldPoint1);
            float magnitude = m_springConstant * (length - m_restLength) + m_dampingConstant * Vector2.Dot(relativeVelocity, direction);
            Vector2 force = direction * magnitude;

            m_body1.ApplyForceAtWorldPoint(force, worldPoint1);
            m_body2.ApplyForceAtWorldPoint(-force, worldPoint2);
        }

        #endregion
    }
}
