/*
 * Fills the attached Text at start with GlobalController's additional text for textKey.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopulatedText : MonoBehaviour {

    public string textKey;
    
    void Start() {
        GetComponent<Text>().text = GlobalController.GetAdditionalText(textKey);
    }

}
