namespace SelsaNia.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using FarseerGames.FarseerPhysics.Collisions;
    using FarseerGames.FarseerPhysics.Dynamics;
    using Microsoft.Xna.Framework;
    using SelsaNia.Objects.Collision;
    using SelsaNia.Scenes;

    /// <summary>
    /// Container object that has a position, rotation and scale.
    /// </summary>
    public class TransformObject : ContainerObject 
    {
        #region Fields

        /// <summary>
        /// Alpha/Opacity.
        /// </summary>
        private float m_alpha = 1.0f;

        /// <summary>
        /// Container position.
        /// </summary>
        private Vector2 m_position = Vector2.Zero;

        /// <summary>
        /// Container rotation
        /// </summary>
        private float m_rotation;

        /// <summary>
        /// Container scale.
        /// </summary>
        private Vector2 m_scale = Vector2.One;

        /// <summary>
        /// Global matrix caluclated at update.
        /// </summary>
        private Matrix m_global = Matrix.Identity;

        /// <summary>
        /// Local matrix calculated at update.
        /// </summary>
        private Matrix m_local = Matrix.Identity;

        /// <summary>
        /// True when this object gets updated.
        /// </summary>
        private bool m_isUpdated;

        /// <summary>
        /// Physics body
        /// </summary>
        private Body m_physicsBody;

        /// <summary>
        /// Geometries of the physics body.
        /// </summary>
        private List<Geom> m_physicsGeoms = new List<Geom>();

        /// <summary>
        /// HitBox of the object.
        /// </summary>
        private HitBox m_hitBox;

        /// <summary>
        /// Is hit box enabled.
        /// </summary>
        private bool m_hitBoxEnabled;

        /// <summary>
        /// True when physics has been added to simulation.
        /// </summary>
        private bool m_collisionAdded;

        #endregion
        #region Properties

        /// <summary>
        /// Container rotation.
        /// </summary>
        public float Rotation
        {
            get
            {
                if (m_physicsBody == null)
                {
                    return m_rotation;
                }
                else
                {
                    return m_physicsBody.Rotation;
                }
            }
            set
            {
                m_rotation = value;
                if (m_physicsBody != null)
                {
                    m_physicsBody.Rotation = value;
                }
            }
        }

        /// <summary>
        /// Container alpha.
        /// </summary>
        public float Alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }

        /// <summary>
        /// Container position.
        /// </summary>
        public Vector2 Position
        {
            get 
            {
                if (m_physicsBody == null)
                {
                    return m_position;
                }
                else
                {
                    return m_physicsBody.Position;
                }
            }
            set 
            { 
                m_position = value;
                if (m_physicsBody != null)
                {
                    m_physicsBody.Position = value;
                }
            }
        }

        /// <summary>
        /// Global position of this object.
        /// </summary>
        public Vector2 GlobalPosition
        {
            get
            {
                // The translation row of the global matrix from the last Update, so it lags any
                // change made to Position since then.
                return new Vector2(m_global.Translation.X, m_global.Translation.Y);
            }
        }

        /// <summary>
        /// Global rotation of this object.
        /// </summary>
        public float GlobalRotation
        {
            get
            {
                Vector3 scale, translation;
                Quaternion rotation;
                // Scale and translation are decomposed but not used; only the rotation quaternion
                // matters here.
                m_global.Decompose(out scale, out rotation, out translation);

                // For a rotation about Z the quaternion has W = cos(angle/2), so angle = 2 *
                // acos(W). A quarter turn gives W ≈ 0.7071, acos = π/4, angle = π/2.
                float angle = Convert.ToSingle(Math.Acos(rotation.W)) * 2;

                // Acos cannot tell the direction of the turn, so the sign comes from the Z
                // component; the result lies between -2π and 2π.
                if (rotation.Z < 0)
                {
                    angle *= -1;
                }

                return angle;
            }
        }

        /// <summary>
        /// Container scale.
        /// </summary>
        public Vector2 Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        /// <summary>
        /// Gets current global matrix.
        /// </summary>
        public Matrix GlobalMatrix { get { return m_global; } }

        /// <summary>
        /// Gets current local matrix.
        /// </summary>
        public Matrix LocalMatrix { get { return m_local; } }

        /// <summary>
        /// Gets true if this object was updated.
        /// </summary>
        public bool IsUpdated { get { return m_isUpdated; } }

        /// <summary>
        /// Gets and sets the physics body attached to this object.
        /// </summary>
        public Body PhysicsBody
        {
            get
            {
                return m_physicsBody;
            }
            set
            {
                // No need to remove it from the scene because the properties are set below.
                if (m_physicsBody != null)
                {
                    // Save position and rotation.
                    m_position = m_physicsBody.Position;
                    // The old body's state is copied back so the new body starts where the old one
                    // was.
                    m_rotation = m_physicsBody.Rotation;

                    // Remove physics from scene.
                    if (this.IsInSceneTree && Scene is PhysicsScene)
                    {
                        RemovePhysicsFromSimulation();
                    }

                    // The geoms belong to the old body and AddPhysicsGeom accepts only geoms of
                    // the current body, so they are dropped; the new body enters the simulation
                    // without geoms.
                    m_physicsGeoms.Clear();
                }
                
                m_physicsBody = value;
                // The body takes over the stored transform, and from here on Position and Rotation
                // read from the body instead of the fields.
                m_physicsBody.Position = m_position;
                m_physicsBody.Rotation = m_rotation;

                if (this.IsInSceneTree && Scene is PhysicsScene)
                {
                    AddPhysicsToSimulation();
                }
            }
        }

        /// <summary>
        /// Gets and sets the hit box attached to this object.
        /// </summary>
        public HitBox HitBox
        {
            get
            {
                return m_hitBox;
            }
            set
            {
                m_hitBox = value;
                CheckCollisionEnabled();
            }
        }

        /// <summary>
        /// Gets and sets if hit box is being used.
        /// </summary>
        public bool HitBoxEnabled
        {
            get
            {
                return m_hitBoxEnabled;
            }
            set
            {
                m_hitBoxEnabled = value;
                CheckCollisionEnabled();
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TransformObject()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="toCopy">TransformObject to copy.</param>
        public TransformObject(TransformObject toCopy)
        {
            // TransformObject
            m_position = toCopy.m_position;
            m_rotation = toCopy.m_rotation;
            m_scale = toCopy.m_scale;
            m_alpha = toCopy.m_alpha;

            // Copies the physics body
            if (toCopy.PhysicsBody != null)
            {
                // The body is copied before the geoms because AddPhysicsGeom throws without a body
                // and requires each geom to belong to it. Geoms only exist when a body does, so
                // the loop below always has one.
                PhysicsBody = new Body(toCopy.PhysicsBody);
            }

            // Add the geoms
            foreach (Geom geom in toCopy.m_physicsGeoms)
            {
                AddPhysicsGeom(new Geom(PhysicsBody, geom));
            }

            // Copies hit box.
            if (toCopy.HitBox != null)
            {
                // Assigned to the field, bypassing the setter, so no collision registration
                // happens here; that waits for AddedToScene.
                m_hitBox = new HitBox(toCopy.HitBox);
            }

            m_hitBoxEnabled = toCopy.m_hitBoxEnabled;
        }

        /// <summary>
        /// Constructor used when loading from an xml file.
        /// </summary>
        /// <param name="node">Xml node representing this object.</param>
        public TransformObject(XmlNode node)
            : base(node)
        {
            // Unknown attributes are ignored and missing ones keep the defaults (position zero,
            // rotation zero, scale one, alpha one).
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Rotation":
                        // Invariant culture keeps "1.5" readable whatever the machine locale;
                        // malformed text throws FormatException.
                        m_rotation = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "X":
                        m_position.X = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Y":
                        m_position.Y = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "ScaleX":
                        m_scale.X = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "ScaleY":
                        m_scale.Y = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Alpha":
                        m_alpha = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                }
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Updates this object and the children below it.
        /// </summary>
        /// <param name="deltaTime">Time since the last update.</param>
        public override void Update(float deltaTime)
        {
            // Children are updated between PushMatrix and PopMatrix so they compose with this
            // object's matrix; the pop must always follow the push.
            if (m_physicsBody == null)
            {
                // Push local matrix.
                m_local = Matrix.CreateScale(new Vector3(m_scale, 1));
                // XNA multiplies row vectors, so this order applies scale first, then rotation,
                // then translation.
                m_local *= Matrix.CreateRotationZ(m_rotation);
                m_local *= Matrix.CreateTranslation(new Vector3(m_position, 0));

                // Update with copied matrix.
                m_global = Manager.Graphic.PushMatrix(m_local);
                base.Update(deltaTime);
                Manager.Graphic.PopMatrix();
            }
            else if(ChildDepth < 2) // Only update physics bodies placed directly under root.
            {
                // FIX: for rotation causing strange force.
                if (m_physicsBody.Torque > 1000000f)
                {
                    // Torque above one million is discarded before the body matrix is read.
                    m_physicsBody.ClearTorque();
                }

                // Push local matrix.
                m_local = Matrix.CreateScale(new Vector3(m_scale, 1));
                // The body matrix supplies rotation and translation; scale still comes from the
                // object because the body has none.
                m_local *= m_physicsBody.GetBodyMatrix();                

                // Update with copied matrix.
                m_global = Manager.Graphic.PushMatrix(m_local);
                base.Update(deltaTime);
                Manager.Graphic.PopMatrix();
            }

            // Set on every call, including when no branch ran; callers reset it through
            // ResetIsUpdated.
            m_isUpdated = true;
        }

        /// <summary>
        /// Called once after added to scene.
        /// </summary>
        protected override void AddedToScene()
        {
            // Physics joins the simulation only in a PhysicsScene; in other scenes the body is
            // kept but never simulated.
            if (m_physicsBody != null && Scene is PhysicsScene)
            {
                AddPhysicsToSimulation();
            }

            CheckCollisionEnabled();

            base.AddedToScene();
        }

        /// <summary>
        /// Called once after removed from scene.
        /// </summary>
        protected override void RemovedFromScene()
        {
            if (m_physicsBody != null && Scene is PhysicsScene)
            {
                // Removal runs while Scene still refers to the old scene, so the cast finds the
                // simulator the body was added to.
                RemovePhysicsFromSimulation();                
            }

            CheckCollisionEnabled();

            base.RemovedFromScene();
        }

        /// <summary>
        /// Adds physics to simulation.
        /// </summary>
        private void AddPhysicsToSimulation()
        {
            ((PhysicsScene)Scene).PhysicsSimulator.Add(m_physicsBody);
            foreach (Geom geom in m_physicsGeoms)
            {
                ((PhysicsScene)Scene).PhysicsSimulator.Add(geom);
            }
        }

        /// <summary>
        /// Removes physics from simulation.
        /// </summary>
        private void RemovePhysicsFromSimulation()
        {
            // Geoms leave before their body, the reverse of the order in AddPhysicsToSimulation.
            foreach (Geom geom in m_physicsGeoms)
            {
                ((PhysicsScene)Scene).PhysicsSimulator.Remove(geom);
            }
            ((PhysicsScene)Scene).PhysicsSimulator.Remove(m_physicsBody);
        }

        /// <summary>
        /// Checks and adds/removes object from hit detection.
        /// </summary>
        internal void CheckCollisionEnabled()
        {
            // m_collisionAdded records registration so Add and Remove are each called once per
            // transition, however often this runs.
            if (m_collisionAdded)
            {
                // A TileMap stays registered without a hit box; any other object needs both a hit
                // box and HitBoxEnabled.
                if (!IsInSceneTree || !IsInActiveScene || !m_hitBoxEnabled || (m_hitBox == null && !(this is TileMap)))
                {
                    Manager.Collision.Remove(this);
                    m_collisionAdded = false;
                }
            }
            else
            {
                if (IsInSceneTree && IsInActiveScene && m_hitBoxEnabled && (m_hitBox != null || this is TileMap))
                {
                    Manager.Collision.Add(this);
                    m_collisionAdded = true;
                }
            }
        }

        /// <summary>
        /// Translates this object in the parents local coordinates.
        /// </summary>
        /// <param name="translation">Vector to translate by.</param>
        public void Translate(Vector2 translation)
        {
            Position += translation;
        }

        /// <summary>
        /// Rotates this object with the specified angle.
        /// </summary>
        /// <param name="toRotate">Angle (in radians) to rotate with.</param>
        public void Rotate(float toRotate)
        {
            // Reads and writes go through the property, so with a body attached the body's
            // rotation is the one changed.
            Rotation += toRotate;

            // Check rotation bounds.
            while (Rotation > MathHelper.TwoPi)
            {
                Rotation -= MathHelper.TwoPi;
            }
            while (Rotation < 0)
            {
                Rotation += MathHelper.TwoPi;
            }
        }

        /// <summary>
        /// Rotatest this object to a position, relative or not.
        /// </summary>
        /// <param name="target">Target to rotate at.</param>
        /// <param name="relative">True to make it relative to this objects parent.</param>
        public void RotateTo(Vector2 target, bool relative)
        {
            if (relative)
            {
                // Atan2 takes X first, so the angle is measured from the +Y axis. The result lies
                // between π and 3π and is not wrapped like Rotate. A target straight along +X
                // gives Atan2 = π/2 and a rotation of 3π/2. GlobalPosition is the value from the
                // last Update.
                Rotation = Convert.ToSingle(MathHelper.TwoPi - Math.Atan2(target.X - GlobalPosition.X, target.Y - GlobalPosition.Y));
            }
            else
            {
                Rotation = Convert.ToSingle(MathHelper.TwoPi - Math.Atan2(target.X, target.Y));
            }
        }

        /// <summary>
        /// Adds a physical geometry to this object.
        /// </summary>
        /// <param name="geom">Geom to add to this object and simulation.</param>
        public void AddPhysicsGeom(Geom geom)
        {
            if (m_physicsBody != null)
            {
                // A geom built for another body would be simulated with that body, so mismatches
                // throw.
                if (geom.Body == m_physicsBody)
                {
                    m_physicsGeoms.Add(geom);

                    // The Contains check stops double registration; geoms added outside a scene
                    // join later through AddPhysicsToSimulation.
                    if (IsInSceneTree && Scene is PhysicsScene && !((PhysicsScene)Scene).PhysicsSimulator.GeomList.Contains(geom))
                    {
                        ((PhysicsScene)Scene).PhysicsSimulator.Add(geom);
                    }
                }
                else
                {
                    throw new Exception("Geom doesn't match body");
                }
            }
            else
            {
                throw new Exception("No PhysicsBody attached to object");
            }
        }

        /// <summary>
        /// Gets the geom at specified index.
        /// </summary>
        /// <param name="index">Index of the geom to get.</param>
        /// <returns>Geom at specified index.</returns>
        public Geom GetPhysicsGeom(int index)
        {
            return m_physicsGeoms[index];
        }

        /// <summary>
        /// Hit test with own hit box.
        /// </summary>
        /// <param name="position">Position to hit test against.</param>
        /// <param name="direction">Direction to hit test.</param>
        /// <returns>True if it the position is within own hit box.</returns>
        public override HitTestResult HitTest(ref Vector2 position, HitTestDirection direction)
        {
            // Bounds are strict, so points on an edge are misses. Corners are computed from the
            // local Position, not GlobalPosition.
            if (HitBox != null && m_hitBoxEnabled && position.X > HitBox.GetPoint(Position, HitBoxPointType.TopLeft).X && position.X < HitBox.GetPoint(Position, HitBoxPointType.TopRight).X)
            {
                // The comparison requires TopLeft.Y to be smaller than BottomLeft.Y, meaning Y
                // grows downward.
                if (position.Y > HitBox.GetPoint(Position, HitBoxPointType.TopLeft).Y && position.Y < HitBox.GetPoint(Position, HitBoxPointType.BottomLeft).Y)
                {
                    switch (direction)
                    {
                        case HitTestDirection.Top:
                            return new HitTestResult(new Vector2(position.X, HitBox.GetPoint(Position, HitBoxPointType.TopLeft).Y), this);
                        case HitTestDirection.Bottom:
                            return new HitTestResult(new Vector2(position.X, HitBox.GetPoint(Position, HitBoxPointType.BottomLeft).Y), this);
                        case HitTestDirection.Left:
                            return new HitTestResult(new Vector2(HitBox.GetPoint(Position, HitBoxPointType.TopLeft).X, position.Y), this);
                        case HitTestDirection.Right:
                            return new HitTestResult(new Vector2(HitBox.GetPoint(Position, HitBoxPointType.TopRight).X, position.Y), this);
                    }
                }
            }

            // Reached on a miss and for any direction other than the four handled.
            return base.HitTest(ref position, direction);
        }

        /// <summary>
        /// Hit test with own hit box.
        /// </summary>
        /// <param name="position">Positions to hit test against.</param>
        /// <param name="direction">Direction to hit test.</param>
        /// <returns>True if it any of the position is within own hit box.</returns>
        public override HitTestResult HitTest(ref Vector2[] positions, HitTestDirection direction)
        {
            if (HitBox != null && m_hitBoxEnabled)
            {
                foreach(Vector2 position in positions)
                {
                    // The first position in array order that falls inside decides the result.
                    if (position.X > HitBox.GetPoint(Position, HitBoxPointType.TopLeft).X && position.X < HitBox.GetPoint(Position, HitBoxPointType.TopRight).X)
                    {
                        if (position.Y > HitBox.GetPoint(Position, HitBoxPointType.TopLeft).Y && position.Y < HitBox.GetPoint(Position, HitBoxPointType.BottomLeft).Y)
                        {
                            switch (direction)
                            {
                                case HitTestDirection.Top:
                                    return new HitTestResult(new Vector2(position.X, HitBox.GetPoint(Position, HitBoxPointType.TopLeft).Y), this);
                                case HitTestDirection.Bottom:
                                    return new HitTestResult(new Vector2(position.X, HitBox.GetPoint(Position, HitBoxPointType.BottomLeft).Y), this);
                                case HitTestDirection.Left:
                                    return new HitTestResult(new Vector2(HitBox.GetPoint(Position, HitBoxPointType.TopLeft).X, position.Y), this);
                                case HitTestDirection.Right:
                                    return new HitTestResult(new Vector2(HitBox.GetPoint(Position, HitBoxPointType.TopRight).X, position.Y), this);
                            }
                        }
                    }
                }               
            }

            return base.HitTest(ref positions, direction);
        }

        /// <summary>
        /// Resets IsUpdated variable.
        /// </summary>
        public void ResetIsUpdated()
        {
            m_isUpdated = false;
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
                writer.WriteStartElement("TransformObject");
            }

            // The root writes no transform attributes, so its transform comes back at the defaults
            // on load.
            if (this.Name != "Root")
            {
                writer.WriteAttributeString("X", Position.X.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Y", Position.Y.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("ScaleX", m_scale.X.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("ScaleY", m_scale.Y.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Rotation", Rotation.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Alpha", m_alpha.ToString(CultureInfo.InvariantCulture));
            }

            // False so the base writes into this element instead of opening its own.
            base.Save(writer, false);

            if (begin)
            {
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
