using UnityEngine;
using UnityEngine.UI;

public class UI_Flicker_Group : MonoBehaviour {

  // The canvas group to flicker
  public CanvasGroup flickeringGroup;
  public float alphaMaximum;
  public float alphaMinimum;
  private float nextFlick;
  public float flickerCooldown;

  // Use this for initialization
  void Start () {
    nextFlick = 0f;
    }
  
  // Update is called once per frame
  void Update () {
    // Strictly below 0, so the first change happens one frame after Start.
    if (nextFlick < 0) {
      // The alpha of the group
      flickeringGroup.alpha = (Random.Range(alphaMinimum, alphaMaximum));
      nextFlick = flickerCooldown;
    } else {
      nextFlick -= Time.deltaTime;
    }

    }
}
