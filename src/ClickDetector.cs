/*
 * Turns clicks on a tile into player commands. A click, or dragging onto the tile with the left
 * button held, calls Activate, which asks Node for a player path and plays walk, wait or fail
 * feedback at the tile. The component sits on a child of the Node it serves. All instances share
 * the last clicked target, so a repeat click on it can be recognised.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickDetector : MonoBehaviour
{
    private static Vector3 POSITION_ABOVE = new Vector3(0f, 0.01f, 0f);

    /// <summary>
    /// Shared by all detectors. A second click on the same target calls Player.MultiClick, and
    /// ResetFinalTargetNode clears it.
    /// </summary>
    private static Node finalTargetNode;

    private Node myNode;

    private void Start()
    {
        myNode = transform.parent.GetComponent<Node>();
    }

    private void OnMouseEnter()
    {
        if (!GameController.GetInputDisabled() && Input.GetMouseButton(0))
        {
            Activate();
        }
    }

    private void OnMouseDown()
    {
        if (!GameController.GetInputDisabled())
        {
            // Clicks over UI are ignored here, but dragging in through OnMouseEnter has no such
            // check.
            if (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject())
            {
                Activate();
            }
        }
    }

    public void Activate()
    {
        if (GameController.GetPlayerDisabled())
        {
            if (!myNode.hideClickFailAndWait)
            {
                GameController.PlayClickWait(myNode.GetClickPosition());
            }
        }
        else if (Node.DoesPathEndAt(Player.GetCurrentNode(), myNode) || Node.PlayerPathTo(myNode))
        {
            // PlayerPathTo is tried only when the current path doesn't already end here. Clicking
            // the player's own node while it has a target clears the next node, so it stops there.
            if (myNode == Player.GetCurrentNode())
            {
                if (Player.GetTargetNode())
                {
                    myNode.SetNextNode(null);
                    GameController.PlayClickWalk(myNode.GetClickPosition());
                }
            }
            else
            {
                GameController.PlayClickWalk(myNode.GetClickPosition());
                if (finalTargetNode == myNode)
                {
                    Player.MultiClick();
                }
                else
                {
                    finalTargetNode = myNode;
                }
            }
        }
        else if (!myNode.hideClickFailAndWait)
        {
            GameController.PlayClickFail(myNode.GetClickPosition());
            Player.LookAt(myNode.GetPosition());
        }
    }

    public Node GetNode()
    {
        return myNode;
    }

    public static void ResetFinalTargetNode()
    {
        finalTargetNode = null;
    }
}
