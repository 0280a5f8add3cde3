/*
 * Rebuilds, each frame, which of the four light slots is taken by an active and enabled LightCam
 * from either mainLights or otherLights. Start sizes the arrays and Update fills them, so slot
 * state is only valid after the first Update.
 */
using UnityEngine;

public class LightIndexManager : MonoBehaviour {

    public LightCam[] mainLights;
    public LightCam[] otherLights;
    private bool[] mainLightsEnabled;
    private bool[] otherLightsEnabled;
    /// <summary>
    /// Four entries, matching the four components of LightCam's shared vectors; a light index
    /// outside 0–3 makes Update throw.
    /// </summary>
    private bool[] indexAvailable;

    void Start () {
        indexAvailable = new bool[4];

        mainLightsEnabled = new bool[mainLights.Length];
        for (byte i = 0; i < mainLights.Length; i++) {
            mainLightsEnabled[i] = mainLights[i].isActiveAndEnabled;
        }

        otherLightsEnabled = new bool[otherLights.Length];
        for (byte i = 0; i < otherLights.Length; i++) {
            otherLightsEnabled[i] = otherLights[i].isActiveAndEnabled;
        }
    }

    void Update () {
        // Every slot is reset to free first, so a light disabled since the last frame releases its
        // slot.
        for (byte i = 0; i < 4; i++) {
            indexAvailable[i] = true;
        }

        for (byte i = 0; i < mainLights.Length; i++) {
            if (mainLights[i].isActiveAndEnabled) {
                indexAvailable[mainLights[i].index] = false;
            }
        }

        for (byte i = 0; i < otherLights.Length; i++) {
            if (otherLights[i].isActiveAndEnabled) {
                indexAvailable[otherLights[i].index] = false;
            }
        }
    }
}
