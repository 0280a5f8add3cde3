/*
 * Fades a canvas group in after a delay, then flickers it, and fades it out on request, driven per
 * frame by one timer. While fading in, the timer counts up through the waiting period and then the
 * fade window, where alpha follows the timer. After that, a separate countdown picks a random
 * alpha every flicker period. Fading out runs the same timer back down to zero. Reset starts a
 * reveal from zero, and FadeOut starts a fade-out.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_RevealAfterSeconds : MonoBehaviour, Triggerable {
  public float waitingPeriodInSeconds;
  public CanvasGroup appearingCanvasGroup;
  public bool fadingIn = false;
  public float fadeTime = 1f;
  public float minAlpha = 1f;
  public float flickerPeriod = 0.1f;
  public bool verbose = false;

  float timer = 0;
  float flickerTimer = 0;

  bool fadedIn;

	// Use this for initialization
	void Awake () {
    if (!appearingCanvasGroup) {
      appearingCanvasGroup = GetComponent<CanvasGroup>();
    }
    flickerTimer = flickerPeriod;
  }
	
	// Update is called once per frame
	void Update () {
    // fading in, during the fade after the Nth second
    if (fadingIn && timer > waitingPeriodInSeconds && timer <= waitingPeriodInSeconds + fadeTime)
    {
      if (appearingCanvasGroup.alpha < 1) {
        timer += Time.deltaTime;
        // For example, a wait of 2 and a fadeTime of 1 with the timer at 2.5 give an alpha of 0.5.
        appearingCanvasGroup.alpha = Mathf.Lerp(0, 1, (((timer - waitingPeriodInSeconds)/fadeTime)));
      }
    }
    // fading in, after the fade has finished
    else if (fadingIn && timer > waitingPeriodInSeconds + fadeTime) {
      if (flickerTimer <= 0) {
        flickerTimer = flickerPeriod;
        // With the default minAlpha of 1 there is no flicker, and alpha stays where the fade left
        // it.
        if (minAlpha != 1)
          appearingCanvasGroup.alpha = Random.Range(minAlpha, 1);
      } else {
        flickerTimer -= Time.deltaTime;
      }
      
    }
    // fading in, before Nth second
    else if (fadingIn) {
      // This is the waiting phase, and alpha stays at whatever Reset set.
      timer += Time.deltaTime;
    }
    // fading out, until no longer visible
    else if (timer > 0) {
      timer -= Time.deltaTime;
      appearingCanvasGroup.alpha = Mathf.Lerp(0, 1, timer/fadeTime);

      if (appearingCanvasGroup.alpha <= 0)
      {
        timer = 0;
      }
    }


  }

  public void Reset() {
    fadingIn = true;
    timer = 0;
    appearingCanvasGroup.alpha = 0;
  }

  public void FadeOut() {
    // Starts the fade-out from the current alpha: an alpha of 0.5 with a fadeTime of 1 gives a
    // timer of 0.5, which reaches zero in half a second.
    timer = appearingCanvasGroup.alpha * fadeTime;
    fadingIn = false;
  }

  public void Stop() {
    fadingIn = false;
    timer = 0;
    appearingCanvasGroup.alpha = 0;
  }

  public float GetAlpha() {
    return appearingCanvasGroup.alpha;
  }

  public bool GetIsFadingIn() {
    return fadingIn;
  }

  /// <summary>
  /// Trigger and Untrigger both toggle the state: they fade out while fading in, and otherwise
  /// restart the reveal.
  /// </summary>
  void Triggerable.Trigger(GameObject triggeredBy) {
    if (fadingIn) {
      FadeOut();
    } else {
      Reset();
    }
  }

  void Triggerable.Untrigger(GameObject triggeredBy) {
    if (fadingIn) {
      FadeOut();
    } else {
      Reset();
    }
  }
}
