/*
 * Draws a player's base as a rotating sprite with three child particle effects and two child sound
 * emitters. A wormhole effect tinted with the player's color runs from construction, while the
 * capture and respawn effects start only when AsteroidCaptured or StartRespawn is called. After
 * StartRespawn, Update drives a looping charge cue each frame from the owner ship's respawn timing
 * and swaps it for a finishing cue once the respawn time has elapsed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SelsaNia.Objects.Sound;
using Microsoft.Xna.Framework.Audio;
using SpaceGame.Players;
using SelsaNia;
using SelsaNia.Objects;
using SelsaNia.Objects.Particles;

namespace SpaceGame.Objects
{
    public class Base : SpriteObject
    {
        /// <summary>
        /// Fixed at construction; Update reads this player's Ship respawn fields, so it must have a
        /// ship while a respawn loop is active.
        /// </summary>
        private Player m_ownerPlayer;
        public Player OwnerPlayer { get { return m_ownerPlayer; } }

        private ParticleSystem m_gateParticleSystem;
        private ParticleSystem m_captureParticleSystem;
        private ParticleSystem m_respawnParticleSystem;

        private SoundEmitter m_respawnSound;
        private SoundEmitter m_respawnSoundDone;
        /// <summary>
        /// Non-null only between StartRespawn and the frame the respawn time runs out; Update uses
        /// null to mean no respawn is in progress.
        /// </summary>
        private Cue m_respawnLoop;

        public Base(Player owner, Color color)
        {
            m_ownerPlayer = owner;

            Size = new Vector2(1.2f, 1.2f);
            Depth = 0.7f;
            CameraDistance = 0.0f;
            Sprite = Manager.Sprite.GetSpriteCopy("Base");
            Sprite.ChangeAnimation("Rotation", false);
            RotationAnimations.Add("Rotation");
            RotationAnimations.Add("Rotation");
            RotationAnimations.Add("Rotation");
            RotationAnimations.Add("Rotation");
            ConnectFrameNumberWithRotation = true;

            m_gateParticleSystem = Manager.Particle.GetParticleSystemCopy("Wormhole");
            // Only the first emitter is tinted, so the gate shows the owner's color.
            m_gateParticleSystem.ParticleEmitters[0].StartColor1 = color;
            m_gateParticleSystem.ParticleDepth = 0.7f;
            m_gateParticleSystem.ParticleCameraDistance = 0f;
            AddChild(m_gateParticleSystem);
            // Started here, unlike the capture and respawn systems, which stay idle until their
            // events.
            m_gateParticleSystem.Start();

            m_captureParticleSystem = Manager.Particle.GetParticleSystemCopy("CaptureEffect");
            AddChild(m_captureParticleSystem);

            m_respawnParticleSystem = Manager.Particle.GetParticleSystemCopy("Respawn");
            AddChild(m_respawnParticleSystem);

            m_respawnSound = new SoundEmitter("Main", "RespawnCharge", true);
            AddChild(m_respawnSound);
            m_respawnSoundDone = new SoundEmitter("Main", "RespawnEnd", true);
            AddChild(m_respawnSoundDone);
        }

        public void AsteroidCaptured()
        {
            m_captureParticleSystem.Start();
        }

        public void StartRespawn()
        {
            m_respawnParticleSystem.Start();
            // TimeScale begins at 0 and is raised by Update as the respawn progresses.
            m_respawnLoop = m_respawnSound.Cue;
            m_respawnLoop.Play();
            m_respawnLoop.SetVariable("TimeScale", 0f);
        }

        public override void Update(float deltaTime)
        {
            if (m_respawnLoop != null)
            {
                // Seconds elapsed since the ship's RespawnTimer; with RespawnTime 3 and 1.5
                // seconds elapsed, TimeScale becomes 0.5.
                float timer = (float)Manager.Scene.GameTime.TotalGameTime.TotalSeconds - m_ownerPlayer.Ship.RespawnTimer;
                if (timer > m_ownerPlayer.Ship.RespawnTime)
                {
                    // Clearing the field afterwards stops this branch from running again and plays
                    // the end cue exactly once.
                    m_respawnLoop.Stop(AudioStopOptions.AsAuthored);
                    m_respawnLoop = null;
                    m_respawnSoundDone.Cue.Play();
                }
                else
                    m_respawnLoop.SetVariable("TimeScale", timer / m_ownerPlayer.Ship.RespawnTime);
            }
            Rotate(deltaTime);
            base.Update (deltaTime);
        }
    }
}
