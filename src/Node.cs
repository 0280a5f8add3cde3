/*
 * Keeps a grid of walkable nodes in a static per-layer registry and plans routes over their
 * neighbor lists, which change as child Boundary components connect and disconnect. Awake
 * registers each node and collects its boundaries. Disabling or re-enabling a node disconnects or
 * rebuilds those links and notifies whatever occupies it. FindPath runs an A*-style search over
 * the neighbor lists. When asked to move, it stores the route as a chain of nextNode links that
 * Player follows one node at a time. Occupancy, terrain cost and the node's trigger feed both the
 * search cost and the movement checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Node : MonoBehaviour, Triggerable
{
    public enum direction
    {
        UpX,
        DownX,
        UpZ,
        DownZ
    }

    /// <summary>
    /// Initial capacity for the neighbor lists; the lists can still grow past it.
    /// </summary>
    private const byte NUM_NEIGHBORS = 4;
    private const float DISTANCE_FOR_DIRECTION_DIFFERENCE = 0.01f;
    /// <summary>
    /// Extra cost GetPathfindingCost adds while another object stands on the node, so routes prefer
    /// free nodes but may still pass through occupied ones.
    /// </summary>
    private const byte OCCUPIED_COST = 10;

    public Trigger trigger;
    public Node redirectTo;
    public bool playClickAtNodePosition = true;
    public string terrain;
    /// <summary>
    /// Parallel to comeFromTriggers: when the player arrives here from comeFromNodes[i],
    /// comeFromTriggers[i] fires as well.
    /// </summary>
    public Node[] comeFromNodes;
    public Trigger[] comeFromTriggers;
    /// <summary>
    /// Index into allNodes; GetNodeAt searches only the layer it is given.
    /// </summary>
    public byte layer;
    public bool disableOccupier;
    public bool hideClickFailAndWait;
    
    /// <summary>
    /// Next step of the last route written by ReconstructPath; null at a route's end, or once
    /// RemoveNeighbor drops that node.
    /// </summary>
    private Node nextNode;
    /// <summary>
    /// Per-layer registry filled in Awake and emptied only by EndLevel, so lookups skip null and
    /// inactive entries.
    /// </summary>
    private static List<List<Node>> allNodes = new List<List<Node>>();
    private List<Node> neighbors = new List<Node>(NUM_NEIGHBORS);
    private List<Boundary> boundaries; 
    /// <summary>
    /// Scratch list OnDisable uses to remember the former neighbors while its boundaries
    /// disconnect.
    /// </summary>
    private List<Node> tempNeighbors = new List<Node>(NUM_NEIGHBORS);
    private NodeOccupier occupiedBy;

    private bool inited;
    /// <summary>
    /// Search scratch values kept on the node itself and overwritten by every FindPath call; they
    /// mean nothing outside a search.
    /// </summary>
    private float gScore;
    private float fScore;

    private void Awake()
    {
        // Grows the registry until this layer's index exists, e.g. layer 2 with an empty registry
        // adds lists 0, 1 and 2.
        while(allNodes.Count <= layer)
        {
            allNodes.Add(new List<Node>());
        }
        allNodes[layer].Add(this);

        // Boundaries are gathered once here; children added later are not seen.
        boundaries = new List<Boundary>(GetComponentsInChildren<Boundary>());
    }

    private void Start()
    {
        // Lets OnEnable tell an enable before Start apart from a later re-enable.
        inited = true;
    }

    /// <summary>
    /// Set by OnEnable on a re-enable; Update does the reconnection on the following frame rather
    /// than inside OnEnable.
    /// </summary>
    private bool recalcTrueOnNextFrame;
    
    void Update()
    {
        if (recalcTrueOnNextFrame)
        {
            recalcTrueOnNextFrame = false;
            RecalculateEdges(true);
        }
    }

    private void OnDisable()
    {
        // The occupier reacts and returns the node's new occupant; Player.NodeRemoved returns
        // null, which leaves the node free.
        if (occupiedBy != null)
            occupiedBy = occupiedBy.NodeRemoved();
        
        // Neighbors are copied first because disconnecting may change the list; each former
        // neighbor then rebuilds its own connections without this node.
        tempNeighbors.AddRange(neighbors);

        RecalculateEdges(false);

        for(byte i = 0; i < tempNeighbors.Count; i++)
            tempNeighbors[i].RecalculateEdges(true);

        tempNeighbors.Clear();   
    }

    private void OnEnable()
    {
        // Before Start has run, no recalculation is scheduled.
        if (inited)
            recalcTrueOnNextFrame = true;

        if (occupiedBy != null)
            occupiedBy.NodeAdded();
    }

    public void AddNeighbor(Node n)
    {
        if (!neighbors.Contains(n))
            neighbors.Add(n);
    }

    public void RemoveNeighbor(Node n)
    {
        neighbors.Remove(n);

        if (nextNode == n)
            nextNode = null;
    }

    #region Connections
    /// <summary>
    /// With active true, every boundary is disconnected and reconnected, but only while this
    /// component is active and enabled, so it does nothing on a disabled node. With active false,
    /// boundaries are only disconnected.
    /// </summary>
    public void RecalculateEdges(bool active)
    {
        if(active && isActiveAndEnabled)
        {
            for (int i = 0; i < boundaries.Count; i++)
            {
                boundaries[i].Disconnect();
                boundaries[i].Connect();
            }
        }
        else if(!active)
        {
            for (int i = 0; i < boundaries.Count; i++)
            {
                boundaries[i].Disconnect();
            }
        }
    }
    
    public List<Node> GetNeighbors()
    {
        return neighbors;
    }

    public bool IsConnectedTo(Node n)
    {
        return neighbors.Contains(n);
    }

    /// <summary>
    /// Two nodes count as diagonal when they share exactly two neighbors, as opposite corners of a
    /// square do: (0,0) and (1,1) both border (1,0) and (0,1). None, one or more than two shared
    /// neighbors, or a null argument, all give false; direct adjacency is not checked.
    /// </summary>
    public bool IsDiagonallyConnectedTo(Node n)
    {
        if(n)
        {
            byte sameCount = 0;
            for (byte i = 0; i < neighbors.Count; i++)
            {
                for(byte j = 0; j < n.neighbors.Count; j++)
                {
                    if(neighbors[i] == n.neighbors[j])
                    {
                        sameCount++;
                        if(sameCount > 2)
                        {
                            return false;
                        }
                    }
                }
            }

            if(sameCount == 2)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True if any boundary of this node is at the same place as one of n's, regardless of the
    /// current neighbor lists; n must not be null.
    /// </summary>
    public bool WouldBeConnectedTo(Node n)
    {
        for (int i = 0; i < boundaries.Count; i++)
        {
            for (int j = 0; j < n.boundaries.Count; j++)
            {
                if (Boundary.SamePosition(boundaries[i], n.boundaries[j]))
                {
                    return true;
                }
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Looks through connected boundaries for a node whose nextNode points here, i.e. the route
    /// step before this one; the first match in boundary order wins.
    /// </summary>
    public Node GetPreviousNode()
    {
        for(int i = 0; i < boundaries.Count; i++)
        {
            if(boundaries[i].GetConnectedNode())
            {
                if (boundaries[i].GetConnectedNode().GetNextNode() == this)
                {
                    return boundaries[i].GetConnectedNode();
                }
            }
        }
        return null;
    }

    public bool IsAvailable()
    {
        return occupiedBy == null;
    }

    public Node GetNextNode()
    {
        return nextNode;
    }

    /// <summary>
    /// Returns the first neighbor in list order whose XZ offset lies strictly within 45 degrees of
    /// direction; height is ignored and null entries are skipped.
    /// </summary>
    public Node GetNeighborInDirection(Vector2 direction)
    {
        for (byte i = 0; i < neighbors.Count; i++)
        {
            if (neighbors[i])
            {
                Vector2 node2Position = new Vector2(
                    neighbors[i].transform.position.x - transform.position.x,
                    neighbors[i].transform.position.z - transform.position.z);
                float angle = Mathf.Abs(Vector2.Angle(direction, node2Position));
                if (angle < 45.0f)
                {
                    return neighbors[i];
                }
            }
        }
        return null;
    }

    public void SetNextNode(Node n)
    {
        nextNode = n;
    }

    void Triggerable.Trigger(GameObject triggeredBy)
    {
        if(trigger)
        {
            ((Triggerable)trigger).Trigger(triggeredBy);
        }

        // Only for the player: its previous node is looked up in comeFromNodes, and the trigger at
        // the same index fires, so an entry can depend on the side the player came from.
        if (triggeredBy == Player.GetPlayer().gameObject)
        {
            int i = Array.IndexOf(comeFromNodes, Player.GetPreviousNode());
            {
                if (i >= 0)
                {
                    ((Triggerable)comeFromTriggers[i]).Trigger(triggeredBy);
                }
            }
        }
    }

    void Triggerable.Untrigger(GameObject triggeredBy)
    {
        if (trigger)
        {
            ((Triggerable)trigger).Untrigger(triggeredBy);
            if (trigger.triggersMultiple)
            {

            }
        }
    }

    public void PlayerOnCenter()
    {
        
    }

    public Vector3 GetPosition()
    {
        // The walking point is the first child's position, not the node's own transform, so each
        // node needs at least one child.
        return transform.GetChild(0).position;
    }

    public Vector3 GetClickPosition()
    {
        if (playClickAtNodePosition)
        {
            return transform.GetChild(0).position;
        }
        else
        {
            return transform.position;
        }
    }

    public float GetPathfindingCost()
    {
        // Example: terrain cost 1 on an occupied node gives 11.
        return TerrainManager.GetTerrainCost(terrain) + (occupiedBy == null ? 0 : OCCUPIED_COST);
    }

    public void SetTerrain(string t)
    {
        // Only a real change reaches the occupier, which for Player swaps the terrain animator
        // flags.
        if (occupiedBy != null && terrain != t)
        {
            occupiedBy.ChangeTerrain(terrain, t);
        }
        terrain = t;
    }

    public GameObject GetOccupiedBy()
    {
        if (occupiedBy == null)
        {
            return null;
        }
        return ((MonoBehaviour)occupiedBy).gameObject;
    }

    /// <summary>
    /// A GameObject without a NodeOccupier component leaves the node unoccupied.
    /// </summary>
    public void SetOccupiedBy(GameObject go)
    {
        if (go == null)
        {
            occupiedBy = null;
        }
        else
        {
            occupiedBy = go.GetComponent<NodeOccupier>();
        }
    }

    public static void EndLevel()
    {
        allNodes.Clear();
    }

    public static bool CanMoveTo(Node targetNode, Node myNode, GameObject obj)
    {
        // Allowed when the target is myNode itself, or when it is active, linked to myNode
        // directly or diagonally (checked from the target's side), and either free or held by obj.
        return targetNode &&
               (targetNode == myNode || 
                (targetNode.isActiveAndEnabled &&
                (targetNode.IsConnectedTo(myNode) || targetNode.IsDiagonallyConnectedTo(myNode)) &&
                (targetNode.occupiedBy==null || ((MonoBehaviour)targetNode.occupiedBy).gameObject == obj)));
    }

    public static bool CanMoveToButOccupied(Node targetNode, Node myNode)
    {
        // Same test as CanMoveTo without the occupancy clause.
        return targetNode
        && (targetNode == myNode
        || (targetNode.isActiveAndEnabled
        && (targetNode.IsConnectedTo(myNode) || targetNode.IsDiagonallyConnectedTo(myNode))));
    }

    public static bool PlayerPathTo(Node goal)
    {
        // Only this variant writes the route into nextNode links; the test variants just report
        // whether the goal is reachable.
        return FindPath(Player.GetCurrentNode(), goal, true);
    }

    public static bool PlayerTestPathTo(Node goal)
    {
        return FindPath(Player.GetCurrentNode(), goal, false);
    }

    public static bool TestPathTo(Node start, Node goal)
    {
        return FindPath(start, goal, false);
    }

    private static bool FindPath(Node current, Node goal, bool doMove)
    {
        HashSet<Node> closedSet = new HashSet<Node>();
        List<Node> openSet = new List<Node>();
        openSet.Add(current);
        Dictionary<Node, Node> cameFrom = new Dictionary<Node, Node>();

        // Only the start's scores are reset; other nodes keep old values until first reached, and
        // the openSet check below overrides them.
        current.gScore = 0;
        current.fScore = Heuristic(current, goal);
        
        while (openSet.Count > 0)
        {
            // Linear scan for the open node with the lowest fScore; -1 marks none found yet, and
            // on ties the earlier openSet entry wins.
            float lowestFScore = -1f;

            for (int i = 0; i < openSet.Count; i++)
            {
                if (openSet[i].fScore < lowestFScore || lowestFScore < 0)
                {
                    lowestFScore = openSet[i].fScore;
                    current = openSet[i];
                }
            }

            // The search ends when the goal is picked as the best open node, not when it is first
            // discovered.
            if (current.Equals(goal))
            {
                if (doMove)
                {
                    ReconstructPath(cameFrom, goal);
                }
                return true;
            }   
            
            openSet.Remove(current);
            closedSet.Add(current);

            for (int i = 0; i < current.neighbors.Count; i++)
            {
                if (!current.neighbors[i] || closedSet.Contains(current.neighbors[i]))
                {
                    continue;
                }

                // Entering a node costs that node's terrain cost plus any occupancy penalty, so
                // the start's own cost never counts.
                float tentativeGScore = current.gScore + current.neighbors[i].GetPathfindingCost();

                // Expanded nodes are never reconsidered, so a neighbor missing from openSet here
                // was not reached earlier in this search, and its stale gScore is ignored.
                if (tentativeGScore < current.neighbors[i].gScore || !openSet.Contains(current.neighbors[i]))
                {
                    cameFrom[current.neighbors[i]] = current;
                    current.neighbors[i].gScore = tentativeGScore;
                    // The score squares the path cost and adds the squared straight-line distance:
                    // cost 2 and distance 3 give 4 + 9 = 13.
                    current.neighbors[i].fScore = (tentativeGScore * tentativeGScore) + Heuristic(current.neighbors[i], goal);

                    if (!openSet.Contains(current.neighbors[i]))
                    {
                        openSet.Add(current.neighbors[i]);
                    }
                }
            }
        }
        // The open set ran dry: no route exists over the current links.
        return false;
    }

    private static float Heuristic (Node n1, Node n2)
    {
        return Vector3.SqrMagnitude(n1.GetPosition() - n2.GetPosition());
    }

    /// <summary>
    /// Walks cameFrom back from the goal, pointing each predecessor's nextNode at the node after
    /// it; the start has no entry, which ends the loop. Nodes off the route keep their old
    /// nextNode.
    /// </summary>
    private static void ReconstructPath(Dictionary<Node, Node> cameFrom, Node goal)
    {
        goal.SetNextNode(null);
        while(cameFrom.ContainsKey(goal))
        {
            cameFrom[goal].SetNextNode(goal);
            goal = cameFrom[goal];
        }
    }

    /// <summary>
    /// Follows nextNode from startNode and is true only if endNode is reached and has no nextNode.
    /// Example: for A→B→C ending at C, C gives true and B false.
    /// </summary>
    public static bool DoesPathEndAt(Node startNode, Node endNode)
    {
        if(startNode == endNode || startNode.nextNode == endNode)
        {
            return endNode.nextNode == null;
        }
        if(startNode.nextNode == null)
        {
            return false;
        }
        return DoesPathEndAt(startNode.nextNode, endNode);
    }

    /// <summary>
    /// Returns the first node on the layer that is active in the hierarchy and whose walking point
    /// equals pos under Vector3 equality; an unknown layer gives null.
    /// </summary>
    public static Node GetNodeAt(Vector3 pos, byte layer = 0)
    {
        if(allNodes.Count > layer && allNodes[layer] != null)
        {
            for (int i = 0; i < allNodes[layer].Count; i++)
            {
                if(allNodes[layer][i] != null && allNodes[layer][i].gameObject.activeInHierarchy && allNodes[layer][i].GetPosition() == pos)
                {
                    return allNodes[layer][i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Cuts the links from group members to nodes outside the group and keeps links within it;
    /// inactive members are skipped.
    /// </summary>
    public static void DisconnectGroup(List<Node> nodes)
    {
        for(int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].isActiveAndEnabled)
            {
                for (int j = 0; j < nodes[i].boundaries.Count; j++)
                {
                    if (nodes[i].boundaries[j].GetConnectedNode() && !nodes.Contains(nodes[i].boundaries[j].GetConnectedNode()))
                    {
                        nodes[i].boundaries[j].Disconnect();
                    }
                }

            }
        }
    }

    public static void EndScene()
    {
        
    }
}
