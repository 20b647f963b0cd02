/*
 * An immutable record of a single collision: the object hit, the HitBox involved and the position
 * where contact occurred. All three are set once by the constructor and exposed read-only.
 */
using System;
using SelsaNia.Objects;
using Microsoft.Xna.Framework;

namespace SelsaNia.Objects.Collision
{
    public class CollisionResult
    {
        public object Object { get { return m_hitObject; } }
        private object m_hitObject = null;
        public HitBox HitBox { get { return m_hitBox; } }
        private HitBox m_hitBox = null;
        public Vector2 HitPosition { get { return m_hitPosition; } }
        private Vector2 m_hitPosition = Vector2.Zero;


        public CollisionResult(object hitObject, HitBox hitBox, Vector2 hitPosition)
        {
            m_hitObject = hitObject;
            m_hitBox = hitBox;
            m_hitPosition = hitPosition;
        }
    }
}
