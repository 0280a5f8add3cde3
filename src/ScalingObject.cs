/*
 * Cycles a scale along one axis through a list of values, with the starting scale added at the
 * front. Trigger steps forward, Untrigger steps back, and both wrap around. Update eases from the
 * scale at the time of the call to the new target over scaleTime.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScalingObject : MonoBehaviour, Triggerable {
    public AxisUtil.Axis axis;
    public List<float> targetValues;

    public float scaleTime = 0.25f;

    private float scaleTimer = 0;
    private sbyte idx;

    private float previousValue;

    void Awake() {
        targetValues.Insert(0, AxisUtil.GetAxisValue(axis, transform.localScale));
    }

    void Update() {
        if (scaleTimer > 0) {
            // scaleTimer/scaleTime falls from 1 to 0, so the value moves from previousValue to the
            // target. The last frame sets the target exactly.
            Vector3 scale = AxisUtil.SetAxisValue(axis, transform.localScale, Mathf.Lerp(targetValues[idx], previousValue, scaleTimer / scaleTime));
            scaleTimer -= Time.deltaTime;
            if (scaleTimer <= 0) {
                scale = AxisUtil.SetAxisValue(axis, transform.localScale, targetValues[idx]);
            }
            transform.localScale = scale;
        }
    }

    void Triggerable.Trigger(GameObject triggeredBy) {
        previousValue = AxisUtil.GetAxisValue(axis, transform.localScale);
        idx++;
        if (idx >= targetValues.Count) {
            idx = 0;
        }
        scaleTimer = scaleTime;
    }

    void Triggerable.Untrigger(GameObject triggeredBy) {
        previousValue = AxisUtil.GetAxisValue(axis, transform.localScale);
        idx--;
        if (idx < 0) {
            // Example: with 3 entries, stepping back from index 0 wraps to index 2.
            idx = (sbyte)(targetValues.Count - 1);
        }
        scaleTimer = scaleTime;
    }
}
