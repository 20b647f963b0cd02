using Microsoft.Xna.Framework;

namespace SelsaNia.Objects.Collision
{
    /// <summary>
    /// Class for a hit test result.
    /// </summary>
    public class HitTestResult
    {
        private Vector2 m_position = Vector2.Zero;
        /// <summary>
        /// Typed as object, so callers cast to the type they expect.
        /// </summary>
        private object m_hitObject;
        /// <summary>
        /// Null when the two-argument constructor was used, unless set afterwards.
        /// </summary>
        private HitBox m_hitBox;

        /// <summary>
        /// Position of the hit.
        /// </summary>
        public Vector2 Position { get { return m_position; } }
        /// <summary>
        /// Object that was hit.
        /// </summary>
        public object Object { get { return m_hitObject; } }

        /// <summary>
        /// HitBox that was hit.
        /// </summary>
        public HitBox HitBox
        {
            get { return m_hitBox; }
            set { m_hitBox = value; }
        }

        /// <summary>
        /// Create new instance filled with needed fields.
        /// </summary>
        /// <param name="hitObjectPosition">Position of the hit.</param>
        /// <param name="hitObject">Object that was hit.</param>
        public HitTestResult(Vector2 hitObjectPosition, object hitObject)
        {
            m_position = hitObjectPosition;
            m_hitObject = hitObject;
        }

        /// <summary>
        /// Create new instance filled with needed fields.
        /// </summary>
        /// <param name="hitObjectPosition">Position of the hit.</param>
        /// <param name="hitObject">Object that was hit.</param>
        /// <param name="hitBox">HitBox that was hit.</param>
        public HitTestResult(Vector2 hitObjectPosition, object hitObject, HitBox hitBox)
        {
            m_position = hitObjectPosition;
            m_hitObject = hitObject;
            m_hitBox = hitBox;
        }
    }
}
