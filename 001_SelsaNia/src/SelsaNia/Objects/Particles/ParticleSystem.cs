/*
 * Runs a group of particle emitters on a timer and spawns their particles into the scene's
 * particle container. Start puts every emitter in an inactive list and zeroes the timer. Each
 * running Update advances the timer, activates due emitters, asks each active emitter how many
 * particles to create, and retires finished non-looping ones. The previous global position is
 * exposed through LastGlobalPosition, and the system can detach from its parent once no emitter is
 * left. Systems load from and save to XML as Id and Name attributes plus Emitter children.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using SelsaNia.Graphics;

namespace SelsaNia.Objects.Particles
{
    public class ParticleSystem : TransformObject
    {
        public Vector2 VelocityAdd
        {
            get { return m_velocityAdd; }
            set { m_velocityAdd = value; }
        }

        public Vector2 LastGlobalPosition
        {
            get { return m_lastGlobalPosition; }
        }

        public List<ParticleEmitter> ParticleEmitters
        {
            get { return m_particleEmitters; }
        }

        public float ParticleDepth
        {
            get
            {
                return m_particleDepth;
            }
            set
            {
                m_particleDepth = value;
            }
        }

        public float ParticleCameraDistance
        {
            get { return m_particleCameraDistance; }
            set { m_particleCameraDistance = value; }
        }

        public bool RemoveWhenDone
        {
            get { return m_removeWhenDone; }
            set { m_removeWhenDone = value; }
        }

        /// <summary>
        /// Master list of emitters as defined; m_inactiveEmitters and m_activeEmitters are per-run
        /// working lists that Start rebuilds from it and Update drains.
        /// </summary>
        private List<ParticleEmitter> m_particleEmitters = new List<ParticleEmitter>();
        private int m_id;

        private List<ParticleEmitter> m_inactiveEmitters = new List<ParticleEmitter>();
        private List<ParticleEmitter> m_activeEmitters = new List<ParticleEmitter>();

        /// <summary>
        /// Seconds since Start, compared against each emitter's StartTime and StartTime +
        /// TimeLength.
        /// </summary>
        private float m_timer;
        private bool m_started;

        private Vector2 m_lastGlobalPosition = Vector2.Zero;
        /// <summary>
        /// These two flags count the first two Update calls since construction. Particles spawn
        /// only once both are set, which is from the third Update on. Start does not reset them.
        /// </summary>
        private bool m_gotFirstLastPosition;
        private bool m_gotSecondLastPosition;

        private Vector2 m_velocityAdd = Vector2.Zero;
        private float m_particleDepth = 0.5f;

        private float m_particleCameraDistance;
        private bool m_removeWhenDone;

        /// <summary>
        /// The name defaults to the id, e.g. id 5 gives "System 5".
        /// </summary>
        public ParticleSystem(int id)
        {
            m_id = id;
            this.Name = "System " + id;
        }

        /// <summary>
        /// Settings are copied and each emitter is deep-copied through ParticleEmitter's copy
        /// constructor. The working lists, timer and position flags start fresh, so the copy does
        /// nothing until Start is called.
        /// </summary>
        public ParticleSystem(ParticleSystem toCopy)
            : base(toCopy)
        {
            this.m_id = toCopy.m_id;
            this.m_velocityAdd = toCopy.m_velocityAdd;
            this.m_particleDepth = toCopy.m_particleDepth;
            this.m_particleCameraDistance = toCopy.m_particleCameraDistance;
            this.m_removeWhenDone = toCopy.m_removeWhenDone;
            this.m_particleEmitters = new List<ParticleEmitter>();
            foreach (ParticleEmitter emitter in toCopy.m_particleEmitters)
            {
                this.m_particleEmitters.Add(new ParticleEmitter(emitter));
            }
        }

        /// <summary>
        /// Only the Id and Name attributes and Emitter child elements are read; anything else is
        /// ignored. A non-integer Id makes int.Parse throw. Depth, velocity add, camera distance
        /// and RemoveWhenDone keep their defaults.
        /// </summary>
        public ParticleSystem(XmlNode node)
        {
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Id":
                        m_id = int.Parse(attribute.Value);
                        break;
                    case "Name":
                        Name = attribute.Value;
                        break;
                }
            }

            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Emitter":
                        m_particleEmitters.Add(new ParticleEmitter(childNode));
                        break;
                }
            }
        }

        /// <summary>
        /// Calling this again restarts the run: both working lists are rebuilt from
        /// m_particleEmitters and the timer returns to zero.
        /// </summary>
        public void Start()
        {
            ResetIsUpdated();
            m_activeEmitters.Clear();
            m_inactiveEmitters.Clear(); 
            foreach (ParticleEmitter emitter in m_particleEmitters)
            {
                m_inactiveEmitters.Add(emitter);
            }
            m_timer = 0;
            m_started = true;
        }

        public void Stop()
        {
            m_started = false;
        }

        public override void Update(float deltaTime)
        {
            if (m_started == true && IsUpdated == true)
            {

                m_timer += deltaTime;

                // Activate emitters in order
                foreach (ParticleEmitter emitter in m_inactiveEmitters)
                {
                    // At most one emitter is activated per Update: the first in list order whose
                    // StartTime has passed. The break is required because Remove changes the list
                    // being enumerated. Two emitters that both have StartTime 0 therefore become
                    // active on consecutive frames.
                    if (m_timer > emitter.StartTime)
                    {
                        m_activeEmitters.Add(emitter);
                        m_inactiveEmitters.Remove(emitter);
                        break;
                    }
                }

                int nrOfParticlesToCreate;

                List<ParticleEmitter> removableEmitters = new List<ParticleEmitter>();

                foreach (ParticleEmitter emitter in m_activeEmitters)
                {
                    // Delayer returns amount of particles to create
                    nrOfParticlesToCreate = emitter.Delayer(deltaTime);
                    
                    // Without a sprite, or before both position flags are set, the count returned
                    // by Delayer is not carried over to a later frame.
                    if (nrOfParticlesToCreate > 0 && emitter.Sprite != null && m_gotSecondLastPosition == true)
                    {
                        for (int i = 0; i < nrOfParticlesToCreate; i++)
                        {
                            Scene.ParticleContainer.AddChild(Manager.Particle.CreateParticle(emitter, this, deltaTime));
                        }
                    }

                    // A non-looping emitter is retired once the timer passes its end. With
                    // StartTime 1 and TimeLength 2, it is retired on the first Update where
                    // m_timer is above 3. Looping emitters stay active, so a system that has one
                    // never counts as done.
                    if (emitter.Loop == false && m_timer > emitter.StartTime + emitter.TimeLength)
                    { removableEmitters.Add(emitter); }
                }

                // cleanup
                foreach (ParticleEmitter emitter in removableEmitters)
                {
                    // Removal happens in this second loop because the active list cannot change
                    // while the loop above enumerates it.
                    m_activeEmitters.Remove(emitter); 
                }
                
                // Remove when is done
                if (m_activeEmitters.Count == 0 && m_inactiveEmitters.Count == 0)
                {
                    // A system with no emitters at all reaches this on its first running Update.
                    if (m_removeWhenDone == true)
                    {
                        Parent.RemoveChild(this);
                    }
                }
            }
            
            // This is recorded after spawning and whether or not the system is running, so during
            // the steps above LastGlobalPosition still holds the previous frame's position.
            m_lastGlobalPosition = GlobalPosition;
            
            if (m_gotFirstLastPosition == true)
            {
                m_gotSecondLastPosition = true;
            }
            else
            {
                m_gotFirstLastPosition = true;
            }

            base.Update(deltaTime);
        }

        /// <summary>
        /// Writes the shape read by the XML constructor: Id and Name attributes, then each
        /// emitter's own output.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("ParticleSystem");

            writer.WriteAttributeString("Id", m_id.ToString());
            writer.WriteAttributeString("Name", Name);
            
            foreach (ParticleEmitter emitter in m_particleEmitters)
            {
                emitter.Save(writer);
            }
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
