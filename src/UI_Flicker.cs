using UnityEngine;
using UnityEngine.UI;





public class UI_Flicker : MonoBehaviour {

  // The image element to flicker
  public Image flickeringImage;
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
    // Starts at 0 and the test is strictly below 0, so the first flicker waits one frame.
    if (nextFlick < 0) {
      // The alpha of the act element
      flickeringImage.color = (new Color(0, 0, 0, /* alpha -> */ Random.Range(alphaMinimum, alphaMaximum)));
      nextFlick = flickerCooldown;
    } else {
      nextFlick -= Time.deltaTime;
    }

	}
}
