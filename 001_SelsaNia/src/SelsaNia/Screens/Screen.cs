using SelsaNia.GUIs;
using SelsaNia.Managers;

namespace SelsaNia.Screens
{
    /// <summary>
    /// Base for screens. Subclasses supply LoadContent.
    /// </summary>
    public abstract class Screen
    {
        public UIElement GUIRoot
        {
            get
            {
                return m_root;
            }
            set
            {
                m_root = value;
            }
        }
        private UIElement m_root = new UIElement();

        public bool IsUpdated
        {
            get
            {
                return m_isUpdated;
            }
            set
            {
                m_isUpdated = value;
            }
        }
        private bool m_isUpdated = false;

        /**
      * If this screen is updated, the backbuffer will automatically be cleared with black color.
      */
        public bool AutoClearBlack
        {
            get
            {
                return m_autoClearBlack;
            }
            set
            {
                m_autoClearBlack = value;
            }
        }
        private bool m_autoClearBlack = true;

        /**
         * Called when this screen is chosen.
         */
        public virtual void Activate()
        {
            // Deactivate removes this same fixed key, so deactivate the previous screen before
            // activating another.
            Manager.GUI.Elements.Add("CurrentScreen", m_root);
            // Stays false until the first Update after activation.
            IsUpdated = false;
        }
        /**
         * Called when this screen is de-chosen.
         */
        public virtual void Deactivate()
        {
            Manager.GUI.Elements.Remove("CurrentScreen");
        }
        /**
         * Update the screen. This method will be called automatically.
         */
        public virtual void Update(float deltaTime)
        {
            // Updates every GUI element, including elements other than this screen's root.
            Manager.GUI.Update(deltaTime);
            m_isUpdated = true;
        }
        /**
         * Draw the screen. This method will be called automatically.
         */
        public virtual void Draw()
        {
            // Clearing happens before the GUI is drawn so the GUI is not wiped. Turn this off when
            // something else draws first.
            if (m_autoClearBlack)
            {
                Manager.Graphic.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
            }

            Manager.GUI.Draw();
        }
        /**
         * Load all the needed content in this screen.
         */
        public abstract void LoadContent();
    }
}
