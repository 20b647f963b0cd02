using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

// xna
using Microsoft.Xna.Framework;
using SelsaNia.Scenes;
using SelsaNia.Objects.Collision;

namespace SelsaNia.Objects
{
    /// <summary>
    /// This is the base for all objects in the game. this effectively contains no information
    /// to be rendered or to exist in the physics world. this is primarily used to create an object
    /// tree. this is not a base to be created for the root, because of the special scene tree node
    /// </summary>
    public class ContainerObject
    {
        /// <summary>
        /// The name of the game object
        /// </summary>
        string m_name = "Untitled";
        /// <summary>
        /// The name of the game object
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// The parent of this node in the tree or null if it has no parent
        /// </summary>
        private ContainerObject m_parent;
        /// <summary>
        /// The parent of this node in the tree or null if it has no parent
        /// </summary>
        public ContainerObject Parent
        {
            get { return m_parent; }
        }

        /// <summary>
        /// The list of children objects that this object contains
        /// </summary>
        private List<ContainerObject> m_children = new List<ContainerObject>();

        /// <summary>
        /// List of children going to be added to the parent
        /// </summary>
        private List<ContainerObject> m_childrenToBeAdded = new List<ContainerObject>();
        /// <summary>
        /// List of children going to be removed from the parent
        /// </summary>
        private List<ContainerObject> m_childrenToBeRemoved = new List<ContainerObject>();

        /// <summary>
        /// This is the depth of this node within the child hierarchy
        /// It indicates how many parents up the current node is
        /// </summary>
        private int m_childDepth;
        /// <summary>
        /// This is the depth of this node within the child hierarchy
        /// It indicates how many parents up the current node is
        /// </summary>
        public int ChildDepth
        {
            get { return m_childDepth; }
        }

        /// <summary>
        /// this list holds the strings of tags for this object
        /// </summary>
        private List<string> m_attributes = new List<string>();
        /// <summary>
        /// this list holds the strings of tags for this object
        /// </summary>
        public List<String> Attributes
        {
            get { return m_attributes; }
        }

        /// <summary>
        /// Gets the scene that this object belongs to or 
        /// else null if it isn't in a scene
        /// </summary>
        private Scene m_scene;
        /// <summary>
        /// Gets the scene that this object belongs to or 
        /// else null if it isn't in a scene
        /// </summary>
        public Scene Scene
        {
            get { return m_scene; }
        }

        /// <summary>
        /// Whether the node belongs to object tree
        /// </summary>
        private bool m_isChild = false;
        /// <summary>
        /// Whether the node belongs to object tree
        /// </summary>
        public bool IsChild
        {
            get{ return m_isChild; }
        }

        /// <summary>
        /// Whether the node belongs to active scene tree
        /// </summary>
        public bool IsInSceneTree
        {
            get{ return m_scene != null; }
        }
        
        /// <summary>
        /// Whether the node is in active scene
        /// </summary>
        public bool IsInActiveScene
        {
            // True only for the scene that Manager.Scene reports as active.
            get{ return m_scene != null && m_scene == Manager.Scene.ActiveScene; }
        }

        /// <summary>
        /// Determines whether the object can be found when performing a search
        /// Defaulted to true
        /// </summary>
        private bool m_isSearchable = true;
        /// <summary>
        /// Determines whether the object can be found when performing a search
        /// Defaulted to true
        /// </summary>
        public bool IsSearchable
        {
            get { return m_isSearchable; }
            set { m_isSearchable = value; }
        }
        /// <summary>
        /// Whether the object is currently updating its children
        /// </summary>
        private bool m_isInUpdate = false;

        /// <summary>
        /// Gets child count, counts ones not yet added as well
        /// </summary>
        public int ChildCount
        {
            // Pending additions are counted. Children queued for removal are still counted.
            get { return m_children.Count + m_childrenToBeAdded.Count; }
        }

        /// <summary>
        /// Whether the object is removable after the object has been added to a scene
        /// </summary>
        private bool m_isRemoveable = true;
        /// <summary>
        /// Whether the object is removable after the object has been added to a scene
        /// </summary>
        internal bool IsRemovable
        {
            get { return m_isRemoveable; }
            set { m_isRemoveable = value; }
        }

        /// <summary>
        /// Gets the list of the children for the container object internally here
        /// </summary>
        internal List<ContainerObject> Children
        {
            get { return m_children; }
        }

        /// <summary>
        /// Gets the list of the children to be added for the container object internally here
        /// </summary>
        internal List<ContainerObject> ChildrenToBeAdded
        {
            get { return m_childrenToBeAdded; }
        }

        public ContainerObject() { }

        /// <summary>
        /// Constructor for loading the object from an xml node
        /// </summary>
        /// <param name="node"></param>
        public ContainerObject(XmlNode node)
        {
            // Parse all of the container objects attributes within the node
            foreach (XmlAttribute attribute in node.Attributes)
                switch (attribute.Name)
                {
                    // Other attributes are ignored. A missing Name keeps "Untitled".
                    case "Name":
                        m_name = attribute.Value;
                        break;
                }
           // Create any of the children specified in the xml node
            foreach (XmlNode child in node.ChildNodes)
                switch (child.Name)
                {
                    case "Children":
                        // Children built here have no scene yet. They receive one through
                        // UpdateChildInfoFromParent when this object is placed in a scene.
                        CreateChildren(child);
                        break;
                }
        }

        /// <summary>
        /// Creates the children from the parsed xml node
        /// </summary>
        /// <param name="node"></param>
        private void CreateChildren(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
                switch (child.Name)
                {
                    // The element name picks the type. Decoration maps to SpriteObject and
                    // MapObject to TransformObject. Unknown elements are skipped.
                    case "ContainerObject":
                        AddChild(new ContainerObject(child));
                        break;
                    case "Decoration":
                    case "SpriteObject":
                        AddChild(new SpriteObject(child));
                        break;
                    case "MapObject":
                    case "TransformObject":
                        AddChild(new TransformObject(child));
                        break;
                    case "TileMap":
                        AddChild(new TileMap(child));
                        break;
                    default:
                        break;
                }
        }

        /// <summary>
        /// Adds a child to the container
        /// </summary>
        /// <param name="child"></param>
        public void AddChild(ContainerObject child)
        {
            // Make sure the object doesn't already belong to the object tree
            if (child.IsChild)
                throw new Exception("Objects is already a child");

            // Add it into the to be children list so it can be updated properly
            m_childrenToBeAdded.Add(child);
            // m_parent must be set before SetScene, because UpdateChildInfoFromParent uses it to
            // set depth and IsChild. Until the next Update the child is visible to HasChild,
            // ChildCount, TraverseNode and Save, but not to HitTest or GetObjectsWithAttribute.
            child.m_parent = this;

            // Update the scene accordingly
            child.SetScene(m_scene);
        }

        /// <summary>
        /// Removes a child from the container
        /// </summary>
        /// <param name="child"></param>
        public void RemoveChild(ContainerObject child)
        {
            // Make sure the object belong to the object tree
            if (child.IsChild && child.Parent == this && HasChild(child) && child.IsRemovable)
            {
                // If the node is in the update it cannot be
                // removed so it needs to flagged for removal
                if (!m_isInUpdate)
                {
                    // The child may still be pending, so both lists are cleared. The parent is
                    // cleared before SetScene(null) so that the depth resets to 0 and IsChild
                    // becomes false.
                    m_children.Remove(child);
                    m_childrenToBeAdded.Remove(child);
                    child.m_parent = null;
                    child.SetScene(null);
                }
                else
                {
                    // Changing m_children while Update enumerates it would throw
                    // InvalidOperationException. From here on HasChild reports false, so a
                    // repeated call adds no duplicate.
                    m_childrenToBeRemoved.Add(child);
                }

            }
        }

        /// <summary>
        /// Determines whether the container has a specified child
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public bool HasChild(ContainerObject child)
        {
            if (m_children.Contains(child) || m_childrenToBeAdded.Contains(child))
            {
                // A child queued for removal counts as already gone.
                if (!m_childrenToBeRemoved.Contains(child))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Remove all of the children in the list if they are
        /// not in the queue of things to be removed
        /// </summary>
        public void RemoveAllChildren()
        {
            // Removals are collected first, because changing the lists while enumerating the
            // Concat would throw.
            List<ContainerObject> childrenToRemove = new List<ContainerObject>();

            foreach (ContainerObject gameObject in m_children.Concat(m_childrenToBeAdded))
            {
                // Children that are not removable stay. During an update, a child already queued
                // by RemoveChild is queued again; the repeated removal in Update then finds
                // nothing and does no harm.
                if (gameObject.IsRemovable)
                {
                    // If the node is in the update it cannot be
                    // removed so it needs to flagged for removal
                    if (!m_isInUpdate)
                    {
                        gameObject.m_parent = null;
                        gameObject.SetScene(null);
                        childrenToRemove.Add(gameObject);
                    }
                    else
                    {
                        m_childrenToBeRemoved.Add(gameObject);
                    }
                }
            }

            if (!m_isInUpdate)
            {
                foreach (ContainerObject gameObject in childrenToRemove)
                {
                    m_children.Remove(gameObject);
                    m_childrenToBeAdded.Remove(gameObject);
                }
            }
        }

        /// <summary>
        /// call update for the object - this calls the 'updateobject'
        /// function because 'update' is occupied for updating the scene tree
        /// </summary>
        public virtual void Update(float deltaTime)
        {
            // add in all of the children that need to be added
            foreach (ContainerObject child in m_childrenToBeAdded)
                m_children.Add(child);
            
            // Pending children join before the loop, so they are updated this frame. Children
            // added during the loop wait for the next Update.
            m_childrenToBeAdded.Clear();

            // Set the in update flag
            // Because removing a child within the update would break the code
            m_isInUpdate = true;

            // Update the children
            foreach (ContainerObject child in m_children)
                child.Update(deltaTime);

            m_isInUpdate = false;
 
            // if any of the children are to be removed, remove them after the children are updated
            foreach (ContainerObject child in m_childrenToBeRemoved)
            {
                // Parent and scene are cleared only after the loop, so a child queued before its
                // turn still updates this frame.
                m_children.Remove(child);
                m_childrenToBeAdded.Remove(child);
                child.m_parent = null;
                child.SetScene(null);
            }
            m_childrenToBeRemoved.Clear();
        }

        /// <summary>
        /// Performs fast pathing to find children of of the container - (
        /// using a similar syntax to html div referencing:
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual ContainerObject TraverseNode(string path)
        {
            if (path.Contains('.'))
            {
                string[] paths = path.Split('.');

                switch (paths[0])
                {
                    case "Parent":
                        // "Parent" and "Root" take priority over children with those names.
                        // "Parent.A.B" goes up one level, then down to A and then to B.
                        return m_parent.TraverseNode(path.Substring(path.IndexOf('.') + 1));
                    case "Root":
                        // Goes through Scene, so this needs the object to be in a scene.
                        return Scene.Root.TraverseNode(path.Substring(path.IndexOf('.') + 1));
                    default:
                        break;
                }

                // The first matching name wins, with active children searched before pending ones.
                foreach (ContainerObject child in m_children)
                    if (paths[0] == child.Name)
                        return child.TraverseNode(path.Substring(path.IndexOf('.') + 1));

                foreach (ContainerObject child in m_childrenToBeAdded)
                    if (paths[0] == child.Name)
                        return child.TraverseNode(path.Substring(path.IndexOf('.') + 1));

            }
            else
            {
                switch (path)
                {
                    case "Parent":
                        // Null at a node with no parent.
                        return m_parent;
                    case "Root":
                        return Scene.Root;
                    default:
                        break;
                }

                foreach (ContainerObject child in m_children)
                    if (path == child.Name)
                        return child;

                foreach (ContainerObject child in m_childrenToBeAdded)
                    if (path == child.Name)
                        return child;
            }

            // A path that does not match throws; it never returns null.
            throw new Exception("Path to object was incorret:\n" + path);
        }

        /// <summary>
        /// Checks whether an attribute is applied to the object
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public bool CheckAttribute(string attribute)
        {
            foreach (string attrib in Attributes)
                if (attrib == attribute)
                    return true;

            return false;
        }

        /// <summary>
        /// Recursively searches downward to find all objects that contain the specified attribute
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="returningObjects"></param>
        public void GetObjectsWithAttribute(string attribute, ref List<ContainerObject> returningObjects)
        {
            // Only m_children is searched, so pending children are missed. Results are appended in
            // pre-order and the list is never cleared.
            foreach (ContainerObject child in m_children)
            {
                if (child.CheckAttribute(attribute))
                    returningObjects.Add(child);

                child.GetObjectsWithAttribute(attribute, ref returningObjects);
            }
        }

        /// <summary>
        /// Called when the object has been added to the scene
        /// </summary>
        protected virtual void AddedToScene() { }
        /// <summary>
        /// Called when the object has been removed from the scene
        /// </summary>
        protected virtual void RemovedFromScene() { }

        public virtual HitTestResult HitTest(ref Vector2 position, HitTestDirection direction)
        {
            HitTestResult ret = null;

            // The first child that reports a hit wins, in child order. Pending children are not
            // tested.
            foreach (ContainerObject child in m_children)
                if ((ret = child.HitTest(ref position, direction)) != null)
                    return ret;

            return null;
        }

        public virtual HitTestResult HitTest(ref Vector2[] positions, HitTestDirection direction)
        {
            HitTestResult ret = null;

            foreach (ContainerObject child in m_children)
                if ((ret = child.HitTest(ref positions, direction)) != null)
                    return ret;

            return null;
        }

        /// <summary>
        /// Saves the scene only if the node has children
        /// </summary>
        /// <param name="writer"></param>
        public virtual void Save(XmlWriter writer, bool begin)
        {
            if(begin)
                writer.WriteStartElement("ContainerObject");
            // The root's name is not written. With begin false, the attributes go into an element
            // the caller opened.
            if (Name != "Root")
                writer.WriteAttributeString("Name", m_name);
            // The Children element is written only when there are children, matching what the XML
            // constructor reads back.
            if (m_children.Count > 0 || m_childrenToBeAdded.Count > 0)
            {
                writer.WriteStartElement("Children");
                foreach(ContainerObject child in m_children)
                    child.Save(writer,true);
                foreach(ContainerObject child in m_childrenToBeAdded)
                    child.Save(writer,true);

                writer.WriteEndElement();
            }
            
            if(begin)
            writer.WriteEndElement();
        }
        
        /// <summary>
        /// Sets the active scene of the node
        /// </summary>
        /// <param name="scene"></param>
        internal void SetScene(Scene scene)
        {
            // The hooks run only on a change of scene. Setting the same scene again calls neither
            // hook but still refreshes the child info below.
            if (m_scene == null && scene != null)
            {
                m_scene = scene;
                // AddedToScene already sees the new scene.
                AddedToScene();
            }
            else if (m_scene != null && scene == null)
            {
                // RemovedFromScene still sees the old scene.
                RemovedFromScene();
                m_scene = scene;
            }
            else if (m_scene != null && scene != null && m_scene != scene)
            {
                RemovedFromScene();
                m_scene = scene;
                AddedToScene();
            }
            
            UpdateChildInfoFromParent();
        }

        /// <summary>
        /// Updates the children
        /// </summary>
        internal void UpdateChildInfoFromParent()
        {
            if (m_parent != null)
            {
                // A parentless node has depth 0, so a grandchild of it has depth 2.
                m_childDepth = m_parent.m_childDepth + 1;
                m_isChild = true;
            }
            else
            {
                m_childDepth = 0;
                m_isChild = false;
            }

            if (this is DrawableObject)
                ((DrawableObject)this).CheckShouldDraw();

            if (this is TransformObject)
                ((TransformObject)this).CheckCollisionEnabled();

            // The call is recursive, so every descendant gets the scene and has its depth and
            // IsChild recomputed.
            foreach (ContainerObject child in m_childrenToBeAdded)
                child.SetScene(m_scene);

            foreach (ContainerObject child in m_children)
                child.SetScene(m_scene);
        }
    }
}
