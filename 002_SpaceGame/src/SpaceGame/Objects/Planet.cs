/*
 * Builds a spinning planet from two sprite copies: a tinted body and a shading layer attached as a
 * child. The shading layer is slightly larger and sits at a smaller depth value than the body.
 * Each update turns the body and the shading in opposite directions at the same rate, 0.03 per
 * second scaled by deltaTime, and then runs the base update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SelsaNia;
using SelsaNia.Graphics;
using SelsaNia.Objects;
using SelsaNia.Objects.Particles;

namespace SpaceGame.Objects
{
    public class Planet : SpriteObject
    {
        private SpriteObject m_shading;

        public Planet(string planetSprite, string shadingSprite, Color color)
        {
            Name = "Planet";
            IsSearchable = false;

            SpriteOrigin = SpriteOriginType.Middle;
            Sprite = Manager.Sprite.GetSpriteCopy(planetSprite);
            Sprite.ChangeAnimation("BASE", false);

            Color = color;
            Size = Vector2.One;

            // The body uses depth 0.99 and the shading uses 0.98, so the two layers keep a fixed
            // order between themselves.
            Depth = 0.99f;
            CameraDistance = 0.9f;

            m_shading = new SpriteObject();
            m_shading.SpriteOrigin = SpriteOriginType.Middle;
            m_shading.Sprite = Manager.Sprite.GetSpriteCopy(shadingSprite);
            m_shading.Sprite.ChangeAnimation("BASE", false);
            // At 1.01 against the body's size of 1, the shading reaches just past the planet's
            // edge.
            m_shading.Size = Vector2.One * 1.01f;
            m_shading.Depth = 0.98f;
            m_shading.CameraDistance = 0.9f;

            AddChild(m_shading);
        }

        public override void Update(float deltaTime)
        {
            // Opposite signs make the shading turn against the body; over one second at deltaTime
            // 1 the two differ by 0.06.
            Rotate(0.03f * deltaTime);
            m_shading.Rotate(-0.03f * deltaTime);

            base.Update(deltaTime);
        }
    }
}
