/*
 * Turns vertical drags on this object into a carousel between worlds. As the drag grows, quad1
 * tilts and slides in depth relative to quad2, and LevelSelectManager is told the current world
 * and the world being approached. While the pointer is held the drag follows it; after release the
 * drag keeps its last speed and is pushed toward the nearest rest point, so it either snaps back
 * or completes the switch. Settle commits the world and resets the drag. SetCanvas1 and SetCanvas2
 * choose the canvases that ride on the quads.
 */
using UnityEngine;

public class LevelSelectSwiper : MonoBehaviour {

    private static LevelSelectSwiper _instance;
    public Camera cam;
    public GameObject quad1, quad2;

    private static float DRAG_PROPORTION = 1.2f;
    private static float NUDGE_AMOUNT = 0.002f;
    private static float AUTO_SWITCH_PIXEL_FACTOR = 1.4f;
    private bool mouseDown;
    private int acceleration = 1400;
    private float distanceDragged, previousClickPos, previousRatio;
    private float speed;
    private bool settling;
    private float ratio;
    private GameObject canvas1, canvas2;
    private alignQuadToCamera quad1Align, canvas1Align, canvas2Align;
    private int camPixelHeight;
    private float camOrthographicSize;

    void Awake (){
        _instance = this;
    }

    // Use this for initialization
    void Start () {
        camPixelHeight = cam.pixelHeight;
        camOrthographicSize = cam.orthographicSize;
        quad1Align = quad1.transform.GetComponent<alignQuadToCamera>();
        // The snap acceleration, in pixels per second squared, scales with camera height: 1920 px
        // gives 2304.
        acceleration = Mathf.FloorToInt(camPixelHeight * DRAG_PROPORTION);
    }

    // Update is called once per frame
    void Update () {
        if (settling) {
            if (mouseDown) {
                // previousClickPos is -1 on the first held frame, so that frame only records the
                // position and does not count it as movement.
                if (previousClickPos >= 0f) {
                    distanceDragged = distanceDragged + Input.mousePosition.y - previousClickPos;
                    speed = (Input.mousePosition.y - previousClickPos) / Time.deltaTime;
                }
                if (distanceDragged != 0f && !LevelSelectManager.GetIsDragging()) {
                    LevelSelectManager.StartDragging();
                }
                previousClickPos = Input.mousePosition.y;
            } else {
                distanceDragged += speed * Time.deltaTime;
                // Pushes toward the nearest of -1, 0 and 1: below 0.5 on either side it pushes
                // back toward 0, and beyond 0.5 it pushes on toward ±1.
                if (ratio > 0f && ratio < .5 || ratio < -0.5) {
                    speed -= acceleration * Time.deltaTime;
                } else {
                    speed += acceleration * Time.deltaTime;
                }
            }
            // A positive (upward) drag heads to the previous world, and a negative drag heads to
            // the next.
            if (distanceDragged > 0f) {
                quad1.transform.rotation = Quaternion.Euler(new Vector3(-20f, 0f, 0f));
                LevelSelectManager.SetMovingToWorld((byte) (LevelSelectManager.GetCurrentWorld() - 1));
            } else {
                quad1.transform.rotation = Quaternion.Euler(new Vector3(20f, 0f, 0f));
                LevelSelectManager.SetMovingToWorld((byte) (LevelSelectManager.GetCurrentWorld() + 1));
            }

            quad1Align.DoUpdate();

            // Movement counts only toward a world that can be reached. Going back needs a world
            // above 0; going forward needs the next world unlocked and the current world below 7.
            // Otherwise ratio is 0 and the drag settles where it is.
            if ((distanceDragged > 0f && LevelSelectManager.GetCurrentWorld() > 0) || (distanceDragged < 0f && GlobalController.unlockedWorld + 1 > LevelSelectManager.GetCurrentWorld() && LevelSelectManager.GetCurrentWorld() < 7)) {
                // Half the camera's pixel height makes a full switch: 480 px dragged on a 1920 px
                // camera gives a ratio of 0.5.
                ratio = distanceDragged * 2f / camPixelHeight;
            } else {
                ratio = 0f;
            }
            if (Mathf.Abs(ratio) > 1f) {
                ratio = Mathf.Sign(ratio);
            } else if ((ratio * previousRatio) < 0f) {
                ratio = 0f;
            }
            previousRatio = ratio;

            if (ratio == 0f || ratio == -1f || ratio == 1f) {
                // A ratio of 1 settles on the previous world, -1 on the next world, and 0 keeps
                // the current one.
                Settle(LevelSelectManager.GetCurrentWorld() - (int)ratio);
            }
        }
        else if (LevelSelectManager.GetIsDragging()) {
            LevelSelectManager.StopDragging();
        }

        float ratioValueForPosition = ratio;
        if (ratioValueForPosition != 0f && ratioValueForPosition != 1f && ratioValueForPosition != -1f) {
            // Between rest points, LevelSelectManager's return value replaces the ratio when
            // placing quad1.
            ratioValueForPosition = LevelSelectManager.SetShadowPosition(ratio);
        }
        else {
            LevelSelectManager.SetShadowPosition(ratio);
        }
        
        // Quad1's z is quad2's z minus tan(20°)·orthographicSize at ratio 0, equal to quad2's z at
        // ±0.5, and quad2's z plus that amount at ±1; with a size of 5 the offset is about 1.82.
        quad1.transform.position = new Vector3(quad1.transform.position.x, quad1.transform.position.y, quad2.transform.position.z - (1f - 2f * Mathf.Abs(ratioValueForPosition)) * Mathf.Tan(20f * Mathf.Deg2Rad) * camOrthographicSize);
        
        if (canvas1) {
            canvas1.transform.position = new Vector3(quad1.transform.position.x, quad1.transform.position.y, quad1.transform.position.z - NUDGE_AMOUNT);
            canvas1.transform.rotation = quad1.transform.rotation;
            canvas1Align.DoUpdate();
        }

        if (canvas2) {
            // When both slots hold the same canvas, it stays on quad1 until it passes quad2's z,
            // and then it follows quad2.
            if (canvas2 != canvas1 || canvas1.transform.position.z > quad2.transform.position.z) {
                canvas2.transform.position = new Vector3(quad2.transform.position.x, quad2.transform.position.y, quad2.transform.position.z - NUDGE_AMOUNT);
                canvas2.transform.rotation = quad2.transform.rotation;
                canvas2Align.DoUpdate();
            }
        }
    }

    public void MoveToNextWorld() {
        if(!LevelSelectManager.GetIsDragging()) {
            LevelSelectManager.StartDragging();
        }
        settling = true;
        // A negative speed heads to the next world, as a downward drag would, and with the pointer
        // not held Update coasts and snaps it; a 1920 px camera gives -2688 px/s.
        speed = -camPixelHeight * AUTO_SWITCH_PIXEL_FACTOR;
    }

    public void MoveToPreviousWorld() {
        if (!LevelSelectManager.GetIsDragging()) {
            LevelSelectManager.StartDragging();
        }
        settling = true;
        speed = camPixelHeight * AUTO_SWITCH_PIXEL_FACTOR;
    }

    public static void SetCanvas1(GameObject go) {//choose a canvas to be in front - this stops flickering
        // Needs the instance set in Awake; passing the canvas already in use changes nothing.
        if (_instance.canvas1 != go) {
            if (_instance.canvas1) {
                _instance.canvas1.transform.position = new Vector3(10f, 10f, 10f);//move to the right out of the way
            }
            _instance.canvas1 = go;
            _instance.canvas1Align = go.GetComponent<alignQuadToCamera>();
        }
    }

    public static void SetCanvas2(GameObject go) {
        if (_instance.canvas2 != go) {
            if (_instance.canvas2) {
                _instance.canvas2.transform.position = new Vector3(10f, 10f, 10f);//move to the right out of the way
            }
            _instance.canvas2 = go;
            _instance.canvas2Align = go.GetComponent<alignQuadToCamera>();
        }
    }

    void Settle(int w) {
        // Settling stays on while the pointer is still held, so a continued drag starts again from
        // the new world.
        settling = mouseDown;
        speed = 0f;
        distanceDragged = 0f;
        ratio = 0f;
        LevelSelectManager.SetCurrentWorld((byte) w);
        // Rests quad1 at the same depth Update gives it at ratio 0.
        quad1.transform.position = new Vector3(quad1.transform.position.x, quad1.transform.position.y, quad2.transform.position.z - Mathf.Tan(20f * Mathf.Deg2Rad) * camOrthographicSize);
    }

    /// <summary>
    /// Unity calls these for a collider on this object; a press starts settling, and Settle clears
    /// it once the pointer has been released.
    /// </summary>
    void OnMouseDown() {
        previousClickPos = -1f;
        mouseDown = true;
        settling = true;
    }

    void OnMouseUp() {
        mouseDown = false;
    }
}
