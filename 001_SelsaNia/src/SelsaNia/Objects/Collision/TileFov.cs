/*
 * Precomputes, for every open tile inside the bounding box of a map's blocking tiles, the list of
 * tiles from which that tile can be seen, and lets the game look the list up by position.
 * StartCalculateFov gathers the blocking positions and hands them to a thread-pool worker. The
 * worker publishes its result into a temporary field under a mutex, and the game thread's Update
 * moves it into the live list, so results appear only after Update runs. Save and Load write and
 * read that list as a line-based text file, so the calculation can be skipped once a file exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;

namespace SelsaNia.Objects.Collision
{
    /// <summary>
    /// A tile coordinate stored as two shorts; code throughout compares positions field by field.
    /// </summary>
    public struct TileFovPosition
    {
        public short X;
        public short Y;

        public TileFovPosition(short x, short y)
        {
            X = x;
            Y = y;
        }
    }

    public class TileFovTile
    {
        public TileFovPosition Position;
        /// <summary>
        /// Positions of the tiles whose ray reached this tile, filled by the worker or by Load.
        /// </summary>
        public List<TileFovPosition> VisibleTiles = new List<TileFovPosition>();

        public TileFovTile(TileFovPosition position)
        {
            Position = position;
        }
    }

    public class TileFov
    {
        /// <summary>
        /// Bundles the worker's input, because the thread-pool callback takes a single object
        /// argument.
        /// </summary>
        private class CalculationData
        {
            public List<TileFovPosition> ListOfTiles;
            public bool SeeWalls;

            public CalculationData(List<TileFovPosition> listOfTiles, bool seeWalls)
            {
                ListOfTiles = listOfTiles;
                SeeWalls = seeWalls;
            }
        }

        /// <summary>
        /// Live results read by GetVisibilityList and Save; null until Update has picked up a
        /// calculation or a file has been loaded.
        /// </summary>
        private List<TileFovTile> m_fovTiles;

        private Mutex m_threadMutex;
        /// <summary>
        /// Hand-off slot between the worker and Update, guarded by m_threadMutex; it is non-null
        /// only while a finished result waits to be taken.
        /// </summary>
        private List<TileFovTile> m_tempFovTiles;
        /// <summary>
        /// Set when a calculation is queued and cleared only in Update once its result is taken, so
        /// StartCalculateFov calls in between are ignored.
        /// </summary>
        private bool m_running;

        /// <summary>
        /// Initializes a new instance of the <see cref="TileFov"/> class.
        /// </summary>
        public TileFov()
        {
            m_threadMutex = new Mutex();
        }

        /// <summary>
        /// Gets the list of visibility
        /// </summary>
        public List<TileFovPosition> GetVisibilityList(TileFovPosition position)
        {
            // Returns the stored list itself, not a copy, found by linear search. Null means there
            // is no data yet, or that the position is a blocking tile or lies outside the box the
            // calculation covered.
            if (m_fovTiles == null)
                return null;

            for (int i = 0; i < m_fovTiles.Count; i++)
            {
                if (m_fovTiles[i].Position.X == position.X && m_fovTiles[i].Position.Y == position.Y)
                    return m_fovTiles[i].VisibleTiles;
            }

            return null;
        }

        /// <summary>
        /// Updates the visibility list
        /// </summary>
        public void Update()
        {
            if (m_threadMutex != null)
            {
                m_threadMutex.WaitOne();

                // Swaps in a finished result; until the worker stores one this does nothing, so it
                // can be called every frame.
                if (m_tempFovTiles != null)
                {
                    m_fovTiles = m_tempFovTiles;
                    m_tempFovTiles = null;
                    m_running = false;
                }

                m_threadMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Checks if the calculation thread is done
        /// </summary>
        public bool CheckCalculationDone()
        {
            // True as soon as any result exists, computed or loaded; a later recalculation does
            // not reset it.
            if (m_fovTiles != null)
                return true;

            return false;
        }

        /// <summary>
        /// Start the calculation of the fov
        /// </summary>
        public void StartCalculateFov(List<Tile> tiles, List<string> avoidAttributes, bool seeWalls)
        {
            if (m_running)
                return;

            m_running = true;

            List<TileFovPosition> positions = new List<TileFovPosition>();

            // Only blocked tiles become obstacles, minus any that carry one of avoidAttributes;
            // those count as open and so get visibility lists of their own if they fall inside the
            // box.
            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].Blocked)
                {
                    bool add = true;
                    if (avoidAttributes != null)
                    {
                        for (int j = 0; j < avoidAttributes.Count; j++)
                        {
                            if (tiles[i].HasAttribute(avoidAttributes[j]))
                            {
                                add = false;
                                break;
                            }
                        }
                    }

                    if (add)
                        positions.Add(new TileFovPosition((short)tiles[i].X, (short)tiles[i].Y));
                }
            }

            // Returns at once; the result becomes visible only after the worker finishes and
            // Update is called.
            ThreadPool.QueueUserWorkItem(Calculation, new CalculationData(positions, seeWalls));
        }

        /// <summary>
        /// Saves the tile fov to a file
        /// </summary>
        public void Save(string fileName)
        {
            if (!CheckCalculationDone())
                return;

            // Each open tile is written as an X,Y line, followed by one #X,Y line per visible
            // tile. All numbers use invariant culture and every line ends with a newline, which is
            // the layout Load parses.
            StreamWriter writer = new StreamWriter(fileName, false);
            for (int i = 0; i < m_fovTiles.Count; i++)
            {
                writer.Write(m_fovTiles[i].Position.X.ToString(CultureInfo.InvariantCulture) + "," + m_fovTiles[i].Position.Y.ToString(CultureInfo.InvariantCulture) + "\n");
                for (int j = 0; j < m_fovTiles[i].VisibleTiles.Count; j++)
                    writer.Write("#" + m_fovTiles[i].VisibleTiles[j].X.ToString(CultureInfo.InvariantCulture) + "," + m_fovTiles[i].VisibleTiles[j].Y.ToString(CultureInfo.InvariantCulture) + "\n");
            }

            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Loads the tile fov from a file
        /// </summary>
        public void Load(string fileName)
        {
            // Replaces the live list directly without touching the worker hand-off, so it works
            // even when no calculation has run.
            m_fovTiles = new List<TileFovTile>();

            TextReader reader = new StreamReader(fileName);
            string content = reader.ReadToEnd();
            reader.Close();

            string[] lines = content.Split('\n');
            TileFovTile tile = null;
            for (int i = 0; i < lines.Count(); i++)
            {
                // The final newline leaves an empty last element after the split, and it is
                // skipped here.
                if (lines[i].Length == 0)
                    continue;

                // A header line closes the previous tile and opens a new one; # lines that come
                // before the first header are ignored.
                if (!lines[i].StartsWith("#"))
                {
                    if (tile != null)
                        m_fovTiles.Add(tile);

                    string[] xy = lines[i].Split(',');
                    tile = new TileFovTile(new TileFovPosition(short.Parse(xy[0]), short.Parse(xy[1])));
                }
                else if (tile != null)
                {
                    string[] xy = lines[i].Substring(1).Split(',');
                    tile.VisibleTiles.Add(new TileFovPosition(short.Parse(xy[0]), short.Parse(xy[1])));
                }
            }

            // The last tile has no following header to flush it, so it is added here.
            if (tile != null)
                m_fovTiles.Add(tile);
        }

        /// <summary>
        /// Calculates field of visibility in a multithread
        /// </summary>
        private void Calculation(object state)
        {
            List<TileFovPosition> list = ((CalculationData)state).ListOfTiles;
            bool seeWalls = ((CalculationData)state).SeeWalls;

            List<TileFovTile> result = new List<TileFovTile>();

            // Find min and max of all the positions
            TileFovPosition min = new TileFovPosition(short.MaxValue, short.MaxValue);
            // Seeds the bounding box so that the first position sets both ends. With no blocking
            // tiles the box stays inverted, the loops below never run, and the result is an empty
            // but non-null list.
            TileFovPosition max = new TileFovPosition(-short.MaxValue, -short.MaxValue);

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].X < min.X)
                    min.X = list[i].X;
                if (list[i].Y < min.Y)
                    min.Y = list[i].Y;
                if (list[i].X > max.X)
                    max.X = list[i].X;
                if (list[i].Y > max.Y)
                    max.Y = list[i].Y;
            }

            // Check each node that doesnt contain any blocks
            for (short i = min.X; i <= max.X; i++)
            {
                for (short j = min.Y; j <= max.Y; j++)
                {
                    // Check if there is a block on this position
                    bool found = false;
                    // Linear search over every blocking position, so the cost grows with box area
                    // times obstacle count, and again for each of the up to 100 rays below.
                    for (int k = 0; k < list.Count; k++)
                    {
                        if (list[k].X == i && list[k].Y == j)
                        {
                            found = true;
                            break;
                        }
                    }

                    // Only open positions get a node; blocking tiles never have a visibility list.
                    if (!found)
                    {
                        TileFovTile node = new TileFovTile(new TileFovPosition(i, j));

                        // Scan the nodes around this
                        for (short k = Convert.ToInt16(i - 5); k < i + 5; k++)
                        {
                            // Candidate viewers cover a 10 by 10 window from i-5 to i+4 and from
                            // j-5 to j+4, so the window reaches one tile further on the lower
                            // side.
                            for (short m = Convert.ToInt16(j - 5); m < j + 5; m++)
                            {
                                // The ray runs from the candidate (k,m) toward the target (i,j).
                                Vector2 dir = new Vector2(i - k, j - m);
                                // About three sub-steps per tile of distance, rounded to an
                                // integer. For an offset of (3,4) the length is 15, giving steps
                                // of (0.2,0.27). The target itself has length 0, so no step runs
                                // and it is never listed as seeing itself.
                                short length = Convert.ToInt16(dir.Length() * 3);

                                dir = dir / length;
                                Vector2 point = new Vector2(k, m);
                                TileFovPosition previousTile = new TileFovPosition(short.MaxValue, short.MaxValue);
                                for (short q = 0; q < length; q++)
                                {
                                    point += dir;
                                    // Each sub-step is rounded to a tile, and repeats of the same
                                    // tile are skipped, so each crossed tile is tested once.
                                    short tileX = Convert.ToInt16(point.X);
                                    short tileY = Convert.ToInt16(point.Y);

                                    if (previousTile.X != tileX
                                        || previousTile.Y != tileY)
                                    {
                                        previousTile = new TileFovPosition(tileX, tileY);

                                        // Is the object we are supposed to see
                                        if (tileX == i && tileY == j)
                                        {
                                            // Reaching the target cell ends the ray: the candidate
                                            // can see this tile.
                                            node.VisibleTiles.Add(new TileFovPosition(k, m));
                                            break;
                                        }

                                        // Check if there is a block on this position
                                        found = false;
                                        for (int l = 0; l < list.Count; l++)
                                        {
                                            // With seeWalls set, a blocking tile at the ray's own
                                            // start never blocks. Without it, the ray stops while
                                            // still in that start cell. The first sub-step is at
                                            // most 0.4 tile and rounds back to that cell, so a
                                            // blocking viewer is never listed.
                                            if (list[l].X == k
                                                && list[l].Y == m)
                                            {
                                                if (!seeWalls)
                                                {
                                                    if (list[l].X == tileX && list[l].Y == tileY)
                                                    {
                                                        found = true;
                                                        break;
                                                    }
                                                }
                                                continue;
                                            }

                                            // Any other blocking tile the ray crosses hides the
                                            // target from this candidate.
                                            if (list[l].X == tileX
                                                && list[l].Y == tileY)
                                            {
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (found)
                                            break;
                                    }
                                }
                            }
                        }

                        result.Add(node);
                    }
                }
            }

            // The result list is complete before this point, and publishing it under the mutex
            // keeps Update from reading the field mid-swap.
            m_threadMutex.WaitOne();
            m_tempFovTiles = result;
            m_threadMutex.ReleaseMutex();
        }
    }
}
