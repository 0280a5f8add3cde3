/*
 * Contract between a Node and whatever sits on it: an occupier reports its current node and can
 * react when the terrain changes from one name to another.
 */
using UnityEngine;

public interface NodeOccupier {

    /// <summary>
    /// Invoked by the node when the NodeOccupier is removed from it. If the occupier should return to a different NodeOccupier once this one leaves, return it.
    /// </summary>
    /// <returns>Whatever NodeOccupier it wants to hand the Node back to once removed.</returns>
    NodeOccupier NodeRemoved();

    /// <summary>
    /// Invoked when the NodeOccupier is added to the Node
    /// </summary>
    void NodeAdded();

    Node GetNode();

    void ChangeTerrain(string oldTerrain, string newTerrain);

}
