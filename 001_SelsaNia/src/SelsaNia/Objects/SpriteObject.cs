/*
 * A drawable object that renders a Sprite at its global transform, with size, origin, flipping,
 * tint and alpha; it can be copied, loaded from XML attributes and saved back in the same format.
 * Update can tie the shown animation and frame to the object's global rotation. The turn is split
 * into equal slices, one per rotation animation, and the frame inside a slice is chosen from the
 * remaining angle. Draw takes position, scale and, unless frames are tied to rotation, the angle
 * from the decomposed global matrix. Update must run before Draw for the frame-based angle to be
 * current.
 */
#region Using Directives

using System;
using System.Xml;
using System.Globalization;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SelsaNia;
using SelsaNia.Graphics;

#endregion

namespace SelsaNia.Objects
{
    /// <summary>
    /// SpriteObject to be used by the Objectmanager, Clone, XmlLoad
    /// </summary>
    public class SpriteObject : DrawableObject
    {

        #region Filds

        private float m_width = 1;
        private float m_height = 1;
        private Sprite m_sprite;
        private SpriteOriginType m_spriteOriginType = SpriteOriginType.Middle;
        private bool m_flipVertical = false;
        private bool m_flipHorizontal = false;
        private Color m_color = Color.White;
        /// <summary>
        /// Recomputed from the flip flags on every Draw.
        /// </summary>
        private SpriteEffects m_flipEffect = SpriteEffects.None;
        /// <summary>
        /// Passed to Sprite.Draw along with the depth, and copied, loaded and saved with the
        /// object.
        /// </summary>
        private float m_cameraDistance = 0;

        private bool m_connectFrameNumberWithRotation = false;
        /// <summary>
        /// Angle left over between the true rotation and the frame that shows it; Update writes it
        /// and Draw uses it as the draw angle.
        /// </summary>
        private float m_frameExtraRotation = 0;
        /// <summary>
        /// Animation names, each covering an equal slice of a full turn, in order from angle zero.
        /// </summary>
        private List<String> m_rotationAnimations = new List<string>();

        #endregion

        #region Properties

        public bool FlipHorizontal
        {
            set { m_flipHorizontal = value; }
            get { return m_flipHorizontal; }
        }
        public bool FlipVertical
        {
            set { m_flipVertical = value; }
            get { return m_flipVertical; }
        }
        public Color Color
        {
            set { m_color = value; }
            get { return m_color; }
        }
        public Sprite Sprite
        {
            set { m_sprite = value; }
            get { return m_sprite; }
        }
        public float Height
        {
            set { m_height = value; }
            get { return m_height; }
        }
        public float Width
        {
            set { m_width = value; }
            get { return m_width; }
        }
        public Vector2 Size
        {
            set
            {
                m_width = value.X;
                m_height = value.Y;
            }
            get { return new Vector2(m_width, m_height); }
        }
        public SpriteOriginType SpriteOrigin
        {
            set { m_spriteOriginType = value; }
            get { return m_spriteOriginType; }
        }

        public float CameraDistance
        {
            set { m_cameraDistance = value; }
            get { return m_cameraDistance; }
        }

        public bool ConnectFrameNumberWithRotation
        {
            set { m_connectFrameNumberWithRotation = value; }
            get { return m_connectFrameNumberWithRotation; }
        }
        public List<string> RotationAnimations { get { return m_rotationAnimations; } }
        #endregion

        #region Construct
        public SpriteObject()
        {
        }

        public SpriteObject(SpriteObject toCopy)
            : base(toCopy)
        {
            // The sprite is fetched again by name rather than shared, so the copy has its own
            // animation state; toCopy must have a sprite.
            m_sprite = Manager.Sprite.GetSpriteCopy(toCopy.m_sprite.Name);
            m_sprite.ChangeAnimation("BASE", true);
            m_width = toCopy.m_width;
            m_height = toCopy.m_height;
            m_spriteOriginType = toCopy.m_spriteOriginType;
            m_flipVertical = toCopy.m_flipVertical;
            m_flipHorizontal = toCopy.m_flipHorizontal;
            m_color = toCopy.m_color;
            m_cameraDistance = toCopy.m_cameraDistance;
            m_connectFrameNumberWithRotation = toCopy.m_connectFrameNumberWithRotation;
            // A new list, so changing the rotation animations on the copy leaves the source
            // unchanged.
            m_rotationAnimations = new List<string>(toCopy.m_rotationAnimations);
        }

        #endregion

        #region XmlLoad

        public SpriteObject(XmlNode node)
            : base(node)
        {

            // Only the attributes named here are read and any other attribute is skipped; the
            // formats match what Save writes.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Width":
                        m_width = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Height":
                        m_height = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Sprite":
                        m_sprite = Manager.Sprite.GetSpriteCopy(attribute.Value);
                        m_sprite.ChangeAnimation("BASE", true);
                        break;
                    case "OriginType":

                        // OriginType is stored as the integer value of the enum, not as its name.
                        m_spriteOriginType = (SpriteOriginType)int.Parse(attribute.Value.Trim());
                        break;
                    case "FlipVertical":
                        m_flipVertical = bool.Parse(attribute.Value.Trim());
                        break;
                    case "FlipHorizontal":
                        m_flipHorizontal = bool.Parse(attribute.Value.Trim());
                        break;
                    case "CameraDistance":
                        m_cameraDistance = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Color":
                        String[] col = attribute.Value.Split(',');
                        // The colour is four comma-separated bytes in R,G,B,A order; fewer than
                        // four parts, or values over 255, throw.
                        m_color = new Color(byte.Parse(col[0]), byte.Parse(col[1]), byte.Parse(col[2]), byte.Parse(col[3]));
                        break;
                }
            }

        }

        #endregion

        #region Update

        public override void Update(float deltaTime)
        {
            if (m_sprite != null)
            {
                if (m_connectFrameNumberWithRotation)
                {
                    float rotationPartition = GlobalRotation;
                    // A rotation in (-2π, 0) is folded up by one turn and one at or above 2π down
                    // by one turn, and the result is then scaled to a fraction of a full turn.
                    if (rotationPartition < 0) rotationPartition = MathHelper.TwoPi + rotationPartition;
                    if (rotationPartition >= MathHelper.TwoPi) rotationPartition -= MathHelper.TwoPi;

                    rotationPartition /= MathHelper.TwoPi;
                    float animationSingleRotation = 1f;

                    if (m_rotationAnimations.Count > 0)
                    {
                        // With N animations each covers 1/N of a turn; the loop counts whole
                        // slices to pick the animation, and the rest times N is the position
                        // inside that slice. For example, N = 4 and a fraction of 0.6 give slice 2
                        // with 0.1 left, which becomes 0.4.
                        animationSingleRotation = 1 / (float)m_rotationAnimations.Count;
                        int currentRotationAnimation = 0;

                        while (rotationPartition > animationSingleRotation)
                        {
                            rotationPartition -= animationSingleRotation;
                            currentRotationAnimation++;
                        }

                        rotationPartition *= m_rotationAnimations.Count;
                        m_sprite.ChangeAnimation(m_rotationAnimations[currentRotationAnimation], false);
                    }

                    // The position maps to a frame, so 0.4 with 8 frames gives frame 3; without
                    // rotation animations, the whole turn is spread over the current animation's
                    // frames.
                    m_sprite.CurrentAnimation.CurrentFrame = Convert.ToInt32(Math.Floor(rotationPartition * m_sprite.CurrentAnimation.NumberOfFrames));
                    // The gap between the position and the frame's start, turned back into an
                    // angle within one slice: 2π × 0.25 × (0.4 − 3/8) ≈ 0.039 rad in the example.
                    m_frameExtraRotation = MathHelper.TwoPi * animationSingleRotation * (rotationPartition - (Convert.ToSingle(m_sprite.CurrentAnimation.CurrentFrame) / m_sprite.CurrentAnimation.NumberOfFrames));
                }

                m_sprite.Update(deltaTime);
            }
            base.Update(deltaTime);
        }

        #endregion

        #region Draw

        public override void Draw()
        {
            if (m_sprite != null && IsUpdated)
            {
                Vector3 trans, scale;
                Quaternion rotation;
                Matrix matrix = GlobalMatrix;
                matrix.Decompose(out scale, out rotation, out trans);
                Vector2 position = new Vector2(trans.X, trans.Y);
                Vector2 posScale = new Vector2(scale.X, scale.Y);
                float angle = 0;


                if (!m_connectFrameNumberWithRotation)
                {
                    // For a rotation about Z, the quaternion's W is the cosine of half the angle,
                    // so twice the arc cosine gives the angle and the sign of Z gives its
                    // direction.
                    angle = Convert.ToSingle(Math.Acos(rotation.W)) * 2;
                    if (rotation.Z < 0) angle *= -1;
                }
                else
                {
                    // The frame already shows most of the rotation, so only the leftover angle is
                    // applied.
                    angle = m_frameExtraRotation;
                }


                SingleRectangle drawRect = new SingleRectangle();
                drawRect.X = position.X;
                drawRect.Y = position.Y;
                // An infinite scale from the decomposition falls back to the unscaled size.
                if (float.IsInfinity(posScale.X))
                {
                    drawRect.Width = m_width;
                    drawRect.Height = m_height;
                }
                else
                {
                    drawRect.Width = m_width * posScale.X;
                    drawRect.Height = m_height * posScale.Y;
                }

                if (m_flipHorizontal && m_flipVertical)
                    m_flipEffect = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
                else
                {
                    // At most one flag can be set in this branch, so the assignments below never
                    // override each other.
                    m_flipEffect = SpriteEffects.None;
                    if (m_flipHorizontal) m_flipEffect = SpriteEffects.FlipHorizontally;
                    if (m_flipVertical) m_flipEffect = SpriteEffects.FlipVertically;
                }


                // The object's Alpha replaces the colour's own alpha.
                m_sprite.Draw(drawRect, angle, Depth, m_cameraDistance, new Color(m_color, Alpha), m_spriteOriginType, true, m_flipEffect);

            }
        }

        #endregion


        #region Save
        public override void Save(XmlWriter writer, bool begin)
        {
            // begin controls whether this call opens and closes its own element; subclasses pass
            // false to add these attributes to their element, and the base class is called the
            // same way.
            if (begin)
                writer.WriteStartElement("SpriteObject");

            // Requires a sprite, whose name the loader later uses to fetch a copy.
            writer.WriteAttributeString("Sprite", m_sprite.Name);

            writer.WriteAttributeString("Width", m_width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Height", m_height.ToString(CultureInfo.InvariantCulture));

            int originType = (int)m_spriteOriginType;
            writer.WriteAttributeString("OriginType", originType.ToString());

            // bool.ToString writes True or False, which bool.Parse reads back on load.
            writer.WriteAttributeString("FlipVertical", m_flipVertical.ToString());
            writer.WriteAttributeString("FlipHorizontal", m_flipHorizontal.ToString());

            writer.WriteAttributeString("CameraDistance", m_cameraDistance.ToString(CultureInfo.InvariantCulture));

            writer.WriteAttributeString("Color", m_color.R.ToString() + "," + m_color.G.ToString() + "," + m_color.B.ToString() + "," + m_color.A.ToString());


            base.Save(writer, false);

            if (begin)
                writer.WriteEndElement();

        }
        #endregion

    }
}
