using Microsoft.Xna.Framework;

namespace SelsaNia.Objects.Collision
{
    /// <summary>
    /// Class for SelsaNia hit boxes.
    /// </summary>
    public class HitBox
    {
        /// <summary>
        /// Measured from the origin passed to GetPoint to the top-left corner.
        /// </summary>
        private Vector2 m_offset = Vector2.Zero;

        /// <summary>
        /// Offset of the HitBox.
        /// </summary>
        public Vector2 Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        /// <summary>
        /// Not validated; a zero or negative size collapses or mirrors the points GetPoint returns.
        /// </summary>
        private Vector2 m_size = Vector2.One;

        /// <summary>
        /// Size of the HitBox.
        /// </summary>
        public Vector2 Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        /// <summary>
        /// Create a new instance filled with needed fields.
        /// </summary>
        /// <param name="offset">Offset of the HitBox.</param>
        /// <param name="size">Size of the HitBox.</param>
        public HitBox(Vector2 offset, Vector2 size)
        {
            m_offset = offset;
            m_size = size;
        }

        /// <summary>
        /// Vector2 is a struct, so the copy shares no state with toCopy.
        /// </summary>
        public HitBox(HitBox toCopy)
        {
            m_offset = toCopy.m_offset;
            m_size = toCopy.m_size;
        }

        /// <summary>
        /// Get a specific point in the HitBox.
        /// </summary>
        /// <param name="origin">Origin for the HitBox, e.g. position of the object this HitBox belongs to.</param>
        /// <param name="type">Type of HitBoxPoint to get.</param>
        /// <returns>The position of the point on the HitBox requested based in the origin.</returns>
        public Vector2 GetPoint(Vector2 origin, HitBoxPointType type)
        {
            // Y grows downward here: the bottom points add Size.Y. With origin (10,20), offset
            // (-2,-4) and size (4,8), Middle is (8,16)+(2,4) = (10,20).
            switch(type)
            {
                case HitBoxPointType.TopLeft:
                    return origin + m_offset;
                case HitBoxPointType.TopMiddle:
                    return (origin + m_offset) + new Vector2(m_size.X / 2.0f, 0.0f);
                case HitBoxPointType.TopRight:
                    return (origin + m_offset) + new Vector2(m_size.X, 0.0f);
                case HitBoxPointType.Left:
                    return (origin + m_offset) + new Vector2(0.0f, m_size.Y / 2.0f);
                case HitBoxPointType.Middle:
                    return (origin + m_offset) + new Vector2(m_size.X / 2.0f, m_size.Y / 2.0f);
                case HitBoxPointType.Right:
                    return (origin + m_offset) + new Vector2(m_size.X, m_size.Y / 2.0f);
                case HitBoxPointType.BottomLeft:
                    return (origin + m_offset) + new Vector2(0.0f, m_size.Y);
                case HitBoxPointType.BottomMiddle:
                    return (origin + m_offset) + new Vector2(m_size.X / 2.0f, m_size.Y);
                case HitBoxPointType.BottomRight:
                    return (origin + m_offset) + new Vector2(m_size.X, m_size.Y);
                // An unknown type yields the world origin, not the given origin.
                default:
                    return Vector2.Zero;
            }
        }
    }
}
