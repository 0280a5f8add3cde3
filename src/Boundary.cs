/*
 * Marks one edge of the Node it is a child of. Two boundaries of active nodes on the same layer
 * that stand at the same place link their nodes as neighbours; each boundary keeps one partner.
 */
using System.Collections.Generic;
using UnityEngine;

public class Boundary : MonoBehaviour
{
    /// <summary>
    /// Every boundary of the level; cleared by EndLevel, like Node's list.
    /// </summary>
    private static List<Boundary> allBoundaries = new List<Boundary>();

    private Node myNode;
    private Boundary connectedBoundary;

    void Awake()
    {
        myNode = transform.parent.GetComponent<Node>();
        allBoundaries.Add(this);
    }

    // Nodes skip their first enable, so the first links are made here, once every boundary has
    // registered in Awake.
    void Start()
    {
        Connect();
    }

    public void Connect()
    {
        for (int i = 0; i < allBoundaries.Count; i++)
        {
            Boundary b = allBoundaries[i];
            if (b && b.myNode != myNode && b.myNode.layer == myNode.layer && b.myNode.isActiveAndEnabled && SamePosition(this, b))
            {
                b.Disconnect();
                connectedBoundary = b;
                b.connectedBoundary = this;
                myNode.AddNeighbor(b.myNode);
                b.myNode.AddNeighbor(myNode);
                return;
            }
        }
    }

    public void Disconnect()
    {
        if (connectedBoundary)
        {
            myNode.RemoveNeighbor(connectedBoundary.myNode);
            connectedBoundary.myNode.RemoveNeighbor(myNode);
            connectedBoundary.connectedBoundary = null;
            connectedBoundary = null;
        }
    }

    public Node GetConnectedNode()
    {
        return connectedBoundary ? connectedBoundary.myNode : null;
    }

    public static bool SamePosition(Boundary a, Boundary b)
    {
        return a.transform.position == b.transform.position;
    }

    public static void EndLevel()
    {
        allBoundaries.Clear();
    }
}
