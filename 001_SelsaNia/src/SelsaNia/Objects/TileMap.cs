/*
 * A grid of sprite tiles is positioned in the scene and can be loaded from and saved to XML. Each
 * Tile carries integer grid coordinates. Update computes each tile's world centre once from the
 * map's global translation and marks it Updated. Draw then renders only updated tiles near the
 * active camera, optionally filtered by a tile field-of-view visibility list. The Min/Max bounds
 * only shape the outline drawn by DrawGrid and are saved and loaded with the map. HitTest checks
 * points against blocked tiles and returns the crossed tile edge for the requested direction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SelsaNia.Objects.Collision;
using SelsaNia;
using SelsaNia.Graphics;

namespace SelsaNia.Objects
{
    public class TileMap : DrawableObject
    {
        /// <summary>
        /// Tile sizes are in world units and default to zero. They are used as divisors in the fov
        /// conversions, so they must be set before those run.
        /// </summary>
        private float m_tileWidth = 0;
        public float TileWidth { get { return m_tileWidth; } set { m_tileWidth = value; } }
        private float m_tileHeight = 0;
        public float TileHeight { get { return m_tileHeight; } set { m_tileHeight = value; } }
        public Vector2 TileSize { get { return new Vector2(m_tileWidth, m_tileHeight); } set { m_tileWidth = value.X; m_tileHeight = value.Y; } }

        private List<Tile> m_tiles = new List<Tile>();
        public List<Tile> Tiles { get { return m_tiles; } }

        /// <summary>
        /// Default grid bounds are X from -5 to 5 and Y from -100 to 0. They have no effect on tile
        /// placement, drawing or hit testing.
        /// </summary>
        private int m_maxX = 5;
        public int MaxX { get { return m_maxX; } set { m_maxX = value; } }
        private int m_maxY = 0;
        public int MaxY { get { return m_maxY; } set { m_maxY = value; } }
        private int m_minX = -5;
        public int MinX { get { return m_minX; } set { m_minX = value; } }
        private int m_minY = -100;
        public int MinY { get { return m_minY; } set { m_minY = value; } }

        /// <summary>
        /// Line thickness passed to Graphic.DrawLine by DrawGrid.
        /// </summary>
        private float m_gridBorderSize = 0.01f;
        public float GridBorderSize { get { return m_gridBorderSize; } set { m_gridBorderSize = value; } }
  
        //Fov
        private bool m_useTileFov = false;
        public bool UseTileFov { get { return m_useTileFov; } set { m_useTileFov = value; } }

        private TileFov m_tileFov = new TileFov( );
        /// <summary>
        /// World position of the fov viewer. Draw converts it to tile coordinates relative to the
        /// map's global position.
        /// </summary>
        private Vector2 m_tileFovPosition = new Vector2( 0, 0 );
        public Vector2 TileFovPosition { get { return m_tileFovPosition; } set { m_tileFovPosition = value; } }

        /// <summary>
        /// Reused by every Draw to hold the viewer's tile coordinates before they are passed to
        /// GetVisibilityList.
        /// </summary>
        private TileFovPosition m_tileBasedFovPosition = new TileFovPosition( 0, 0 );
 
        public TileMap()
        { }

        /// <summary>
        /// The base constructor reads the shared attributes first. Tile sizes are parsed with the
        /// invariant culture and bounds with the current culture, and unknown attributes are
        /// ignored. Tiles come from "Tile" children of a "Tiles" element; a missing X or Y defaults
        /// to 0.
        /// </summary>
        public TileMap( XmlNode node )
            : base( node )
        {
            foreach( XmlAttribute attribute in node.Attributes )
            {
                switch( attribute.Name )
                {
                    case "TileWidth":
                        m_tileWidth = Single.Parse( attribute.Value, CultureInfo.InvariantCulture );
                        break;
                    case "TileHeight":
                        m_tileHeight = Single.Parse( attribute.Value, CultureInfo.InvariantCulture );
                        break;
                    case "MaxX":
                        m_maxX = Int32.Parse(attribute.Value);
                        break;
                    case "MinX":
                        m_minX = Int32.Parse( attribute.Value );
                        break;
                    case "MaxY":
                        m_maxY = Int32.Parse( attribute.Value );
                        break;
                    case "MinY":
                        m_minY = Int32.Parse( attribute.Value );
                        break;
                }

            }

            foreach( XmlNode subNode in node.ChildNodes )
            {
                switch(subNode.Name)
                {
                    case "Tiles":
                    {
                        foreach( XmlNode tileNode in subNode.ChildNodes )
                        {
                            if(tileNode.Name=="Tile")
                            {
                                string name = "";
                                string themeName = "";
                                int x = 0;
                                int y = 0;

                                foreach(XmlAttribute attribute in tileNode.Attributes)
                                {
                                    switch (attribute.Name)
                                    {
                                        case "Name":
                                            name = attribute.Value;
                                            break;
                                        case "ThemeName":
                                            themeName = attribute.Value;
                                            break;
                                        case "X":
                                            x = Int32.Parse(attribute.Value);
                                            break;
                                        case "Y":
                                            y = Int32.Parse(attribute.Value);
                                            break;
                                    }
                                }

                                // Manager.Tile must already hold the named theme and tile; a
                                // missing theme or name throws KeyNotFoundException.
                                m_tiles.Add( new Tile( Manager.Tile.Tiles[ themeName ][ name ], x, y ) );
                            }
                        }
                        break;
                    }
                }
            }


        }

        

        /// <summary>
        /// Each tile's position is computed only once: this method never clears Updated, so it does
        /// not move tiles that were already placed.
        /// </summary>
        public override void Update(float deltaTime)
        {
            base.Update( deltaTime );
            foreach( Tile tile in m_tiles )
            {
                if(!tile.Updated)
                {
                    Vector3 scale;
                    Vector3 translation;
                    Quaternion rotation;
                    // Only the translation is used; the scale and rotation of GlobalMatrix do not
                    // affect tile positions.
                    GlobalMatrix.Decompose(out scale, out rotation, out translation);
                    Vector2 position = new Vector2(translation.X,translation.Y);

                    Vector2 tilePosition = position;
                    tilePosition.X += m_tileWidth * tile.X;
                    // For example, a map translation of (10, 20), a tile size of 2x3 and tile (4,
                    // -1) give a centre of (18, 17).
                    tilePosition.Y += m_tileHeight * tile.Y;

                    tile.CalculatedPosition = tilePosition;

                    tile.Updated = true;
                }

               
            }

            // Field-of-view state is advanced each frame only when UseTileFov is enabled.
            if( m_useTileFov )
                m_tileFov.Update( );
           
        }

        public override void Draw()
        {
            List<TileFovPosition> fovList = null;
            bool addTile = false;
            if( m_useTileFov )
            {
                // Convert.ToInt16 rounds to the nearest integer, with halves going to even. For
                // example, an offset of 5 with width 2 gives 2.5, which becomes 2. A result
                // outside the short range throws OverflowException.
                m_tileBasedFovPosition.X = Convert.ToInt16((m_tileFovPosition.X - GlobalPosition.X) / m_tileWidth);
                m_tileBasedFovPosition.Y = Convert.ToInt16(( m_tileFovPosition.Y - GlobalPosition.Y ) / m_tileHeight);
                
                fovList = m_tileFov.GetVisibilityList( m_tileBasedFovPosition );
            }
            
            // One rectangle is reused for every tile; only X and Y change per tile.
            SingleRectangle area = new SingleRectangle();
            area.Width = m_tileWidth;
            area.Height = m_tileHeight;

            // The larger tile side is added as a margin, so tiles straddling the view edge are
            // still drawn.
            float size = m_tileWidth;
            if (m_tileHeight > size)
                size = m_tileHeight;

            // The cull radius is (1 / zoom) times the viewport aspect ratio, plus the margin,
            // squared for comparison with squared distances. Width / Height is integer division,
            // so for example 1280x720 gives 1. At zoom 0.5 with a size of 1, the radius is 3 and
            // distSqr is 9.
            float distSqr = (1.0f / Manager.Camera.ActiveCamera.Zoom) * (Manager.Camera.ActiveCamera.Viewport.Width / Manager.Camera.ActiveCamera.Viewport.Height)+ size;
            distSqr *= distSqr;

 
            foreach(Tile tile in m_tiles )
            {
                //Draw visible tiles only           
                
                if (tile.Sprite != null && tile.Updated )
                {
                    //distance calc is not exact, like +-0.1 tiles but still good enough
                    if ( (Manager.Camera.ActiveCamera.GlobalPosition - tile.CalculatedPosition ).LengthSquared()<distSqr)
                    {
                        // Each tile is found by a linear search of the visibility list, and tiles
                        // not in the list are skipped. The cost grows with the number of tiles
                        // times the number of visible entries.
                        if ( fovList != null )
                        {
                            addTile = false;
                            for ( int i = 0; i < fovList.Count; i++ )
                            {
                                if ( fovList[i].X == tile.X && fovList[i].Y == tile.Y )
                                {
                                    addTile = true;
                                    break;
                                }
                            }
                            if ( !addTile )
                                continue;
                        }

                        area.X = tile.CalculatedPosition.X;
                        area.Y = tile.CalculatedPosition.Y;

                        // Drawn centred on the calculated position using the map's Depth and a
                        // white tint carrying the map's Alpha.
                        tile.Sprite.Draw(area, 0, Depth, 0.0f, new Color(1.0f, 1.0f, 1.0f, Alpha), SpriteOriginType.Middle, true, SpriteEffects.None);          
                    }
                }
            }     
        }

        /// <summary>
        /// Grid lines sit half a tile off each tile centre, so they trace cell borders, measured
        /// from the local Position. With MinX -5 and MaxX 5, i runs from -6 to 5, drawing 12
        /// vertical lines around columns -5 to 5. Each line spans rows MinY to MaxY.
        /// </summary>
        public void DrawGrid()
        {
            for(int i=m_minX-1;i<=m_maxX;i++)
            {                     
                Vector2 top = new Vector2(m_tileWidth / 2.0f + Position.X + m_tileWidth * i , m_tileHeight / 2.0f + Position.Y + m_tileHeight*(m_minY-1));
                Vector2 bottom = new Vector2(m_tileWidth / 2.0f + Position.X + m_tileWidth * i, m_tileHeight / 2.0f + Position.Y + m_tileHeight * (m_maxY));

                Manager.Graphic.DrawLine(top,bottom,m_gridBorderSize,Color.Gray,true);

               
            }
            // Horizontal lines follow the same rule: rows MinY-1 to MaxY give borders around rows
            // MinY to MaxY, spanning columns MinX to MaxX.
            for (int i = m_minY - 1; i <= m_maxY; i++)
            {                
                Vector2 left = new Vector2(m_tileWidth / 2.0f + Position.X + m_tileWidth * (m_maxX), m_tileHeight / 2.0f + Position.Y + m_tileHeight * i);
                Vector2 right = new Vector2(m_tileWidth / 2.0f + Position.X + m_tileWidth * (m_minX-1), m_tileHeight / 2.0f + Position.Y + m_tileHeight * i);

                Manager.Graphic.DrawLine(left, right, m_gridBorderSize, Color.Gray, true);
            }
        }

        public void CalculateFov()
        {           
            // Hands the whole tile list to the fov helper; Draw later only queries visibility from
            // the viewer's tile.
            m_tileFov.StartCalculateFov( m_tiles, null, true );
        }

        /// <summary>
        /// Uses the same conversion as Draw. Tile (0, 0) is centred on the map's global position,
        /// so rounding to the nearest integer picks the cell that contains the point.
        /// </summary>
        public TileFovPosition ConvertPositionToTileFovPosition(Vector2 position)
        {
            return new TileFovPosition() { X = Convert.ToInt16((position.X - GlobalPosition.X) / m_tileWidth), Y = Convert.ToInt16((position.Y - GlobalPosition.Y) / m_tileHeight) };
        }

        /// <summary>
        /// Cell (X, Y) spans from Position + (X - 0.5) * size to Position + (X + 0.5) * size, with
        /// strict bounds so points exactly on an edge miss. The first blocked tile in list order
        /// wins. Top and Left snap to the cell's lower Y or X edge, Bottom and Right to the higher
        /// one, keeping the other coordinate. For example, with Position (0, 0), size 2 and tile
        /// (1, 0), the point (2, 0.5) with Top returns (2, -1).
        /// </summary>
        public override HitTestResult HitTest( ref Vector2 position, HitTestDirection direction )
        {
            foreach(Tile tile in m_tiles)
            {
                if(tile.Blocked)
                if(position.X > Position.X + tile.X * m_tileWidth - m_tileWidth/2.0f &&
                    position.X < Position.X + (tile.X + 1) * m_tileWidth - m_tileWidth/2.0f &&
                     position.Y > Position.Y + tile.Y * m_tileHeight - m_tileHeight/2.0f &&
                    position.Y < Position.Y + (tile.Y + 1) * m_tileHeight - m_tileHeight/2.0f)
                {
                    switch (direction)
                    {
                        case HitTestDirection.Top:
                            return new HitTestResult(new Vector2(position.X, Position.Y + tile.Y * m_tileHeight - m_tileHeight/2.0f), tile);
                        case HitTestDirection.Bottom:
                            return new HitTestResult(new Vector2(position.X, Position.Y + (tile.Y + 1) * m_tileHeight - m_tileHeight/2.0f), tile);
                        case HitTestDirection.Left:
                            return new HitTestResult(new Vector2(Position.X + tile.X * m_tileWidth - m_tileWidth/2.0f, position.Y), tile);
                        case HitTestDirection.Right:
                            return new HitTestResult(new Vector2(Position.X + (tile.X + 1) * m_tileWidth - m_tileWidth/2.0f, position.Y), tile);
                    }
                }
            }
            // When no blocked tile contains the point, or the direction matches no case, the base
            // hit test decides.
            return base.HitTest( ref position, direction );
        }

        /// <summary>
        /// Returns on the first blocked tile, in tile order, that contains any of the points. The
        /// result is that point snapped to the tile's edge by the same rules as the single-point
        /// version.
        /// </summary>
        public override HitTestResult HitTest( ref Vector2[] positions, HitTestDirection direction )
        {
            foreach ( Tile tile in m_tiles )
            {
                if ( tile.Blocked )
                foreach ( Vector2 position in positions )
                {                   
                    if ( position.X > Position.X + tile.X * m_tileWidth - m_tileWidth / 2.0f &&
                        position.X < Position.X + ( tile.X + 1 ) * m_tileWidth - m_tileWidth / 2.0f &&
                         position.Y > Position.Y + tile.Y * m_tileHeight - m_tileHeight / 2.0f &&
                        position.Y < Position.Y + ( tile.Y + 1 ) * m_tileHeight - m_tileHeight / 2.0f )
                    {
                        switch ( direction )
                        {
                            case HitTestDirection.Top:
                                return new HitTestResult( new Vector2( position.X, Position.Y + tile.Y * m_tileHeight - m_tileHeight / 2.0f ), tile );
                            case HitTestDirection.Bottom:
                                return new HitTestResult( new Vector2( position.X, Position.Y + ( tile.Y + 1 ) * m_tileHeight - m_tileHeight / 2.0f ), tile );
                            case HitTestDirection.Left:
                                return new HitTestResult( new Vector2( Position.X + tile.X * m_tileWidth - m_tileWidth / 2.0f, position.Y ), tile );
                            case HitTestDirection.Right:
                                return new HitTestResult( new Vector2( Position.X + ( tile.X + 1 ) * m_tileWidth - m_tileWidth / 2.0f, position.Y ), tile );
                        }
                    }
                }
            }
            return base.HitTest( ref positions, direction );
        }

        /// <summary>
        /// With begin true, the map writes its own "TileMap" element. Its own attributes and the
        /// base attributes are written before the "Tiles" child, because attributes must come
        /// before child elements.
        /// </summary>
        public override void Save( XmlWriter writer, bool begin )
        {
            if(begin)
                writer.WriteStartElement( "TileMap" );

            
            writer.WriteAttributeString( "TileWidth", m_tileWidth.ToString( CultureInfo.InvariantCulture) );
            writer.WriteAttributeString( "TileHeight", m_tileHeight.ToString( CultureInfo.InvariantCulture ) );
            writer.WriteAttributeString( "MaxX", m_maxX.ToString( CultureInfo.InvariantCulture));
            writer.WriteAttributeString( "MinX", m_minX.ToString( CultureInfo.InvariantCulture ) );
            writer.WriteAttributeString( "MaxY", m_maxY.ToString( CultureInfo.InvariantCulture ) );
            writer.WriteAttributeString( "MinY", m_minY.ToString( CultureInfo.InvariantCulture ) );
            
            base.Save( writer, false );
            

            // Writes Name, ThemeName, X and Y for each tile, the same attributes the XML
            // constructor reads back.
            writer.WriteStartElement(  "Tiles" );
            foreach(Tile tile in m_tiles)
            {
                writer.WriteStartElement( "Tile" );

                writer.WriteAttributeString( "Name", tile.Name );
                writer.WriteAttributeString( "ThemeName", tile.ThemeName );
                writer.WriteAttributeString( "X", tile.X.ToString() );
                writer.WriteAttributeString( "Y", tile.Y.ToString() );

                writer.WriteEndElement();
            }


            writer.WriteEndElement(  );

            if(begin)
                writer.WriteEndElement( );
        }
    }
}
