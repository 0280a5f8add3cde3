/*
 * When triggered, points the default level at level select, but only once GlobalController is
 * initialized; untriggering does nothing.
 */
using UnityEngine;

public class ResetDefaultLevel : MonoBehaviour, Triggerable
{
    void Start() {
        
    }

    void Update() {
        
    }

	void Triggerable.Trigger(GameObject triggeredBy)
	{
		if (GlobalController.IsInitialized()) {
            GlobalController.SetDefaultLevelToLevelSelect();
        }
	}

	void Triggerable.Untrigger(GameObject triggeredBy)
	{
	}
}
