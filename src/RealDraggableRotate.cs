/*
 * Turns a handle that rotates objectToMove about one axis when the player drags it, then coasts
 * and settles it on a multiple of angleToLock. Awake builds a drag plane perpendicular to that
 * axis through the pivot. StartDrag seeds the last cursor angle and radius from where the cursor
 * ray meets that plane. Each drag frame, Update turns the change in angle, or in radius when the
 * cursor moves in a straight line, into degrees for RotateObject. After release, Update decays the
 * stored speed, eases the object toward a lock angle and calls LockToGrid. Rotations made through
 * RotateObject are passed to the Scalable components and applied negated to
 * objectsToRotateOpposite.
 */
using UnityEngine;

public class RealDraggableRotate : RealDraggable {

    /// <summary>
    /// Chooses both the drag plane normal and the axis used by RotateObject and LockToGrid;
    /// GetRotationAxis maps it to a unit vector.
    /// </summary>
    public AxisUtil.Axis axis = AxisUtil.Axis.Y;
    /// <summary>
    /// Lock step in degrees: LockToGrid rounds every Euler component to a multiple of it, so with
    /// 90 an angle of 93 becomes 90 and 359 becomes 360.
    /// </summary>
    public byte angleToLock = 90;
    /// <summary>
    /// rotateClockwise allows positive amounts passed to RotateObject and rotateCounterClockwise
    /// negative ones, both during a drag and while coasting.
    /// </summary>
    public bool rotateClockwise = true;
    public bool rotateCounterClockwise = true;
    /// <summary>
    /// Seconds since level load after which a handle that has not been dragged starts its idle
    /// wobble.
    /// </summary>
    public float timeBeforeWobble = TIME_BEFORE_WOBBLE;
    /// <summary>
    /// Swaps which neighbouring lock multiple the settle step heads for once coasting has stopped.
    /// </summary>
    public bool orientationBackwards = false;
    public GameObject[] objectsToScale;
    public GameObject[] objectsToRotateOpposite;
    /// <summary>
    /// Filled in Start with one entry per objectsToScale element at the same index; each receives
    /// every amount given to RotateObject.
    /// </summary>
    private Scalable[] scalables;
    /// <summary>
    /// True while the drag is read as circling the pivot, false while it is read as a straight pull
    /// toward or away from it; Update flips it only after the other reading has won for more than
    /// DRAG_WRONG_MODE_TIME.
    /// </summary>
    private bool rotateMode = true;

    /// <summary>
    /// Degrees per frame for the idle wobble; Update nudges it by 0.025 toward the rest angle each
    /// frame, which swings the object back and forth around zero.
    /// </summary>
    private float wobbleRotSpeed = 0.5f;
    /// <summary>
    /// Cursor angle around the pivot in radians, and below it the cursor's distance from the pivot,
    /// both as of the previous frame; StartDrag seeds them so the first drag frame measures from
    /// the grab point.
    /// </summary>
    private float lastRotation;
    private float lastDistance;
    private bool distanceMode = false;
    private uint dragInACircleCounter = 0;
    private uint dragInALineCounter = 0;
    private Vector3 clickStartPos;

    private byte modeSwitchCounter = 0;
    private float modeSwitchTimer = 0;
    /// <summary>
    /// Fixed once per drag from the first frame with both a clear radial and a clear angular
    /// change; zero means not yet chosen.
    /// </summary>
    private sbyte distanceModeSign = 0;

    /// <summary>
    /// Cursor angular speed from the last drag frame, reused as the coasting amount after release.
    /// </summary>
    private float velocity;
    private bool sliding = false;

    /// <summary>
    /// Set to 3 by StartDrag and lowered by LockToGrid; while above zero, LockToGrid runs again on
    /// each settled frame even when locked is already true.
    /// </summary>
    private byte angleLockedCounter = 0;

    /// <summary>
    /// Coasting decay rate: each frame velocity loses FRICTION * deltaTime of itself, about 13% per
    /// frame at 60 fps.
    /// </summary>
    private const float FRICTION = 8f;
    /// <summary>
    /// Serves as the settle speed in degrees per second and as the coasting stop threshold; at 60
    /// fps both come to about 1.33 per frame.
    /// </summary>
    private static float MIN_VELOCITY = 80f;
    /// <summary>
    /// Change in radians per frame at which the drag sound reaches full volume.
    /// </summary>
    private static float SOUND_FULL_VOL_ROT_SPEED = 0.2f;


    /// <summary>
    /// Converts radial cursor movement into radians for straight-drag mode, so a 0.4 unit pull
    /// counts as 0.2 radians.
    /// </summary>
    private static float RADS_PER_UNIT_STRAIGHT_DRAG = 0.5f;
    private static byte MODE_FRAME_COUNT = 9;
    /// <summary>
    /// Per-frame change, in radians after scaling, below which a frame neither votes for a drag
    /// mode nor fixes distanceModeSign.
    /// </summary>
    private static float MIN_DRAG_AMOUNT = 0.02f;
    private static float DRAG_MODE_RATIO = 1.3f;
    private static byte DRAG_DAMPING_COUNTER = 40;
    private static byte DRAG_WRONG_MODE_COUNTER = 5;
    /// <summary>
    /// Biases mode detection toward rotation: with an angle change of 0.1 the scaled radial change
    /// must exceed 0.15 before the frame counts toward straight mode.
    /// </summary>
    private static float ROTATE_MODE_WEIGHT = 1.5f;
    /// <summary>
    /// Seconds of frames favouring the other mode, with no frame favouring the current one in
    /// between, before rotateMode flips; brief cursor jitter therefore does not switch modes.
    /// </summary>
    private static float DRAG_WRONG_MODE_TIME = 0.15f;

    /// <summary>
    /// Child Node components of each objectsToRotateOpposite entry, inactive ones included and
    /// indexed alike, so LockToGrid can recalculate their edges after snapping.
    /// </summary>
    private Node[][] objectsToRotateOppositeNodes;

	// Use this for initialization
	private void Start () {
        base.Start();
        // Both caches are indexed like their source arrays; RotateObject and LockToGrid rely on
        // that alignment.
        scalables = new Scalable[objectsToScale.Length];
        for (byte i = 0; i < scalables.Length; i++) {
            scalables[i] = objectsToScale[i].GetComponent<Scalable>();
        }
        objectsToRotateOppositeNodes = new Node[objectsToRotateOpposite.Length][];
        for (byte i = 0; i < objectsToRotateOpposite.Length; i++) {
            objectsToRotateOppositeNodes[i] = objectsToRotateOpposite[i].GetComponentsInChildren<Node>(true);
        }

	}

    private void Awake() {
        base.Awake();
        // The plane passes through the pivot (transform.position plus myPos) with the rotation
        // axis as its normal, so cursor rays land in the plane the object turns in.
        dragPlane = new Plane(GetRotationAxis(axis), transform.position + myPos);
    }

    // Update is called once per frame
    private void Update () {
        base.Update();
        // Dragging is ignored while the player stands on one of this handle's nodes unless
        // canMoveWithPlayer is set; the else branches run instead.
        if (isDraggable && clickHolding && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()))) {

            if (dragging) {

                // Each case takes the two world coordinates perpendicular to the axis and measures
                // the angle of the pivot-minus-cursor vector, in radians within -π to π.
                float cursorAngle = 0;
                switch (axis) {
                    case AxisUtil.Axis.X:
                        cursorAngle = Mathf.Atan2(myPos.y + transform.position.y - clickPoint.y, myPos.z + transform.position.z - clickPoint.z);
                        break;
                    case AxisUtil.Axis.Y:
                        cursorAngle = Mathf.Atan2(myPos.z + transform.position.z - clickPoint.z, myPos.x + transform.position.x - clickPoint.x);
                        break;
                    case AxisUtil.Axis.Z:
                        cursorAngle = Mathf.Atan2(myPos.y + transform.position.y - clickPoint.y, myPos.x + transform.position.x - clickPoint.x);
                        break;
                }

                // Positive when the cursor angle fell since last frame; the distance computed next
                // is the cursor's radius from the pivot in the same plane.
                float angleDifference = lastRotation - cursorAngle;
                float distanceDifference = 0;
                float distance = lastDistance;
                switch (axis) {
                    case AxisUtil.Axis.X:
                        distance = Vector2.Distance(new Vector2(myPos.y + transform.position.y, myPos.z + transform.position.z), new Vector2(clickPoint.y, clickPoint.z));
                        break;
                    case AxisUtil.Axis.Y:
                        distance = Vector2.Distance(new Vector2(myPos.z + transform.position.z, myPos.x + transform.position.x), new Vector2(clickPoint.z, clickPoint.x));
                        break;
                    case AxisUtil.Axis.Z:
                        distance = Vector2.Distance(new Vector2(myPos.y + transform.position.y, myPos.x + transform.position.x), new Vector2(clickPoint.y, clickPoint.x));
                        break;
                }
                // Radial change scaled into radians so it can be compared with the angular change;
                // a 0.1 unit move outward gives 0.05.
                distanceDifference = RADS_PER_UNIT_STRAIGHT_DRAG * (distance - lastDistance);
                lastDistance = distance;

                // A frame votes for straight mode when the weighted angle change is below a radial
                // change that passes the minimum, and for rotate mode in the opposite case. A vote
                // for the current mode clears the timer; a vote for the other mode adds deltaTime
                // until the timer passes DRAG_WRONG_MODE_TIME.
                if (Mathf.Abs(angleDifference) * ROTATE_MODE_WEIGHT < Mathf.Abs(distanceDifference) && Mathf.Abs(distanceDifference) > MIN_DRAG_AMOUNT) {

                    if (rotateMode) {
                        modeSwitchTimer += Time.deltaTime;
                        if (modeSwitchTimer > DRAG_WRONG_MODE_TIME) {
                            rotateMode = false;
                            modeSwitchTimer = 0;
                        }
                    }
                    else {
                        modeSwitchTimer = 0;
                    }
                }
                else if (Mathf.Abs(angleDifference) * ROTATE_MODE_WEIGHT >= Mathf.Abs(distanceDifference) && Mathf.Abs(angleDifference) > MIN_DRAG_AMOUNT) {
                    if (!rotateMode) {
                        modeSwitchTimer += Time.deltaTime;
                        if (modeSwitchTimer > DRAG_WRONG_MODE_TIME) {
                            rotateMode = true;
                            modeSwitchTimer = 0;
                        }
                    }
                    else {
                        modeSwitchTimer = 0;
                    }
                }
                
                // From the frame after the sign is fixed, the radial change is multiplied by it,
                // so a straight pull keeps producing steps of the same sign as the angle change
                // that first came with it.
                if (distanceModeSign == 0 && Mathf.Abs(distanceDifference) > MIN_DRAG_AMOUNT && Mathf.Abs(angleDifference) > MIN_DRAG_AMOUNT) {
                    distanceModeSign = (sbyte)Mathf.Sign(distanceDifference * angleDifference);
                }
                else if (distanceModeSign != 0) {
                    distanceDifference *= distanceModeSign;
                }
                // In straight mode the scaled radial change replaces the angular one for
                // everything below, including the volume and the rotation.
                if (!rotateMode) {
                    angleDifference = distanceDifference;
                }

                // Atan2 jumps by 2π where the cursor crosses the ±π seam; folding the difference
                // back keeps a small move from becoming a near-full turn, so 3.1 - (-3.1) = 6.2
                // becomes about -0.08.
                if (angleDifference > Mathf.PI) {
                    angleDifference -= 2 * Mathf.PI;
                }
                else if (angleDifference < -Mathf.PI) {
                    angleDifference += 2 * Mathf.PI;
                }


                if (duringSource) {
                    // Volume runs from MIN_DURING_VOLUME at rest to full at
                    // SOUND_FULL_VOL_ROT_SPEED or faster, scaled by maxDuringVolume, so a 0.1
                    // radian step gives halfway; the source moves toward that target by at most
                    // MAX_VOL_CHANGE_PER_SEC per second.
                    float targetVolume = maxDuringVolume * (MIN_DURING_VOLUME + Mathf.Min(1, Mathf.Abs(angleDifference / SOUND_FULL_VOL_ROT_SPEED)) * (1f - MIN_DURING_VOLUME));
                    if(Mathf.Abs(targetVolume - duringSource.volume) < MAX_VOL_CHANGE_PER_SEC * Time.deltaTime) {
                        duringSource.volume = targetVolume;
                    } else {
                        duringSource.volume += MAX_VOL_CHANGE_PER_SEC * Time.deltaTime * Mathf.Sign(targetVolume - duringSource.volume);
                    }
                }
                // RotateObject takes degrees; when the direction is disabled the frame's change is
                // dropped, while lastRotation below still advances.
                if((angleDifference > 0 && rotateClockwise) || (angleDifference < 0 && rotateCounterClockwise))
                    RotateObject(angleDifference * 180 / Mathf.PI);

                // Unlike angleDifference, this is the raw cursor angle change in radians per
                // second, without the straight-drag mode or its sign. The change is wrapped across
                // the ±π seam before it is divided by the frame time.
                velocity = cursorAngle - lastRotation;
                if (Mathf.Abs(velocity) > Mathf.PI) {
                    velocity -= 2 * Mathf.PI * Mathf.Sign(velocity);
                }
                velocity /= Time.deltaTime;
                // Marks that a release should coast; the release branch clears it once the speed
                // has decayed.
                sliding = true;
                lastRotation = cursorAngle;
            }
            else if(Vector3.SqrMagnitude(Util.GetMousePosition() - clickStartLocation) > SQR_CLICK_DISTANCE) {
                StartDrag();
            }
        } else if (wobble && !hasDragged && Time.timeSinceLevelLoad > timeBeforeWobble) {
            float rot = 0;
            switch (axis) {
                case AxisUtil.Axis.X:
                    rot = objectToMove.transform.eulerAngles.x;
                    break;
                case AxisUtil.Axis.Y:
                    rot = objectToMove.transform.eulerAngles.y;
                    break;
                case AxisUtil.Axis.Z:
                    rot = objectToMove.transform.eulerAngles.z;
                    break;
            }
            // Euler angles come back between 0 and 360, so 350 is treated as -10 and pushes the
            // speed up.
            if (rot > 180) {
                rot -= 360;
            }
            else if (rot < -180) {
                rot += 360;
            }
            if (rot > 0) {
                wobbleRotSpeed -= 0.025f;
            }
            else {
                wobbleRotSpeed += 0.025f;
            }
            RotateObject(wobbleRotSpeed);
        }
        else if(hasDragged) {
            // Coasting: velocity shrinks by FRICTION * deltaTime of itself each frame, and sliding
            // ends once it drops under MIN_VELOCITY * deltaTime.
            if (sliding) {
                if (Mathf.Abs(velocity) > FRICTION * Time.deltaTime) {
                    velocity -= FRICTION * velocity * Time.deltaTime;
                }
                else {
                    velocity = 0;
                }
                if (Mathf.Abs(velocity) < MIN_VELOCITY * Time.deltaTime) {
                    sliding = false;
                }
                // Coasting keeps to the enabled directions, as dragging does.
                if (sliding && ((velocity < 0 && rotateClockwise) || (velocity > 0 && rotateCounterClockwise))) {
                    // Negated because velocity was measured as the cursor angle change, the
                    // opposite sign of angleDifference during the drag.
                    RotateObject(-velocity);
                }
            }
            // Settling: angleMov is how far the object's up vector (forward for Y) sits past the
            // last lock multiple relative to world up or forward; movUp, taken from whether the
            // Euler angle is at most 180, chooses the sign of the step.
            if (!sliding) {
                float angleMov = 0f;
                bool movUp = true;
                switch (axis) {
                    case AxisUtil.Axis.X:
                        angleMov = Vector3.Angle(objectToMove.transform.up, Vector3.up) % angleToLock;
                        movUp = objectToMove.transform.eulerAngles.x <= 180f;
                        break;
                    case AxisUtil.Axis.Y:
                        angleMov = Vector3.Angle(objectToMove.transform.forward, Vector3.forward) % angleToLock;
                        movUp = objectToMove.transform.eulerAngles.y <= 180f;
                        break;
                    case AxisUtil.Axis.Z:
                        angleMov = Vector3.Angle(objectToMove.transform.up, Vector3.up) % angleToLock;
                        movUp = objectToMove.transform.eulerAngles.z <= 180f;
                        break;
                }
                // While more than one step from either neighbouring multiple, the object turns at
                // MIN_VELOCITY degrees per second; angleMov above half a step picks one direction
                // and below half the other, and orientationBackwards swaps the choice.
                if (angleMov > MIN_VELOCITY * Time.deltaTime && angleMov < angleToLock - MIN_VELOCITY * Time.deltaTime) {
                    if((angleMov > angleToLock / 2 && !orientationBackwards) || (angleMov < angleToLock / 2 && orientationBackwards)) {
                        RotateObject((movUp ? 1 : -1) * MIN_VELOCITY * Time.deltaTime);
                    }
                    else {
                        RotateObject((movUp ? -1 : 1) * MIN_VELOCITY * Time.deltaTime);
                    }
                }
                else if (angleLockedCounter > 0 || !locked) {
                    StartShake(shakeTimer, shakeRadius);
                    LockToGrid();
                }
            }


        }
    }

    /// <summary>
    /// Turns objectToMove by amount degrees about the chosen axis in its local space, hands the
    /// same amount and this GameObject to each Scalable, and turns each opposite object by the
    /// negated amount.
    /// </summary>
    private void RotateObject(float amount) {
        
        objectToMove.transform.Rotate(GetRotationAxis(axis), amount);

        for (byte i = 0; i < scalables.Length; i++) {
            scalables[i].Scale(amount, gameObject);
        }
        for (byte i = 0; i < objectsToRotateOpposite.Length; i++) {
            objectsToRotateOpposite[i].transform.Rotate(GetRotationAxis(axis), -amount);
        }
    }

    private void OnMouseDown() {
        StartClick();
    }

    /// <summary>
    /// Releasing ends the drag if one started, otherwise finishes the press as a click.
    /// </summary>
    private void OnMouseUp() {
        if(dragging) {
            EndDrag();
        } else { 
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
        } else if (clickHolding) { 
            EndClick();
        }
    }

    /// <summary>
    /// Snaps every Euler component of objectToMove to the nearest multiple of angleToLock, for
    /// example 93 to 90, and passes the axis part of that correction, here -3, to the Scalables.
    /// Node edges are recalculated after the snap, and each opposite object is rounded the same way
    /// before its cached Nodes are recalculated.
    /// </summary>
    private void LockToGrid() {
        locked = true;
        angleLockedCounter--;
        Vector3 angle = new Vector3(Mathf.Round(objectToMove.transform.eulerAngles.x / angleToLock) * angleToLock, Mathf.Round(objectToMove.transform.eulerAngles.y / angleToLock) * angleToLock, Mathf.Round(objectToMove.transform.eulerAngles.z / angleToLock) * angleToLock);
        float rotAmount = AxisUtil.GetAxisValue(axis, angle - objectToMove.transform.eulerAngles);
        for (byte i = 0; i < scalables.Length; i++) {
            scalables[i].Scale(rotAmount, gameObject);
        }

        objectToMove.transform.eulerAngles = angle;

        for (byte i = 0; i < nodes.Count; i++) {
            nodes[i].RecalculateEdges(true);
        }

        for (byte i = 0; i < objectsToRotateOpposite.Length; i++) {
            objectsToRotateOpposite[i].transform.eulerAngles = new Vector3(Mathf.Round(objectsToRotateOpposite[i].transform.eulerAngles.x / angleToLock) * angleToLock, Mathf.Round(objectsToRotateOpposite[i].transform.eulerAngles.y / angleToLock) * angleToLock, Mathf.Round(objectsToRotateOpposite[i].transform.eulerAngles.z / angleToLock) * angleToLock);
            for (byte j = 0; j < objectsToRotateOppositeNodes[i].Length; j++) {
                objectsToRotateOppositeNodes[i][j].RecalculateEdges(true);
            }
        }
    }

    /// <summary>
    /// Clears the per-drag mode state and seeds lastRotation and lastDistance with the same
    /// per-axis formulas Update uses, so the first drag frame measures from the grab point; if the
    /// ray misses the plane, the previous values stay.
    /// </summary>
    private void StartDrag() {
        base.StartDrag();
        angleLockedCounter = 3;
        dragInACircleCounter = 0;
        dragInALineCounter = 0;
        modeSwitchCounter = 0;
        modeSwitchTimer = 0;
        distanceModeSign = 0;
        Ray ray = Camera.main.ScreenPointToRay(Util.GetMousePosition());
        float distance;
        if(dragPlane.Raycast(ray, out distance)) {
            Vector3 firstMousePoint = ray.GetPoint(distance);
            clickStartPos = firstMousePoint;
            switch (axis) {
                case AxisUtil.Axis.X:
                    lastRotation = Mathf.Atan2(myPos.y + transform.position.y - firstMousePoint.y, myPos.z + transform.position.z - firstMousePoint.z);
                    lastDistance = Vector2.Distance(new Vector2(myPos.y + transform.position.y, myPos.z + transform.position.z), new Vector2(firstMousePoint.y, firstMousePoint.z));
                    break;
                case AxisUtil.Axis.Y:
                    lastRotation = Mathf.Atan2(myPos.z + transform.position.z - firstMousePoint.z, myPos.x + transform.position.x - firstMousePoint.x);
                    lastDistance = Vector2.Distance(new Vector2(myPos.z + transform.position.z, myPos.x + transform.position.x), new Vector2(firstMousePoint.z, firstMousePoint.x));
                    break;
                case AxisUtil.Axis.Z:
                    lastRotation = Mathf.Atan2(myPos.y + transform.position.y - firstMousePoint.y, myPos.x + transform.position.x - firstMousePoint.x);
                    lastDistance = Vector2.Distance(new Vector2(myPos.y + transform.position.y, myPos.x + transform.position.x),new Vector2(firstMousePoint.y, firstMousePoint.x));
                    break;
            }
        }
    }

    /// <summary>
    /// Maps X, Y and Z to right, up and forward; any other value gives Vector3.zero.
    /// </summary>
    public static Vector3 GetRotationAxis(AxisUtil.Axis a) {
        switch (a) {
            case AxisUtil.Axis.X:
                return Vector3.right;
            case AxisUtil.Axis.Y:
                return Vector3.up;
            case AxisUtil.Axis.Z:
                return Vector3.forward;
        }
        return Vector3.zero;
    }
}
