/*
 * Cycles a chandelier through swinging one way, stopping, then swinging the other way by firing
 * Animator triggers on each activation, with two flags tracking motion and next direction.
 */
using UnityEngine;

public class Chandelier_6_5 : MonoBehaviour, Triggerable
{
    private Animator anim;
    private bool isMoving;
    /// <summary>
    /// Starting true makes the first activation swing left.
    /// </summary>
    private bool isLeft = true;

    private static string TRIGGER_MOVE_LEFT = "triggerMoveLeft";
    private static string TRIGGER_MOVE_RIGHT = "triggerMoveRight";
    private static string TRIGGER_DONE_MOVING = "triggerDoneMoving";

    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    void Triggerable.Trigger(GameObject triggeredBy)
    {
        if (isMoving)
        {
            anim.SetTrigger(TRIGGER_DONE_MOVING);
        }
        else
        {
            if (isLeft)
            {
                anim.SetTrigger(TRIGGER_MOVE_LEFT);
            }
            else
            {
                anim.SetTrigger(TRIGGER_MOVE_RIGHT);
            }
            // Flipped only when a swing starts, so stopping keeps the next direction.
            isLeft = !isLeft;
        }

        // Toggled on every call: call one swings left, call two stops, call three swings right.
        isMoving = !isMoving;
    }

    void Triggerable.Untrigger(GameObject triggeredBy)
    {
    }
}
