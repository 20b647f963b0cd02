/*
 * A point in a graph whose neighbour list holds one-way links to other waypoints. Draw marks the
 * point with a red cross, labels it with the given id in screen pixels, and draws a line to each
 * neighbour.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SelsaNia.Objects
{
    public class Waypoint : TransformObject
    {
        private List<Waypoint> m_neighbours = new List<Waypoint>();
        public List<Waypoint> Neighbours { get { return m_neighbours; } }

        public Waypoint()
        {
        }

        public Waypoint(Vector2 position)
        {
            Position = position;
        }

        public void Draw(int id)
        {
            float diff = 0.08f;
            Manager.Graphic.DrawLine(Position - Vector2.UnitY * diff, Position + Vector2.UnitY * diff, 0.01f, Color.Red, true);
            Manager.Graphic.DrawLine(Position - Vector2.UnitX * diff, Position + Vector2.UnitX * diff, 0.01f, Color.Red, true);
            Camera cam = Manager.Camera.ActiveCamera;
            Vector2 drawPosition = Vector2.Zero;
            // Converts the position to pixels: the offset from the camera, times viewport height,
            // times zoom, plus half the viewport times (1 - zoom).
            drawPosition.X = (cam.Viewport.Height * Position.X - cam.Viewport.Height * cam.Position.X) * cam.Zoom + cam.Viewport.Width / 2 * (1 - cam.Zoom);
            drawPosition.Y = (cam.Viewport.Height * Position.Y - cam.Viewport.Height * cam.Position.Y) * cam.Zoom + cam.Viewport.Height / 2 * (1 - cam.Zoom);

            // Writes into Manager.Graphic.SpriteBatch directly, so that batch must already be
            // begun when Draw is called.
            Manager.Graphic.SpriteBatch.DrawString(Manager.Graphic.Font, id.ToString(), drawPosition, Color.White);

            // Each waypoint draws only its own links, so two waypoints that list each other get
            // the line drawn twice.
            foreach(Waypoint w in m_neighbours)
            {
                Manager.Graphic.DrawLine(Position, w.Position, 0.01f, Color.Red, true);
            }
        }
    }
}
