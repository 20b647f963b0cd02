/*
 * Keeps a list of cameras that split the screen into viewports, and keeps the graphics device's
 * viewport matched to the active camera. Initialize must run first: it adds a camera covering the
 * device's current viewport, and the other methods use the camera at index 0 as the full-screen
 * reference. CreateSplitCameras appends halves or quarters of that first viewport. UpdateViewports
 * rescales every camera when the output size changes. The active-camera setters push the chosen
 * camera's viewport onto the device.
 */
using System.Collections.Generic;
using SelsaNia.Objects;
using SelsaNia.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SelsaNia.Scenes;

namespace SelsaNia.Managers
{
    public class Camera
    {
        private Objects.Camera m_activeCamera;
        public Objects.Camera ActiveCamera
        {
            set
            {
                m_activeCamera = value;
                Manager.Graphic.GraphicsDevice.Viewport = m_activeCamera.Viewport;
            }
            get
            {
                return m_activeCamera;
            }
        }

        public List<Objects.Camera> Cameras
        {
            get
            {
                return m_cameras;
            }
        }
        private List<Objects.Camera> m_cameras = new List<Objects.Camera>();

        public Camera()
        {

        }
        /**
         * Initializes the camera manager so it has at least one viewport.
         */
        public void Initialize()
        {
            // Indexing m_cameras[0] elsewhere depends on this entry, so Initialize must be called
            // before any other method.
            m_cameras.Add(new Objects.Camera(Manager.Graphic.GraphicsDevice.Viewport));
            m_activeCamera = m_cameras[0];
        }
        /**
         * Updates the cameras' viewports
         */
        public void UpdateViewports(int width, int height)
        {
            // Viewport is a struct, so this copy keeps camera 0's old size even after the loop
            // rewrites camera 0; every camera is scaled by the new size over that old size.
            Viewport full = m_cameras[0].Viewport;
            foreach (Objects.Camera camera in m_cameras)
            {
                Viewport view = camera.Viewport;
                // Multiplying before dividing keeps integer precision: with an old full width of
                // 1280, a camera at X 640 with width 640 becomes X 960 with width 960 when the new
                // width is 1920.
                view.X = view.X * width / full.Width;
                view.Y = view.Y * height / full.Height;
                view.Width = view.Width * width / full.Width;
                view.Height = view.Height * height / full.Height;
                camera.Viewport = view;
            }
            // The active camera's viewport has just been rescaled, so it is pushed to the device
            // again.
            Manager.Graphic.GraphicsDevice.Viewport = m_activeCamera.Viewport;
        }
        /**
         * Creates a split screen with X cameras. Remember that this creates new cameras, remove your old references
         * to existing cameras.
         * @param Count of the cameras - 2 and 4 supported.
         */
        public void CreateSplitCameras(int count)
        {
            // An earlier split is thrown away and only the full-screen camera is kept; the active
            // camera falls back to it, but the device viewport is not reset here.
            if (m_cameras.Count > 1)
            {
                m_activeCamera = m_cameras[0];
                m_cameras.Clear();
                m_cameras.Add(m_activeCamera);
            }

            // Two side-by-side halves are appended after the full camera: from a 1280-wide view
            // this gives X 0 and X 640, each 640 wide, at indices 1 and 2.
            if (count == 2)
            {
                Viewport view = m_cameras[0].Viewport;
                view.Width = (int)(view.Width/2.0f);

                m_cameras.Add(new Objects.Camera(view));

                view.X = view.Width;
                m_cameras.Add(new Objects.Camera(view));
            }
            else if(count == 4)
            {
                // Four quadrants are appended in the order top-left, top-right, bottom-left,
                // bottom-right, at indices 1 to 4; any count other than 2 or 4 adds nothing.
                Viewport view = m_cameras[0].Viewport;
                view.Width = (int)(view.Width / 2.0f);
                view.Height = (int)(view.Height / 2.0f);
                m_cameras.Add(new Objects.Camera(view));

                view.X = view.Width;
                m_cameras.Add(new Objects.Camera(view));

                view.X = 0;
                view.Y = view.Height;
                m_cameras.Add(new Objects.Camera(view));

                view.X = view.Width;
                view.Y = view.Height;
                m_cameras.Add(new Objects.Camera(view));
            }
        }

        /// <summary>
        /// Index 0 is the full-screen camera, so split cameras start at index 1.
        /// </summary>
        public void SetActiveCamera(int index)
        {
            m_activeCamera = m_cameras[index];
            Manager.Graphic.GraphicsDevice.Viewport = m_activeCamera.Viewport;
        }
        public void SetActiveCamera(Objects.Camera camera)
        {
            m_activeCamera = camera;
            Manager.Graphic.GraphicsDevice.Viewport = m_activeCamera.Viewport;
        }
    }
}
