/*
 * Doubles or halves the global game time scale from UI events, logging each change.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutsceneUI : MonoBehaviour {
  
  public Text timeStamp;
  

  public void FastForward() {
    Time.timeScale *= 2.0f;
    Debug.Log("Speed up!");
  }

  public void SlowDown() {
    Time.timeScale /= 2.0f;
    Debug.Log("Slow down...");
  }
}
