/*
 * Answers collision queries against a list of registered TransformObjects. Add and Remove maintain
 * the list. Check finds the first box overlapping a mover placed at a proposed position.
 * CheckClose collects everything whose box lies roughly within a radius. CheckRay gathers every
 * box edge crossed by a segment, using CheckLineIntersection for each edge. Each query walks the
 * list in registration order and expands a TileMap into its blocked tiles, each a TileSize box
 * centred on CalculatedPosition. Any other object is a HitBox.Size box centred on GlobalPosition
 * plus HitBox.Offset.
 */
#region

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SelsaNia.Objects;
using SelsaNia.Objects.Collision;

#endregion

namespace SelsaNia.Managers
{
    /// <summary>
    ///     Collision detection and resolution.
    ///     <para></para>
    ///     Manager for all collisions.
    ///     <para></para>
    ///     Collisions are defined by the TransformObjects that are added.
    /// </summary>
    public class Collision
    {
        #region Private Fields

        /// <summary>
        ///     List with all objects to check.
        /// </summary>
        private List<TransformObject> m_collisionObjects = new List<TransformObject>();

        /// <summary>
        /// Tolerance on the cross product of the two segment directions in CheckLineIntersection;
        /// any value within ±0.00001 is treated as parallel.
        /// </summary>
        private const float m_epsilon = 0.00001f;

        #endregion

        #region Internal Methods

        /// <summary>
        ///     Add an object as collider.
        /// </summary>
        internal void Add(TransformObject collisionObject)
        {
            // Duplicates are not checked, so an object added twice is tested twice per query.
            m_collisionObjects.Add(collisionObject);
        }

        /// <summary>
        ///     Remove an object as collider.
        /// </summary>
        internal void Remove(TransformObject collisionObject)
        {
            // List.Remove drops only the first matching entry and does nothing if the object is
            // absent, so an object added twice stays registered after one call.
            m_collisionObjects.Remove(collisionObject);
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Check for collision for a given position (given as vector to allow easy "predictive collision detection")
        /// </summary>
        public HitTestResult Check(TransformObject collisionObject, Vector2 position, float maximumCheckDistanceSquared)
        {
            // Returns the first overlap found, in list order and then in the order a tile map's
            // Tiles enumerate, or null if nothing overlaps; later overlaps are not reported.
            // maximumCheckDistanceSquared has three cases. A value of 0 tests every candidate. A
            // positive value tests only candidates whose reference point is closer than its square
            // root. A negative value passes none, so the method returns null.
            for (int i = 0; i < m_collisionObjects.Count; i++)
            {
                // The querying object is skipped so it never reports itself; if the querying
                // object is the tile map, all its tiles are skipped too.
                if (m_collisionObjects[i] != collisionObject)
                {
                    // A tile map is never tested as one box; each of its tiles is tested
                    // separately.
                    if (m_collisionObjects[i] is TileMap)
                    {
                        TileMap tileMap = (TileMap)m_collisionObjects[i];

                        foreach (Objects.Tile tile in tileMap.Tiles)
                        {
                            // Tiles whose Blocked is false never collide.
                            if (tile.Blocked)
                            {
                                // A value of 0 falls to the unfiltered else branch; a negative
                                // value reaches neither branch.
                                if (maximumCheckDistanceSquared != 0)
                                {
                                    if (maximumCheckDistanceSquared > 0)
                                    {
                                        // The filter compares position itself, without the mover's
                                        // HitBox.Offset, against the tile centre. A tile whose
                                        // centre is beyond the limit is skipped even if its box
                                        // would overlap.
                                        if ((position - tile.CalculatedPosition).LengthSquared() <
                                            maximumCheckDistanceSquared)
                                        {
                                            float aMinX = tile.CalculatedPosition.X - tileMap.TileSize.X / 2f;
                                            float aMaxX = tile.CalculatedPosition.X + tileMap.TileSize.X / 2f;
                                            float aMinY = tile.CalculatedPosition.Y - tileMap.TileSize.Y / 2f;
                                            float aMaxY = tile.CalculatedPosition.Y + tileMap.TileSize.Y / 2f;

                                            // The mover's box is built at the proposed position,
                                            // not at its current GlobalPosition, which lets a
                                            // caller test a move before making it.
                                            float bMinX = position.X + collisionObject.HitBox.Offset.X -
                                                          collisionObject.HitBox.Size.X / 2f;

                                            float bMaxX = position.X + collisionObject.HitBox.Offset.X +
                                                          collisionObject.HitBox.Size.X / 2f;

                                            float bMinY = position.Y + collisionObject.HitBox.Offset.Y -
                                                          collisionObject.HitBox.Size.Y / 2f;

                                            float bMaxY = position.Y + collisionObject.HitBox.Offset.Y +
                                                          collisionObject.HitBox.Size.Y / 2f;

                                            // Strict comparisons treat boxes that only touch as
                                            // apart. Take a 32x32 tile centred at (16, 16) and a
                                            // 16x16 mover with zero offset. Position (40, 16)
                                            // gives bMinX 32, equal to aMaxX 32, so there is no
                                            // hit; position (39, 16) gives bMinX 31 and a hit.
                                            if (aMinX < bMaxX && bMinX < aMaxX && aMinY < bMaxY && bMinY < aMaxY)
                                            {
                                                // The tile's box is returned as a new HitBox with
                                                // zero offset and TileSize, placed at the tile
                                                // centre.
                                                return new HitTestResult(
                                                    tile.CalculatedPosition,
                                                    tile,
                                                    new HitBox(Vector2.Zero, tileMap.TileSize));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Same overlap test as the filtered branch, run for every
                                    // blocked tile when the limit is 0.
                                    float aMinX = tile.CalculatedPosition.X - tileMap.TileSize.X / 2f;
                                    float aMaxX = tile.CalculatedPosition.X + tileMap.TileSize.X / 2f;
                                    float aMinY = tile.CalculatedPosition.Y - tileMap.TileSize.Y / 2f;
                                    float aMaxY = tile.CalculatedPosition.Y + tileMap.TileSize.Y / 2f;

                                    float bMinX = position.X + collisionObject.HitBox.Offset.X -
                                                  collisionObject.HitBox.Size.X / 2f;

                                    float bMaxX = position.X + collisionObject.HitBox.Offset.X +
                                                  collisionObject.HitBox.Size.X / 2f;

                                    float bMinY = position.Y + collisionObject.HitBox.Offset.Y -
                                                  collisionObject.HitBox.Size.Y / 2f;

                                    float bMaxY = position.Y + collisionObject.HitBox.Offset.Y +
                                                  collisionObject.HitBox.Size.Y / 2f;

                                    if (aMinX < bMaxX && bMinX < aMaxX && aMinY < bMaxY && bMinY < aMaxY)
                                    {
                                        return new HitTestResult(
                                            tile.CalculatedPosition,
                                            tile,
                                            new HitBox(Vector2.Zero, tileMap.TileSize));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (maximumCheckDistanceSquared != 0)
                        {
                            if (maximumCheckDistanceSquared > 0)
                            {
                                // For other objects, the filter measures to GlobalPosition and
                                // again ignores both HitBox offsets.
                                if ((position - m_collisionObjects[i].GlobalPosition).LengthSquared() <
                                    maximumCheckDistanceSquared)
                                {
                                    // The candidate's box is centred on GlobalPosition plus its
                                    // HitBox.Offset, the same rule used for the mover's box.
                                    float aMinX = m_collisionObjects[i].GlobalPosition.X +
                                                  m_collisionObjects[i].HitBox.Offset.X
                                                  - m_collisionObjects[i].HitBox.Size.X / 2f;

                                    float aMaxX = m_collisionObjects[i].GlobalPosition.X +
                                                  m_collisionObjects[i].HitBox.Offset.X
                                                  + m_collisionObjects[i].HitBox.Size.X / 2f;

                                    float aMinY = m_collisionObjects[i].GlobalPosition.Y +
                                                  m_collisionObjects[i].HitBox.Offset.Y
                                                  - m_collisionObjects[i].HitBox.Size.Y / 2f;

                                    float aMaxY = m_collisionObjects[i].GlobalPosition.Y +
                                                  m_collisionObjects[i].HitBox.Offset.Y
                                                  + m_collisionObjects[i].HitBox.Size.Y / 2f;

                                    float bMinX = position.X + collisionObject.HitBox.Offset.X -
                                                  collisionObject.HitBox.Size.X / 2f;

                                    float bMaxX = position.X + collisionObject.HitBox.Offset.X +
                                                  collisionObject.HitBox.Size.X / 2f;

                                    float bMinY = position.Y + collisionObject.HitBox.Offset.Y -
                                                  collisionObject.HitBox.Size.Y / 2f;

                                    float bMaxY = position.Y + collisionObject.HitBox.Offset.Y +
                                                  collisionObject.HitBox.Size.Y / 2f;

                                    if (aMinX < bMaxX && bMinX < aMaxX && aMinY < bMaxY && bMinY < aMaxY)
                                    {
                                        // Unlike the tile case, the object's own HitBox instance
                                        // is returned together with its GlobalPosition.
                                        return new HitTestResult(
                                            m_collisionObjects[i].GlobalPosition,
                                            m_collisionObjects[i],
                                            m_collisionObjects[i].HitBox);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unfiltered branch for other objects, with the same box test as
                            // above.
                            float aMinX = m_collisionObjects[i].GlobalPosition.X +
                                          m_collisionObjects[i].HitBox.Offset.X
                                          - m_collisionObjects[i].HitBox.Size.X / 2f;

                            float aMaxX = m_collisionObjects[i].GlobalPosition.X +
                                          m_collisionObjects[i].HitBox.Offset.X
                                          + m_collisionObjects[i].HitBox.Size.X / 2f;

                            float aMinY = m_collisionObjects[i].GlobalPosition.Y +
                                          m_collisionObjects[i].HitBox.Offset.Y
                                          - m_collisionObjects[i].HitBox.Size.Y / 2f;

                            float aMaxY = m_collisionObjects[i].GlobalPosition.Y +
                                          m_collisionObjects[i].HitBox.Offset.Y
                                          + m_collisionObjects[i].HitBox.Size.Y / 2f;

                            float bMinX = position.X + collisionObject.HitBox.Offset.X -
                                          collisionObject.HitBox.Size.X / 2f;

                            float bMaxX = position.X + collisionObject.HitBox.Offset.X +
                                          collisionObject.HitBox.Size.X / 2f;

                            float bMinY = position.Y + collisionObject.HitBox.Offset.Y -
                                          collisionObject.HitBox.Size.Y / 2f;

                            float bMaxY = position.Y + collisionObject.HitBox.Offset.Y +
                                          collisionObject.HitBox.Size.Y / 2f;

                            if (aMinX < bMaxX && bMinX < aMaxX && aMinY < bMaxY && bMinY < aMaxY)
                            {
                                return new HitTestResult(
                                    m_collisionObjects[i].GlobalPosition,
                                    m_collisionObjects[i],
                                    m_collisionObjects[i].HitBox);
                            }
                        }
                    }
                }
            }

            // Reached when no candidate overlapped, which includes an empty list, a list holding
            // only the querying object and any negative distance limit.
            return null;
        }

        /// <summary>
        /// Gathers candidates near a point for later, finer tests. There is no self-skip, so a
        /// caller's own registered object is included when near enough. position is passed by ref
        /// but only read. The out list is created fresh, so it is empty rather than null when
        /// nothing is near.
        /// </summary>
        public void CheckClose(ref Vector2 position, float distance, out List<CollisionResult> result)
        {
            result = new List<CollisionResult>();

            for (int i = 0; i < m_collisionObjects.Count; i++)
            {
                if (m_collisionObjects[i] is TileMap)
                {
                    TileMap tileMap = (TileMap)m_collisionObjects[i];

                    foreach (Objects.Tile tile in tileMap.Tiles)
                    {
                        if (tile.Blocked)
                        {
                            // The threshold adds the squared tile size to the squared radius. With
                            // distance 10 and a 32x32 tile, the limit is 100 + 2048 = 2148, so
                            // tiles whose centres lie within about 46.3 units are kept. The sign
                            // of distance does not matter, since it is squared.
                            if ((tile.CalculatedPosition - position).LengthSquared() <
                                (distance * distance) + tileMap.TileSize.LengthSquared())
                            {
                                // Tile entries carry a new zero-offset HitBox of TileSize and the
                                // tile centre as their point.
                                result.Add(new CollisionResult(
                                    tile,
                                    new HitBox(Vector2.Zero, tileMap.TileSize),
                                    tile.CalculatedPosition));
                            }
                        }
                    }
                }
                else
                {
                    // For objects, the distance is taken from the box centre, GlobalPosition plus
                    // HitBox.Offset, but the entry records GlobalPosition without the offset.
                    if ((m_collisionObjects[i].GlobalPosition + m_collisionObjects[i].HitBox.Offset - position)
                        .LengthSquared() < (distance * distance) + m_collisionObjects[i].HitBox.Size.LengthSquared())
                    {
                        result.Add(new CollisionResult(
                            m_collisionObjects[i],
                            m_collisionObjects[i].HitBox,
                            m_collisionObjects[i].GlobalPosition));
                    }
                }
            }
        }

        /// <summary>
        ///     Check which objects are colliding with a given ray.
        /// </summary>
        public bool CheckRay(
            Vector2 start,
            Vector2 end,
            out List<CollisionResult> result,
            bool onlyOnePerObject,
            float maximumCheckDistanceSquared)
        {
            // Each call starts a new list, so the out value is never null. Entries follow list
            // order and then edge order (top, bottom, left, right), not distance along the ray, so
            // finding the nearest hit means comparing the stored points. There is no self-skip, so
            // a ray starting inside a registered box reports that box's edges. The distance filter
            // works as in Check but measures from start, and a negative value yields no entries.
            result = new List<CollisionResult>();

            // These corners are reused for every candidate and overwritten before each box's edge
            // tests.
            Vector2 topLeftHitBox = Vector2.Zero;
            Vector2 topRightHitBox = Vector2.Zero;
            Vector2 bottomLeftHitBox = Vector2.Zero;
            Vector2 bottomRightHitBox = Vector2.Zero;

            Vector2 intersection = Vector2.Zero;

            for (int i = 0; i < m_collisionObjects.Count; i++)
            {
                if (m_collisionObjects[i] is TileMap)
                {
                    TileMap tileMap = (TileMap)m_collisionObjects[i];

                    foreach (Objects.Tile tile in tileMap.Tiles)
                    {
                        if (tile.Blocked)
                        {
                            if (maximumCheckDistanceSquared != 0)
                            {
                                if (maximumCheckDistanceSquared > 0)
                                {
                                    if ((start - tile.CalculatedPosition).LengthSquared() <
                                        maximumCheckDistanceSquared)
                                    {
                                        topLeftHitBox.X = tile.CalculatedPosition.X - tileMap.TileSize.X / 2f;
                                        topLeftHitBox.Y = tile.CalculatedPosition.Y - tileMap.TileSize.Y / 2f;

                                        topRightHitBox.X = tile.CalculatedPosition.X + tileMap.TileSize.X / 2f;
                                        topRightHitBox.Y = tile.CalculatedPosition.Y - tileMap.TileSize.Y / 2f;

                                        bottomLeftHitBox.X = tile.CalculatedPosition.X - tileMap.TileSize.X / 2f;
                                        bottomLeftHitBox.Y = tile.CalculatedPosition.Y + tileMap.TileSize.Y / 2f;

                                        bottomRightHitBox.X = tile.CalculatedPosition.X + tileMap.TileSize.X / 2f;
                                        bottomRightHitBox.Y = tile.CalculatedPosition.Y + tileMap.TileSize.Y / 2f;

                                        if (CheckLineIntersection(
                                            ref start,
                                            ref end,
                                            ref topLeftHitBox,
                                            ref topRightHitBox,
                                            out intersection))
                                        {
                                            // Each entry stores the crossing point, not the tile
                                            // centre.
                                            result.Add(
                                                new CollisionResult(
                                                    tile,
                                                    new HitBox(Vector2.Zero, tileMap.TileSize),
                                                    intersection));

                                            // Here continue moves to the next tile and skips the
                                            // remaining edges, so at most one entry per tile is
                                            // added. Without the flag, a segment passing through a
                                            // box usually adds two entries, one per crossed edge.
                                            if (onlyOnePerObject)
                                            {
                                                continue;
                                            }
                                        }

                                        if (CheckLineIntersection(
                                            ref start,
                                            ref end,
                                            ref bottomLeftHitBox,
                                            ref bottomRightHitBox,
                                            out intersection))
                                        {
                                            result.Add(
                                                new CollisionResult(
                                                    tile,
                                                    new HitBox(Vector2.Zero, tileMap.TileSize),
                                                    intersection));

                                            if (onlyOnePerObject)
                                            {
                                                continue;
                                            }
                                        }

                                        // The left edge starts at the top-left corner. A ray
                                        // passing exactly through that corner is rejected by both
                                        // the top and left edges, because CheckLineIntersection
                                        // refuses an edge parameter of 0. Through the top-right
                                        // corner, the top edge accepts the ray with a parameter of
                                        // 1.
                                        if (CheckLineIntersection(
                                            ref start,
                                            ref end,
                                            ref topLeftHitBox,
                                            ref bottomLeftHitBox,
                                            out intersection))
                                        {
                                            result.Add(
                                                new CollisionResult(
                                                    tile,
                                                    new HitBox(Vector2.Zero, tileMap.TileSize),
                                                    intersection));

                                            if (onlyOnePerObject)
                                            {
                                                continue;
                                            }
                                        }

                                        // The right edge is tested last, so no continue follows
                                        // it.
                                        if (CheckLineIntersection(
                                            ref start,
                                            ref end,
                                            ref topRightHitBox,
                                            ref bottomRightHitBox,
                                            out intersection))
                                        {
                                            result.Add(
                                                new CollisionResult(
                                                    tile,
                                                    new HitBox(Vector2.Zero, tileMap.TileSize),
                                                    intersection));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Unfiltered branch for tiles, with the same four edge tests in
                                // the same order.
                                topLeftHitBox.X = tile.CalculatedPosition.X - tileMap.TileSize.X / 2f;
                                topLeftHitBox.Y = tile.CalculatedPosition.Y - tileMap.TileSize.Y / 2f;

                                topRightHitBox.X = tile.CalculatedPosition.X + tileMap.TileSize.X / 2f;
                                topRightHitBox.Y = tile.CalculatedPosition.Y - tileMap.TileSize.Y / 2f;

                                bottomLeftHitBox.X = tile.CalculatedPosition.X - tileMap.TileSize.X / 2f;
                                bottomLeftHitBox.Y = tile.CalculatedPosition.Y + tileMap.TileSize.Y / 2f;

                                bottomRightHitBox.X = tile.CalculatedPosition.X + tileMap.TileSize.X / 2f;
                                bottomRightHitBox.Y = tile.CalculatedPosition.Y + tileMap.TileSize.Y / 2f;

                                if (CheckLineIntersection(
                                    ref start,
                                    ref end,
                                    ref topLeftHitBox,
                                    ref topRightHitBox,
                                    out intersection))
                                {
                                    result.Add(
                                        new CollisionResult(
                                            tile,
                                            new HitBox(Vector2.Zero, tileMap.TileSize),
                                            intersection));

                                    if (onlyOnePerObject)
                                    {
                                        continue;
                                    }
                                }

                                if (CheckLineIntersection(
                                    ref start,
                                    ref end,
                                    ref bottomLeftHitBox,
                                    ref bottomRightHitBox,
                                    out intersection))
                                {
                                    result.Add(
                                        new CollisionResult(
                                            tile,
                                            new HitBox(Vector2.Zero, tileMap.TileSize),
                                            intersection));

                                    if (onlyOnePerObject)
                                    {
                                        continue;
                                    }
                                }

                                if (CheckLineIntersection(
                                    ref start,
                                    ref end,
                                    ref topLeftHitBox,
                                    ref bottomLeftHitBox,
                                    out intersection))
                                {
                                    result.Add(
                                        new CollisionResult(
                                            tile,
                                            new HitBox(Vector2.Zero, tileMap.TileSize),
                                            intersection));

                                    if (onlyOnePerObject)
                                    {
                                        continue;
                                    }
                                }

                                if (CheckLineIntersection(
                                    ref start,
                                    ref end,
                                    ref topRightHitBox,
                                    ref bottomRightHitBox,
                                    out intersection))
                                {
                                    result.Add(
                                        new CollisionResult(
                                            tile,
                                            new HitBox(Vector2.Zero, tileMap.TileSize),
                                            intersection));
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (maximumCheckDistanceSquared != 0)
                    {
                        if (maximumCheckDistanceSquared > 0)
                        {
                            // The filter measures from start to GlobalPosition, not to the offset
                            // box centre.
                            if ((start - m_collisionObjects[i].GlobalPosition).LengthSquared() <
                                maximumCheckDistanceSquared)
                            {
                                // The corners include HitBox.Offset, so the edges tested here
                                // bound the same box that Check uses for this object.
                                topLeftHitBox.X = m_collisionObjects[i].GlobalPosition.X +
                                                  m_collisionObjects[i].HitBox.Offset.X
                                                  - m_collisionObjects[i].HitBox.Size.X / 2f;

                                topLeftHitBox.Y = m_collisionObjects[i].GlobalPosition.Y +
                                                  m_collisionObjects[i].HitBox.Offset.Y
                                                  - m_collisionObjects[i].HitBox.Size.Y / 2f;

                                topRightHitBox.X = m_collisionObjects[i].GlobalPosition.X +
                                                   m_collisionObjects[i].HitBox.Offset.X
                                                   + m_collisionObjects[i].HitBox.Size.X / 2f;

                                topRightHitBox.Y = m_collisionObjects[i].GlobalPosition.Y +
                                                   m_collisionObjects[i].HitBox.Offset.Y
                                                   - m_collisionObjects[i].HitBox.Size.Y / 2f;

                                bottomLeftHitBox.X = m_collisionObjects[i].GlobalPosition.X +
                                                     m_collisionObjects[i].HitBox.Offset.X
                                                     - m_collisionObjects[i].HitBox.Size.X / 2f;

                                bottomLeftHitBox.Y = m_collisionObjects[i].GlobalPosition.Y +
                                                     m_collisionObjects[i].HitBox.Offset.Y
                                                     + m_collisionObjects[i].HitBox.Size.Y / 2f;

                                bottomRightHitBox.X = m_collisionObjects[i].GlobalPosition.X +
                                                      m_collisionObjects[i].HitBox.Offset.X
                                                      + m_collisionObjects[i].HitBox.Size.X / 2f;

                                bottomRightHitBox.Y = m_collisionObjects[i].GlobalPosition.Y +
                                                      m_collisionObjects[i].HitBox.Offset.Y
                                                      + m_collisionObjects[i].HitBox.Size.Y / 2f;

                                if (CheckLineIntersection(
                                    ref start,
                                    ref end,
                                    ref topLeftHitBox,
                                    ref topRightHitBox,
                                    out intersection))
                                {
                                    result.Add(
                                        new CollisionResult(
                                            m_collisionObjects[i],
                                            m_collisionObjects[i].HitBox,
                                            intersection));

                                    // For objects, continue advances the outer loop to the next
                                    // registered object.
                                    if (onlyOnePerObject)
                                    {
                                        continue;
                                    }
                                }

                                if (CheckLineIntersection(
                                    ref start,
                                    ref end,
                                    ref bottomLeftHitBox,
                                    ref bottomRightHitBox,
                                    out intersection))
                                {
                                    result.Add(
                                        new CollisionResult(
                                            m_collisionObjects[i],
                                            m_collisionObjects[i].HitBox,
                                            intersection));

                                    if (onlyOnePerObject)
                                    {
                                        continue;
                                    }
                                }

                                if (CheckLineIntersection(
                                    ref start,
                                    ref end,
                                    ref topLeftHitBox,
                                    ref bottomLeftHitBox,
                                    out intersection))
                                {
                                    result.Add(
                                        new CollisionResult(
                                            m_collisionObjects[i],
                                            m_collisionObjects[i].HitBox,
                                            intersection));

                                    if (onlyOnePerObject)
                                    {
                                        continue;
                                    }
                                }

                                if (CheckLineIntersection(
                                    ref start,
                                    ref end,
                                    ref topRightHitBox,
                                    ref bottomRightHitBox,
                                    out intersection))
                                {
                                    result.Add(
                                        new CollisionResult(
                                            m_collisionObjects[i],
                                            m_collisionObjects[i].HitBox,
                                            intersection));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Unfiltered branch for other objects, matching the filtered one edge for
                        // edge.
                        topLeftHitBox.X = m_collisionObjects[i].GlobalPosition.X +
                                          m_collisionObjects[i].HitBox.Offset.X
                                          - m_collisionObjects[i].HitBox.Size.X / 2f;

                        topLeftHitBox.Y = m_collisionObjects[i].GlobalPosition.Y +
                                          m_collisionObjects[i].HitBox.Offset.Y
                                          - m_collisionObjects[i].HitBox.Size.Y / 2f;

                        topRightHitBox.X = m_collisionObjects[i].GlobalPosition.X +
                                           m_collisionObjects[i].HitBox.Offset.X
                                           + m_collisionObjects[i].HitBox.Size.X / 2f;

                        topRightHitBox.Y = m_collisionObjects[i].GlobalPosition.Y +
                                           m_collisionObjects[i].HitBox.Offset.Y
                                           - m_collisionObjects[i].HitBox.Size.Y / 2f;

                        bottomLeftHitBox.X = m_collisionObjects[i].GlobalPosition.X +
                                             m_collisionObjects[i].HitBox.Offset.X
                                             - m_collisionObjects[i].HitBox.Size.X / 2f;

                        bottomLeftHitBox.Y = m_collisionObjects[i].GlobalPosition.Y +
                                             m_collisionObjects[i].HitBox.Offset.Y
                                             + m_collisionObjects[i].HitBox.Size.Y / 2f;

                        bottomRightHitBox.X = m_collisionObjects[i].GlobalPosition.X +
                                              m_collisionObjects[i].HitBox.Offset.X
                                              + m_collisionObjects[i].HitBox.Size.X / 2f;

                        bottomRightHitBox.Y = m_collisionObjects[i].GlobalPosition.Y +
                                              m_collisionObjects[i].HitBox.Offset.Y
                                              + m_collisionObjects[i].HitBox.Size.Y / 2f;

                        if (CheckLineIntersection(
                            ref start,
                            ref end,
                            ref topLeftHitBox,
                            ref topRightHitBox,
                            out intersection))
                        {
                            result.Add(
                                new CollisionResult(
                                    m_collisionObjects[i],
                                    m_collisionObjects[i].HitBox,
                                    intersection));

                            if (onlyOnePerObject)
                            {
                                continue;
                            }
                        }

                        if (CheckLineIntersection(
                            ref start,
                            ref end,
                            ref bottomLeftHitBox,
                            ref bottomRightHitBox,
                            out intersection))
                        {
                            result.Add(
                                new CollisionResult(
                                    m_collisionObjects[i],
                                    m_collisionObjects[i].HitBox,
                                    intersection));

                            if (onlyOnePerObject)
                            {
                                continue;
                            }
                        }

                        if (CheckLineIntersection(
                            ref start,
                            ref end,
                            ref topLeftHitBox,
                            ref bottomLeftHitBox,
                            out intersection))
                        {
                            result.Add(
                                new CollisionResult(
                                    m_collisionObjects[i],
                                    m_collisionObjects[i].HitBox,
                                    intersection));

                            if (onlyOnePerObject)
                            {
                                continue;
                            }
                        }

                        if (CheckLineIntersection(
                            ref start,
                            ref end,
                            ref topRightHitBox,
                            ref bottomRightHitBox,
                            out intersection))
                        {
                            result.Add(
                                new CollisionResult(
                                    m_collisionObjects[i],
                                    m_collisionObjects[i].HitBox,
                                    intersection));
                        }
                    }
                }
            }

            // True exactly when at least one edge crossing was recorded.
            if (result.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        ///     Check if two line segments intersect.
        /// </summary>
        public bool CheckLineIntersection(
            ref Vector2 line1Start,
            ref Vector2 line1End,
            ref Vector2 line2Start,
            ref Vector2 line2End,
            out Vector2 intersectionPoint)
        {
            // Zeroing first means every false return leaves the point at Vector2.Zero. The ref
            // parameters are only read.
            intersectionPoint = Vector2.Zero;

            float dx01 = line1End.X - line1Start.X;
            float dy01 = line1End.Y - line1Start.Y;
            float dx23 = line2End.X - line2Start.X;
            float dy23 = line2End.Y - line2Start.Y;
            // This is the 2D cross product of the two direction vectors. It is zero for parallel
            // or collinear segments and for any zero-length segment.
            float denominator = dy23 * dx01 - dx23 * dy01;

            //Check if parallel or equal
            if (denominator >= -m_epsilon && denominator <= m_epsilon)
            {
                // Overlapping collinear segments are rejected here too. The cross product scales
                // with both lengths, so short segments can fall under the tolerance: two
                // perpendicular segments of length 0.003 give 0.000009 and count as parallel.
                return false;
            }

            float dy02 = line1Start.Y - line2Start.Y;
            float dx02 = line1Start.X - line2Start.X;
            // Both parameters are divided through this one reciprocal.
            float denominatorinv = 1.0f / denominator;
            float numerator0 = dx23 * dy02 - dy23 * dx02;

            numerator0 *= denominatorinv;

            if (numerator0 < 0.0 || numerator0 > 1.0)
            {
                return false;
            }

            float numerator1 = dx01 * dy02 - dy01 * dx02;

            numerator1 *= denominatorinv;

            if (numerator1 < 0.0 || numerator1 > 1.0)
            {
                return false;
            }

            // A meeting point exactly at either start point is rejected, but one exactly at either
            // end point is accepted; this decides which edge claims a box corner in CheckRay. The
            // test uses exact float equality, so a parameter just above 0 still counts.
            if (numerator0 == 0 || numerator1 == 0)
            {
                return false;
            }

            intersectionPoint.X = line1Start.X + numerator0 * dx01;
            intersectionPoint.Y = line1Start.Y + numerator0 * dy01;

            return true;
        }

        #endregion
    }
}
