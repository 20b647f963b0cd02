using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SelsaNia.Objects
{
    /// <summary>
    /// Main camera object.
    /// </summary>
    public class Camera : TransformObject
    {
        /// <summary>
        /// Divided by in Update for both projection sizes, so it must never be zero.
        /// </summary>
        private float m_sZoom = 1.0f;
        private bool m_lockX = false;
        private bool m_lockY = false;
        private float m_lockXPosition = 0.0f;
        private float m_lockYPosition = 0.0f;
        private Matrix m_view = Matrix.Identity;
        private Matrix m_projection = Matrix.Identity;
        private Viewport m_viewport;

        /// <summary>
        /// True if x axis needs to be locked.
        /// </summary>
        public bool LockX
        {
            get
            {
                return m_lockX;
            }
            set
            {
                // Turning a lock on captures the current position on that axis; setting true again
                // while locked re-captures it.
                m_lockX = value;
                if (m_lockX)
                {
                    m_lockXPosition = Position.X;
                }
            }
        }

        /// <summary>
        /// True if y axis needs to be locked.
        /// </summary>
        public bool LockY
        {
            get
            {
                return m_lockY;
            }
            set
            {
                m_lockY = value;
                if (m_lockY)
                {
                    m_lockYPosition = Position.Y;
                }
            }
        }

        /// <summary>
        /// Zoom value for the camerea. 1.0f is normal. 0.5f is zoom out with 2 times and 2.0f is zoom in with 2 times. ETC
        /// </summary>
        public float Zoom
        {
            get { return m_sZoom; }
            set { m_sZoom = value; }
        }

        /// <summary>
        /// Projection matrix of the Camera used for 2D matrix calculations.
        /// </summary>
        public Matrix Projection
        {
            get { return m_projection; }
            set { m_projection = value; }
        }

        /// <summary>
        /// View matrix of the Camera used for 2D matrix calculations.
        /// </summary>
        public Matrix View
        {
            get { return m_view; }
            set { m_view = value; }
        }

        /// <summary>
        /// Viewport to which this camera draws.
        /// </summary>
        public Viewport Viewport
        {
            get { return m_viewport; }
            set { m_viewport = value; }
        }

        /// <summary>
        /// Create a new instance of the Camera.
        /// </summary>
        public Camera(Viewport viewport)
        {
            m_viewport = viewport;
        }

        /// <summary>
        /// Updates the camera.
        /// </summary>
        /// <param name="deltaTime">Time that passed since last update.</param>
        public override void Update(float deltaTime)
        {
            // Locked axes are written back before base.Update, so any movement on a locked axis
            // since the last frame is dropped.
            if (m_lockX || m_lockY)
            {
                Vector2 position = Position;
                if (m_lockX)
                    position.X = m_lockXPosition;
                if (m_lockY)
                    position.Y = m_lockYPosition;
                Position = position;
            }
            base.Update(deltaTime);
            // Width over height, e.g. 1280x720 gives 1.777; a zero height makes this non-finite.
            float ratio = (float)m_viewport.Width / Convert.ToSingle(m_viewport.Height);
            // A zoom of 2 with that ratio gives a 0.888 by -0.5 view volume. The negative height
            // flips the vertical axis, so y grows downward.
            m_projection = Matrix.CreateOrthographic(ratio / m_sZoom, -1.0f / m_sZoom, 0.00001f, 1000.0f);
            // The eye sits 500 units along +Z from the camera's global position, well inside the
            // 1000 far plane.
            m_view = Matrix.CreateLookAt(GlobalMatrix.Translation + Vector3.UnitZ * 500.0f, GlobalMatrix.Translation + GlobalMatrix.Forward, GlobalMatrix.Up);
        }
    }
}
