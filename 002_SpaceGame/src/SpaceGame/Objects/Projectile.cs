/*
 * A short-lived physics projectile. When added to a physics scene it gets a circular body,
 * launched by its Velocity. It removes itself after three seconds. On its first contact it damages
 * an asteroid or pushes the struck body, adds an impact effect and sound, and removes itself.
 */
using SelsaNia.Objects;
using Microsoft.Xna.Framework;
using SelsaNia.Objects.Particles;
using SelsaNia.Scenes;
using FarseerGames.FarseerPhysics.Collisions;
using SelsaNia.Objects.Sound;
using SpaceGame.Objects;
using SelsaNia;

namespace SpaceGame.Objects
{
    public class Projectile : SpriteObject
    {
        public float ExplosionForce
        {
            get { return m_explosionForce; }
            set { m_explosionForce = value; }
        }
        public Vector2 Velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; }
        }

        Vector2 m_velocity = Vector2.Zero;
        float m_explosionForce;
        /// <summary>
        /// Lifetime in seconds; m_lifeTimer counts up to it in Update.
        /// </summary>
        float m_lifeTime = 3.0f;
        float m_lifeTimer;

        public Projectile()
        {
        }
        public Projectile(Projectile toCopy)
            :base(toCopy)
        {
            m_explosionForce = toCopy.m_explosionForce;
            m_velocity = toCopy.m_velocity;
        }

        protected override void AddedToScene()
        {
            if (Scene is PhysicsScene)
            {
                PhysicsBody = PhysicsScene.BodyFactory.CreateCircleBody(Size.X / 2.0f, 0.5f);
                // Zero drag keeps the projectile at its launch speed.
                PhysicsBody.LinearDragCoefficient = 0.0f;

                AddPhysicsGeom(PhysicsScene.GeomFactory.CreateCircleGeom(PhysicsBody, Size.X / 2.0f, 3));
                // Velocity is applied as an impulse on a body of mass 0.5, so the resulting speed
                // is twice its length: a Velocity of (10, 0) moves at 20.
                PhysicsBody.ApplyImpulse(ref m_velocity);
                GetPhysicsGeom(0).OnCollision += OnCollision;
            }

            base.AddedToScene();
        }

        public override void Update(float deltaTime)
        {
            m_lifeTimer += deltaTime;
            if (m_lifeTimer >= m_lifeTime)
            {
                // base.Update still runs on the frame of removal.
                Parent.RemoveChild(this);
            }

            base.Update(deltaTime);
        }

        private bool OnCollision(Geom geom1, Geom geom2, ContactList contactList)
        {
            // Skips contacts that arrive after the projectile has been removed, so one projectile
            // hits only once.
            if (IsInSceneTree)
            {
                TransformObject obj = (Scene as PhysicsScene).GetObjectFromPhysicsBody(Scene.Root, geom2.Body);
    
                if (obj != null)
                {
                    bool destroyed = false;
                    if (obj is Asteroid)
                        destroyed = (obj as Asteroid).TakeDamage(m_explosionForce);

                    // A destroyed asteroid has already applied its own larger explosion, so this
                    // small push of force 10 is used only when nothing was destroyed.
                    if (!destroyed)
                        (Scene as PhysicsScene).ApplyExplosion(GlobalPosition, 0.5f, 10.0f);

                    ParticleSystem explosionEffect = Manager.Particle.GetParticleSystemCopy("Explosion");
                    // The effect is placed in the struck object's local coordinates and attached
                    // to it, so it moves with that object.
                    explosionEffect.Position = obj.PhysicsBody.GetLocalPosition(GlobalPosition);
                    obj.AddChild(explosionEffect);
                    explosionEffect.Start();

                    SoundEmitter soundEmitter = new SoundEmitter("Main", "LaserImpact", true);
                    AddChild(soundEmitter);
                    soundEmitter.RemoveWhenDone = true;
                    soundEmitter.Cue.Play(); 
                }

                Parent.RemoveChild(this);
            }
            // Returning false keeps the physics engine from resolving the contact, so the
            // projectile does not bounce off what it hit.
            return false;
        }
    }
}
