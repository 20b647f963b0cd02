// Stand-in for Farseer Physics 2 (not served by any registry): the rigid body,
// written only from how the SelsaNia engine and SpaceGame call Farseer Physics 2.
namespace FarseerGames.FarseerPhysics.Dynamics
{
    using FarseerGames.FarseerPhysics.Mathematics;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// A rigid body: position, rotation, velocities, mass and the forces and impulses waiting to be integrated.
    /// </summary>
    public class Body
    {
        #region Fields

        /// <summary>
        /// Mass of the body.
        /// </summary>
        private float m_mass;

        /// <summary>
        /// Moment of inertia about the body position.
        /// </summary>
        private float m_momentOfInertia;

        /// <summary>
        /// World position.
        /// </summary>
        private Vector2 m_position;

        /// <summary>
        /// Rotation in radians.
        /// </summary>
        private float m_rotation;

        /// <summary>
        /// Linear velocity.
        /// </summary>
        private Vector2 m_linearVelocity;

        /// <summary>
        /// Angular velocity in radians per second.
        /// </summary>
        private float m_angularVelocity;

        /// <summary>
        /// Force gathered until the end of the next simulator update.
        /// </summary>
        private Vector2 m_force;

        /// <summary>
        /// Torque gathered until the end of the next simulator update.
        /// </summary>
        private float m_torque;

        /// <summary>
        /// Linear impulse waiting for the next simulator update.
        /// </summary>
        private Vector2 m_impulse;

        /// <summary>
        /// Angular impulse waiting for the next simulator update.
        /// </summary>
        private float m_angularImpulse;

        /// <summary>
        /// Force applied by controllers and springs during the current sub-step only.
        /// </summary>
        private Vector2 m_stepForce;

        /// <summary>
        /// Torque applied by controllers and springs during the current sub-step only.
        /// </summary>
        private float m_stepTorque;

        /// <summary>
        /// True when the body never moves.
        /// </summary>
        private bool m_isStatic;

        /// <summary>
        /// True when gravity does not pull the body.
        /// </summary>
        private bool m_ignoreGravity;

        /// <summary>
        /// Linear drag coefficient.
        /// </summary>
        private float m_linearDragCoefficient = 0.001f;

        /// <summary>
        /// Rotational drag coefficient.
        /// </summary>
        private float m_rotationalDragCoefficient = 0.001f;

        /// <summary>
        /// User data.
        /// </summary>
        private object m_tag;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a body with a mass and moment of inertia (the factories call this).
        /// </summary>
        /// <param name="mass">Mass of the body.</param>
        /// <param name="momentOfInertia">Moment of inertia about the body position.</param>
        internal Body(float mass, float momentOfInertia)
        {
            m_mass = mass;
            m_momentOfInertia = momentOfInertia;
        }

        /// <summary>
        /// Copies a body: mass, moment of inertia, position, rotation, velocities, drag, flags and tag.
        /// Pending forces and impulses are not copied.
        /// </summary>
        /// <param name="toCopy">Body to copy.</param>
        public Body(Body toCopy)
        {
            m_mass = toCopy.m_mass;
            m_momentOfInertia = toCopy.m_momentOfInertia;
            m_position = toCopy.m_position;
            m_rotation = toCopy.m_rotation;
            m_linearVelocity = toCopy.m_linearVelocity;
            m_angularVelocity = toCopy.m_angularVelocity;
            m_isStatic = toCopy.m_isStatic;
            m_ignoreGravity = toCopy.m_ignoreGravity;
            m_linearDragCoefficient = toCopy.m_linearDragCoefficient;
            m_rotationalDragCoefficient = toCopy.m_rotationalDragCoefficient;
            m_tag = toCopy.m_tag;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the mass (infinite or zero mass behaves as static).
        /// </summary>
        public float Mass { get { return m_mass; } set { m_mass = value; } }

        /// <summary>
        /// Gets or sets the world position.
        /// </summary>
        public Vector2 Position { get { return m_position; } set { m_position = value; } }

        /// <summary>
        /// Gets or sets the rotation in radians.
        /// </summary>
        public float Rotation { get { return m_rotation; } set { m_rotation = value; } }

        /// <summary>
        /// Gets or sets the linear velocity.
        /// </summary>
        public Vector2 LinearVelocity { get { return m_linearVelocity; } set { m_linearVelocity = value; } }

        /// <summary>
        /// Gets or sets the angular velocity in radians per second.
        /// </summary>
        public float AngularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }

        /// <summary>
        /// Gets the torque gathered for the next update.
        /// </summary>
        public float Torque { get { return m_torque; } }

        /// <summary>
        /// Gets or sets whether the body never moves (it then has infinite mass in collisions).
        /// </summary>
        public bool IsStatic { get { return m_isStatic; } set { m_isStatic = value; } }

        /// <summary>
        /// Gets or sets whether gravity (the simulator's and gravity controllers') leaves the body alone.
        /// </summary>
        public bool IgnoreGravity { get { return m_ignoreGravity; } set { m_ignoreGravity = value; } }

        /// <summary>
        /// Gets or sets the linear drag coefficient: drag force is minus this times the linear velocity.
        /// </summary>
        public float LinearDragCoefficient { get { return m_linearDragCoefficient; } set { m_linearDragCoefficient = value; } }

        /// <summary>
        /// Gets or sets the rotational drag coefficient: drag torque is minus this times the angular velocity.
        /// </summary>
        public float RotationalDragCoefficient { get { return m_rotationalDragCoefficient; } set { m_rotationalDragCoefficient = value; } }

        /// <summary>
        /// Gets or sets user data.
        /// </summary>
        public object Tag { get { return m_tag; } set { m_tag = value; } }

        /// <summary>
        /// Gets the moment of inertia about the body position.
        /// </summary>
        internal float MomentOfInertia { get { return m_momentOfInertia; } }

        /// <summary>
        /// Gets the inverse mass (0 for static or infinitely heavy bodies).
        /// </summary>
        internal float InverseMass
        {
            get
            {
                if (m_isStatic || m_mass <= 0 || float.IsInfinity(m_mass) || float.IsNaN(m_mass))
                {
                    return 0;
                }

                return 1 / m_mass;
            }
        }

        /// <summary>
        /// Gets the inverse moment of inertia (0 for static bodies or bodies that cannot turn).
        /// </summary>
        internal float InverseMomentOfInertia
        {
            get
            {
                if (m_isStatic || m_momentOfInertia <= 0 || float.IsInfinity(m_momentOfInertia) || float.IsNaN(m_momentOfInertia))
                {
                    return 0;
                }

                return 1 / m_momentOfInertia;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Applies a world force at the body position until the end of the next update.
        /// </summary>
        /// <param name="force">Force to apply.</param>
        public void ApplyForce(Vector2 force)
        {
            m_force += force;
        }

        /// <summary>
        /// Applies a world force at a point given in body coordinates, adding the torque it causes.
        /// </summary>
        /// <param name="force">Force in world coordinates.</param>
        /// <param name="localPoint">Point of application in body coordinates.</param>
        public void ApplyForceAtLocalPoint(Vector2 force, Vector2 localPoint)
        {
            m_force += force;
            m_torque += PlaneGeometry.Cross(PlaneGeometry.Rotate(localPoint, m_rotation), force);
        }

        /// <summary>
        /// Applies a linear impulse at the next update.
        /// </summary>
        /// <param name="impulse">Impulse to apply.</param>
        public void ApplyImpulse(Vector2 impulse)
        {
            m_impulse += impulse;
        }

        /// <summary>
        /// Applies a linear impulse at the next update.
        /// </summary>
        /// <param name="impulse">Impulse to apply.</param>
        public void ApplyImpulse(ref Vector2 impulse)
        {
            m_impulse += impulse;
        }

        /// <summary>
        /// Applies an angular impulse at the next update.
        /// </summary>
        /// <param name="impulse">Angular impulse to apply.</param>
        public void ApplyAngularImpulse(float impulse)
        {
            m_angularImpulse += impulse;
        }

        /// <summary>
        /// Clears the gathered force.
        /// </summary>
        public void ClearForce()
        {
            m_force = Vector2.Zero;
        }

        /// <summary>
        /// Clears the waiting linear and angular impulses.
        /// </summary>
        public void ClearImpulse()
        {
            m_impulse = Vector2.Zero;
            m_angularImpulse = 0;
        }

        /// <summary>
        /// Clears the gathered torque.
        /// </summary>
        public void ClearTorque()
        {
            m_torque = 0;
        }

        /// <summary>
        /// Gets the body's world matrix: rotation, then translation.
        /// </summary>
        /// <returns>The body matrix.</returns>
        public Matrix GetBodyMatrix()
        {
            return Matrix.CreateRotationZ(m_rotation) * Matrix.CreateTranslation(m_position.X, m_position.Y, 0);
        }

        /// <summary>
        /// Converts a world position to body coordinates.
        /// </summary>
        /// <param name="worldPosition">Position in world coordinates.</param>
        /// <returns>The position in body coordinates.</returns>
        public Vector2 GetLocalPosition(Vector2 worldPosition)
        {
            return PlaneGeometry.Rotate(worldPosition - m_position, -m_rotation);
        }

        /// <summary>
        /// Converts a point in body coordinates to world coordinates.
        /// </summary>
        /// <param name="localPosition">Position in body coordinates.</param>
        /// <returns>The position in world coordinates.</returns>
        internal Vector2 GetWorldPosition(Vector2 localPosition)
        {
            return m_position + PlaneGeometry.Rotate(localPosition, m_rotation);
        }

        /// <summary>
        /// Gets the world velocity of a world point moving with the body.
        /// </summary>
        /// <param name="worldPoint">Point in world coordinates.</param>
        /// <returns>The velocity of the point.</returns>
        internal Vector2 GetVelocityAtWorldPoint(Vector2 worldPoint)
        {
            return m_linearVelocity + PlaneGeometry.Cross(m_angularVelocity, worldPoint - m_position);
        }

        /// <summary>
        /// Changes the velocities at once by an impulse at a world point (used by the collision response).
        /// </summary>
        /// <param name="impulse">Impulse in world coordinates.</param>
        /// <param name="worldPoint">Point of application in world coordinates.</param>
        internal void ApplyImmediateImpulse(Vector2 impulse, Vector2 worldPoint)
        {
            m_linearVelocity += impulse * InverseMass;
            m_angularVelocity += PlaneGeometry.Cross(worldPoint - m_position, impulse) * InverseMomentOfInertia;
        }

        /// <summary>
        /// Applies a world force at a world point for the current sub-step only (used by controllers and springs).
        /// </summary>
        /// <param name="force">Force in world coordinates.</param>
        /// <param name="worldPoint">Point of application in world coordinates.</param>
        internal void ApplyForceAtWorldPoint(Vector2 force, Vector2 worldPoint)
        {
            m_stepForce += force;
            m_stepTorque += PlaneGeometry.Cross(worldPoint - m_position, force);
        }

        /// <summary>
        /// Starts a sub-step: the controller and spring forces of the previous sub-step are used up.
        /// </summary>
        internal void BeginStep()
        {
            m_stepForce = Vector2.Zero;
            m_stepTorque = 0;
        }

        /// <summary>
        /// Integrates one sub-step: waiting impulses, then force, gravity and drag into the velocities,
        /// then the velocities into position and rotation. Static bodies only drop their impulses.
        /// </summary>
        /// <param name="gravity">Simulator gravity.</param>
        /// <param name="step">Sub-step length in seconds.</param>
        internal void Integrate(Vector2 gravity, float step)
        {
            float inverseMass = InverseMass;
            float inverseMomentOfInertia = InverseMomentOfInertia;

            m_linearVelocity += m_impulse * inverseMass;
            m_angularVelocity += m_angularImpulse * inverseMomentOfInertia;
            m_impulse = Vector2.Zero;
            m_angularImpulse = 0;

            if (m_isStatic)
            {
                return;
            }

            Vector2 force = m_force + m_stepForce - m_linearDragCoefficient * m_linearVelocity;
            float torque = m_torque + m_stepTorque - m_rotationalDragCoefficient * m_angularVelocity;

            m_linearVelocity += force * inverseMass * step;
            if (!m_ignoreGravity && inverseMass != 0)
            {
                m_linearVelocity += gravity * step;
            }

            m_angularVelocity += torque * inverseMomentOfInertia * step;

            m_position += m_linearVelocity * step;
            m_rotation += m_angularVelocity * step;
        }

        /// <summary>
        /// Ends a simulator update: the forces and torque applied by callers are used up.
        /// </summary>
        internal void EndUpdate()
        {
            ClearForce();
            ClearTorque();
            BeginStep();
        }

        /// <summary>
        /// Moves the body by a positional correction.
        /// </summary>
        /// <param name="correction">Translation to add.</param>
        internal void Translate(Vector2 correction)
        {
            m_position += correction;
        }

        #endregion
    }
}
