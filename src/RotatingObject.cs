using System.Collections.Generic;
using UnityEngine;

public class RotatingObject : MonoBehaviour, Triggerable {
    private static byte DEFAULT_SPEED = 45;

    public int speed = DEFAULT_SPEED;
    public int rotateAmount = 90;
    public bool pingPong = false;
    public bool clockwise = true;
    public AxisUtil.Axis axis = AxisUtil.Axis.Y;

    private Vector3 myPos;
    private GameObject objectToMove;

    private List<Node> nodes;
    private float amountRotated;

    public string startSound = null;
    public string duringSound = null;
    public string endSound = null;
    private AudioSource duringSource = null;

    void Awake() {
        objectToMove = transform.GetChild(0).gameObject;
        nodes = new List<Node>(objectToMove.GetComponentsInChildren<Node>(true));
        myPos = objectToMove.transform.position;
        // Starting at the full amount means the object is at rest until the first trigger.
        amountRotated = rotateAmount;
    }

    void Update() {
        if (amountRotated < rotateAmount) {
            // The last step is clamped so the total rotation lands exactly on rotateAmount.
            float amountToMove = speed * Time.deltaTime;
            float amountLeft = rotateAmount - amountRotated;
            if (amountToMove >= amountLeft) {
                amountToMove = amountLeft;
            }

            objectToMove.transform.Rotate(RealDraggableRotate.GetRotationAxis(axis), (clockwise ? -1 : 1) * amountToMove);
            amountRotated += amountToMove;

            // Finished
            if (amountToMove >= amountLeft) {
                for (byte i = 0; i < nodes.Count; i++) {
                    nodes[i].RecalculateEdges(true);
                }

                SoundManager.PlaySound(endSound);
                if (duringSource) {
                    duringSource.loop = false;
                }

                if (pingPong) {
                    clockwise = !clockwise;
                }
            }
        }

        // Looping was turned off when the rotation finished, so the source is handed back once its
        // current play-through ends.
        if (duringSource && !duringSource.isPlaying) {
            SoundManager.ReturnAudioSource(duringSource);
            duringSource = null;
        }
    }

    void DoStartSounds() {
        SoundManager.PlaySound(startSound);

        // A trigger during a turn hands back the source still looping from the last one.
        SoundManager.ReturnAudioSource(duringSource);
        duringSource = SoundManager.GetAudioSource(duringSound);
        if (duringSource) {
            duringSource.loop = true;
            duringSource.Play();
        }
    }

    void Triggerable.Trigger(GameObject triggeredBy) {
        if (gameObject.activeInHierarchy) {
            Debug.Log("TRIGGER ROTATABLE " + amountRotated + ", " + rotateAmount);

            // If the object has been triggered before, it gets to this function and needs to be triggered again, this means that the rotation has actually been performed
            if (amountRotated < rotateAmount) {
                if (pingPong) {   // On a "ping pong" rotate, swap rotation direction
                    amountRotated = rotateAmount - amountRotated;
                    clockwise = !clockwise;
                } else {   // Normal; just go back to where it was before
                    amountRotated -= rotateAmount;
                }
            } else {
                amountRotated = 0;
            }

            // Nodes are disconnected during the turn; their edges are rebuilt when it finishes.
            Node.DisconnectGroup(nodes);
            DoStartSounds();
        }
    }

    /// <summary>
    /// Untrigger does the same as Trigger, so any toggle starts another rotation.
    /// </summary>
    void Triggerable.Untrigger(GameObject triggeredBy) {
        if (gameObject.activeInHierarchy) {
            if (amountRotated < rotateAmount) {
                if (pingPong) {   // On a "ping pong" rotate, swap rotation direction
                    amountRotated = rotateAmount - amountRotated;
                    clockwise = !clockwise;
                } else {   // Normal; just go back to where it was before
                    amountRotated -= rotateAmount;
                }
            } else {
                amountRotated = 0;
            }

            Node.DisconnectGroup(nodes);
            DoStartSounds();
        }
    }
}
