namespace SelsaNia.Graphics
{
    using System;
    using System.Globalization;
    using System.Xml;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Animation of a sprite: a run of frames on a sprite sheet.
    /// </summary>
    public class SpriteAnimation
    {
        #region Fields

        /// <summary>
        /// Name of this animation.
        /// </summary>
        private string m_cName;

        /// <summary>
        /// Name of the sprite sheet holding the frames.
        /// </summary>
        private string m_cSheet;

        /// <summary>
        /// Position of the first frame on the sheet, in frames.
        /// </summary>
        private IntVector2 m_startPosition = new IntVector2(0, 0);

        /// <summary>
        /// Frames shown per second; 0 when the frame is set by hand.
        /// </summary>
        private float m_framesPerSecond = 0.0f;

        /// <summary>
        /// Number of frames.
        /// </summary>
        private int m_numberOfFrames = 1;

        /// <summary>
        /// Current frame.
        /// </summary>
        private int m_currentFrame = 0;

        /// <summary>
        /// Time since the animation started.
        /// </summary>
        private float m_time = 0.0f;

        /// <summary>
        /// True when the animation starts over at its end.
        /// </summary>
        private bool m_isLoop = true;

        /// <summary>
        /// True when a not looping animation reached its last frame.
        /// </summary>
        private bool m_isFinished = false;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates an animation and adds it to a sprite.
        /// </summary>
        /// <param name="sprite">Sprite to add the animation to.</param>
        /// <param name="cName">Name of the animation.</param>
        public SpriteAnimation(Sprite sprite, string cName)
        {
            m_cName = cName;
            // The animation registers itself on the sprite under its name.
            sprite.Animations[cName] = this;
        }

        /// <summary>
        /// Constructor used when loading from an xml file; adds the animation to the sprite.
        /// </summary>
        /// <param name="sprite">Sprite to add the animation to.</param>
        /// <param name="node">Xml node representing this animation.</param>
        public SpriteAnimation(Sprite sprite, XmlNode node)
        {
            // X and Y are collected first and combined after the loop, so attribute order does not
            // matter. Attributes that are missing keep the field defaults: 0 fps (frame set by
            // hand) and 1 frame.
            int x = 0;
            int y = 0;
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Name":
                        m_cName = attribute.Value;
                        break;
                    case "Sheet":
                        m_cSheet = attribute.Value;
                        break;
                    case "X":
                        // Parsed with the invariant culture, matching Save, so files read the same
                        // under every locale.
                        x = int.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Y":
                        y = int.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "FramesPerSecond":
                        m_framesPerSecond = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "NumberOfFrames":
                        m_numberOfFrames = int.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                }
            }
            m_startPosition = new IntVector2(x, y);
            sprite.Animations[m_cName] = this;
        }

        /// <summary>
        /// Copy constructor; the copy belongs to another sprite.
        /// </summary>
        /// <param name="toCopy">Animation to copy.</param>
        /// <param name="sprite">Sprite the copy belongs to.</param>
        public SpriteAnimation(SpriteAnimation toCopy, Sprite sprite)
        {
            // Playback state (time, current frame, finished) is not copied, so the copy starts at
            // frame 0 and is not finished.
            m_cName = toCopy.m_cName;
            m_cSheet = toCopy.m_cSheet;
            m_startPosition = toCopy.m_startPosition;
            m_framesPerSecond = toCopy.m_framesPerSecond;
            m_numberOfFrames = toCopy.m_numberOfFrames;
            m_isLoop = toCopy.m_isLoop;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the name of this animation.
        /// </summary>
        public string Name
        {
            get { return m_cName; }
        }

        /// <summary>
        /// Gets and sets the name of the sprite sheet holding the frames.
        /// </summary>
        public string Sheet
        {
            get { return m_cSheet; }
            set { m_cSheet = value; }
        }

        /// <summary>
        /// Gets the sprite sheet holding the frames.
        /// </summary>
        public SpriteSheet SpriteSheet
        {
            // Looked up by name on every access. A sheet must be registered under m_cSheet before
            // Draw is called.
            get { return Manager.Sprite.Sheets[m_cSheet]; }
        }

        /// <summary>
        /// Gets and sets the frames shown per second; 0 when the frame is set by hand.
        /// </summary>
        public float FramesPerSecond
        {
            get { return m_framesPerSecond; }
            set { m_framesPerSecond = value; }
        }

        /// <summary>
        /// Gets and sets the number of frames.
        /// </summary>
        public int NumberOfFrames
        {
            get { return m_numberOfFrames; }
            set { m_numberOfFrames = value; }
        }

        /// <summary>
        /// Gets and sets the current frame.
        /// </summary>
        public int CurrentFrame
        {
            get { return m_currentFrame; }
            set { m_currentFrame = value; }
        }

        /// <summary>
        /// Gets and sets if the animation starts over at its end.
        /// </summary>
        public bool IsLoop
        {
            get { return m_isLoop; }
            set { m_isLoop = value; }
        }

        /// <summary>
        /// Gets if a not looping animation reached its last frame.
        /// </summary>
        public bool IsFinished
        {
            get { return m_isFinished; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Starts the animation from its first frame.
        /// </summary>
        public void Start()
        {
            m_time = 0.0f;
            // Must be called to replay a non-looping animation, because Update does nothing once
            // it is finished.
            m_currentFrame = 0;
            m_isFinished = false;
        }

        /// <summary>
        /// Steps the animation.
        /// </summary>
        /// <param name="deltaTime">Time since the last update.</param>
        public void Update(float deltaTime)
        {
            // When fps is 0 or below, the frame is set by hand through CurrentFrame and Update
            // leaves it alone. A finished non-looping animation stays on its last frame.
            if (m_framesPerSecond <= 0 || m_isFinished)
            {
                return;
            }

            m_time += deltaTime;
            // The frame comes from the total elapsed time rather than a per-call increment, so
            // uneven deltas do not add up drift. Example at 10 fps with 4 frames after 0.55 s:
            // frame 5 shows frame 1 when looping; otherwise it clamps to frame 3 and finishes.
            int frame = (int)(m_time * m_framesPerSecond);
            if (frame >= m_numberOfFrames && !m_isLoop)
            {
                m_currentFrame = m_numberOfFrames - 1;
                m_isFinished = true;
            }
            else
            {
                // m_numberOfFrames must not be 0 here, because the modulo would throw.
                m_currentFrame = frame % m_numberOfFrames;
            }
        }

        /// <summary>
        /// Draws the current frame.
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
            // The frame index is counted from the start cell by SpriteSheet.Draw, wrapping across
            // rows of the sheet.
            SpriteSheet.Draw(m_startPosition, destinationRectangle, m_currentFrame, rotation, depth, cameraDistance, colorTint, origin, cameraRelative, flipEffect);
        }

        /// <summary>
        /// Draws the current frame.
        /// </summary>
        /// <param name="destinationPosition">Position to draw this sprite.</param>
        /// <param name="scale">Size the frame is drawn with.</param>
        /// <param name="rotation">Rotation of the texture.</param>
        /// <param name="depth">Depth of the sprite. Used for sorting.</param>
        /// <param name="cameraDistance">Distance from the camera.</param>
        /// <param name="colorTint">Color tint of the texture.</param>
        /// <param name="origin">Origin type</param>
        /// <param name="cameraRelative">True for camera relative, false for world relative</param>
        /// <param name="flipEffect">What flips to use.</param>
        public void Draw(Vector2 destinationPosition, Vector2 scale, float rotation, float depth, float cameraDistance, Color colorTint, SpriteOriginType origin, bool cameraRelative, SpriteEffects flipEffect)
        {
            // scale gives the width and height, in the same units as the position.
            Draw(new SingleRectangle(destinationPosition.X, destinationPosition.Y, scale.X, scale.Y), rotation, depth, cameraDistance, colorTint, origin, cameraRelative, flipEffect);
        }

        /// <summary>
        /// Saves this animation to xml.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public void Save(XmlTextWriter writer)
        {
            // Playback state and the loop flag are not written; only the layout is.
            writer.WriteStartElement("Animation");
            writer.WriteAttributeString("Name", m_cName);
            writer.WriteAttributeString("Sheet", m_cSheet);
            writer.WriteAttributeString("X", m_startPosition.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Y", m_startPosition.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FramesPerSecond", m_framesPerSecond.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("NumberOfFrames", m_numberOfFrames.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion
    }
}
