/*
 * Animates a WssLight's range between two radii over growTime. Start swaps the roles, so
 * targetRadius holds the light's current range and previousRadius holds the configured target.
 * Each Trigger or Untrigger swaps the two radii again and restarts the timer. Update lerps from
 * previousRadius toward targetRadius as the timer runs down to zero.
 */
using UnityEngine;

public class GrowingLight : MonoBehaviour, Triggerable {
    public float growTime = 1f;
    public float targetRadius;

    private WssLight light;
    private float previousRadius;
    private float timer;

    void Start() {
        light = GetComponent<WssLight>();

        previousRadius = targetRadius;
        targetRadius = light.range;
    }
	
	void Update () {
		if (timer > 0) {
            timer -= Time.deltaTime;
            
            light.SetRange(Mathf.Lerp(targetRadius, previousRadius, timer / growTime));
        }
	}

    void Triggerable.Trigger(GameObject triggeredBy) {
        if (timer > 0) {
            // Reversing mid-animation keeps the radius continuous: with growTime 1 and timer 0.3
            // (70% along), the new timer 0.7 after the swap gives the same radius.
            timer = growTime - timer;
        } else {
            timer = growTime;
        }

        // Swaps the two radii by addition and subtraction, without a temporary variable.
        targetRadius += previousRadius;
        previousRadius = targetRadius - previousRadius;
        targetRadius = targetRadius - previousRadius;
    }

    void Triggerable.Untrigger(GameObject triggeredBy) {
        if (timer > 0) {
            timer = growTime - timer;
        } else {
            timer = growTime;
        }

        targetRadius += previousRadius;
        previousRadius = targetRadius - previousRadius;
        targetRadius = targetRadius - previousRadius;
    }
}
