/*
 * Fits a portrait camera to the screen. When the height-to-width ratio falls outside 4:3 to 13:6,
 * it adds blinders by shrinking the viewport rect. On screens taller than 16:9 it enlarges the
 * orthographic size so the visible width matches a 16:9 screen, and it scales a linked
 * CameraMotion's zoom levels to match.
 */
using UnityEngine;

public class CamResize : MonoBehaviour {

    public const float MIN_ASPECT_RATIO = 4f / 3f;
    public const float MAX_ASPECT_RATIO = 13f / 6f;
    private const float TARGET_ASPECT_RATIO = 16f / 9f;

    public CameraMotion camMotionToUpdate;
    public bool addBlinders = true;

    void Awake () {
        Resize();
    }

    public static int[] GetDesiredSize(Camera cam) {
        // Height over width, so tall portrait screens give values above 1.
        float screenAspect = (float)Screen.height / (float)Screen.width;

        if (screenAspect > MAX_ASPECT_RATIO) {
            // Returns the viewport size that Resize's blinders produce; a 1080x2400 screen (ratio
            // 2.22) keeps about 97.5% of the camera's pixel height.
            float screenFraction = MAX_ASPECT_RATIO / screenAspect;
            return new int[] { cam.pixelWidth, (int)(screenFraction * cam.pixelHeight) };
        } else if (screenAspect < MIN_ASPECT_RATIO) {
            float distanceToEdge = (1f - screenAspect / MIN_ASPECT_RATIO) / 2f;
            float screenFraction = 1f - 2f * distanceToEdge;
            return new int[] { (int)(screenFraction * cam.pixelWidth), cam.pixelHeight };
        }
        return new int[] { cam.pixelWidth, cam.pixelHeight };
    }

    public void Resize () {
        float screenAspect = (float)Screen.height / (float)Screen.width;
        Camera cam = GetComponent<Camera>();
        if (addBlinders) {
            if (screenAspect > MAX_ASPECT_RATIO) {
                float screenFraction = MAX_ASPECT_RATIO / screenAspect;
                // Splits the unused height evenly: a fraction of 0.975 leaves 0.0125 above and
                // 0.0125 below.
                float distanceToEdge = (1f - screenFraction) / 2f;
                cam.rect = new Rect(cam.rect.x, distanceToEdge, cam.rect.width, screenFraction);
                screenAspect = MAX_ASPECT_RATIO;
            } else if (screenAspect < MIN_ASPECT_RATIO) {
                // At a ratio of 1, distanceToEdge is 0.125 and screenFraction is 0.75, giving a
                // centred strip three quarters of the width.
                float distanceToEdge = (1f - screenAspect / MIN_ASPECT_RATIO) / 2f;
                float screenFraction = 1f - 2f * distanceToEdge;
                cam.rect = new Rect(distanceToEdge, cam.rect.y, screenFraction, cam.rect.height);
                screenAspect = MIN_ASPECT_RATIO;
            }
        }

        if (screenAspect > TARGET_ASPECT_RATIO) {
            // Each call multiplies the size again, so calling Resize twice compounds the factor.
            cam.orthographicSize = cam.orthographicSize * screenAspect / TARGET_ASPECT_RATIO;
            if (camMotionToUpdate) {
                for (byte i = 0; i < camMotionToUpdate.camSizes.Length; i++) {
                    camMotionToUpdate.camSizes[i] *= screenAspect / TARGET_ASPECT_RATIO;
                }
            }
        }
    }
}
