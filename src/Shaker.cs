/*
 * Each DoUpdate call sets the given object to its rest position myPos plus a random offset. A
 * timed shake fades linearly from its magnitude to zero, but is never weaker than the ambient
 * shake. With no timed shake, the ambient shake applies only when doAmbient is set.
 */
using UnityEngine;

public class Shaker : MonoBehaviour {
    [HideInInspector]
    public Vector3 myPos;

    private float timer;
    private float startTimer;
    private float magnitude;
    private float ambientShake;
    
    public void DoUpdate(GameObject obj, bool doAmbient = true) {
        // Resetting to the rest position first keeps offsets from adding up across frames.
        obj.transform.localPosition = myPos;
        if (timer > 0) {
            obj.transform.localPosition += Random.insideUnitSphere * Mathf.Max(ambientShake, magnitude * timer / startTimer);
            timer -= Time.deltaTime;
            if (timer < 0) {
                timer = 0;
            }
        } else if (ambientShake > 0 && doAmbient) {
            obj.transform.localPosition += Random.insideUnitSphere * ambientShake;
        }
    }

    public void StartShake(float timer, float amount) {
        // Restarts the fade from the full amount.
        this.timer = startTimer = timer;
        this.magnitude = amount;
    }

    public void SetAmbientShake(float shakeAmount) {
        ambientShake = shakeAmount;
    }
}
