/*
 * A physics-driven asteroid that loses hit points from collisions and projectile hits, splits into
 * two smaller asteroids when destroyed, and is captured when it drifts close to a player's base.
 * TakeDamage is the shared path for both damage sources. On destruction it frees every ship
 * holding the asteroid with a tractor beam, asks the "Asteroid" manager for two copies one size id
 * higher, and removes itself from its parent. Update shrinks the asteroid and turns off its
 * collision while it is near a base, and on capture it awards score and removes the asteroid.
 */
using System;
using System.Collections.Generic;
using SelsaNia;
using SelsaNia.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SelsaNia.Scenes;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Players;
using SpaceGame.Objects;
using SelsaNia.Objects.Particles;
using SelsaNia.Objects.Sound;

namespace SpaceGame.Objects
{
    public class Asteroid : SpriteObject
    {
        public float HitPoints
        {
            get { return m_hitPoints; }
            set { m_hitPoints = value; }
        }
        public List<Ship> AttachedShips { get { return m_attachedShips; } }

        private float m_hitPoints = 1000.0f;
        private List<Ship> m_attachedShips = new List<Ship>();
        /// <summary>
        /// Id 0 is the largest size and 3 the smallest. The id scales the explosion force and the
        /// capture score, and decides whether the asteroid splits.
        /// </summary>
        private int m_sizeId;
        /// <summary>
        /// Game time in seconds of the last collision that counted. It limits collision sound and
        /// damage to once per second.
        /// </summary>
        private float m_soundPlayedTime = 0.0f;
        private SoundEmitter m_capturingSound;
        private SoundEmitter m_captureSound;
        private Cue m_capturingCue;

        public Asteroid(int sizeId)
        {
            m_sizeId = sizeId;

            m_capturingSound = new SoundEmitter("Main", "CaptureAsteroidCharge", true);
            AddChild(m_capturingSound);

            m_captureSound = new SoundEmitter("Main", "CaptureAsteroidEnd", true);
            AddChild(m_captureSound);
        }
        /// <summary>
        /// Used by the manager to clone templates. Hit points and size id are copied, and the
        /// capture sounds are new emitters rather than the template's.
        /// </summary>
        public Asteroid(Asteroid toCopy)
            : base(toCopy)
        {
            m_hitPoints = toCopy.m_hitPoints;
            m_sizeId = toCopy.m_sizeId;

            m_capturingSound = new SoundEmitter("Main", "CaptureAsteroidCharge", true);
            m_captureSound = new SoundEmitter("Main", "CaptureAsteroidEnd", true);
        }

        protected override void AddedToScene()
        {
            // Needs a physics geom already attached; the manager's Add gives each template one.
            GetPhysicsGeom(0).OnCollision += OnCollision;
            base.AddedToScene();
        }

        public bool TakeDamage(float damage)
        {
            m_hitPoints -= damage;

            if (m_hitPoints <= 0.0f)
            {
                ParticleSystem explosionEffect = Manager.Particle.GetParticleSystemCopy("AsteroidExplosion");
                explosionEffect.Position = GlobalPosition;
                Scene.Root.AddChild(explosionEffect);
                explosionEffect.Start();

                (Scene as PhysicsScene).ApplyExplosion(GlobalPosition, 2.0f, 50.0f - m_sizeId * 12.0f);

                foreach(Ship ship in m_attachedShips)
                    ship.DeactivateTractorBeam(false);
                m_attachedShips.Clear();

                // Ids 0 to 2 split into two asteroids of the next id, so ids up to 3 must be
                // registered in the manager. Id 3 simply disappears, and the explosion sound plays
                // only when an asteroid splits.
                if (m_sizeId < 3)
                {
                    Asteroid asteroidCopy;

                    asteroidCopy = Manager.Get<Managers.Asteroid>("Asteroid").GetAsteroidCopy(m_sizeId+1);
                    // The two pieces start a third of a unit left and right of the centre, in the
                    // asteroid's current orientation. They are pushed apart with an impulse of 30
                    // along those directions.
                    asteroidCopy.Position = GlobalPosition + new Vector2(GlobalMatrix.Left.X, GlobalMatrix.Left.Y)/3.0f;
                    asteroidCopy.PhysicsBody.ApplyImpulse(new Vector2(GlobalMatrix.Left.X, GlobalMatrix.Left.Y) * 30);
                    Parent.AddChild(asteroidCopy);

                    asteroidCopy = Manager.Get<Managers.Asteroid>("Asteroid").GetAsteroidCopy(m_sizeId+1);
                    asteroidCopy.Position = GlobalPosition + new Vector2(GlobalMatrix.Right.X, GlobalMatrix.Right.Y) / 3.0f;
                    asteroidCopy.PhysicsBody.ApplyImpulse(new Vector2(GlobalMatrix.Right.X, GlobalMatrix.Right.Y) * 30);
                    Parent.AddChild(asteroidCopy);

                    SoundEmitter soundEmitter = new SoundEmitter("Main", "AsteroidExplosion", false);
                    soundEmitter.Position = GlobalPosition;
                    soundEmitter.RemoveWhenDone = true;
                    soundEmitter.Cue.Play();
                    Scene.Root.AddChild(soundEmitter);
                }

                Parent.RemoveChild(this);

                return true;
            }

            return false;
        }

        public override void Update(float deltaTime)
        {
            // While T is pressed, every asteroid gets an impulse of 1000 along positive X.
            if (Manager.Input.IsKeyboardButtonPressed(Keys.T))
            {
                PhysicsBody.ApplyImpulse(new Vector2(1000.0f, 0.0f));
            }

            // Drag grows with the square of the speed: a speed of 2 gives a coefficient of 4.
            PhysicsBody.LinearDragCoefficient = PhysicsBody.LinearVelocity.LengthSquared();
            
            bool capturing = false;
            foreach(Player player in (Scene as Maps.Map).Players)
            {
                Vector2 direction = player.Base.GlobalPosition - GlobalPosition;
                // This is the squared distance, so 0.5 means a real distance of about 0.71 and
                // 0.04 means 0.2.
                float distance = direction.LengthSquared();

                if (distance < 0.5f)
                {
                    // Collision is switched off on the first shrinking frame only, while the scale
                    // is still exactly one.
                    if (Scale == Vector2.One)
                    {
                        GetPhysicsGeom(0).CollisionEnabled = false;
                    }
                    // At squared distance 0.49 the scale is 0.99; at 0.04 it is 0.54.
                    float scale = 0.5f + distance;
                    Scale = Vector2.One * scale;
                    capturing = true;
                }
                if (distance < 0.04f)
                {
                    foreach (Ship ship in m_attachedShips)
                        ship.DeactivateTractorBeam(false);
                    m_attachedShips.Clear();

                    Parent.RemoveChild(this);
                    
                    player.Base.AsteroidCaptured();
                    // A capture scores 25 for id 0, 20 for id 1, 15 for id 2 and 10 for id 3.
                    player.Score += 10 + (3-m_sizeId)*5;

                    m_captureSound.Cue.Play();

                    // Returns before base.Update because the asteroid has left the scene.
                    return;
                }
            }

            if (!capturing)
            {
                // A scale other than one means the asteroid was shrinking, so leaving the zone
                // restores its collision.
                if (Scale != Vector2.One)
                {
                    GetPhysicsGeom(0).CollisionEnabled = true;
                    m_capturingCue = null;
                }
                Scale = Vector2.One;
            }

            base.Update(deltaTime);
        }
        
        private bool OnCollision(Geom geom1, Geom geom2, ContactList contactList)
        {
            // The projectile calls TakeDamage itself with its explosion force, so its contacts are
            // only let through here.
            if (geom2.Tag is Projectile)
                return true;

            float seconds = Convert.ToSingle(Manager.Scene.GameTime.TotalGameTime.TotalSeconds);
            if (seconds - m_soundPlayedTime > 1.0f)
            {
                m_soundPlayedTime = seconds;

                SoundEmitter soundEmitter = new SoundEmitter("Main", "AsteroidCollision", false);
                soundEmitter.RemoveWhenDone = true;
                soundEmitter.Position = GlobalPosition;
                // The squared relative speed drives both the sound variable and the damage. A
                // relative speed of 20 deals 400, so a size 0 asteroid with 1000 hit points breaks
                // on the third such hit.
                float sumVelocity = (geom1.Body.LinearVelocity - geom2.Body.LinearVelocity).LengthSquared();
                soundEmitter.Cue.SetVariable("AsteroidImpactVelocity", sumVelocity);
                soundEmitter.Cue.Play();
                Scene.Root.AddChild(soundEmitter);

                TakeDamage(sumVelocity * 1.0f);
            }

            return true;
        }
    }
}
