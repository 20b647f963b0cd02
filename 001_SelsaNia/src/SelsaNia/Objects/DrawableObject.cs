namespace SelsaNia.Objects
{
    using System;
    using System.Globalization;
    using System.Xml;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Base class for all drawable objects with depth, color and graphical related functions.
    /// </summary>
    public abstract class DrawableObject : TransformObject 
    {
        #region Fields

        /// <summary>
        /// Is this object being drawn?
        /// </summary>
        private Boolean m_visible = true;

        /// <summary>
        /// Depth of this object.
        /// </summary>
        private Single m_depth = 0.5f;

        /// <summary>
        /// Sprite sorts bleding mode.
        /// </summary>
        private BlendState m_blendMode = BlendState.AlphaBlend;

        /// <summary>
        /// True if this object has been added to the draw list.
        /// </summary>
        private Boolean m_addedToDrawList;

        /// <summary>
        /// NOTE: Use with caution, could cause crash if used without caution.
        /// Flag to determine weather this object should be left in the
        /// draw list when removed from the scene.
        /// This can cause internal crashes when objects are added to
        /// draw list without a call to Draw, eg. TileMap.
        /// </summary>
        private bool m_leaveInDrawList;

        #endregion
        #region Properties

        /// <summary>
        /// NOTE: Use with caution, could cause crash if used without caution.
        /// Flag to determine weather this object should be left in the
        /// draw list when removed from the scene.
        /// This can cause internal crashes when objects are added to
        /// draw list without a call to Draw, eg. TileMap.
        /// </summary>
        public bool LeaveInDrawList
        {
            get { return m_leaveInDrawList; }
            set { m_leaveInDrawList = value; }
        }

        /// <summary>
        /// Gets and sets the sprite blend mode used when drawing this object.
        /// </summary>
        public BlendState BlendMode
        {
            get { return m_blendMode; }
            set { m_blendMode = value; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DrawableObject()
            : base()
        {
        }

        /// <summary>
        /// Constructor used when loading from an xml file.
        /// </summary>
        /// <param name="node">Xml node representing this object.</param>
        public DrawableObject(XmlNode node)
            : base(node)
        {
            // Only "Depth" is read at this level; other attributes are left to the base
            // constructor. Visibility and blend mode are not loaded from xml, so they keep their
            // defaults (visible, AlphaBlend).
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Depth":
                        // Invariant culture makes "0.5" parse the same on every machine locale,
                        // matching the invariant format Save writes.
                        m_depth = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                }
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="toCopy">Scene to copy.</param>
        public DrawableObject(DrawableObject toCopy)
            : base(toCopy)
        {
            // DrawableObject
            m_depth = toCopy.m_depth;
            // m_addedToDrawList is not copied, so a copy always starts outside the draw list and
            // joins it only through CheckShouldDraw.
            m_visible = toCopy.m_visible;
            m_blendMode = toCopy.m_blendMode;
            m_leaveInDrawList = toCopy.m_leaveInDrawList;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Draws this object.
        /// </summary>
        public abstract void Draw();

        /// <summary>
        /// Gets if this object is being drawn or not.
        /// </summary>
        public Boolean Visible
        {
            get { return m_visible; }
            set 
            { 
                m_visible = value;
                // Every set re-evaluates draw list membership, so hiding an object takes it out of
                // the list and showing it puts it back.
                CheckShouldDraw();
            }
        }

        /// <summary>
        /// Gets or sets this objects depth.
        /// </summary>
        public Single Depth
        {
            get { return m_depth; }
            set { m_depth = value; }
        }

        /// <summary>
        /// Called once after added to scene.
        /// </summary>
        protected override void AddedToScene()
        {
            // Draw list membership is re-evaluated whenever the object enters or leaves a scene.
            CheckShouldDraw();

            base.AddedToScene();
        }

        /// <summary>
        /// Called once after removed from scene.
        /// </summary>
        protected override void RemovedFromScene()
        {
            CheckShouldDraw();

            base.RemovedFromScene();
        }

        /// <summary>
        /// Checks if this object should be drawn or not.
        /// </summary>
        internal void CheckShouldDraw()
        {
            // The flag ensures the object is added to the draw list at most once and removed only
            // if it was added.
            if (m_addedToDrawList)
            {
                if (!IsChild || !IsInSceneTree || !IsInActiveScene || !m_visible)
                {
                    // NOTE: This if statement could cause crash, read LeaveInDrawList.
                    if (!m_leaveInDrawList)
                    {
                        // When LeaveInDrawList is set, the flag stays true, so later checks
                        // neither remove nor re-add the object until the flag is cleared and
                        // another check runs.
                        Manager.Graphic.RemoveFromDrawList(this);
                        m_addedToDrawList = false;
                    }
                }
            }
            else
            {
                if (IsChild && IsInSceneTree && IsInActiveScene && m_visible)
                {
                    Manager.Graphic.AddToDrawList(this);
                    m_addedToDrawList = true;
                }
            }
        }

        /// <summary>
        /// Saves this object to xml.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        /// <param name="begin">True to include beginning and end tags.</param>
        public override void Save(XmlWriter writer, bool begin)
        {
            if (begin)
            {
                // This level cannot write a complete element; subclasses write the tags and call
                // this with begin false.
                throw new Exception("DrawableObject cant stand on its own legs");
            }

            writer.WriteAttributeString("Depth", m_depth.ToString(CultureInfo.InvariantCulture));

            base.Save(writer, false);
        }

        #endregion
    }
}
