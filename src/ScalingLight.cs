/*
 * Sets the light's range to its maximum plus ratio times the amount, never below zero.
 */
using UnityEngine;

public class ScalingLight : MonoBehaviour, Scalable {
    public float ratio;

    private WssLight light;

    void Start() {
        light = GetComponent<WssLight>();
    }

    void Scalable.Scale(float amount, GameObject triggeredBy) {
        light.SetRange(Mathf.Max(0, light.GetMaxRange() + ratio * amount));
    }
}
