/*
 * Handles the paywall buttons. Paying or confirming payment marks the game as paid and loads level
 * -1, while declining loads level selection. Start hides the codeless buy button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PaywallController : MonoBehaviour {

    public GameObject buyButton;
    public GameObject codelessBuyButton;

    // Use this for initialization
    public void Start () {
        codelessBuyButton.SetActive(false);
	}

    public void Pay() {
        // Payment is granted only when FeatureFlags.DEBUG is set; otherwise Pay behaves like
        // declining.
        if (FeatureFlags.DEBUG) {
            GlobalController.SetPaid(true);
            GlobalController.LoadLevel(-1);
        } else {
            Debug.Log("Unable to pay - unknown paywall enironment.");
            DontPay();
        }
    }

    public void SetPaid(bool paid) {
        Debug.Log("Set paid " + paid);
        GlobalController.SetPaid(paid);
        // SetPaid(false) stores the unpaid state but stays on the current scene.
        if (paid) {
            GlobalController.LoadLevel(-1);
        }
    }

    public void DontPay() {
        GlobalController.LoadSceneManual(uiController.LEVEL_SELECT_IDX);
    }
	
}
