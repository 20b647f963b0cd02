/*
 * A single particle that is set up from an emitter and the system that spawns it, then moves,
 * scales and fades linearly over its lifetime. Recreate does all of the setup, so a particle taken
 * from the shared pool gets fresh state without a new object. Update returns the particle to that
 * pool and detaches it once its lifetime is over, and Draw stops drawing it from then on.
 */
#region Using Directives

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SelsaNia;
using SelsaNia.Graphics;

#endregion

namespace SelsaNia.Objects.Particles
{
    /// <summary>
    /// Particle to be used by the Particle Systems
    /// </summary>
    public class Particle : SpriteObject
    {

        #region Fields

        private Vector2 m_velocity = Vector2.Zero;
        /// <summary>
        /// Subtracted per unit of time from m_velocity, so the speed moves linearly from the start
        /// speed to the end speed.
        /// </summary>
        private Vector2 m_velocityChange = Vector2.Zero;
        private Vector2 m_endScale = Vector2.Zero;
        private Vector2 m_endScaleChange = Vector2.Zero;

        private float m_startVelocity;
        private float m_endVelocity;
        private float m_lifeTime;
        /// <summary>
        /// Time lived so far, in the same units as deltaTime and the emitter's lifetime.
        /// </summary>
        private float m_lifeTimer;


        private float m_endAlpha = 1;
        private float m_endAlphaChange;

        private bool m_removed;

        #endregion

        #region Constructor
        public Particle(ParticleEmitter emitter, ParticleSystem system, float deltaTime)
        {
            BlendMode = BlendState.Additive;
            Recreate(emitter, system, deltaTime);
        }
        #endregion

        #region Methods
        public void Recreate(ParticleEmitter emitter, ParticleSystem system, float deltaTime)
        {

            Scale = Vector2.One;
            Position = system.GlobalPosition;
            Rotation = 0;
            Depth = system.ParticleDepth;
            CameraDistance = system.ParticleCameraDistance;


            m_lifeTimer = 0;
            m_lifeTime = emitter.GetLifeTime();
            m_startVelocity = emitter.GetStartVelocity();
            m_endVelocity = emitter.GetEndVelocity();

            float angle = emitter.GetAngle();
            if (emitter.InheritRotation) angle += system.GlobalRotation;


            Vector2 velocity = Vector2.Zero;
            if (emitter.InheritDirection)
            {
                // A zero last position is taken to mean there was no previous frame, which leaves
                // the velocity at zero.
                if (system.LastGlobalPosition != Vector2.Zero)
                {
                    // Direction of the system's motion since the last frame, rotated by the emit
                    // angle.
                    velocity = system.GlobalPosition - system.LastGlobalPosition;
                    if (velocity != Vector2.Zero)
                        velocity.Normalize();

                    velocity = Vector2.Transform(new Vector2(velocity.X, velocity.Y), Matrix.CreateFromAxisAngle(Vector3.UnitZ, angle));
                }
            }
            else
            {
                // Otherwise the direction is the x axis of the system's global matrix, rotated by
                // the emit angle.
                Matrix matrix = system.GlobalMatrix;
                velocity = Vector2.Transform(new Vector2(matrix.Right.X, system.GlobalMatrix.Right.Y), Matrix.CreateFromAxisAngle(Vector3.UnitZ, angle));
            }

            m_velocity = velocity * m_startVelocity;

            if (emitter.InheritVelocity && system.LastGlobalPosition != Vector2.Zero)
            {
                // Adds the system's own velocity, which is its displacement divided by the frame
                // time.
                m_velocity += (system.GlobalPosition - system.LastGlobalPosition) / deltaTime;
            }


            velocity = m_velocity;
            if (velocity != Vector2.Zero) velocity.Normalize();


            Rotation = system.GlobalRotation;
            if (emitter.IgnoreEndVelocity) m_velocityChange = Vector2.Zero;
            else m_velocityChange = (m_velocity - velocity * m_endVelocity) / m_lifeTime;

            m_endScale = emitter.GetEndScale();
            // Scale and alpha use the same scheme as velocity: the difference divided by the
            // lifetime, applied per unit of time in Update.
            m_endScaleChange = (m_endScale - Scale) / m_lifeTime;

            Alpha = emitter.GetStartAlpha();
            m_endAlpha = emitter.GetEndAlpha();
            m_endAlphaChange = (m_endAlpha - Alpha) / m_lifeTime;


            // A new Sprite is made from the emitter's one, so each particle has its own animation
            // state.
            Sprite = new Sprite(emitter.Sprite);
            Sprite.ChangeAnimation("BASE", true);
            Size = emitter.GetSize();
            Color = emitter.GetColor();

            if (emitter.ChildParticleSystem != null)
            {
                // Each particle owns a fresh copy of the child system, which starts at once and is
                // removed with the particle.
                ParticleSystem child = new ParticleSystem(emitter.ChildParticleSystem);
                this.AddChild(child);
                child.Start();
            }

            m_removed = false;

            LeaveInDrawList = false;
        }

        #endregion

        #region Update

        public override void Update(float deltaTime)
        {
            m_lifeTimer += deltaTime;
            if (m_lifeTimer > m_lifeTime)
            {
                LeaveInDrawList = true;
                // On expiry the particle goes back to the front of the pool, is flagged so Draw
                // skips it, loses its children and leaves its parent; returning here skips the
                // movement step.
                Manager.Particle.ParticlePool.AddFirst(this);
                m_removed = true;
                ResetIsUpdated();
                RemoveAllChildren();
                Parent.RemoveChild(this);
                return;
            }

            // Velocity is updated before position, so each step moves with the new velocity.
            m_velocity -= m_velocityChange * deltaTime;

            Scale += m_endScaleChange * deltaTime;
            Position += m_velocity * deltaTime;
            Alpha += m_endAlphaChange * deltaTime;

            base.Update(deltaTime);
        }
        #endregion

        #region Draw

        public override void Draw()
        {
            if (!m_removed)
                base.Draw();
        }

        #endregion

    }
}
