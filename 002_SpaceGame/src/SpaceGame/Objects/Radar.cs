/*
 * Shows direction markers around its owner. It keeps a list of targets: the owner's base for good,
 * and nearby asteroids and other ships for a few seconds after each scan. ShowNearObjects scans
 * the scene within range 8, at most once per ten seconds of game time, then adds timed entries,
 * plays a bleep and starts a particle burst tinted in the owner's color. Update fades the timed
 * entries and drops the ones that have expired. Draw puts the locator sprite one unit from the
 * radar toward each target, turned to face it, and draws nothing while disabled.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SelsaNia;
using SelsaNia.Graphics;
using SelsaNia.Objects;
using SelsaNia.Objects.Particles;
using SelsaNia.Objects.Sound;

using SpaceGame.Players;

namespace SpaceGame.Objects
{
    public class Radar : DrawableObject
    {
        private Player m_ownerPlayer;
        private Sprite m_locateSprite;
        private ParticleSystem m_radarParticleSystem;
        private List<RadarObject> m_radarObjects = new List<RadarObject>();
        private bool m_enabled = true;
        /// <summary>
        /// Game time of the last scan. Starting at -10 lets a scan go through as soon as game time
        /// passes zero; at 0.5 s the gap is 10.5.
        /// </summary>
        private float m_showedNear = -10.0f;
        #region Properties
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }
        #endregion

        /// <summary>
        /// One marker. Entries with UseTime false never fade or expire. Timed entries start at full
        /// alpha with TimeLeft equal to StartTime.
        /// </summary>
        private class RadarObject
        {
            public Vector2 Position;
            public Color Color;
            public float Alpha;
            public float TimeLeft;
            public float StartTime;
            public bool UseTime;
            public RadarObject(Vector2 position, Color color) { Position = position; Color = color; Alpha = 1.0f; TimeLeft = 0.0f; StartTime = 0.0f; UseTime = false; }
            public RadarObject(Vector2 position, Color color, float time) { Position = position; Color = color; Alpha = 1.0f; TimeLeft = time; StartTime = time; UseTime = true; }
        }

        public Radar(Player owner)
        {
            m_ownerPlayer = owner;

            m_locateSprite = Manager.Sprite.GetSpriteCopy("Locator");
            m_locateSprite.ChangeAnimation("BASE", false);

            // The base entry has no time limit, and its position is captured here, so the marker
            // stays on this spot even if the base moves later.
            m_radarObjects.Add(new RadarObject(owner.Base.Position, owner.Color));

            m_radarParticleSystem = Manager.Particle.GetParticleSystemCopy("RadarBleep");
            m_radarParticleSystem.ParticleEmitters[0].StartColor1 = owner.Color;
            m_radarParticleSystem.ParticleEmitters[0].StartColor2 = owner.Color;
            AddChild(m_radarParticleSystem);
        }

        public void ShowNearObjects()
        {
            float currentShow = Convert.ToSingle(Manager.Scene.GameTime.TotalGameTime.TotalSeconds);
            // Throttle: a call that comes within ten seconds of the last successful scan does
            // nothing, and it does not reset the timer.
            if (currentShow - m_showedNear > 10.0f)
            {
                m_showedNear = currentShow;

                List<TransformObject> objects = new List<TransformObject>();
                Scene.GetObjectsInRange(ref objects, Scene.Root, GlobalPosition, 8.0f);
                foreach (TransformObject tObject in objects)
                {
                    // Asteroids get gray markers lasting 4 s. Ships other than the radar's own
                    // parent get their owner's color for 2 s. Anything else in range is ignored.
                    if (tObject is Asteroid)
                    {
                        m_radarObjects.Add(new RadarObject(tObject.GlobalPosition, Color.Gray, 4.0f));
                    }
                    else if ((tObject is Ship) && (tObject != Parent))
                    {
                        m_radarObjects.Add(new RadarObject(tObject.GlobalPosition, ((Ship)tObject).OwnerPlayer.Color, 2.0f));
                    }
                }

                SoundEmitter se = new SoundEmitter("Main", "RadarBleep", true);
                AddChild(se);
                se.RemoveWhenDone = true;
                se.Cue.Play();

                m_radarParticleSystem.Start();
            }
        }

        public override void Update(float deltaTime)
        {
            for (int i = 0; i < m_radarObjects.Count; i++)
            {
                if (m_radarObjects[i].UseTime)
                {
                    m_radarObjects[i].TimeLeft -= deltaTime;
                    // Alpha is the share of time left. A 4 s asteroid marker 1 s in has 3/4 =
                    // 0.75, and on its last frame the value can drop just below zero before
                    // removal.
                    m_radarObjects[i].Alpha = m_radarObjects[i].TimeLeft / m_radarObjects[i].StartTime;
                    if (m_radarObjects[i].TimeLeft < 0.0f)
                    {
                        m_radarObjects.RemoveAt(i);
                        // Stepping back after RemoveAt keeps the entry that shifted into slot i
                        // from being skipped.
                        i--;
                    }
                }
            }

            base.Update(deltaTime);
        }

        public override void Draw()
        {
            // Do we want to draw?
            if (!m_enabled)
                return;

            foreach (RadarObject ro in m_radarObjects)
            {
                SingleRectangle srect = new SingleRectangle();
                Vector2 dir = ro.Position - GlobalPosition;
                // A target exactly at the radar has no direction, so it is skipped instead of
                // normalizing a zero vector.
                if (dir != Vector2.Zero)
                {
                    dir.Normalize();
                    // The unit direction puts the marker exactly one unit from the radar, in a 0.1
                    // by 0.1 rectangle.
                    srect.X = GlobalPosition.X + dir.X;
                    srect.Y = GlobalPosition.Y + dir.Y;
                    srect.Width = 0.1f;
                    srect.Height = 0.1f;
                    // atan2 takes x first, so the angle is measured from the +Y axis. For dir
                    // (0,1), atan2 gives 0 and the rotation is pi + 2pi = 3pi, the same as pi.
                    float rotation = MathHelper.Pi + (Convert.ToSingle(MathHelper.TwoPi - Math.Atan2(dir.X, dir.Y)));
                    m_locateSprite.Draw(srect, rotation, Depth, 0.0f, new Color(ro.Color, ro.Alpha), SpriteOriginType.Middle, true, SpriteEffects.None);
                }
            }
        }
    }
}
