/*
 * Moves the player between linked doorway nodes in a timed transition with two halves. When the
 * player stands still on this doorway's node and a linked doorway is active, Update disables the
 * player and waits delay/2 while firing the start and then the enter triggerables. It then forces
 * the player onto the linked node, fires triggeredObjects and the linked doorway's exit
 * triggerables, and holds the player there for another delay/2 before re-enabling it. Start must
 * resolve the Triggerable arrays before Update runs.
 */
using UnityEngine;

public class Doorway : MonoBehaviour {
    public float delay;
    public Doorway[] connectedDoorways = new Doorway[1];
    public GameObject[] triggeredObjects;
    public GameObject[] triggerOnTransitionStart;
    public GameObject[] triggerOnEnter;
    public GameObject[] triggerOnExit;

    private Node node;
    private Triggerable[] triggerables;
    private Triggerable[] startTransitioningTriggerables;
    private Triggerable[] onEnterTriggerables;
    private Triggerable[] onExitTriggerables;

    private sbyte connectedIdx;
    private bool transitioning;
    private bool justTransitioned;
    private float transitionTimer;
    private bool triggeredEnters;

    private sbyte transitionConnectedIdx;

    // Start is called before the first frame update
    void Start() {
        node = GetComponent<Node>();
        node.playClickAtNodePosition = false;

        // Null arrays become empty ones, so the trigger loops later on need no null checks.
        if (triggeredObjects != null) {
            triggerables = new Triggerable[triggeredObjects.Length];
            for (byte i = 0; i < triggeredObjects.Length; i++) {
                triggerables[i] = triggeredObjects[i].GetComponent<Triggerable>();
            }
        } else {
            triggerables = new Triggerable[0];
        }

        if (triggerOnTransitionStart != null) {
            startTransitioningTriggerables = new Triggerable[triggerOnTransitionStart.Length];
            for (byte i = 0; i < triggerOnTransitionStart.Length; i++) {
                startTransitioningTriggerables[i] = triggerOnTransitionStart[i].GetComponent<Triggerable>();
            }
        } else {
            startTransitioningTriggerables = new Triggerable[0];
        }

        if (triggerOnEnter != null) {
            onEnterTriggerables = new Triggerable[triggerOnEnter.Length];
            for (byte i = 0; i < triggerOnEnter.Length; i++) {
                onEnterTriggerables[i] = triggerOnEnter[i].GetComponent<Triggerable>();
            }
        } else {
            onEnterTriggerables = new Triggerable[0];
        }

        if (triggerOnExit != null) {
            onExitTriggerables = new Triggerable[triggerOnExit.Length];
            for (byte i = 0; i < triggerOnExit.Length; i++) {
                onExitTriggerables[i] = triggerOnExit[i].GetComponent<Triggerable>();
            }
        } else {
            onExitTriggerables = new Triggerable[0];
        }
    }

    // Update is called once per frame
    void Update() {
        // True only when the player has no target node, is on this node and sits exactly at its
        // position, which means it has finished moving here.
        bool playerIsAtThisDoorway = Player.GetTargetNode() == false &&
                    Player.GetCurrentNode() == node &&
                    Player.GetPlayerPosition() == node.GetPosition();

        // Picks the first linked doorway that is non-null, active and enabled, recomputed every
        // frame, or -1 if there is none.
        connectedIdx = -1;
        for (byte i = 0; i < connectedDoorways.Length; i++) {
            if (connectedDoorways[i] != null && connectedDoorways[i].isActiveAndEnabled) {
                connectedIdx = (sbyte)i;
                break;
            }
        }

        if (!transitioning) {
            // The linked node must have a neighbor, because its first neighbor is passed along
            // with it to ForceCurrentNode.
            if (playerIsAtThisDoorway && connectedIdx >= 0 && connectedDoorways[connectedIdx] != null && connectedDoorways[connectedIdx].isActiveAndEnabled && connectedDoorways[connectedIdx].node.GetNeighbors().Count > 0) {
                transitioning = true;
                // The chosen index is kept, so later frames use the same destination even if
                // connectedIdx changes during the transition.
                transitionConnectedIdx = connectedIdx;

                transitionTimer = delay / 2f;

                GameController.SetPlayerDisabled(true);

                triggeredEnters = false;
                Player.ChangeLanternRadius(delay / 3f, 0);

                for (byte i = 0; i < startTransitioningTriggerables.Length; i++) {
                    startTransitioningTriggerables[i].Trigger(gameObject);
                }
            }
        } else {
            if (transitionTimer > 0) {
                // Enter triggerables fire once, when a third of the first half remains: with delay
                // 3 the timer starts at 1.5 and they fire once it reaches 0.5.
                if (!triggeredEnters && transitionTimer <= delay / 6f) {
                    triggeredEnters = true;
                    for (byte i = 0; i < onEnterTriggerables.Length; i++) {
                        onEnterTriggerables[i].Trigger(gameObject);
                    }
                }

                transitionTimer -= Time.deltaTime;
            } else {
                transitioning = false;
                justTransitioned = true;
                // The timer is reused for the second half, and the justTransitioned block below
                // also runs in this same frame.
                transitionTimer = delay / 2f;

                Player.ForceCurrentNode(connectedDoorways[transitionConnectedIdx].node, connectedDoorways[transitionConnectedIdx].node.GetNeighbors()[0]);
                GameController.SetMonolithDisabledFrameCount(2);
                for (byte i = 0; i < triggerables.Length; i++) {
                    triggerables[i].Trigger(gameObject);
                }

                GameController.DisableInput(transitionTimer);
                Player.SwapLanternRadius(delay / 3f);
                connectedDoorways[transitionConnectedIdx].ExitTrigger();
            }
        }

        if (justTransitioned) {
            if (transitionTimer > 0) {
                transitionTimer -= Time.deltaTime;
                // Forcing the node again each frame keeps the player pinned at the destination
                // until the second half ends.
                Player.ForceCurrentNode(connectedDoorways[transitionConnectedIdx].node, connectedDoorways[transitionConnectedIdx].node.GetNeighbors()[0]);
            } else {
                justTransitioned = false;
                GameController.SetPlayerDisabled(false);
            }
        }
    }

    /// <summary>
    /// Called by the doorway the player left, so the exit triggerables that fire are this
    /// destination doorway's own.
    /// </summary>
    public void ExitTrigger() {
        for (byte i = 0; i < onExitTriggerables.Length; i++) {
            onExitTriggerables[i].Trigger(gameObject);
        }
    }
}
