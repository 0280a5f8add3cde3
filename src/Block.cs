/*
 * Keeps a path node in step with where this block sits. Each frame it looks up the node under its
 * position on its layer, and when that node changes it releases the old one and claims the new
 * one. With setAsOccupied set, it marks nodes as occupied by its game object; otherwise it only
 * asks them to rebuild their edges, passing true on leaving and false on arriving. Disabling
 * releases the current node the same way.
 */
using UnityEngine;

public class Block : MonoBehaviour, NodeOccupier {

    public byte layer;
    public bool setAsOccupied = true;
    /// <summary>
    /// Optional node whose edges are rebuilt with true each time the block arrives on a new node.
    /// </summary>
    public Node pairedNode;

    /// <summary>
    /// Node from the last frame; comparing against it is how a move between nodes is detected.
    /// </summary>
    private Node previousNode;
    private Node myNode;

    // Use this for initialization
    void Start () {
        
    }

    void Update()
    {
        myNode = Node.GetNodeAt(transform.position, layer);

        if(myNode != previousNode)
        {
            if(previousNode)
            {
                if (setAsOccupied)
                {
                    previousNode.SetOccupiedBy(null);
                }
                else
                {
                    previousNode.RecalculateEdges(true);
                }
            }

            if(myNode)
            {
                if(setAsOccupied)
                {
                    myNode.SetOccupiedBy(gameObject);
                }
                else
                {
                    myNode.RecalculateEdges(false);
                }

                if(pairedNode)
                {
                    pairedNode.RecalculateEdges(true);
                }
            }
           
            previousNode = myNode;
        }
        else if (myNode)
        {
            // Reclaims the node if something else has taken it while the block stayed put.
            if (setAsOccupied && myNode.GetOccupiedBy() != gameObject)
            {
                myNode.SetOccupiedBy(gameObject);
            }
            else if (!setAsOccupied && myNode.GetNeighbors().Count > 0)
            {
                myNode.RecalculateEdges(false);
            }
        } 
       
    }

    void OnDisable()
    {
        if(myNode)
        {
            if (setAsOccupied)
            {
                myNode.SetOccupiedBy(null);
            }
            else
            {
                myNode.RecalculateEdges(true);
            }
        }
    }

    public NodeOccupier NodeRemoved()
    {
        return this;
    }

    public void NodeAdded()
    {
        // Stubbing this is fine
    }

    public Node GetNode()
    {
        return myNode;
    }

    public void ChangeTerrain(string oldTerrain, string newTerrain)
    {
        //Nothing
    }


}
