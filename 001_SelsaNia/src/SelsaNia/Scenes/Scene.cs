/*
 * Holds one scene: a tree of transform objects under a fixed root, a container for particles,
 * lighting values, and a graph of waypoints used for path finding. A scene is built empty or from
 * an XML node; waypoints are read first and the root object is then built from the same node. Save
 * writes the name and waypoints back in the form that constructor reads. GetClosestWaypoint and
 * GetAStarPath together route between positions over the waypoint graph, while GetObjectsInRange
 * walks the object tree for proximity queries. Update hands each frame to the root.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Xna.Framework;
using SelsaNia.Objects;
using SelsaNia.Objects._3D;

namespace SelsaNia.Scenes
{
    public class Scene
    {
        // The name of the scene
        private string m_name = "Untitled";

        /// <summary>
        /// Every object of the scene hangs below this node; both constructors name it Root and link
        /// it back to this scene.
        /// </summary>
        private TransformObject m_root = new TransformObject();
        /// <summary>
        /// Marked non-removable and added as a child of the root in both constructors, so particles
        /// live in the same tree.
        /// </summary>
        private ContainerObject m_particleContainer = new ContainerObject();

        /// <summary>
        /// Order matters: neighbours are stored in XML as indices into this list.
        /// </summary>
        private List<Waypoint> m_waypoints = new List<Waypoint>();
        private bool m_renderWaypoints = false;

        DirectionalLight m_globalDirectionalLight = new DirectionalLight();

        /// <summary>
        /// Default ambient light of 0.1 in each of the three components.
        /// </summary>
        Vector3 m_ambient = new Vector3(0.1f);

        /// <summary>
        /// Gets or sets the scene's root node.
        /// </summary>
        public TransformObject Root
        {
            get { return m_root; }
            set { m_root = value; }
        }

        /// <summary>
        /// Gets or sets the scene's name.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public List<Waypoint> Waypoints
        {
            get { return m_waypoints; }
        }

        public bool RenderWaypoints
        {
            get { return m_renderWaypoints; }
            set { m_renderWaypoints = value; }
        }

        public ContainerObject ParticleContainer
        {
            get { return m_particleContainer; }
        }

        public DirectionalLight GlobalDirectionalLight
        {
            get { return m_globalDirectionalLight; }
            set { m_globalDirectionalLight = value; }
        }

        public Vector3 Ambient
        {
            get { return m_ambient; }
            set { m_ambient = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Scene"/> class.
        /// </summary>
        public Scene()
        {
            // Create the root object
            m_root.Name = "Root";
            m_root.SetScene(this);

            // Create the particle container
            m_particleContainer.Name = "ParticleContainer";
            m_particleContainer.IsRemovable = false;
            m_root.AddChild(m_particleContainer);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Scene"/> class.
        /// </summary>
        public Scene(XmlNode node)
        {
            // Setting name
            foreach (XmlAttribute xmlAttribute in node.Attributes)
            {
                // Only the Name attribute is read here.
                switch (xmlAttribute.Name)
                {
                    case "Name":
                        m_name = xmlAttribute.Value;
                        break;
                }
            }

            // Adding waypoints
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.NodeType != XmlNodeType.Element)
                    continue;

                // Waypoints are read before the root is built; the root's constructor receives the
                // whole scene node.
                if (childNode.Name == "Waypoints")
                    CreateWaypoints(childNode);
            }

            // Create the root object
            m_root = new TransformObject(node);
            // Setting the name after construction makes the root always be named Root, whatever
            // the node holds.
            m_root.Name = "Root";
            m_root.SetScene(this);

            // Create the particle container
            m_particleContainer.Name = "ParticleContainer";
            m_particleContainer.IsRemovable = false;
            m_root.AddChild(m_particleContainer);
        }

        /// <summary>
        /// Creates all waypoints from the scene's xml code
        /// </summary>
        private void CreateWaypoints(XmlNode waypointsNode)
        {
            // Creating waypoints
            List<string> neighbourLists = new List<string>();
            // The first pass creates every waypoint and keeps its raw neighbour string at the same
            // index, because a neighbour index may point to a waypoint that appears later in the
            // file.
            foreach (XmlNode node in waypointsNode.ChildNodes)
            {
                if (node.Name == "Waypoint")
                {
                    Waypoint waypoint = new Waypoint();
                    Vector2 position = Vector2.Zero;
                    string neighbours = "";

                    foreach (XmlAttribute xmlAttribute in node.Attributes)
                    {
                        switch (xmlAttribute.Name)
                        {
                            case "X":
                                // Invariant culture matches how Save writes the numbers, so files
                                // read the same under any locale.
                                position.X = Convert.ToSingle(xmlAttribute.Value, CultureInfo.InvariantCulture);
                                break;

                            case "Y":
                                position.Y = Convert.ToSingle(xmlAttribute.Value, CultureInfo.InvariantCulture);
                                break;

                            case "Neighbours":
                                neighbours = xmlAttribute.Value;
                                break;
                        }
                    }

                    waypoint.Position = position;
                    m_waypoints.Add(waypoint);
                    neighbourLists.Add(neighbours);
                }
            }

            // Creating neighbors
            for (int i = 0; i < m_waypoints.Count; i++)
            {
                // The second pass resolves each comma-separated index into a reference, and an
                // empty string means no neighbours. For Neighbours 0,2 the waypoint gains
                // waypoints 0 and 2. Links are added one way only, so a two-way edge needs both
                // waypoints to list each other.
                if (neighbourLists[i].Length > 0)
                {
                    if (neighbourLists[i].Contains(","))
                    {
                        string[] neighbourIndices = neighbourLists[i].Split(',');
                        foreach (string s in neighbourIndices)
                            m_waypoints[i].Neighbours.Add(m_waypoints[int.Parse(s)]);
                    }
                    else
                    {
                        m_waypoints[i].Neighbours.Add(m_waypoints[int.Parse(neighbourLists[i])]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the waypoint with the smallest squared distance to position, or null when there
        /// are none. The initial 100 never limits the result, because the first waypoint is always
        /// accepted. With waypoints 3 and 5 units away, the squares 9 and 25 are compared and the
        /// first one wins; ties keep the earlier waypoint.
        /// </summary>
        public Waypoint GetClosestWaypoint(Vector2 position)
        {
            Waypoint closestWaypoint = null;
            float closestDistance = 100;
            foreach (Waypoint waypoint in m_waypoints)
            {
                float distance = (waypoint.Position - position).LengthSquared();
                if (closestWaypoint == null || closestDistance > distance)
                {
                    closestDistance = distance;
                    closestWaypoint = waypoint;
                }
            }

            return closestWaypoint;
        }

        /// <summary>
        /// A* over the waypoint graph. A node's start cost is the summed edge length from
        /// startPoint, and its end cost is the straight-line distance to endPoint; the open node
        /// with the lowest total is expanded next. The result runs from the first waypoint after
        /// startPoint up to and including endPoint. It is null when no path exists or when
        /// startPoint equals endPoint.
        /// </summary>
        public LinkedList<Waypoint> GetAStarPath(Waypoint startPoint, Waypoint endPoint)
        {
            LinkedList<AStarNode> openList = new LinkedList<AStarNode>();
            List<AStarNode> closedList = new List<AStarNode>();

            // Putting starting point in open list
            openList.AddLast(new AStarNode(startPoint, null));

            while (openList.Count > 0)
            {
                // Find the lowesttotalCost node
                AStarNode node = null;
                // The open list is unsorted, so each step scans all of it; on a tie the node added
                // first is kept.
                foreach (AStarNode findingNode in openList)
                {
                    if (node == null)
                        node = findingNode;
                    else
                    {
                        if (findingNode.TotalCost < node.TotalCost)
                            node = findingNode;
                    }
                }

                // If the lowestExpectedCost node is the ending, we are done
                if (node.Waypoint == endPoint)
                {
                    // Creating shortest path
                    LinkedList<Waypoint> path = new LinkedList<Waypoint>();

                    // Walks parents back to the start node, whose parent is null; that node's
                    // waypoint is not added, so the path begins one step away from startPoint.
                    for (AStarNode backNode = node; backNode.Parent != null; backNode = backNode.Parent)
                        path.AddFirst(backNode.Waypoint);

                    // Clear
                    openList.Clear();
                    closedList.Clear();

                    // Return the result
                    if (path.Count == 0)
                        return null;

                    return path;
                }

                // Remove this node from openList
                openList.Remove(node);

                // Put the current node in closedList
                closedList.Add(node);

                bool inList;

                // Iterate all neighbours
                foreach (Waypoint neighbour in node.Waypoint.Neighbours)
                {
                    // Check if the neighbour is in open list
                    inList = false;
                    foreach (AStarNode doneNode in openList)
                    {
                        if (doneNode.Waypoint == neighbour)
                        {
                            inList = true;

                            // Take the cheaper way to a node already in the open list
                            float startCost = node.StartCost + (node.Waypoint.Position - neighbour.Position).Length();
                            // If reaching the neighbour through the current node is shorter, the
                            // neighbour is re-parented and its total recomputed; its end cost
                            // stays the same.
                            if (startCost < doneNode.StartCost)
                            {
                                doneNode.Parent = node;
                                doneNode.StartCost = startCost;
                                doneNode.TotalCost = startCost + doneNode.EndCost;
                            }
                            break;
                        }
                    }
                    if (inList)
                        continue;

                    // Check if the neighbour is in the closed list
                    foreach (AStarNode doneNode in closedList)
                    {
                        if (doneNode.Waypoint == neighbour)
                        {
                            inList = true;
                            break;
                        }
                    }
                    // Expanded nodes are never reopened, so a neighbour already in the closed list
                    // is skipped.
                    if (inList)
                        continue;

                    // Otherwise create a new a star node and put it in openList
                    AStarNode newNode = new AStarNode(neighbour, node);
                    // Example: the current node at (0,0) has start cost 0, the neighbour is at
                    // (3,4) and the end is at (6,8). That gives start cost 5, end cost 5 and total
                    // 10.
                    newNode.StartCost = node.StartCost + (node.Waypoint.Position - newNode.Waypoint.Position).Length();
                    newNode.EndCost = (endPoint.Position - newNode.Waypoint.Position).Length();
                    newNode.TotalCost = newNode.StartCost + newNode.EndCost;
                    openList.AddLast(newNode);
                }
            }

            // No path exists
            return null;
        }

        /// <summary>
        /// Gets all the objects in a specific range
        /// </summary>
        public void GetObjectsInRange(ref List<TransformObject> foundObjectsList, ContainerObject nodeToSearch, Vector2 position, float range)
        {
            // A non-searchable container hides its whole subtree, children included.
            if (!nodeToSearch.IsSearchable)
                return;

            if (nodeToSearch is TransformObject)
            {
                // Objects at child depth 0 are never collected themselves, though their children
                // are still searched.
                if (nodeToSearch.ChildDepth > 0)
                {
                    // Updated objects are measured by GlobalPosition, the others by their local
                    // Position.
                    if (((TransformObject)nodeToSearch).IsUpdated == true)
                    {
                        Vector2 diffPos = ((TransformObject)nodeToSearch).GlobalPosition - position;
                        // Squared lengths are compared, so no square root is needed. The test is
                        // strict, so an object exactly at range is left out; with range 2 and an
                        // offset of (1,1), 2 < 4 and the object is found.
                        if (diffPos.LengthSquared() < range * range)
                            foundObjectsList.Add((TransformObject)nodeToSearch);
                    }
                    else
                    {
                        Vector2 diffPos = ((TransformObject)nodeToSearch).Position - position;
                        if (diffPos.LengthSquared() < range * range)
                            foundObjectsList.Add((TransformObject)nodeToSearch);
                    }
                }
            }

            foreach (ContainerObject node in nodeToSearch.Children)
                GetObjectsInRange(ref foundObjectsList, node, position, range);

            // Children queued for addition are also searched, so they are found before they join
            // Children.
            foreach (ContainerObject node in nodeToSearch.ChildrenToBeAdded)
                GetObjectsInRange(ref foundObjectsList, node, position, range);
        }

        /// <summary>
        /// Updates the scene
        /// </summary>
        public virtual void Update(float deltaTime)
        {
            m_root.Update(deltaTime);
        }

        /// <summary>
        /// Saving the scene
        /// </summary>
        public void StartSave(string filePath, bool begin)
        {
            // Writes a full UTF-8 XML document; with begin true it holds a single Scene element.
            XmlTextWriter tw = new XmlTextWriter(filePath, Encoding.UTF8);
            tw.Formatting = Formatting.Indented;
            tw.WriteStartDocument();
            Save(tw, begin);
            tw.WriteEndDocument();
            tw.Flush();
            tw.Close();
        }

        /// <summary>
        /// Saving the scene
        /// </summary>
        protected virtual void Save(XmlWriter writer, bool begin)
        {
            // With begin false, the attributes and content go into whatever element the caller has
            // open, so an overriding Save can open its own element first.
            if (begin)
                writer.WriteStartElement("Scene");

            // Name must come before any child content, because an XmlWriter accepts attributes
            // only while the start tag is open.
            writer.WriteAttributeString("Name", Name);

            m_root.Save(writer, false);

            // Saving waypoints
            if (m_waypoints.Count > 0)
            {
                writer.WriteStartElement("Waypoints");

                foreach (Waypoint waypoint in m_waypoints)
                {
                    writer.WriteStartElement("Waypoint");
                    writer.WriteAttributeString("X", waypoint.Position.X.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Y", waypoint.Position.Y.ToString(CultureInfo.InvariantCulture));

                    // Each neighbour is stored as its index in m_waypoints and joined by commas,
                    // such as 0,2, which is what CreateWaypoints parses. An empty string is still
                    // written and reads back as no neighbours.
                    string neighbours = "";
                    foreach (Waypoint neighbour in waypoint.Neighbours)
                    {
                        int num = 0;
                        for (int j = 0; j < m_waypoints.Count; j++)
                        {
                            if (neighbour == m_waypoints[j])
                                num = j;
                        }

                        if (neighbours.Length != 0)
                            neighbours += ",";
                        neighbours += num.ToString();
                    }

                    writer.WriteAttributeString("Neighbours", neighbours);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            if (begin)
                writer.WriteEndElement();
        }
    }
}
