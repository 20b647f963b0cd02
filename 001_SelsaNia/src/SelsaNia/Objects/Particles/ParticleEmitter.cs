using System;
using System.Xml;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using SelsaNia.Graphics;

namespace SelsaNia.Objects.Particles
{
    /// <summary>
    /// A particle emitter
    /// </summary>
    public class ParticleEmitter
    {
        #region Fields

        /// <summary>
        /// for random calculation
        /// </summary>
        private Random m_randomizer = new Random();
        /// <summary>
        /// Id of the emitter
        /// </summary>
        private int m_id;
        /// <summary>
        /// Name of the emitter
        /// </summary>
        private string m_name = "Emitter";
        /// <summary>
        /// Start time of the emitter
        /// </summary>
        private float m_startTime;
        /// <summary>
        /// Time length of the emitter
        /// </summary>
        private float m_timeLength = 1f;
        /// <summary>
        /// Whether it is looping or not
        /// </summary>
        private bool m_loop;
        /// <summary>
        /// Max limit of life time
        /// </summary>
        private float m_maxLifeTime = 2f;
        /// <summary>
        /// Min limit of life time
        /// </summary>
        private float m_minLifeTime = 1f;
        /// <summary>
        /// Min limit of delay time
        /// </summary>
        private float m_minDelayTime = 0.01f;
        /// <summary>
        /// Max limit of delay time
        /// </summary>
        private float m_maxDelayTime = 0.1f;
        /// <summary>
        /// Timer for delays
        /// </summary>
        private float m_delayTimer = 0f;
        /// <summary>
        /// Current delay limit
        /// </summary>
        private float m_currentDelayLimit = 0.0001f;
        /// <summary>
        /// Start direction
        /// </summary>
        private float m_startDirection;
        /// <summary>
        /// How long the direction will be
        /// </summary>
        private float m_directionLength = MathHelper.TwoPi;
        /// <summary>
        /// Min velocity at first
        /// </summary>
        private float m_startMinVelocity = 2f;
        /// <summary>
        /// Max velocity at first
        /// </summary>
        private float m_startMaxVelocity = 3f;
        /// <summary>
        /// Velocity at the end
        /// </summary>
        private float m_endVelocity = 2f;
        /// <summary>
        /// Sprite of the particle that will be drawn
        /// </summary>
        private Sprite m_sprite;
        /// <summary>
        /// Start size of the particle
        /// </summary>
        private Vector2 m_size = Vector2.One;
        /// <summary>
        /// End size of the particle
        /// </summary>
        private Vector2 m_endScale = Vector2.One;
        /// <summary>
        /// Start random color 1
        /// </summary>
        private Color m_startColor1 = Color.White;
        /// <summary>
        /// Start random color 2
        /// </summary>
        private Color m_startColor2 = Color.White;
        /// <summary>
        /// Start alpha
        /// </summary>
        private float m_startAlpha = 1f;
        /// <summary>
        /// End alpha
        /// </summary>
        private float m_endAlpha = 1f;
        /// <summary>
        /// Whether or not the emitter inherits velocity from emitter
        /// </summary>
        private bool m_inheritVelocity = true;
        /// <summary>
        /// Whether or not the emitter inherits direction from emitter
        /// </summary>
        private bool m_inheritDirection;
        /// <summary>
        /// Whether or not the emitter inherits rotation from emitter
        /// </summary>
        private bool m_inheritRotation;
        /// <summary>
        /// Whether or not the velocity will be ignored or not
        /// </summary>
        private bool m_ignoreEndVelocity;
        /// <summary>
        /// Child particle system
        /// </summary>
        private ParticleSystem m_childParticleSystem;
        #endregion

        #region Properties

        /// <summary>
        /// Name of the emitter
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Start time of the emitter
        /// </summary>
        public float StartTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        /// <summary>
        /// Time length of the emitter
        /// </summary>
        public float TimeLength
        {
            get { return m_timeLength; }
            set { m_timeLength = value; }
        }

        /// <summary>
        /// Whether it is looping or not
        /// </summary>
        public bool Loop
        {
            get { return m_loop; }
            set { m_loop = value; }
        }

        /// <summary>
        /// Sprite of the particle that will be drawn
        /// </summary>
        public Sprite Sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        /// <summary>
        /// Min limit of life time
        /// </summary>
        public float MinLifeTime
        {
            get { return m_minLifeTime; }
            set { m_minLifeTime = value; }
        }

        /// <summary>
        /// Max limit of life time
        /// </summary>
        public float MaxLifeTime
        {
            get { return m_maxLifeTime; }
            set { m_maxLifeTime = value; }
        }

        /// <summary>
        /// Start direction
        /// </summary>
        public float StartDirection
        {
            // Stored in radians and exposed in degrees. Example: setting 90 stores π/2.
            get { return MathHelper.ToDegrees(m_startDirection); }
            set { m_startDirection = MathHelper.ToRadians(value); }
        }

        /// <summary>
        /// How long the direction will be
        /// </summary>
        public float DirectionLength
        {
            // Stored in radians. The default 2π reads back as 360.
            get { return MathHelper.ToDegrees(m_directionLength); }
            set { m_directionLength = MathHelper.ToRadians(value); }
        }

        /// <summary>
        /// Min velocity at first
        /// </summary>
        public float StartMinVelocity
        {
            get { return m_startMinVelocity; }
            set { m_startMinVelocity = value; }
        }

        /// <summary>
        /// Max velocity at first
        /// </summary>
        public float StartMaxVelocity
        {
            get { return m_startMaxVelocity; }
            set { m_startMaxVelocity = value; }
        }

        /// <summary>
        /// Velocity at the end
        /// </summary>
        public float EndVelocity
        {
            get { return m_endVelocity; }
            set { m_endVelocity = value; }
        }

        /// <summary>
        /// Min limit of delay time
        /// </summary>
        public float MinDelayTime
        {
            get { return m_minDelayTime; }
            set { m_minDelayTime = value; }
        }

        /// <summary>
        /// Max limit of delay time
        /// </summary>
        public float MaxDelayTime
        {
            get { return m_maxDelayTime; }
            set { m_maxDelayTime = value; }
        }

        /// <summary>
        /// Start size of the particle
        /// </summary>
        public Vector2 Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        /// <summary>
        /// End size of the particle
        /// </summary>
        public Vector2 EndScale
        {
            get { return m_endScale; }
            set { m_endScale = value; }
        }

        /// <summary>
        /// Start random color 1
        /// </summary>
        public Color StartColor1
        {
            get { return m_startColor1; }
            set { m_startColor1 = value; }
        }

        /// <summary>
        /// Start random color 2
        /// </summary>
        public Color StartColor2
        {
            get { return m_startColor2; }
            set { m_startColor2 = value; }
        }

        /// <summary>
        /// Start alpha
        /// </summary>
        public float StartAlpha
        {
            get { return m_startAlpha; }
            set { m_startAlpha = value; }
        }

        /// <summary>
        /// End alpha
        /// </summary>
        public float EndAlpha
        {
            get { return m_endAlpha; }
            set { m_endAlpha = value; }
        }

        /// <summary>
        /// Whether or not the emitter inherits velocity from emitter
        /// </summary>
        public bool InheritVelocity
        {
            get { return m_inheritVelocity; }
            set { m_inheritVelocity = value; }
        }

        /// <summary>
        /// Whether or not the emitter inherits direction from emitter
        /// </summary>
        public bool InheritDirection
        {
            get { return m_inheritDirection; }
            set { m_inheritDirection = value; }
        }

        /// <summary>
        /// Whether or not the emitter inherits rotation from emitter
        /// </summary>
        public bool InheritRotation
        {
            get { return m_inheritRotation; }
            set { m_inheritRotation = value; }
        }


        /// <summary>
        /// Gets or sets the child particle system
        /// </summary>
        public ParticleSystem ChildParticleSystem
        {
            get { return m_childParticleSystem; }
            set { m_childParticleSystem = value; }
        }

        /// <summary>
        /// Whether or not the velocity will be ignored or not
        /// </summary>
        public bool IgnoreEndVelocity
        {
            get { return m_ignoreEndVelocity; }
            set { m_ignoreEndVelocity = value; }
        }
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Id of the particle</param>
        public ParticleEmitter(int id)
        {
            // This constructor leaves the delay limit at 0.0001 until Delayer draws a new one. The
            // first emitting frame therefore yields many particles: 0.016 s / 0.0001 = 160.
            m_id = id;
            // Example: id 3 gives the name "Emitter 3".
            m_name += " " + id.ToString();
        }

        /// <summary>
        /// Constructor for deep copying
        /// </summary>
        /// <param name="toCopy">To copy.</param>
        public ParticleEmitter(ParticleEmitter toCopy)
        {
            m_id = toCopy.m_id;
            m_name = toCopy.m_name;
            m_startTime = toCopy.m_startTime;
            m_timeLength = toCopy.m_timeLength;
            m_loop = toCopy.m_loop;
            m_maxLifeTime = toCopy.m_maxLifeTime;
            m_minLifeTime = toCopy.m_minLifeTime;
            m_minDelayTime = toCopy.m_minDelayTime;
            m_maxDelayTime = toCopy.m_maxDelayTime;
            m_delayTimer = toCopy.m_delayTimer;
            m_currentDelayLimit = toCopy.m_currentDelayLimit;

            m_startDirection = toCopy.m_startDirection;
            m_directionLength = toCopy.m_directionLength;
            m_startMinVelocity = toCopy.m_startMinVelocity;
            m_startMaxVelocity = toCopy.m_startMaxVelocity;
            m_endVelocity = toCopy.m_endVelocity;

            // The delay state copied above is replaced. The copy draws its own limit, so it does
            // not emit in step with the source.
            m_currentDelayLimit = m_minDelayTime + (m_maxDelayTime - m_minDelayTime) * Convert.ToSingle(m_randomizer.NextDouble());
            // Starting the timer at the limit makes the first Delayer call with positive deltaTime
            // emit at once.
            m_delayTimer = m_currentDelayLimit;

            // The sprite is shared with the source, not duplicated.
            m_sprite = toCopy.m_sprite;
            m_size = toCopy.m_size;
            m_endScale = toCopy.m_endScale;
            m_startColor1 = toCopy.m_startColor1;
            m_startColor2 = toCopy.m_startColor2;
            m_startAlpha = toCopy.m_startAlpha;
            m_endAlpha = toCopy.m_endAlpha;
            m_inheritVelocity = toCopy.m_inheritVelocity;
            m_inheritDirection = toCopy.m_inheritDirection;
            m_inheritRotation = toCopy.m_inheritRotation;

            m_ignoreEndVelocity = toCopy.m_ignoreEndVelocity;

            // The child system is the same object as the source's. Changes to it affect both
            // emitters.
            m_childParticleSystem = toCopy.m_childParticleSystem;
        }

        /// <summary>
        /// Constructor with XmlNode
        /// </summary>
        /// <param name="node">XmlNode that contains one SelsaNia ParticleEmitter</param>
        public ParticleEmitter(XmlNode node)
        {
            // Unknown attributes are ignored, and missing ones keep the field defaults. Floats use
            // the invariant culture to match Save. Malformed values throw.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Id":
                        m_id = int.Parse(attribute.Value);
                        break;
                    case "Name":
                        // Without a Name attribute the name stays "Emitter", with no id appended.
                        this.Name = attribute.Value;
                        break;
                    case "StartTime":
                        m_startTime = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "TimeLength":
                        m_timeLength = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Loop":
                        m_loop = bool.Parse(attribute.Value);
                        break;
                    case "MaxLifeTime":
                        m_maxLifeTime = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "MinLifeTime":
                        m_minLifeTime = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "MinDelayTime":
                        m_minDelayTime = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "MaxDelayTime":
                        m_maxDelayTime = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "StartDirection":
                        // Read as raw radians, matching Save, which writes the field rather than
                        // the degree property.
                        m_startDirection = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "DirectionLength":
                        m_directionLength = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "StartMinVelocity":
                        m_startMinVelocity = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "StartMaxVelocity":
                        m_startMaxVelocity = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "EndVelocity":
                        m_endVelocity = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Sprite":
                        // The value must be a key of ParticleSprites. Save writes m_sprite.Name
                        // here, so that name must match the key.
                        m_sprite = Manager.Particle.ParticleSprites[attribute.Value];
                        break;
                    case "SizeX":
                        m_size.X = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "SizeY":
                        m_size.Y = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "EndScaleX":
                        m_endScale.X = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "EndScaleY":
                        m_endScale.Y = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "StartColor1":
                        // Expects at least three invariant-culture floats "r,g,b" in the 0..1
                        // range, e.g. "1,0.5,0". Fewer parts throw, extra parts are ignored, and
                        // alpha comes from StartAlpha instead.
                        string[] c = attribute.Value.Split(',');
                        m_startColor1 = new Color(
                            float.Parse(c[0], CultureInfo.InvariantCulture),
                            float.Parse(c[1], CultureInfo.InvariantCulture),
                            float.Parse(c[2], CultureInfo.InvariantCulture));
                        break;
                    case "StartColor2":
                        c = attribute.Value.Split(',');
                        m_startColor2 = new Color(
                            float.Parse(c[0], CultureInfo.InvariantCulture),
                            float.Parse(c[1], CultureInfo.InvariantCulture),
                            float.Parse(c[2], CultureInfo.InvariantCulture));
                        break;
                    case "StartAlpha":
                        m_startAlpha = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "EndAlpha":
                        m_endAlpha = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "InheritVelocity":
                        m_inheritVelocity = bool.Parse(attribute.Value);
                        break;
                    case "InheritDirection":
                        m_inheritDirection = bool.Parse(attribute.Value);
                        break;
                    case "InheritRotation":
                        m_inheritRotation = bool.Parse(attribute.Value);
                        break;
                    case "IgnoreEndVelocity":
                        m_ignoreEndVelocity = bool.Parse(attribute.Value);
                        break;
                }
            }

            //read the child nodes
            foreach (XmlNode childNode in node.ChildNodes)
            {
                // Only ParticleSystem children are read. If several appear, the last one wins.
                switch (childNode.Name)
                {
                    case "ParticleSystem":
                        m_childParticleSystem = new ParticleSystem(childNode);
                        break;
                }
            }
        }
        #endregion

        #region Method(s)

        /// <summary>
        /// Gets the life time
        /// </summary>
        public float GetLifeTime()
        {
            // Uniform between min and max. Example: the defaults 1 and 2 with a random 0.5 give
            // 1.5.
            return (m_maxLifeTime - m_minLifeTime) * Convert.ToSingle(m_randomizer.NextDouble()) + m_minLifeTime;
        }

        /// <summary>
        /// Gets the velocity at the first
        /// </summary>
        public float GetStartVelocity()
        {
            // Uniform between the start min and max velocities. Example: the defaults 2 and 3 with
            // a random 0.25 give 2.25.
            return m_startMinVelocity + (m_startMaxVelocity - m_startMinVelocity) * Convert.ToSingle(m_randomizer.NextDouble());
        }

        /// <summary>
        /// Gets the velocity at the end
        /// </summary>
        public float GetEndVelocity()
        {
            return m_endVelocity;
        }

        /// <summary>
        /// Gets the angle
        /// </summary>
        public float GetAngle()
        {
            // The result lies in [start, start + length). The default length of 2π allows any
            // direction. Example: start 0 and length π/2 gives the first quadrant.
            return m_startDirection + Convert.ToSingle(m_randomizer.NextDouble()) * m_directionLength;
        }

        /// <summary>
        /// Gets the size
        /// </summary>
        public Vector2 GetSize()
        {
            return m_size;
        }

        /// <summary>
        /// Gets the end scale
        /// </summary>
        public Vector2 GetEndScale()
        {
            return m_endScale;
        }

        /// <summary>
        /// Gets the color
        /// </summary>
        public Color GetColor()
        {
            // One random amount drives all three channels, so the color lies on the straight line
            // between the two start colors. Example: white and black at 0.25 give 0.75 gray.
            float randomAmount = Convert.ToSingle(m_randomizer.NextDouble());
            // Every channel of this white is overwritten below.
            Vector3 newColor = Color.White.ToVector3();
            Vector3 color1 = m_startColor1.ToVector3();
            Vector3 color2 = m_startColor2.ToVector3();

            newColor.X = color1.X + (color2.X - color1.X) * randomAmount;
            newColor.Y = color1.Y + (color2.Y - color1.Y) * randomAmount;
            newColor.Z = color1.Z + (color2.Z - color1.Z) * randomAmount;

            // The result is always opaque. Fading comes from the start and end alpha.
            return new Color(newColor);
        }

        /// <summary>
        /// Gets the start alpha
        /// </summary>
        public float GetStartAlpha()
        {
            return m_startAlpha;
        }

        /// <summary>
        /// Gets the end alpha
        /// </summary>
        public float GetEndAlpha()
        {
            return m_endAlpha;
        }

        /// <summary>
        /// Delayer for count change
        /// </summary>
        /// <param name="deltaTime">Elapsed time since last frame in seconds</param>
        public int Delayer(float deltaTime)
        {
            //Timer
            m_delayTimer += deltaTime;
            //Delayer
            if (m_delayTimer > m_currentDelayLimit)
            {
                //new attepmt
                int particleCount = Convert.ToInt32(m_delayTimer / m_currentDelayLimit);
                // The particle count is the timer divided by the limit, rounded to the nearest
                // integer. Example: a limit of 0.05 and a timer of 0.12 give 2, leaving 0.02. A
                // timer of 0.13 gives 3, leaving the timer at -0.02 and lengthening the next wait.
                // A zero limit makes the division infinite, and Convert.ToInt32 then throws.
                m_delayTimer -= particleCount * m_currentDelayLimit;

                //get a new delay time
                m_currentDelayLimit = m_minDelayTime + (m_maxDelayTime - m_minDelayTime) * Convert.ToSingle(m_randomizer.NextDouble());

                // The new limit applies from the next call, together with any time left over from
                // this interval.
                return particleCount;
            }
            // Nothing is emitted until the timer exceeds the current limit.
            return 0;
        }

        /// <summary>
        /// Saves the emitter to an XmlWriter
        /// </summary>
        /// <param name="writer">Writer</param>
        public void Save(XmlWriter writer)
        {
            // Attribute names mirror the XML constructor so a saved emitter loads back. Directions
            // are written in radians and colors as r,g,b without alpha.
            writer.WriteStartElement("Emitter");
            // Id and the booleans use plain ToString. bool.Parse accepts the "True" and "False"
            // this produces.
            writer.WriteAttributeString("Id", m_id.ToString());
            writer.WriteAttributeString("Name", m_name);
            writer.WriteAttributeString("StartTime", m_startTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("TimeLength", m_timeLength.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Loop", m_loop.ToString());
            writer.WriteAttributeString("MaxLifeTime", m_maxLifeTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MinLifeTime", m_minLifeTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MinDelayTime", m_minDelayTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MaxDelayTime", m_maxDelayTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartDirection", m_startDirection.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("DirectionLength", m_directionLength.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartMinVelocity", m_startMinVelocity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartMaxVelocity", m_startMaxVelocity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EndVelocity", m_endVelocity.ToString(CultureInfo.InvariantCulture));
            // Throws NullReferenceException if no sprite has been set.
            writer.WriteAttributeString("Sprite", m_sprite.Name);
            writer.WriteAttributeString("SizeX", m_size.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SizeY", m_size.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EndScaleX", m_endScale.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EndScaleY", m_endScale.Y.ToString(CultureInfo.InvariantCulture));
            // Channels are written as 0..1 floats taken from a byte-based Color, so they come back
            // as multiples of 1/255.
            writer.WriteAttributeString("StartColor1", m_startColor1.ToVector3().X.ToString(CultureInfo.InvariantCulture) + "," + m_startColor1.ToVector3().Y.ToString(CultureInfo.InvariantCulture) + "," + m_startColor1.ToVector3().Z.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartColor2", m_startColor2.ToVector3().X.ToString(CultureInfo.InvariantCulture) + "," + m_startColor2.ToVector3().Y.ToString(CultureInfo.InvariantCulture) + "," + m_startColor2.ToVector3().Z.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartAlpha", m_startAlpha.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EndAlpha", m_endAlpha.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("InheritVelocity", m_inheritVelocity.ToString());
            writer.WriteAttributeString("InheritDirection", m_inheritDirection.ToString());
            writer.WriteAttributeString("InheritRotation", m_inheritRotation.ToString());
            writer.WriteAttributeString("IgnoreEndVelocity", m_ignoreEndVelocity.ToString());

            // Written before the end tag so the child system nests inside this Emitter element.
            if (m_childParticleSystem != null)
                m_childParticleSystem.Save(writer);
            writer.WriteEndElement();
        }
        #endregion

        #region Override(s)

        /// <summary>
        /// Overrides the ToString Method
        /// </summary>
        public override string ToString()
        {
            // Returns the name alone. Example: "Emitter 3" for an id-built emitter that was never
            // renamed.
            return m_name;
        }
        #endregion
    }
}
