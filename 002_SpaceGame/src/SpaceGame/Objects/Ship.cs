/*
 * Runs one player's ship: physics body, collision handling, weapons, tractor beam, boost and
 * respawn, with the matching particle effects and sounds. Input arrives through Command and
 * CommandRelease, which only set or clear flags in m_activeCommands and start or stop visual
 * effects; Update reads those flags every frame and applies the forces, firing and boost. The
 * shield geom takes damage first; once its health reaches zero the shield geom stops colliding, so
 * the next hit reaches the ship polygon and OnShipCollision destroys the ship. Destruction hides
 * the ship, disables the owner's input and stores the destruction time in m_respawnTimer, after
 * which Update's respawn branch pulls the ship home and restores it. AddedToScene creates
 * PhysicsBody and both geoms, so it must run before Update, Fire or the collision handlers touch
 * them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using SelsaNia.Objects;
using SelsaNia.Objects.Particles;
using SelsaNia.Objects.Sound;
using SelsaNia.Scenes;
using SelsaNia;
using SelsaNia.States;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;
using FarseerGames.FarseerPhysics.Controllers;
using FarseerGames.FarseerPhysics.Mathematics;
using SpaceGame.Players;
namespace SpaceGame.Objects
{
    /// <summary>
    /// A sprite whose frame follows its rotation, with child particle systems, sounds, a radar and
    /// a sound listener attached in the constructor.
    /// </summary>
    public class Ship : SpriteObject
    {
        /// <summary>
        /// One flag per ShipCommand value, indexed by the enum's integer value; the length is
        /// ShipCommand.Count, so every command below Count has a slot. Set by Command, cleared by
        /// CommandRelease and by OnShipCollision, and read each frame by Update.
        /// </summary>
        private bool[] m_activeCommands = new bool[Convert.ToInt16(ShipCommand.Count)];
        private ParticleSystem m_exhaustParticleSystem = null;
        private ParticleSystem m_leftThrusterParticleSystem = null;
        private ParticleSystem m_leftBackThrusterParticleSystem = null;
        private ParticleSystem m_rightThrusterParticleSystem = null;
        private ParticleSystem m_rightBackThrusterParticleSystem = null;
        private ParticleSystem m_tractorParticleSystem = null;
        private ParticleSystem m_laserParticleSystem = null;
        private ParticleSystem m_boostReadyParticleSystem = null;
        /// <summary>
        /// Seconds since the last shot; Update adds deltaTime every active frame and Fire only
        /// shoots once it reaches 0.4, so holding fire gives at most one shot per 0.4 seconds.
        /// </summary>
        private float m_fireTimer = 0.0f;
        /// <summary>
        /// Non-null while the tractor beam holds an asteroid; Update uses it both to ramp the
        /// tractor sound up and to aim the beam particles.
        /// </summary>
        private LinearSpring m_tractorBeamSpring = null;
        private Asteroid m_tractorAsteroid = null;
		/// <summary>
		/// Thrust multiplier applied to the forward force and to the exhaust alpha; it starts at 0
		/// and CommandRelease(Forward) resets it to 0, so forward gives no force until ForwardScale
		/// is set.
		/// </summary>
		private float m_forwardScale = 0.0f;
        private float m_turnScale = 1.0f;
		private SpriteObject m_locatorObject = null;
        private SoundEmitter m_thrusterSound;
        /// <summary>
        /// Current engine sound level; Update moves it toward m_forwardScale at 2 units per second.
        /// </summary>
        private float m_thrusterIntensity = 0.0f;
        private SoundEmitter m_fireSound;
        private SoundEmitter m_tractorSound;
        private float m_tractorIntensity = 0.0f;
        private Geom m_shieldGeom;
        private Geom m_shipGeom;
        /// <summary>
        /// Shield health on a 0 to 100 scale; physical hits subtract the squared relative speed and
        /// laser hits subtract 10, and at 0 or below the shield geom stops colliding.
        /// </summary>
        private float m_shieldHealth = 100.0f;
        /// <summary>
        /// Game time in seconds when the last shield effect was shown; OnShieldCollision only
        /// reacts when the current time is later than this.
        /// </summary>
        private float m_shieldShowTime = 0.0f;
        private Player m_ownerPlayer;
        private Vector2 m_moveTo = Vector2.Zero;
        /// <summary>
        /// Zero while the ship is active; otherwise the total game time in seconds at which the
        /// ship was destroyed, which switches Update into its respawn branch.
        /// </summary>
        private float m_respawnTimer = 0.0f;
        private float m_respawnTime = 12.0f;
        private Radar m_radar = null;
        private Vector2 m_laserStart = Vector2.Zero;
        private Vector2 m_laserEnd = Vector2.Zero;
        /// <summary>
        /// Remaining seconds of the laser line drawn by Draw; Fire sets it to 0.08 and Draw uses it
        /// divided by 0.08 as alpha, so the line fades from 1 to 0.
        /// </summary>
        private float m_laserShowTime = 0.0f;
        /// <summary>
        /// Boost countdown in seconds; 0 means boost is available. A boost sets it to 10, the first
        /// 1.5 seconds (timer above 8.5) push the ship, and the rest is cooldown.
        /// </summary>
        private float m_boostTimer = 0.0f;
        private ParticleSystem m_boostParticleSystem = null;
        /// <summary>
        /// Held only while the boost sound plays; stopped and cleared once the timer falls to 8 or
        /// below, or when the ship is destroyed.
        /// </summary>
        private Cue m_boostCue = null;

        public float ForwardScale
        {
            get { return m_forwardScale; }
            set { m_forwardScale = value; }
        }
        public float TurnScale
        {
            get { return m_turnScale; }
            set { m_turnScale = value; }
        }
        public Player OwnerPlayer
        {
            get { return m_ownerPlayer; } 
        }
        public Radar Radar
        {
            get { return m_radar; }
            set { m_radar = value; }
        }
        public float ShieldHealth
        {
            get { return m_shieldHealth; }
            set { m_shieldHealth = value; }
        }
        public float RespawnTime
        {
            get { return m_respawnTime; }
            set { m_respawnTime = value; }
        }
        public float RespawnTimer
        {
            get { return m_respawnTimer; }
            set { m_respawnTimer = value; }
        }

        /// <summary>
        /// Builds all child effects, sounds, radar and listener; owner must be non-null because its
        /// Color is read here. The locator uses the color argument, while the tractor beam and
        /// laser use the owner's color.
        /// </summary>
        public Ship(Player owner, Color color)
        {
            m_ownerPlayer = owner;
            
            Depth = 0.5001f;
            Size = new Vector2(0.4f, 0.4f);
			Sprite = Manager.Sprite.GetSpriteCopy("Ship");
            Sprite.ChangeAnimation("Rotation", false);

            ConnectFrameNumberWithRotation = true;
         
            // Exhaust
            m_exhaustParticleSystem = Manager.Particle.GetParticleSystemCopy("Exhaust");
            // Offsets are in ship-local units on a 0.4 by 0.4 ship; positive y is the rear, where
            // the exhaust sits, and negative y is the nose, where the laser sits and toward which
            // thrust pushes.
            m_exhaustParticleSystem.Position = new Vector2(0.0f, 0.13f);
            AddChild(m_exhaustParticleSystem);

            m_boostParticleSystem = Manager.Particle.GetParticleSystemCopy("Boost");
            m_boostParticleSystem.Position = new Vector2(0.0f, 0.13f);
            AddChild(m_boostParticleSystem);

            // Left thruster
            m_leftThrusterParticleSystem = Manager.Particle.GetParticleSystemCopy("Thruster");
            m_leftThrusterParticleSystem.Position = new Vector2(-0.025f, -0.15f);
            // Rotated by pi so the left thrusters emit opposite to the right ones.
            m_leftThrusterParticleSystem.Rotation = (float)Math.PI;
            AddChild(m_leftThrusterParticleSystem);

            // Right thruster
            m_rightThrusterParticleSystem = Manager.Particle.GetParticleSystemCopy("Thruster");
            m_rightThrusterParticleSystem.Position = new Vector2(0.025f, -0.15f);
            AddChild(m_rightThrusterParticleSystem);

            // Left thruster
            m_leftBackThrusterParticleSystem = Manager.Particle.GetParticleSystemCopy("Thruster");
            m_leftBackThrusterParticleSystem.Position = new Vector2(-0.15f, 0.1f);
            m_leftBackThrusterParticleSystem.Rotation = (float)Math.PI;
            AddChild(m_leftBackThrusterParticleSystem);

            // Right thruster
            m_rightBackThrusterParticleSystem = Manager.Particle.GetParticleSystemCopy("Thruster");
            m_rightBackThrusterParticleSystem.Position = new Vector2(0.15f, 0.1f);
            AddChild(m_rightBackThrusterParticleSystem);

            // Tractor
            m_tractorParticleSystem = Manager.Particle.GetParticleSystemCopy("TractorBeam");
            // Both start colors use the owner's color, so the beam shows in a single player color.
            m_tractorParticleSystem.ParticleEmitters[0].StartColor1 = m_ownerPlayer.Color;
            m_tractorParticleSystem.ParticleEmitters[0].StartColor2 = m_ownerPlayer.Color;
            AddChild(m_tractorParticleSystem);

            // Boost Ready
            m_boostReadyParticleSystem = Manager.Particle.GetParticleSystemCopy("BoostReady");
            AddChild(m_boostReadyParticleSystem);

            // Laser.
            m_laserParticleSystem = Manager.Particle.GetParticleSystemCopy("Laser");
            m_laserParticleSystem.Position = new Vector2(0.0f, -0.13f);
            m_laserParticleSystem.ParticleEmitters[0].StartColor1 = m_ownerPlayer.Color;
            // Laser particles blend from the owner's color to white.
            m_laserParticleSystem.ParticleEmitters[0].StartColor2 = Color.White;
            AddChild(m_laserParticleSystem);

            // Ship locater color.
            m_locatorObject = new SpriteObject();
            m_locatorObject.Size = new Vector2(0.4f, 0.4f);
            m_locatorObject.Sprite = Manager.Sprite.GetSpriteCopy("ShipColor");
            m_locatorObject.Sprite.ChangeAnimation("BASE", true);
            m_locatorObject.Color = color;
            // One millionth below the ship's depth so the two sprites never share a depth value.
            m_locatorObject.Depth = Depth - 0.000001f;
            AddChild(m_locatorObject);

            // Thruster sound.
            m_thrusterSound = new SoundEmitter("Main", "ShipEngine", false);
            // Set intensity.
            m_thrusterSound.Cue.SetVariable("ThrusterIntensity", this.m_thrusterIntensity);
            // Play cue.
            m_thrusterSound.Cue.Play();
            AddChild(m_thrusterSound);

            // Fire sound.
            m_fireSound = new SoundEmitter("Main", "ShipFireWeapon", true);
            AddChild(m_fireSound);

            // Tractor sound.
            m_tractorSound = new SoundEmitter("Main", "TractorBeam", false);
            m_tractorSound.Cue.SetVariable("TractorIntensity", this.m_tractorIntensity);
            m_tractorSound.Cue.Play();
            // Started and paused at once so ActivateTractorBeam and Update later only need Resume.
            m_tractorSound.Cue.Pause();
            AddChild(m_tractorSound);

            // Setup radar.
            m_radar = new Radar(m_ownerPlayer);
            AddChild(m_radar);

            // Setup sound listener.
            SoundListener listener = new SoundListener();
            AddChild(listener);
            // Registered with the sound manager so this ship acts as a point that sounds are heard
            // from.
            Manager.Sound.ActiveListeners.Add(listener);
		}

        /// <summary>
        /// Creates the physics body and both geoms from the sprite outline once the ship is in a
        /// scene; everything that touches PhysicsBody or the geoms depends on this having run.
        /// </summary>
        protected override void AddedToScene()
        {
            Vertices shipVertices = PhysicsScene.GetVerticesFromSprite(Sprite.CurrentAnimation.SpriteSheet);
            // Same 0.4 scale as Size, so the collision outline matches the drawn ship.
            Vector2 scale = new Vector2(0.4f);
            shipVertices.Scale(ref scale);

            // Polygon body of mass 100; Tag points back to this ship, which OnShieldCollision uses
            // to recognise laser hits.
            PhysicsBody = PhysicsScene.BodyFactory.CreatePolygonBody(shipVertices, 100.0f);
            PhysicsBody.Tag = this;

            m_shipGeom = PhysicsScene.GeomFactory.CreatePolygonGeom(PhysicsBody, shipVertices, 0.01f);
            m_shipGeom.OnCollision += OnShipCollision;
            m_shipGeom.CollisionEnabled = true;
            m_shipGeom.Tag = "0";

            // Circle of radius 0.4 with 10 edges around the ship polygon, so contacts reach the
            // shield before the hull while the shield is enabled.
            m_shieldGeom = PhysicsScene.GeomFactory.CreateCircleGeom(PhysicsBody, 0.4f, 10);
            m_shieldGeom.OnCollision += OnShieldCollision;
            m_shieldGeom.Tag = "1";

            AddPhysicsGeom(m_shieldGeom);
            AddPhysicsGeom(m_shipGeom);

            // No linear drag, so the ship keeps drifting after thrust stops; rotational drag damps
            // the spin that turn impulses add.
            PhysicsBody.LinearDragCoefficient = 0.0f;
            PhysicsBody.RotationalDragCoefficient = 1.2f;
            PhysicsBody.IgnoreGravity = true;

            base.AddedToScene();
		}
		
        /// <summary>
        /// Marks the command as held and starts its visual effect; the physics for movement, firing
        /// and boost is applied later in Update. The tractor beam is different: it attaches once,
        /// here, on the press.
        /// </summary>
        public void Command(ShipCommand command)
        {
            m_activeCommands[(int)command] = true;

            switch (command)
            {
            case ShipCommand.Forward:
                m_exhaustParticleSystem.Start();
                break;
            case ShipCommand.TurnLeft:
                m_rightThrusterParticleSystem.Start();
                m_leftBackThrusterParticleSystem.Start();
                break;
            case ShipCommand.TurnRight:
                m_leftThrusterParticleSystem.Start();
                m_rightBackThrusterParticleSystem.Start();
                break;
            case ShipCommand.TractorBeam:
                ActivateTractorBeam();
                break;
            case ShipCommand.Fire:
                break;
            default:
                break;
            }
		}
        /// <summary>
        /// Clears the held flag and stops the effect; releasing Forward also zeroes ForwardScale so
        /// the engine sound fades. Releasing the tractor beam passes true so the asteroid's
        /// AttachedShips list drops this ship.
        /// </summary>
        public void CommandRelease(ShipCommand command)
        {
            m_activeCommands[(int)command] = false;

            switch (command)
            {
            case ShipCommand.Forward:
                m_exhaustParticleSystem.Stop();
                m_forwardScale = 0.0f;
                break;
            case ShipCommand.TurnLeft:
                m_rightThrusterParticleSystem.Stop();
                m_leftBackThrusterParticleSystem.Stop();
                break;
            case ShipCommand.TurnRight:
                m_leftThrusterParticleSystem.Stop();
                m_rightBackThrusterParticleSystem.Stop();
                break;
            case ShipCommand.TractorBeam:
                DeactivateTractorBeam(true);
                break;
            case ShipCommand.Fire:
                break;
            default:
                break;
            }
		}
		
		/// <summary>
		/// Order each frame: sound ramps, laser and boost timers, then either the respawn branch
		/// (which returns early) or the control handling, boost and tractor aiming.
		/// </summary>
		public override void Update(float deltaTime)
		{
            // Update ship sound.
            if (m_thrusterIntensity < m_forwardScale)
            {
                // Moves 2 units per second toward the thrust level; at 60 frames per second that
                // is about 0.033 per frame, from 0 to 1 in half a second. With no equal branch it
                // steps up and down around the target.
                m_thrusterIntensity += 2.0f * deltaTime;
            }
            else
            {
                m_thrusterIntensity -= 2.0f * deltaTime;
            }
            
            m_thrusterSound.Cue.SetVariable("ThrusterIntensity", m_thrusterIntensity);

            // While a spring exists the intensity rises toward 1 and a paused cue is resumed;
            // otherwise it falls, and once it drops below 0 the cue is paused and the value
            // clamped to 0.
            if (m_tractorIntensity < 1.0f && m_tractorBeamSpring != null)
            {
                m_tractorIntensity += 2.0f * deltaTime;
                if (m_tractorSound.Cue.IsPaused)
                {
                    m_tractorSound.Cue.Resume();
                }
            }
            else if (m_tractorIntensity > 0.0f)
            {
                m_tractorIntensity -= 2.0f * deltaTime;
                if (m_tractorIntensity < 0.0f)
                {
                    m_tractorSound.Cue.Pause();
                    m_tractorIntensity = 0.0f;
                }
            }
            m_tractorSound.Cue.SetVariable("TractorIntensity", m_tractorIntensity);

            // Update the laser drawing.
            if (m_laserShowTime > 0.0f)
            {
                // May go slightly negative; Draw only tests for a positive value.
                m_laserShowTime -= deltaTime;
            }

            // Update boost timer.
            if (m_boostTimer > 0.0f)
            {
                m_boostTimer -= deltaTime;
                if (m_boostTimer < 0.0f)
                {
                    m_boostTimer = 0.0f;
                }
            }

            // If ship needs to be respawned.
            if (m_respawnTimer != 0.0f)
            {
                // Move towards player.
                PhysicsBody.ApplyForce((m_ownerPlayer.Base.GlobalPosition - GlobalPosition) * 200.0f);

                // Regain shields.
                m_shieldHealth += (100.0f / m_respawnTime) * deltaTime;

                // Slow down the rockets.
                PhysicsBody.LinearDragCoefficient = 50.0f;

                // If enough time has passed.
                if (Convert.ToSingle(Manager.Scene.GameTime.TotalGameTime.TotalSeconds) - m_respawnTimer > m_respawnTime)
                {
                    // Move back into active mode.
                    m_shieldHealth = 100.0f;
                    // Clearing accumulated force, impulse, torque and velocity keeps leftover
                    // motion from carrying the ship away after it is placed at the base.
                    PhysicsBody.ClearForce();
                    PhysicsBody.ClearImpulse();
                    PhysicsBody.ClearTorque();
                    PhysicsBody.LinearVelocity = Vector2.Zero;
                    PhysicsBody.LinearDragCoefficient = 0.0f;
					Visible = true;
                    m_shieldGeom.CollisionEnabled = true;
                    m_shipGeom.CollisionEnabled = true;
					// Placed exactly on the base, then every part disabled by OnShipCollision is
					// switched back on, including the owner's input.
					Position = OwnerPlayer.Base.GlobalPosition;
                    m_respawnTimer = 0.0f;
                    m_locatorObject.Visible = true;
                    m_radar.Enabled = true;
                    m_ownerPlayer.StateMachine.Enabled = true;
                }

                // Update.
                base.Update(deltaTime);

                // Returning here skips all control handling below, so held commands have no effect
                // while respawning.
                return;
            }

            // Fix bug where ship can have an undefined rotation and angular velocity.
            if (float.IsInfinity(PhysicsBody.Rotation) || float.IsNaN(PhysicsBody.Rotation))
            {
                // Resets both to zero so later angle calculations and rendering get finite values.
                PhysicsBody.Rotation = 0.0f;
                PhysicsBody.AngularVelocity = 0.0f;
            }

            // Move back if the ship goes too far away.
            if (GlobalPosition.LengthSquared() > 10000000.0f)
            {
                // Squared length avoids a square root; 10,000,000 corresponds to about 3162 units
                // from the origin. Past that the ship is treated as destroyed, which starts a
                // respawn at the base.
                OnShipCollision(this.GetPhysicsGeom(0), null, new ContactList(1));
            }

            // Update rotation.
            if (m_activeCommands[Convert.ToInt16(ShipCommand.TurnLeft)])
            {
                // Left is a negative and right a positive angular impulse, each 0.25 times
                // TurnScale per frame; holding both cancels out.
                PhysicsBody.ApplyAngularImpulse(-0.25f * m_turnScale);
            }
            if (m_activeCommands[Convert.ToInt16(ShipCommand.TurnRight)])
            {
                PhysicsBody.ApplyAngularImpulse(0.25f * m_turnScale);
            }
            
            // Update forward movement.
			if (m_activeCommands[Convert.ToInt16(ShipCommand.Forward)])
			{
                // Exhaust opacity follows the thrust level.
                m_exhaustParticleSystem.ParticleEmitters[0].StartAlpha = m_forwardScale;

				// Force of 120 times ForwardScale along the negative Up axis, the nose direction,
				// applied at local point (0, 0.2) toward the rear.
				PhysicsBody.ApplyForceAtLocalPoint(new Vector2(GlobalMatrix.Up.X, GlobalMatrix.Up.Y) * -120.0f * m_forwardScale, new Vector2(0.0f, 0.2f));
            }

            // Update fire timer.
            m_fireTimer += deltaTime;
            if (m_activeCommands[Convert.ToInt16(ShipCommand.Fire)])
            {
                Fire();
            }
            if (m_activeCommands[Convert.ToInt16(ShipCommand.ShowNear)])
            {
                Radar.ShowNearObjects();
            }
            // A boost can only start once the countdown has reached exactly 0.
            if (m_activeCommands[Convert.ToInt16(ShipCommand.Boost)] && m_boostTimer == 0.0f)
            {
                m_boostParticleSystem.Start();

                m_boostTimer = 10.0f;

                m_boostCue = Manager.Sound.GetCue("Main", "Boost");
                m_boostCue.Play();
            }
            // With the timer counting down from 10, values above 8.5 cover the first 1.5 seconds,
            // pushing with 300, two and a half times full forward thrust.
            if (m_boostTimer > 8.5f)
            {
                PhysicsBody.ApplyForceAtLocalPoint(
                    new Vector2(
                        GlobalMatrix.Up.X,
                        GlobalMatrix.Up.Y) * 
                            -300.0f,
                        new Vector2(0.0f, 0.2f));

                // The timer is exactly 10 only in the frame the boost starts, since it is
                // decremented earlier in Update; afterwards BoostDuration is (10 - timer) / 2, for
                // example 0.75 at 8.5 and 1.0 at 8.0.
                if (m_boostTimer == 10.0f)
                {
                    m_boostCue.SetVariable("BoostDuration", 0.0f);
                }
                else
                {
                    m_boostCue.SetVariable(
                        "BoostDuration",
                        (10.0f - m_boostTimer) / 2.0f);
                }
            }
            else if (m_boostTimer > 8.0f)
            {
                m_boostCue.SetVariable(
                    "BoostDuration",
                    (10.0f - m_boostTimer) / 2.0f);
            }
            else if (m_boostCue != null)
            {
                // Reached once the timer falls to 8 or below; the null check makes the stop happen
                // only once.
                m_boostCue.Stop(AudioStopOptions.AsAuthored);
                m_boostCue = null;
            }

            // Point tractor beam particles at the attached asteroid.
            if (m_tractorBeamSpring != null)
            {
                // Body1 is this ship and Body2 the asteroid, as created in ActivateTractorBeam, so
                // this points from ship to asteroid.
                Vector2 localPosition = m_tractorBeamSpring.Body2.Position - m_tractorBeamSpring.Body1.Position;
                // Atan2 with x first gives the angle from the y axis; the result is negated and
                // offset by pi plus 2 pi. GlobalRotation is subtracted because the particle system
                // is a child that already turns with the ship.
                float angle = (((float)(Math.PI)) + Convert.ToSingle((2.0f * Math.PI) +
                    Math.Atan2(localPosition.X, localPosition.Y))) * -1.0f;
                m_tractorParticleSystem.Rotation = angle - this.GlobalRotation;
            }

            base.Update(deltaTime);
        }

        /// <summary>
        /// Draws the laser from the ship's current position, not from m_laserStart, to m_laserEnd,
        /// 0.05 wide, in the owner's color with fading alpha.
        /// </summary>
        public override void Draw()
        {
            if (m_laserShowTime > 0.0f)
            {
                Manager.Graphic.DrawLine(GlobalPosition, m_laserEnd, 0.05f,
                    new Color(m_ownerPlayer.Color, m_laserShowTime / 0.08f), true);
            }

            base.Draw();
        }

        /// <summary>
        /// At most every 0.4 seconds, casts a 3-unit ray along the nose, picks the closest enabled
        /// geom that is not this ship's own, ends the laser at that geom's nearest hit point and
        /// applies damage. Candidate geoms are compared by the distance to their Position, not to
        /// their hit points.
        /// </summary>
        private void Fire()
        {
            if (m_fireTimer >= 0.4f)
            {
                m_fireTimer = 0.0f;
                
                // Play sound.
                m_fireSound.Cue.Play();

                // Show particle.
                m_laserParticleSystem.Start();

                // Laser end coordinate.
                m_laserStart = GlobalPosition;
                m_laserEnd = GlobalPosition - new Vector2(GlobalMatrix.Up.X, GlobalMatrix.Up.Y) * 3.0f;

                List<GeomPointPair> geomIntersections = RayHelper.LineSegmentAllGeomsIntersect(
                    ref m_laserStart,
                    ref m_laserEnd,
                    ((PhysicsScene)Scene).PhysicsSimulator,
                    false);

                GeomPointPair geomPoint = new GeomPointPair();
                geomPoint.Geom = null;
                // The Geom == null test accepts the first candidate whatever its distance, so this
                // starting value does not limit range.
                float geomDistance = 1000.0f;

                if (geomIntersections.Count != 0)
                {
                    // Find nearest geom.
                    for (int i = 0; i < geomIntersections.Count; i++)
                    {
                        // Skips this ship's own two geoms and any geom with collisions disabled,
                        // such as the hull of a destroyed ship or a depleted shield.
                        if (geomIntersections[i].Geom != m_shipGeom && geomIntersections[i].Geom != m_shieldGeom && geomIntersections[i].Geom.CollisionEnabled)
                        {
                            float distance = (geomIntersections[i].Geom.Position - GlobalPosition).LengthSquared();
                            
                            if (geomPoint.Geom == null || distance < geomDistance)
                            {
                                geomPoint = geomIntersections[i];
                                geomDistance = distance;
                            }
                        }
                    }

                    // If there is an actual intersection.
                    if (geomPoint.Geom != null)
                    {
                        // Find nearest intersection point.
                        float pointDistance = 1000000.0f;

                        // Picks the hit point closest to the ray start; if the list is empty the
                        // laser keeps its full 3-unit length.
                        for (int i = 0; i < geomPoint.Points.Count; i++)
                        {
                            Vector2 distanceVector = geomPoint.Points[i] - m_laserStart;
                            float distance = distanceVector.LengthSquared();

                            if (distance < pointDistance)
                            {
                                pointDistance = distance;
                                m_laserEnd = geomPoint.Points[i];
                            }
                        }
                        
                        // Get the object that owns the point.
                        TransformObject targetObject = ((PhysicsScene)Scene).GetObjectFromPhysicsBody(Scene.Root, geomPoint.Geom.Body);

                        // Determine what to do.
                        if (targetObject != null)
                        {
                            // Only a destroyed asteroid skips the push below; ship hits and
                            // surviving asteroids both get it.
                            bool destroyed = false;
                            // Asteroid.
                            if (targetObject is Asteroid)
                            {
                                // Destroy it.
                                destroyed = ((Asteroid)targetObject).TakeDamage(100.0f);
                            }
                            // Ship (possibly me).
                            else if (targetObject is Ship)
                            {
                                // Respawning ships are ignored; a ship with no shield left is
                                // destroyed; otherwise its shield is hit. The null contact list
                                // and this ship's geom make OnShieldCollision take its fixed
                                // 10-damage branch, so a full shield survives nine hits and is
                                // depleted on the tenth.
                                if (((Ship)targetObject).RespawnTimer != 0.0f)
                                {
                                    // Already respawning.
                                }
                                else if (((Ship)targetObject).m_shieldHealth <= 0.0f)
                                {
                                    ((Ship)targetObject).OnShipCollision(geomPoint.Geom, m_shipGeom, null);
                                }
                                else
                                {
                                    ((Ship)targetObject).OnShieldCollision(geomPoint.Geom, m_shipGeom, null);
                                }
                            }

                            // Pushes nearby bodies from the hit point.
                            if (!destroyed)
                            {
                                // Apply explosion force.
                                ((PhysicsScene)Scene).ApplyExplosion(m_laserEnd, 0.5f, 10.0f);
                            }

                            // Show explosion.
                            ParticleSystem system = Manager.Particle.GetParticleSystemCopy("Explosion");
                            system.Position = m_laserEnd;
                            // The explosion is added to the scene root so it stays in place and
                            // does not move with the ship.
                            Scene.Root.AddChild(system);
                            system.Start();
                        }
                    }
                }

                // Stock.
                m_laserShowTime = 0.08f;
            }
        }
        /// <summary>
        /// Finds the nearest asteroid with a physics body within 1.5 units and anchors a spring
        /// from the ship's local point (0, 0.06) to where a ship-to-asteroid ray enters that
        /// asteroid's first geom. If no asteroid is found or the ray misses, nothing attaches,
        /// though the TractorBeam flag stays set.
        /// </summary>
        private void ActivateTractorBeam()
        {
            List<TransformObject> closeObjects = new List<TransformObject>();
            Scene.GetObjectsInRange(ref closeObjects, Scene.Root, GlobalPosition, 1.5f);

            TransformObject targetObject = null;
            float nearestDistance = float.PositiveInfinity;
            
            foreach (TransformObject obj in closeObjects)
            {
                if (obj is Asteroid && obj.PhysicsBody != null)
                {
                    // Choose nearest.
                    float distance = (obj.GlobalPosition - GlobalPosition).LengthSquared();

                    if (targetObject == null || distance < nearestDistance)
                    {
                        targetObject = obj;
                        nearestDistance = distance;
                    }
                }
            }

            if (targetObject != null)
            {
                // Check if the asteroid is actually an asteroid.
                if (targetObject.GetType() == typeof(Asteroid))
                {
                    // Find the target point on the asteroid.
                    Vector2 start = GlobalPosition;
                    Vector2 end = targetObject.GlobalPosition;

                    List<Vector2> collisions = new List<Vector2>();
                    RayHelper.LineSegmentGeomIntersect(
                        ref start,
                        ref end,
                        targetObject.GetPhysicsGeom(0),
                        false,
                        ref collisions);

                    // If there was a collision.
                    if (collisions.Count != 0)
                    {
                        // Uses the first reported intersection, converted to the asteroid's local
                        // coordinates so the anchor moves and turns with the asteroid.
                        Vector2 localPosition = collisions[0];
                        Vector2 result = Vector2.Zero;
                        targetObject.GetPhysicsGeom(0).TransformToLocalCoordinates(ref localPosition, ref result);

                        // Attach to asteroid.
                        m_tractorBeamSpring = PhysicsScene.SpringFactory.CreateLinearSpring(
                            this.PhysicsBody,
                            new Vector2(0.0f, 0.06f),
                            targetObject.PhysicsBody,
                            result,
                            50.0f,
                            300.0f);

                        // Spring constant 50, damping 300, pulling toward a rest length of 0.1.
                        m_tractorBeamSpring.RestLength = 0.1f;

                        // Add spring.
                        ((PhysicsScene)Scene).PhysicsSimulator.Add(m_tractorBeamSpring);

                        // Same aim calculation as in Update, so the beam points the right way from
                        // the first frame.
                        Vector2 localPosition2 = m_tractorBeamSpring.Body2.Position - m_tractorBeamSpring.Body1.Position;
                        float angle = (((float)(Math.PI)) + Convert.ToSingle((2.0f * Math.PI) +
                            Math.Atan2(localPosition2.X, localPosition2.Y))) * -1.0f;
                        m_tractorParticleSystem.Rotation = angle - this.GlobalRotation;

                        // Show tractor beam particle system.
                        m_tractorParticleSystem.Start();

                        // Start sound.
                        m_tractorSound.Cue.Resume();

                        // Save asteroid.
                        m_tractorAsteroid = (Asteroid)targetObject;
                        // Deactivating with removeAttachment true removes this entry again.
                        m_tractorAsteroid.AttachedShips.Add(this);
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing when no spring is attached. The spring is removed from the simulator before
        /// it is disposed, and the asteroid reference is cleared whether or not the list entry is
        /// removed.
        /// </summary>
        public void DeactivateTractorBeam(bool removeAttachment)
        {
            if (m_tractorBeamSpring != null)
            {
                // Remove spring.
                ((PhysicsScene)Scene).PhysicsSimulator.Remove(m_tractorBeamSpring);
                m_tractorBeamSpring.Dispose();
                m_tractorBeamSpring = null;

                // Hide particle system.
                m_tractorParticleSystem.Stop();

                // Pause sound.
                m_tractorSound.Cue.Pause();

                // Remove asteroid from ships.
                if (removeAttachment)
                {
                    m_tractorAsteroid.AttachedShips.Remove(this);
                }
                m_tractorAsteroid = null;
            }
        }

        /// <summary>
        /// Returning false while the hull is disabled lets a respawning ship pass through other
        /// bodies; returning true otherwise keeps the normal physical response.
        /// </summary>
        bool OnShieldCollision(Geom geom1, Geom geom2, ContactList contactList)
        {
            if (!m_shipGeom.CollisionEnabled)
            {
                return false;
            }

            float gameTimer = Convert.ToSingle(Manager.Scene.GameTime.TotalGameTime.TotalSeconds);

            // Ensure the shield effect is not showing.
            if ((gameTimer - m_shieldShowTime) > 0.0f)
            {
                // Contacts reported at the same game time as the last one are ignored, so several
                // contacts in one step show one effect and deal damage once.
                m_shieldShowTime = gameTimer;

                // Show the shield sprite.
                float velocity = 0.0f;
                float opacity = 0.0f;
                
                // A null contact list with a ship as geom2 is how Fire reports a laser hit: fixed
                // damage 10 at full opacity. Physical contacts deal the squared relative speed;
                // for example, relative speed 2 gives 4 damage and opacity 0.4.
                if (geom2.Body.Tag is Ship && contactList == null)
                {
                    velocity = 10.0f;
                    opacity = 1.0f;
                }
                else
                {
                    velocity = (geom1.Body.LinearVelocity - geom2.Body.LinearVelocity).LengthSquared();
                    opacity = MathHelper.Clamp(velocity / 10.0f, 0.1f, 1.0f);
                }
                
                // Points the shield effect toward the other body, using the same x-first atan2
                // form as the tractor aim.
                float rotation = (float)(Math.PI) + Convert.ToSingle((2.0f * Math.PI) - 
                    Math.Atan2(geom2.Body.Position.X - geom1.Body.Position.X, geom2.Body.Position.Y - geom1.Body.Position.Y));

                AddChild(new Shield(opacity, rotation));

                // Damage values.
                m_shieldHealth -= velocity;

                if (m_shieldHealth <= 0.0f)
                {
                    // With the shield geom disabled, the next contact reaches the hull and
                    // triggers OnShipCollision.
                    m_shieldGeom.CollisionEnabled = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Destroys the ship and starts the respawn that Update finishes. The Visible check makes
        /// repeat calls do nothing until the ship is restored.
        /// </summary>
        bool OnShipCollision(Geom geom1, Geom geom2, ContactList contactList)
        {
            if (!Visible)
            {
                return false;
            }

            // Hide ship.
            Visible = false;
            m_shipGeom.CollisionEnabled = false;
            // Zeroed so the respawn regain starts from empty.
            m_shieldHealth = 0.0f;

            // Move towards player.
            m_moveTo = m_ownerPlayer.Base.GlobalPosition;
            // Update's respawn branch replaces this with 50 on the next frame.
            PhysicsBody.LinearDragCoefficient = 200.0f;

            // Set time for it to respawn.
            m_respawnTimer = Convert.ToSingle(Manager.Scene.GameTime.TotalGameTime.TotalSeconds);

            // Hide the locator.
            m_locatorObject.Visible = false;

            // Flash the player.
            m_ownerPlayer.Base.StartRespawn();

            // Clear the ship's input queue.
            if (m_activeCommands[Convert.ToInt16(ShipCommand.Forward)])
            {
                // Releasing through CommandRelease also stops the matching particle systems and
                // detaches the tractor beam; the loop below then clears every flag, including
                // Fire, Boost and ShowNear.
                CommandRelease(ShipCommand.Forward);
            }
            if (m_activeCommands[Convert.ToInt16(ShipCommand.TurnLeft)])
            {
                CommandRelease(ShipCommand.TurnLeft);
            }
            if (m_activeCommands[Convert.ToInt16(ShipCommand.TurnRight)])
            {
                CommandRelease(ShipCommand.TurnRight);
            }
            if (m_activeCommands[Convert.ToInt16(ShipCommand.TractorBeam)])
            {
                CommandRelease(ShipCommand.TractorBeam);
            }
            for (int i = 0; i < Convert.ToInt16(ShipCommand.Count); i++)
            {
                m_activeCommands[i] = false;
            }

            // Stop boost.
            m_boostParticleSystem.Stop();
            if (m_boostCue != null)
            {
                m_boostCue.Stop(AudioStopOptions.AsAuthored);
                m_boostCue = null;
            }

            // Disable radar.
            m_radar.Enabled = false;

            // Disable input.
            m_ownerPlayer.StateMachine.Enabled = false;

            // Show an explosion.
            ParticleSystem system = Manager.Particle.GetParticleSystemCopy("ShipExplosion");
            system.Position = GlobalPosition;
            Scene.Root.AddChild(system);
            system.Start();

            ((PhysicsScene)Scene).ApplyExplosion(GlobalPosition, 5.0f, 20.0f);

            // Play explosion sound.
            SoundEmitter sound = new SoundEmitter("Main", "Explosion", false);
            sound.Position = GlobalPosition;
            // Added to the scene root and removed when done, so it outlives the hidden ship's
            // position.
            sound.RemoveWhenDone = true;
            sound.Cue.Play();
            Scene.Root.AddChild(sound);

            // Returning false means hull contacts never get a physical collision response.
            return false;
        }
    }
}
