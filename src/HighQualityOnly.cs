/*
 * Deactivates its game object in Awake unless GlobalController.performanceMode is true.
 */
using UnityEngine;

public class HighQualityOnly : MonoBehaviour {

    void Awake() {
        if (!GlobalController.performanceMode) {
            gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update () {
        
    }
}
