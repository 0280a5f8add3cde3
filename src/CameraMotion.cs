/*
 * Moves and zooms a rig of child cameras between preset stops, each index pairing a camPositions
 * entry with a camSizes entry. Trigger and Untrigger step the index, whether they are called by
 * other objects or by Update when the player's axis value crosses a playerPositions threshold.
 * DoTrigger turns the new stop into a target and peak speeds, and Update eases toward that target
 * over moveTime, then snaps onto it.
 */
using UnityEngine;

public class CameraMotion : MonoBehaviour, Triggerable {
    private static CameraMotion _instance;
    public AxisUtil.Axis direction;
    public float[] playerPositions;
    public float[] camPositions;
    public float[] camSizes;
    public bool basedOnPlayerMovement;
    public float moveTime = 1f;

    private Vector3 targetPos;
    private float targetSize;
    private Camera[] cams;
    private int currentIndex;
    private float camSizeSpeedChange;
    private Vector3 camPosSpeedChange;
    private float lastPlayerPos;
    private float moveTimer = -1f;

    private void Awake() {
        _instance = this;
        targetPos = transform.position;
    }

    private void Start() {
        // Needs at least one child Camera, because the first camera's size stands for the whole
        // rig.
        cams = transform.GetComponentsInChildren<Camera>();
        targetSize = cams[0].orthographicSize;
        if (basedOnPlayerMovement) {
            lastPlayerPos = AxisUtil.GetAxisValue(direction, Player.GetPlayerPosition());
        }
    }

    private void Update() {
        if (basedOnPlayerMovement) {
            Vector3 playerPosition = Player.GetPlayerPosition();
            float playerPos = AxisUtil.GetAxisValue(direction, playerPosition);
            for (byte i = 0; i < playerPositions.Length; i++) {
                // Rising from below a threshold to at or above it steps forward, and falling back
                // past it steps back; each threshold crossed in one frame adds one step.
                if (playerPos >= playerPositions[i] && lastPlayerPos < playerPositions[i]) {
                    ((Triggerable)this).Trigger(gameObject);
                } else if (playerPos <= playerPositions[i] && lastPlayerPos > playerPositions[i]) {
                    ((Triggerable)this).Untrigger(gameObject);
                }
            }
            lastPlayerPos = playerPos;
        }

        if (transform.position != targetPos || cams[0].orthographicSize != targetSize) {
            if (moveTimer <= 0f) {
                transform.position = targetPos;
                for (byte i = 0; i < cams.Length; i++) {
                    cams[i].orthographicSize = targetSize;
                }
            }

            float sizeSpeed;
            Vector3 posSpeed;
            // Speed rises linearly from zero to half the peak at the midpoint, then falls back to
            // zero; Mathf.Lerp clamps t, so a negative timer gives zero speed.
            if (moveTimer > moveTime / 2f) {
                sizeSpeed = Mathf.Lerp(camSizeSpeedChange, 0f, moveTimer / moveTime);
                posSpeed = Vector3.Lerp(camPosSpeedChange, Vector3.zero, moveTimer / moveTime);
            } else {
                sizeSpeed = Mathf.Lerp(0f, camSizeSpeedChange, moveTimer / moveTime);
                posSpeed = Vector3.Lerp(Vector3.zero, camPosSpeedChange, moveTimer / moveTime);
            }

            // Doubling makes the area under the speed curve equal the distance: with moveTime 1,
            // going from size 5 to 7 gives peak 4 and an average rate of 2, which adds exactly 2.
            float newSize = cams[0].orthographicSize + 2f * sizeSpeed * Time.deltaTime;
            for (byte i = 0; i < cams.Length; i++) {
                cams[i].orthographicSize = newSize;
            }
            transform.position = transform.position + 2f * posSpeed * Time.deltaTime;
            moveTimer -= Time.deltaTime;
        }
    }

    private void DoTrigger() {
        moveTimer = moveTime;
        targetPos = transform.position;
        targetPos = AxisUtil.SetAxisValue(direction, targetPos, camPositions[currentIndex]);
        targetSize = camSizes[currentIndex];
        camSizeSpeedChange = 2f * (targetSize - cams[0].orthographicSize) / moveTime;
        camPosSpeedChange = 2f * (targetPos - transform.position) / moveTime;
    }

    void Triggerable.Trigger(GameObject triggeredBy) {
        // The index wraps using camSizes.Length, and camPositions is read at the same index.
        currentIndex = (currentIndex + 1) % camSizes.Length;
        DoTrigger();
    }

    void Triggerable.Untrigger(GameObject triggeredBy) {
        if (currentIndex == 0) {
            currentIndex = camSizes.Length - 1;
        } else {
            currentIndex--;
        }
        DoTrigger();
    }
}
