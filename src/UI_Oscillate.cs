using UnityEngine;
using UnityEngine.UI;

public class UI_Oscillate : MonoBehaviour {

  // The image element to oscillate
  public RectTransform oscillatingImage;
  public float maximumDiameter;
  public float minimumDiameter;
  private float tempDiameter;
  private float nextOscillate;
  public float oscillateCooldown;

  // Use this for initialization
  void Start () {
    nextOscillate = 0f;
  }
  
  // Update is called once per frame
  void Update () {
    // A new random size is picked only after the countdown passes below 0, not every frame.
    if (nextOscillate < 0) {
      // The scale of the image element
      tempDiameter = Random.Range(minimumDiameter, maximumDiameter);
      // Width and height share one random value so the element stays in proportion; z is left at
      // 1.
      oscillatingImage.localScale = new Vector3(tempDiameter, tempDiameter, 1);
      nextOscillate = oscillateCooldown;
    } else {
      nextOscillate -= Time.deltaTime;
    }

    }
}
