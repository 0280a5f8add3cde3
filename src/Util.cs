/*
 * Holds shared math and input helpers; GetMousePosition shifts the mouse position into the
 * camera's viewport when the game controller flags a camera scaling issue.
 */
using UnityEngine;

public class Util {
    public const float ROOT_TWO_OVER_TWO = 0.70710677f; // THIS IS SQRT(2)/2

    public static Vector3 GetMousePosition()
    {
        if (GameController.GetInstance().hasCameraScalingIssue)
        {
            Camera cam = GameController.GetInstance().mainCam;

            if(cam == null)
            {
                cam = Camera.main;
            }

            // Subtracts the viewport's pixel offset: with a 1920-wide screen and rect.x of 0.1, x
            // drops by 192.
            return new Vector3(Input.mousePosition.x - Screen.width * cam.rect.x, Input.mousePosition.y - Screen.height * cam.rect.y, Input.mousePosition.z);
        }

        return Input.mousePosition;
    }
}
