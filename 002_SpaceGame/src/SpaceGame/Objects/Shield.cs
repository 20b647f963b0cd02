/*
 * A shield sprite that fades out: alpha drops by deltaTime per frame from startAlpha and the
 * sprite removes itself at zero. Subtracting the parent's rotation keeps it at angle m_rotation
 * when child rotation adds to the parent's.
 */
using SelsaNia.Objects;
using SelsaNia;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;

namespace SpaceGame.Objects
{
    public class Shield : SpriteObject
    {
        private float m_rotation;

        public Shield(float startAlpha, float rotation)
        {
            Size = new Vector2(0.8f, 0.8f);

            Sprite = Manager.Sprite.GetSpriteCopy("Shield");
            Sprite.ChangeAnimation("BASE", true);

            Alpha = startAlpha;

            m_rotation = rotation;
        }

        public override void Update(float deltaTime)
        {
            Rotation = m_rotation - ((TransformObject)Parent).Rotation;

            Alpha -= deltaTime;

            if (Alpha < 0)
            {
                Alpha = 0;
                Parent.RemoveChild(this);
            }

            base.Update(deltaTime);
        }
    }
}
