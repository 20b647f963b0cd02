namespace SelsaNia.Graphics
{
    using System.Collections.Generic;
    using System.Xml;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Sprite containing multiple animations.
    /// </summary>
    public class Sprite 
    {
        #region Fields

        /// <summary>
        /// Animations to be used with this sprite.
        /// </summary>
        private Dictionary<string, SpriteAnimation> m_animations = new Dictionary<string, SpriteAnimation>();

        /// <summary>
        /// Animations in queue
        /// </summary>
        private Queue<SpriteAnimation> m_animationQueue = new Queue<SpriteAnimation>();

        /// <summary>
        /// Current animation.
        /// </summary>
        private SpriteAnimation m_currentAnimation;

        /// <summary>
        /// Name of this sprite.
        /// </summary>
        private string m_cName;

        #endregion
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="cName">Name of this object.</param>
        public Sprite(string cName)
            : base()
        {
            m_cName = cName;
        }

        /// <summary>
        /// Constructor used when loading from an xml file.
        /// </summary>
        /// <param name="node">Xml node representing this object.</param>
        public Sprite(XmlNode node)
            : base()
        {
            string name = "";
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Name":
                        name = attribute.Value;
                        m_cName = attribute.Value;
                        break;
                }
            }
            // The sprite is registered under its name before any animation is read, so it is
            // already in the registry while the child elements are parsed. Without a Name
            // attribute it is registered under the initial value of name.
            Manager.Sprite.Sprites.Add(name, this);

            // Only "Animation" elements are read. Text, comments and other elements are skipped.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == "Animation")
                {
                    new SpriteAnimation(this, child);
                }
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="toCopy">Sprite to copy.</param>
        public Sprite(Sprite toCopy)
        {
            // This assigns the field instead of the Name property, so the copy is not added to the
            // registry and shares the original's name.
            m_cName = toCopy.Name;
            // Only the animations are copied. The current animation and the queue are not, so the
            // copy draws nothing until ChangeAnimation or an Update with queued animations.
            foreach (KeyValuePair<string, SpriteAnimation> animation in toCopy.m_animations)
            {
                m_animations.Add(animation.Key, new SpriteAnimation(animation.Value, this));
            }
        }

        #endregion
        #region Properties
    
        /// <summary>
        /// Gets and sets the animations used in this sprite.
        /// </summary>
        public Dictionary<string, SpriteAnimation> Animations
        {
            get { return m_animations; }
            // Replacing the dictionary leaves the current animation and any queued entries
            // pointing at objects from the old one.
            set { m_animations = value; }
        }

        /// <summary>
        /// Gets the currenct animation.
        /// </summary>
        public SpriteAnimation CurrentAnimation
        {
            get { return m_currentAnimation; }
        }

        /// <summary>
        /// Gets animation queue.
        /// </summary>
        public Queue<SpriteAnimation> AnimationQueue
        {
            get { return m_animationQueue; }
        }

        /// <summary>
        /// Gets and sets the name of this sprite.
        /// </summary>
        public string Name
        {
            get { return m_cName; }
            set
            {
                // The old name is removed before the new one is added, so renaming a sprite to its
                // own name works.
                Manager.Sprite.Sprites.Remove(m_cName);
                m_cName = value;
                Manager.Sprite.Sprites.Add(m_cName, this);
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Draws this sprite.
        /// </summary>
        /// <param name="destinationRectangle">Rectangle to draw in.</param>
        /// <param name="rotation">Rotation of the texture.</param>
        /// <param name="depth">Depth of the sprite. Used for sorting.</param>
        /// <param name="cameraDistance">Distance from the camera.</param>
        /// <param name="colorTint">Color tint of the texture.</param>
        /// <param name="origin">Origin type</param>
        /// <param name="cameraRelative">True for camera relative, false for world relative</param>
        /// <param name="flipEffect">What flips to use.</param>
        public void Draw(SingleRectangle destinationRectangle, float rotation, float depth, float cameraDistance, Color colorTint, SpriteOriginType origin, bool cameraRelative, SpriteEffects flipEffect)
        {
            // Nothing is drawn while no animation has been set or dequeued.
            if (m_currentAnimation != null)
            {
                m_currentAnimation.Draw(destinationRectangle, rotation, depth, cameraDistance, colorTint, origin, cameraRelative, flipEffect);
            }
        }

        /// <summary>
        /// Draws this sprite.
        /// </summary>
        /// <param name="destinationPosition">Position to draw this sprite.</param>
        /// <param name="scale">Scale the texture is drawn with.</param>
        /// <param name="rotation">Rotation of the texture.</param>
        /// <param name="depth">Depth of the sprite. Used for sorting.</param>
        /// <param name="cameraDistance">Distance from the camera.</param>
        /// <param name="colorTint">Color tint of the texture.</param>
        /// <param name="origin">Origin type</param>
        /// <param name="cameraRelative">True for camera relative, false for world relative</param>
        /// <param name="flipEffect">What flips to use.</param>
        public void Draw(Vector2 destinationPosition, Vector2 scale, float rotation, float depth, float cameraDistance, Color colorTint, SpriteOriginType origin, bool cameraRelative, SpriteEffects flipEffect)
        {
            if (m_currentAnimation != null)
            {
                m_currentAnimation.Draw(destinationPosition, scale, rotation, depth, cameraDistance, colorTint, origin, cameraRelative, flipEffect);
            }
        }

        /// <summary>
        /// Changes to a animation cycle. This clears all animations in the queue.
        /// </summary>
        /// <param name="animation">Animation to change to.</param>
        /// <param name="loop">Animation is looping.</param>
        public void ChangeAnimation(string animation, bool loop)
        {
            m_animationQueue.Clear();
            // An unknown name throws KeyNotFoundException, and by then the queue has already been
            // cleared.
            m_currentAnimation = m_animations[animation];
            // IsLoop is stored on the shared animation instance, not per call. Playing or queueing
            // the same animation again overwrites it.
            m_currentAnimation.IsLoop = loop;
            m_currentAnimation.Start();
        }

        /// <summary>
        /// Qeues a animation behind the next one.
        /// </summary>
        /// <param name="animation">Animation to queue.</param>
        /// <param name="loop">Animation is looping.</param>
        public void QueueAnimation(string animation, bool loop)
        {
            // The same instance is enqueued, so queueing "Walk" with true and then with false
            // makes both entries non-looping.
            m_animations[animation].IsLoop = loop;
            m_animationQueue.Enqueue(m_animations[animation]);
        }

        /// <summary>
        /// Updates this sprite..
        /// </summary>
        /// <param name="deltaTime">Time since the last update.</param>
        public void Update(float deltaTime)
        {
            if (m_currentAnimation != null)
            {
                m_currentAnimation.Update(deltaTime);

                // A queued animation takes over only once the current one reports IsFinished.
                // Until then the queue waits.
                if (m_currentAnimation.IsFinished && m_animationQueue.Count > 0)
                {
                    m_currentAnimation = m_animationQueue.Dequeue();
                    // The new animation starts without this frame's deltaTime, so leftover time
                    // from the finished one is dropped.
                    m_currentAnimation.Start();
                }
            }
            else if (m_animationQueue.Count > 0)
            {
                m_currentAnimation = m_animationQueue.Dequeue();
                m_currentAnimation.Start();
            }
        }

        /// <summary>
        /// Returns a string representation of the Sprite.
        /// </summary>
        /// <returns>A string representation of the Sprite.</returns>
        public override string ToString()
        {
            return m_cName;
        }

        /// <summary>
        /// This writes the name and the animations, matching what the XmlNode constructor reads.
        /// The current animation and the queue are not saved.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("Sprite");
            writer.WriteAttributeString("Name", m_cName);

            foreach (KeyValuePair<string, SpriteAnimation> pair in m_animations)
            {
                pair.Value.Save(writer);
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
