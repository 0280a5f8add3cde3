/*
 * On Trigger, reparents either a fixed child or whatever triggered it under newParent, and on
 * Untrigger moves it back to the parent it had before.
 */
using UnityEngine;

public class ChangeParent : MonoBehaviour, Triggerable {
    public bool excludePlayer = true;
    public Transform newParent;
    public Transform child;
    public bool moveTriggerer;

    /// <summary>
    /// Holds only one parent, so a second Trigger before Untrigger overwrites it; every move stores
    /// the parent being left.
    /// </summary>
    private Transform previousParent;

    private void DoMove(Transform childTransform, Transform parentTransform) {
        previousParent = childTransform.parent;
        childTransform.parent = parentTransform;
    }

    public void Trigger(GameObject triggeredBy) {
        if (moveTriggerer) {
            if (!excludePlayer || triggeredBy != Player.GetPlayer().gameObject) {
                DoMove(triggeredBy.transform, newParent);
            }
        } else {
            DoMove(child, newParent);
        }
    }

    public void Untrigger(GameObject triggeredBy) {
        if (moveTriggerer) {
            if (!excludePlayer || triggeredBy != Player.GetPlayer().gameObject) {
                DoMove(triggeredBy.transform, previousParent);
            }
        } else {
            DoMove(child, previousParent);
        }
    }
}
