/*
 * Describes a texture divided into a grid of equal-sized sprite cells, together with a name, an
 * asset name and a pivot offset. The column and row counts are recalculated from the texture size
 * whenever a texture is set. A sheet can be built from a texture and cell size, from a name alone,
 * or from an XML node. The XML path loads the texture through the content manager, registers the
 * sheet in Manager.Sprite.Sheets and can also register a matching single-animation sprite. Draw
 * turns a start cell plus a frame count into a source rectangle and maps the destination to pixels
 * through the active camera. Save writes the attributes the XML constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SelsaNia.Graphics
{
    /// <summary>
    /// Integer vector with 2 values
    /// </summary>
    public struct IntVector2
    {
        /// <summary>
        /// The variables
        /// </summary>
        private int x, y;

        /// <summary>
        /// Initialize a new IntVector2
        /// </summary>
        /// <param name="x">The x value</param>
        /// <param name="y">The y value</param>
        public IntVector2(int x, int y)
        {
            // Draw reads this as a column and row in the sheet grid, not as pixels. Because it is
            // a struct, Draw's changes to its copy never reach the caller.
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// The x value
        /// </summary>
        public int X { get { return x; } set { x = value; } }
        /// <summary>
        /// The y value
        /// </summary>
        public int Y { get { return y; } set { y = value; } }
    }
    /// <summary>
    /// Single Rectangle
    /// </summary>
    public struct SingleRectangle
    {
        /// <summary>
        /// Create a new Single Rectangle
        /// </summary>
        /// <param name="x">X position</param>
        /// <param name="y">Y position</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        public SingleRectangle(float x, float y, float width, float height)
        {
            // In Draw the units depend on cameraRelative: world units scaled by viewport height,
            // or fractions of the viewport width and height.
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Float for Rectangle X
        /// </summary>
        public float X;

        /// <summary>
        /// Float for Rectangle Y
        /// </summary>
        public float Y;

        /// <summary>
        /// Float for Rectangle Width
        /// </summary>
        public float Width;

        /// <summary>
        /// Float for Rectangle Height
        /// </summary>
        public float Height;
    }

    /// <summary>
    /// Sprite Sheet
    /// </summary>
    public class SpriteSheet
    {

        /// <summary>
        /// The texture
        /// </summary>
        private Texture2D m_texture;

        /// <summary>
        /// The width of each sprite
        /// </summary>
        private int m_iWidth;

        /// <summary>
        /// The height of each sprite
        /// </summary>
        private int m_iHeight;

        /// <summary>
        /// Width of the sprite sheet
        /// </summary>
        private int m_iWidthSprites;

        /// <summary>
        /// Height of the sprite sheet
        /// </summary>
        private int m_iHeightSprites;

        /// <summary>
        /// The name of the sprite sheet
        /// </summary>
        private string m_cName;

        /// <summary>
        /// The name of the asset
        /// </summary>
        private string m_cAssetName;

        /// <summary>
        /// The sprite offset
        /// </summary>
        private Vector2 m_offset = Vector2.Zero;

        /// <summary>
        /// The sprite width
        /// </summary>
        public int SpriteWidth { get { return m_iWidth; } set { m_iWidth = value; } }

        /// <summary>
        /// The sprite height
        /// </summary>
        public int SpriteHeight { get { return m_iHeight; } set { m_iHeight = value; } }

        /// <summary>
        /// The name of the sprite sheet
        /// </summary>
        public string Name { get { return m_cName; } set { Manager.Sprite.Sheets.Remove(m_cName); m_cName = value; Manager.Sprite.Sheets.Add(m_cName, this); } }

        /// <summary>
        /// The name of the asset
        /// </summary>
        public string AssetName { get { return m_cAssetName; } set { m_cAssetName = value; } }

        /// <summary>
        /// The texture
        /// </summary>
        public Texture2D Texture
        {
            get
            {
                return m_texture;
            }
            set
            {
                // SpriteWidth and SpriteHeight do not recompute the grid, so set them before
                // assigning a texture; with a zero cell size these divisions throw
                // DivideByZeroException.
                m_texture = value;
                // Integer division drops partial cells. For example, a 200x128 texture with 64x64
                // cells gives 3 columns and 2 rows.
                m_iWidthSprites = m_texture.Width / m_iWidth;
                m_iHeightSprites = m_texture.Height / m_iHeight;
            }
        }

        /// <summary>
        /// The sprite offset
        /// </summary>
        public Vector2 Offset { get { return m_offset; } set { m_offset = value; } }

        /// <summary>
        /// Initialize a new SpriteSheet class
        /// </summary>
        /// <param name="texture">The texture to use</param>
        /// <param name="width">The width of each sprite</param>
        /// <param name="height">The height of each sprite</param>
        public SpriteSheet(Texture2D texture, int width, int height)
        {
            // The texture must be non-null and both sizes non-zero for the grid division below. A
            // sheet made here is not added to Manager.Sprite.Sheets.
            m_texture = texture;
            m_iWidth = width;
            m_iHeight = height;
            // Save writes these "NULL" texts out unchanged.
            m_cName = "NULL";
            m_cAssetName = "NULL";

            m_iWidthSprites = m_texture.Width / m_iWidth;
            m_iHeightSprites = m_texture.Height / m_iHeight;
        }

        /// <summary>
        /// Initialize a new SpriteSheet class
        /// </summary>
        /// <param name="name">The name of the sprite sheet</param>
        public SpriteSheet(string name)
        {
            // Everything except the name is left empty. Set SpriteWidth and SpriteHeight before
            // Texture, or the Texture setter divides by zero.
            m_texture = null;
            m_iWidth = 0;
            m_iHeight = 0;
            m_cName = name;
            m_cAssetName = "NULL";
            m_iWidthSprites = 0;
            m_iHeightSprites = 0;
        }

        /// <summary>
        /// Initialize a new SpriteSheet class
        /// </summary>
        /// <param name="node">The node to load from</param>
        public SpriteSheet(XmlNode node)
        {
            string name = "";
            bool autoSprite = false;
            // Attributes may come in any order, because the grid is computed only after the loop;
            // unrecognised attribute names are ignored.
            foreach (XmlAttribute att in node.Attributes)
            {
                switch(att.Name)
                {
                    case "Name":
                        name = att.Value;
                        m_cName = att.Value;
                        break;

                    case "AssetName":
                        // The texture is loaded as soon as the attribute is read, through the
                        // game's content manager.
                        m_texture = Manager.Content.Game.Load<Texture2D>(att.Value);
                        m_cAssetName = att.Value;
                        break;

                    case "SpriteWidth":
                        // Convert.ToInt32 throws FormatException on non-numeric text.
                        m_iWidth = Convert.ToInt32(att.Value);
                        break;

                    case "SpriteHeight":
                        m_iHeight = Convert.ToInt32(att.Value);
                        break;

                    case "OffsetX":
                        // Convert.ToSingle parses with the current culture, as Save's ToString
                        // also writes with it.
                        m_offset.X = Convert.ToSingle(att.Value);
                        break;

                    case "OffsetY":
                        m_offset.Y = Convert.ToSingle(att.Value);
                        break;

                    case "AutoSprite":
                        autoSprite = bool.Parse(att.Value);
                        break;
                }
            }
            // AssetName, SpriteWidth and SpriteHeight must all have been present. Otherwise the
            // texture is null or a divisor is zero here.
            m_iWidthSprites = m_texture.Width / m_iWidth;
            m_iHeightSprites = m_texture.Height / m_iHeight;

            // The sheet is registered under the Name attribute.
            Manager.Sprite.Sheets.Add(name, this);

            // AutoSprite creates a Sprite with the sheet's name whose only animation, "BASE",
            // points at this sheet. Save does not write AutoSprite, so a saved sheet reloads
            // without it.
            if (autoSprite)
            {
                Sprite s = new Sprite(name);
                SpriteAnimation anim = new SpriteAnimation(s, "BASE");
                // The animation refers to the sheet by name, the same key the sheet was just
                // registered under.
                anim.Sheet = name;
                s.Animations["BASE"] = anim;

                Manager.Sprite.Sprites.Add(name, s);
            }
        }

        /// <summary>
        /// Draws one cell of the sheet at a destination given in world or screen-fraction units, at
        /// a chosen pivot. It uses whichever sprite batch is currently open, or opens its own.
        /// </summary>
        public void Draw(IntVector2 sourcePosition, SingleRectangle destinationRectangle, int frameNumber, float rotation, float depth, float cameraDistance, Color colorTint, SpriteOriginType origin, bool cameraRelative, SpriteEffects flipEffect)
        {
            // Advances frameNumber cells in row-major order from the start cell. For example, with
            // 4 columns, start (2,0) and frame 3: 2+3 >= 4, so Y becomes 1, frame becomes
            // 3-(4-2)=1 and X becomes 0. Then X becomes 1, giving cell (1,1). Rows are not bounded
            // here, so the caller keeps frames within the sheet. A frame of 0 or less leaves the
            // start cell unchanged.
            while (frameNumber > 0)
            {
                if (sourcePosition.X + frameNumber >= m_iWidthSprites)
                {
                    sourcePosition.Y += 1;
                    frameNumber -= m_iWidthSprites - sourcePosition.X;
                    sourcePosition.X = 0;
                }
                else
                {
                    sourcePosition.X += frameNumber;
                    frameNumber = 0;
                }
            }

            Rectangle dest = new Rectangle();
            // Converts the cell to pixels; cell (1,1) on a 64x64 sheet gives (64,64,64,64).
            Rectangle source = new Rectangle(sourcePosition.X * m_iWidth, sourcePosition.Y * m_iHeight, m_iWidth, m_iHeight);
            Vector2 originPosition = new Vector2(0);


            // The origin is in source-texel units, relative to the source rectangle. For example,
            // Middle on a 64x48 cell gives (32,24). An origin type not matched below stays at
            // (0,0).
            if (origin == SpriteOriginType.TopLeft)
            {
                originPosition.X = 0;
                originPosition.Y = 0;
            }
            else if (origin == SpriteOriginType.TopMiddle)
            {
                originPosition.X = m_iWidth / 2f;
                originPosition.Y = 0;
            }
            else if (origin == SpriteOriginType.TopRight)
            {
                originPosition.X = m_iWidth;
                originPosition.Y = 0;
            }
            else if (origin == SpriteOriginType.Left)
            {
                originPosition.X = 0;
                originPosition.Y = m_iHeight / 2f;
            }
            else if (origin == SpriteOriginType.Middle)
            {
                originPosition.X = m_iWidth / 2f;
                originPosition.Y = m_iHeight / 2f;
            }
            else if (origin == SpriteOriginType.Right)
            {
                originPosition.X = m_iWidth;
                originPosition.Y = m_iHeight / 2f;
            }
            else if (origin == SpriteOriginType.BottomLeft)
            {
                originPosition.X = 0;
                originPosition.Y = m_iHeight;
            }
            else if (origin == SpriteOriginType.BottomMiddle)
            {
                originPosition.X = m_iWidth / 2f;
                originPosition.Y = m_iHeight;
            }
            else if (origin == SpriteOriginType.BottomRight)
            {
                originPosition.X = m_iWidth;
                originPosition.Y = m_iHeight;
            }
            // The sheet offset is added after every origin choice, shifting the pivot in texel
            // space.
            originPosition += m_offset;

            Objects.Camera camera = Manager.Camera.ActiveCamera;
            // In camera-relative mode, one world unit equals the viewport height at zoom 1, and
            // positions are measured from the camera and centred in the viewport.
            if (cameraRelative)
            {
                if (cameraDistance != 0)
                {
                    // cameraDistance blends the zoom toward 1: with Zoom 2 and distance 0.5, zoom
                    // is 1.5. The added GlobalPosition*cameraDistance term cancels part of the
                    // camera offset. At distance 1, (X - cam) + cam leaves X, so the sprite no
                    // longer follows the camera.
                    float zoom = camera.Zoom + (1 - camera.Zoom) * cameraDistance;
                    dest.X = (int)(camera.Viewport.Height * (((destinationRectangle.X - camera.GlobalPosition.X) + camera.GlobalPosition.X * cameraDistance) * zoom) + camera.Viewport.Width / 2);
                    dest.Y = (int)(camera.Viewport.Height * (((destinationRectangle.Y - camera.GlobalPosition.Y) + camera.GlobalPosition.Y * cameraDistance) * zoom) + camera.Viewport.Height / 2);
                    // Subtracting 0.5, truncating and adding 1 rounds positive sizes to nearest:
                    // 10.2 gives 10 and 10.7 gives 11.
                    dest.Width = (int)(camera.Viewport.Height * destinationRectangle.Width * zoom - 0.5f) + 1;
                    dest.Height = (int)(camera.Viewport.Height * destinationRectangle.Height * zoom - 0.5f) + 1;
                }
                else
                {
                    dest.X = (int)(camera.Viewport.Height * ((destinationRectangle.X - camera.GlobalPosition.X) * camera.Zoom)) + camera.Viewport.Width / 2;
                    dest.Y = (int)(camera.Viewport.Height * ((destinationRectangle.Y - camera.GlobalPosition.Y) * camera.Zoom)) + camera.Viewport.Height / 2;
                    // Truncating and then adding 1 makes the size one pixel larger than the
                    // truncated value: 10.2 gives 11.
                    dest.Width = (int)(camera.Viewport.Height * destinationRectangle.Width * camera.Zoom) + 1;
                    dest.Height = (int)(camera.Viewport.Height * destinationRectangle.Height * camera.Zoom) + 1;
                }
            }
            else
            {
                // In screen mode, X and Y are fractions of the viewport. Convert.ToInt32 rounds to
                // nearest, with halves going to the even integer.
                dest.X = Convert.ToInt32(camera.Viewport.Width * destinationRectangle.X);
                dest.Y = Convert.ToInt32(camera.Viewport.Height * destinationRectangle.Y);
                // If both sizes are given, both are used. If only one is given, the other follows
                // the cell's aspect ratio. If both are zero, the destination stays 0x0.
                if (destinationRectangle.Width != 0 && destinationRectangle.Height != 0)
                {
                    dest.Width = Convert.ToInt32(camera.Viewport.Width * destinationRectangle.Width);
                    dest.Height = Convert.ToInt32(camera.Viewport.Height * destinationRectangle.Height);
                }
                else if(destinationRectangle.Width != 0)
                {
                    dest.Width = Convert.ToInt32(camera.Viewport.Width * destinationRectangle.Width);
                    // For example, width 0.1 on an 800-pixel viewport gives 80 pixels; a 64x32
                    // cell then gets a height of 80*0.5 = 40.
                    float heightOverWidth = m_iHeight / Convert.ToSingle(m_iWidth);
                    dest.Height = Convert.ToInt32(dest.Width * heightOverWidth);
                }
                else if (destinationRectangle.Height != 0)
                {
                    dest.Height = Convert.ToInt32(camera.Viewport.Height * destinationRectangle.Height);
                    float widthOverHeight = m_iWidth / Convert.ToSingle(m_iHeight);
                    dest.Width = Convert.ToInt32(dest.Height * widthOverHeight);
                }
            }

            // If the main batch is open, the sprite goes into it. Otherwise it goes into the GUI
            // batch if that is open. Otherwise a one-off immediate alpha-blended batch brackets
            // this single draw, because SpriteBatch.Draw outside Begin/End throws
            // InvalidOperationException.
            if (!Manager.Graphic.IsDrawing)
            {
                if (!Manager.GUI.IsDrawing)
                {
                    Manager.Graphic.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                    Manager.Graphic.SpriteBatch.Draw(m_texture, dest, source, colorTint, rotation, originPosition, flipEffect, depth);
                    Manager.Graphic.SpriteBatch.End();
                }
                else
                    Manager.GUI.SpriteBatch.Draw(m_texture, dest, source, colorTint, rotation, originPosition, flipEffect, depth);
            }
            else
                Manager.Graphic.SpriteBatch.Draw(m_texture, dest, source, colorTint, rotation, originPosition, flipEffect, depth);
        }

        /// <summary>
        /// Save the sprite sheet
        /// </summary>
        /// <param name="writer">The xml writer</param>
        public void Save(XmlTextWriter writer)
        {
            // Writes the attributes the XML constructor reads, in its format. Floats use
            // current-culture ToString, matching Convert.ToSingle on load.
            writer.WriteStartElement("SpriteSheet");
            writer.WriteAttributeString("Name", m_cName);
            writer.WriteAttributeString("AssetName", m_cAssetName);
            writer.WriteAttributeString("SpriteWidth", m_iWidth.ToString());
            writer.WriteAttributeString("SpriteHeight", m_iHeight.ToString());
            writer.WriteAttributeString("OffsetX", m_offset.X.ToString());
            writer.WriteAttributeString("OffsetY", m_offset.Y.ToString());
            writer.WriteEndElement();
        }
    }
}
