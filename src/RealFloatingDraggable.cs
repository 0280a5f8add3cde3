/*
 * Lets the player slide a handle along one axis by moving myPos between limits narrowed by active
 * blockers, then coasts and eases it to a resting position. Awake fixes the drag plane, converts
 * the limits to absolute myPos values and records blocker offsets. StartDrag stores the grab
 * offset so Update can keep the grabbed point under the cursor. After release, Update decays the
 * last frame's movement and then moves at minSpeed toward snapBackTargetPosition, which is zero or
 * the position rounded to roundTo. Each movement goes to the Scalable components, and settled
 * stops this work once the target is reached.
 */
using System.Collections.Generic;
using UnityEngine;

public class RealFloatingDraggable : RealDraggable {

    public AxisUtil.Axis axis = AxisUtil.Axis.Y;
    // 1, .1, .01
    public float roundTo = 1;
    /// <summary>
    /// Given relative to the starting position; Awake adds the initial axis value of myPos, so from
    /// then on they are absolute.
    /// </summary>
    public float minRelPos;
    public float maxRelPos;
    /// <summary>
    /// With snapBackOnRelease, the seconds a return across the whole range takes; Awake turns it
    /// into minSpeed.
    /// </summary>
    public float snapBackTime = .5f;
    private float snapBackTimer = 0.1f;
    /// <summary>
    /// When set, every release heads back to axis value 0 instead of the nearest rounded position.
    /// </summary>
    public bool snapBackOnRelease = false;
    public bool scaleVolumeWithDragSpeed = true;
    public float[] lockRelPoses;
    /// <summary>
    /// Only active blockers limit movement; their offsets from this transform are taken once in
    /// Awake.
    /// </summary>
    public GameObject[] blockers;
    public GameObject[] scaleOnDrag;
    public float timeBeforeWobble = TIME_BEFORE_WOBBLE;
    public bool allowMomentum = true;
    public string sideHitSound;
    /// <summary>
    /// Lets a plain click on a handle resting at either end push it toward the other end.
    /// </summary>
    public bool scaleOnClick = false;

    /// <summary>
    /// Offset from myPos to where the cursor first met the drag plane, so the handle does not jump
    /// to centre itself on the cursor.
    /// </summary>
    private Vector3 movementBuffer;
    private List<Scalable> scalables;

    /// <summary>
    /// Movement along the axis in the last frame; after release it is the coasting step that
    /// friction shrinks.
    /// </summary>
    private float amount;
    private float snapBackTargetPosition;
    private Vector3[] blockerPositions;
    private float currentMinPos;
    private float currentMaxPos;
    /// <summary>
    /// Total offset added by the idle wobble; EndClick subtracts it when testing whether the handle
    /// is at rest, and a drag clears it.
    /// </summary>
    private float wobbleDiff;

    private float wobbleSpeed = 0.01f;

    private bool sliding = false;
    /// <summary>
    /// Set once the handle reaches its target; while true, Update skips the coasting and settle
    /// work.
    /// </summary>
    private bool settled = false;

    private static float MIN_VELOCITY = 1f;
    /// <summary>
    /// Settle speed in units per second, and the speed below which coasting stops.
    /// </summary>
    private float minSpeed = MIN_VELOCITY;


    private const float SOUND_FULL_VOL_MOVE_AMOUNT = 0.2f;
    /// <summary>
    /// Coasting loses FRICTION * deltaTime of its step each frame, about 10% at 60 fps.
    /// </summary>
    private const float FRICTION = 6;

    private void Awake() {
        base.Awake();
        // The plane has an X normal, or a Y normal when the axis is X, so in each case it contains
        // the sliding axis.
        dragPlane = new Plane(new Vector3(1, 0, 0), transform.position);
        if(axis == AxisUtil.Axis.X) {
            dragPlane = new Plane(new Vector3(0, 1, 0), transform.position);
        }
        minRelPos += AxisUtil.GetAxisValue(axis, myPos);
        maxRelPos += AxisUtil.GetAxisValue(axis, myPos);

        blockerPositions = new Vector3[blockers.Length];
        for(byte i = 0; i < blockers.Length; i++) {
            blockerPositions[i] = blockers[i].transform.position - transform.position;
        }

        if(snapBackOnRelease) {
            // A return then crosses the whole range in snapBackTime; limits of 0 and 2 with 0.5
            // seconds give 4 units per second.
            minSpeed = (maxRelPos - minRelPos) / snapBackTime;
        }

    }

    // Use this for initialization
    private void Start () {
        base.Start();
        // Caches the Scalable of each scaleOnDrag entry and recalculates node edges for the
        // starting position.
        scalables = new List<Scalable>(scaleOnDrag.Length);
        for (byte i = 0; i < scaleOnDrag.Length; i++) {
            scalables.Add(scaleOnDrag[i].GetComponent<Scalable>());
        }
        for (byte i = 0; i < nodes.Count; i++) {
            nodes[i].RecalculateEdges(true);
        }
    }

    // Update is called once per frame
    private void Update () {
        base.Update();
        if (isDraggable && clickHolding && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()))) {
            settled = false;
            if (dragging) {
                wobbleDiff = 0;
                sliding = allowMomentum;
                // Converts the cursor point into myPos coordinates and removes the grab offset,
                // giving the position the handle should take.
                clickPoint = clickPoint - transform.position - movementBuffer;
                currentMinPos = minRelPos;
                currentMaxPos = maxRelPos;
                float targetPos = AxisUtil.GetAxisValue(axis, myPos);
                // Active blockers at or below the current position raise the lower limit and those
                // at or above it lower the upper one, keeping the nearest on each side.
                for (byte i = 0; i < blockerPositions.Length; i++) {
                    if (blockers[i].activeInHierarchy) {
                        float bPos = AxisUtil.GetAxisValue(axis, blockerPositions[i]);
                        if (bPos > currentMinPos && bPos <= targetPos) {
                            currentMinPos = bPos;
                        }
                        if (bPos < currentMaxPos && bPos >= targetPos) {
                            currentMaxPos = bPos;
                        }
                    }
                }
                targetPos = Mathf.Min(Mathf.Max(AxisUtil.GetAxisValue(axis, clickPoint), currentMinPos), currentMaxPos);
                // Stopping 0.001 short of a limit keeps the position off a blocker's exact value;
                // a blocker there would count as both limits next frame and freeze the handle.
                if (targetPos == currentMinPos) {
                    targetPos += 0.001f;
                }
                else if (targetPos == currentMaxPos) {
                    targetPos -= 0.001f;
                }
                // Frame movement, reused for the volume, the Scalables and as the coasting step
                // after release.
                amount = targetPos - AxisUtil.GetAxisValue(axis, myPos);


                Vector3 diff = AxisUtil.SetAxisValue(axis, myPos, targetPos) - myPos;
                myPos += diff;
                // The side-hit sound plays on frames where the handle moved but a limit held it
                // short of the cursor.
                if (sideHitSound != string.Empty && diff != Vector3.zero && targetPos != AxisUtil.GetAxisValue(axis, clickPoint)) {
                    SoundManager.PlaySound(sideHitSound);
                }
                if (duringSource) {
                    if(!scaleVolumeWithDragSpeed) {
                        duringSource.volume = maxDuringVolume;
                    } else {
                        // At 0.1 units per frame the target volume sits halfway between its floor
                        // and maxDuringVolume; the source moves toward it by at most
                        // MAX_VOL_CHANGE_PER_SEC per second.
                        float targetVolume = maxDuringVolume * (MIN_DURING_VOLUME + Mathf.Min(1, Mathf.Abs(amount / SOUND_FULL_VOL_MOVE_AMOUNT)) * (1f - MIN_DURING_VOLUME));
                        if(Mathf.Abs(targetVolume - duringSource.volume) < MAX_VOL_CHANGE_PER_SEC * Time.deltaTime) {
                            duringSource.volume = targetVolume;
                        } else {
                            duringSource.volume += MAX_VOL_CHANGE_PER_SEC * Time.deltaTime * Mathf.Sign(targetVolume - duringSource.volume);
                        }
                    }
                    
                }
                HandleScalables(amount);
            }
            else if(Vector3.SqrMagnitude(Util.GetMousePosition() - clickStartLocation) > SQR_CLICK_DISTANCE) {
                StartDrag();
            }


        }
        else if (wobble && !hasDragged && Time.timeSinceLevelLoad > timeBeforeWobble) {
            // Before any drag, the handle drifts along its axis with a speed nudged by 0.00025
            // toward axis value 0 each frame, so it swings around it; wobbleDiff keeps the running
            // offset.
            float pos = 0;
            switch (axis) {
                case AxisUtil.Axis.X:
                    pos = myPos.x;
                    break;
                case AxisUtil.Axis.Y:
                    pos = myPos.y;
                    break;
                case AxisUtil.Axis.Z:
                    pos = myPos.z;
                    break;
            }
            if (pos > 0) {
                wobbleSpeed -= 0.00025f;
            }
            else {
                wobbleSpeed += 0.00025f;
            }
            switch (axis) {
                case AxisUtil.Axis.X:
                    myPos += Vector3.right * wobbleSpeed;
                    break;
                case AxisUtil.Axis.Y:
                    myPos += Vector3.up * wobbleSpeed;
                    break;
                case AxisUtil.Axis.Z:
                    myPos += Vector3.forward * wobbleSpeed;
                    break;
            }

            wobbleDiff += wobbleSpeed;
        }
        else if(!settled) {
            // Runs after release, and after a press that did not leave the handle at rest, until
            // settled is set; shouldRecalcNodes is raised on each of those frames.
            shouldRecalcNodes = true;
            if (sliding) {
                if (Mathf.Abs(amount) > FRICTION * Time.deltaTime) {
                    amount -= FRICTION * amount * Time.deltaTime;
                }
                else {
                    amount = 0;
                }
                if (Mathf.Abs(amount) < minSpeed * Time.deltaTime) {
                    sliding = false;
                    if (!snapBackOnRelease) {
                        // Without snapBackOnRelease, the position where coasting stops, rounded to
                        // roundTo, becomes the target.
                        snapBackTargetPosition = GetRoundedVal();
                    }                    
                }
                if (sliding) {
                    // Coasting clamps to the outer limits and stops just short of the first active
                    // blocker ahead, as dragging does.
                    float pos = AxisUtil.GetAxisValue(axis, myPos);
                    // Unlike the drag clamp, the blocker test uses the step's direction, so only
                    // blockers between the current and target positions stop the coast.
                    float targetPos = Mathf.Min(Mathf.Max(pos + amount, minRelPos), maxRelPos);
                    for (byte i = 0; i < blockerPositions.Length; i++) {
                        float bPos = AxisUtil.GetAxisValue(axis, blockerPositions[i]);
                        if (blockers[i].activeInHierarchy && (bPos - pos) * amount > 0 && (targetPos - bPos) * amount >= 0) {
                            targetPos = bPos - 0.001f * Mathf.Sign(amount);
                        }
                    }
                    amount = targetPos - pos;
                    myPos = AxisUtil.SetAxisValue(axis, myPos, targetPos);
                    HandleScalables(amount);
                }
                if (duringSource) {
                    if (!scaleVolumeWithDragSpeed) {
                        duringSource.volume = maxDuringVolume;
                    }
                    else {
                        float targetVolume = maxDuringVolume * (MIN_DURING_VOLUME + Mathf.Min(1, Mathf.Abs(amount / SOUND_FULL_VOL_MOVE_AMOUNT)) * (1f - MIN_DURING_VOLUME));
                        if (!scaleVolumeWithDragSpeed || Mathf.Abs(targetVolume - duringSource.volume) < MAX_VOL_CHANGE_PER_SEC * Time.deltaTime) {
                            duringSource.volume = targetVolume;
                        }
                        else {
                            duringSource.volume += MAX_VOL_CHANGE_PER_SEC * Time.deltaTime * Mathf.Sign(targetVolume - duringSource.volume);
                        }
                    }

                }

            } else if(duringSource) {
                duringSource.volume = 0;
            }
            if (!sliding) {
                float value = AxisUtil.GetAxisValue(axis, myPos);
                // Moves minSpeed * deltaTime per frame toward the target and lands exactly on it
                // once within one step, then marks settled and recalculates node edges; the
                // Scalables get each step's movement, including the final partial one.
                if (Mathf.Abs(snapBackTargetPosition - value) < minSpeed * Time.deltaTime) {
                    myPos = AxisUtil.SetAxisValue(axis, myPos, snapBackTargetPosition);
                    settled = true;
                    for (byte i = 0; i < nodes.Count; i++) {
                        nodes[i].RecalculateEdges(true);
                    }
                    HandleScalables(snapBackTargetPosition - value);
                }
                else if(snapBackTargetPosition > value) {
                    myPos = AxisUtil.SetAxisValue(axis, myPos, value + minSpeed * Time.deltaTime);
                    HandleScalables(minSpeed * Time.deltaTime);
                }
                else {
                    myPos = AxisUtil.SetAxisValue(axis, myPos, value - minSpeed * Time.deltaTime);
                    HandleScalables(-minSpeed * Time.deltaTime);
                }
                
            }
        } else if(duringSource) {
            duringSource.volume = 0;
        }
    }

    /// <summary>
    /// Passes a movement amount and this GameObject to every cached Scalable.
    /// </summary>
    private void HandleScalables(float amount) {
        for (byte i = 0; i < scalables.Count; i++) {
            scalables[i].Scale(amount, gameObject);
        }
    }

    /// <summary>
    /// Rounds the current axis value to a multiple of roundTo, so 1.234 with 0.1 gives 1.2.
    /// </summary>
    private float GetRoundedVal() {
        return Mathf.Round(AxisUtil.GetAxisValue(axis, myPos) / roundTo) * roundTo;
    }

    private void OnMouseDown() {
        StartClick();        
    }

    private void OnMouseUp() {
        if (dragging) {
            EndDrag();
        }
        else {
            EndClick();
        }
    }

    /// <summary>
    /// While the button is held over the handle and no drag runs, the click handling runs each
    /// frame unless input is disabled.
    /// </summary>
    private void OnMouseOver() {
        if (!dragging && !GameController.GetInputDisabled() && Input.GetMouseButton(0)) {
            HandleClick();
        }
    }

    /// <summary>
    /// Disabling the object closes any drag or press in progress so none is left open.
    /// </summary>
    private void OnDisable() {
        if (dragging) {
            EndDrag();
        }
        else if (clickHolding) {
            EndClick();
        }
    }

    private void StartClick() {
        base.StartClick();
        // Reset at every press; EndClick and EndDrag set it back to snapBackTime.
        snapBackTimer = 0f;
    }

    private void EndClick() {
        bool nodeClicked = base.EndClick();
        float roundedPos = GetRoundedVal();
        // If, without the wobble offset, the handle already rests on its rounded position (and on
        // the snap target when snapBackOnRelease), the press counts as a click at rest. With
        // scaleOnClick and no node clicked, a handle at minRelPos gets a step of 1 and one at
        // maxRelPos a step of -1, coasting if allowMomentum; every other case is settled at once.
        if (AxisUtil.GetAxisValue(axis, myPos) - wobbleDiff == roundedPos && 
            (!snapBackOnRelease || 
            AxisUtil.GetAxisValue(axis, myPos) - wobbleDiff == snapBackTargetPosition)) {
            if (!nodeClicked && scaleOnClick) {
                hasDragged = true;
                wobbleDiff = 0;
                if(roundedPos == minRelPos) {
                    amount = 1;
                    sliding = allowMomentum;
                } else if (roundedPos == maxRelPos) {
                    amount = -1;
                    sliding = allowMomentum;
                } else {
                    settled = true;
                }
            } else { 
                settled = true;
            }
        }
        snapBackTimer = snapBackTime;
    }

	private void StartDrag () {
        base.StartDrag();
        Ray ray = Camera.main.ScreenPointToRay(Util.GetMousePosition());
        float distance;
        if (dragPlane.Raycast(ray, out distance)) {
            // Records where the cursor ray meets the drag plane relative to the handle's current
            // position; a missed raycast keeps the previous offset.
            movementBuffer = ray.GetPoint(distance) - transform.position - myPos;
        }
    }

    protected override void EndDrag() {
        base.EndDrag();
        snapBackTimer = snapBackTime;
        // Chooses where the handle returns after any coasting: axis value 0 with
        // snapBackOnRelease, otherwise the nearest multiple of roundTo.
        if(snapBackOnRelease) {
            snapBackTargetPosition = 0;
        } else {
            snapBackTargetPosition = GetRoundedVal();
        }
    }
}
