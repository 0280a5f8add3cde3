/*
 * Deactivates its GameObject when the flag's value differs from enableForFlag, and checks on Awake
 * and on every enable.
 */
using UnityEngine;

public class DisableForFeatureFlag : MonoBehaviour {
    public FeatureFlags.featureFlag flag;
    public bool enableForFlag = true;

    private void Awake() {
        HandleFeatureFlag();
    }

    private void OnEnable() {
        HandleFeatureFlag();
    }

    private void HandleFeatureFlag() {
        bool ffValue = FeatureFlags.ff(flag);
        // With enableForFlag false, the object stays active only while the flag is off.
        if (ffValue != enableForFlag) {
            gameObject.SetActive(false);
        }
    }
}
