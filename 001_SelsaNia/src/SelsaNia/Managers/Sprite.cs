using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using SelsaNia.Graphics;

namespace SelsaNia.Managers
{
    /// <summary>
    /// Sprite manager: loaded sprite sheets and the sprites drawn from them.
    /// </summary>
    public class Sprite
    {
        #region Fields

        /// <summary>
        /// Keyed by name. Dictionary.Add throws ArgumentException on a repeated name, so loading
        /// two sheets with autoSprite under one name throws.
        /// </summary>
        private Dictionary<string, Graphics.Sprite> m_sprites = new Dictionary<string, Graphics.Sprite>();
        private Dictionary<string, SpriteSheet> m_sheets = new Dictionary<string, SpriteSheet>();

        #endregion
        #region Properties

        /// <summary>
        /// Gets the loaded sprites by name.
        /// </summary>
        public Dictionary<string, Graphics.Sprite> Sprites { get { return m_sprites; } }

        /// <summary>
        /// Gets the loaded sprite sheets by name.
        /// </summary>
        public Dictionary<string, SpriteSheet> Sheets { get { return m_sheets; } }

        #endregion
        #region Methods

        /// <summary>
        /// Loads a sprite sheet from the game's content.
        /// </summary>
        /// <param name="name">Name of the sheet.</param>
        /// <param name="assetName">Texture asset.</param>
        /// <param name="width">Width of one frame.</param>
        /// <param name="height">Height of one frame.</param>
        /// <param name="autoSprite">True to also create a sprite of that name with the animation "BASE".</param>
        public void LoadSpriteSheet(string name, string assetName, int width, int height, bool autoSprite)
        {
            // Game and engine loads share one path; only the ContentManager that supplies the
            // texture differs.
            LoadSpriteSheet(Manager.Content.Game, name, assetName, width, height, autoSprite);
        }

        /// <summary>
        /// Loads a sprite sheet and its sprite from the engine's content.
        /// </summary>
        /// <param name="name">Name of the sheet and sprite.</param>
        /// <param name="assetName">Texture asset.</param>
        /// <param name="width">Width of one frame.</param>
        /// <param name="height">Height of one frame.</param>
        public void LoadSpriteSheetEngine(string name, string assetName, int width, int height)
        {
            // Engine sheets always create their sprite, so the name must not already be used by a
            // sprite.
            LoadSpriteSheet(Manager.Content.Engine, name, assetName, width, height, true);
        }

        /// <summary>
        /// Loads a sprite sheet from a content manager.
        /// </summary>
        private void LoadSpriteSheet(ContentManager content, string name, string assetName, int width, int height, bool autoSprite)
        {
            SpriteSheet sheet = new SpriteSheet(content.Load<Texture2D>(assetName), width, height);
            sheet.Name = name;
            sheet.AssetName = assetName;

            if (autoSprite)
            {
                Graphics.Sprite sprite = new Graphics.Sprite(name);
                // The animation points at its sheet by name, so the sprite, its animation and the
                // sheet all share this one name.
                new SpriteAnimation(sprite, "BASE").Sheet = name;
                // Throws ArgumentException if a sprite of this name is already loaded.
                m_sprites.Add(name, sprite);
            }
        }

        /// <summary>
        /// Gets a copy of a loaded sprite, with its own animation state.
        /// </summary>
        /// <param name="name">Name of the sprite.</param>
        /// <returns>The copy.</returns>
        public Graphics.Sprite GetSpriteCopy(string name)
        {
            // The indexer throws KeyNotFoundException when no sprite of that name is loaded.
            return new Graphics.Sprite(m_sprites[name]);
        }

        #endregion
    }
}
