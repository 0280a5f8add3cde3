/*
 * Holds a level bubble's number and unlocked flag; RevealLevel and HideLevel only set that flag,
 * and GoToMyLevel only logs a message.
 */
using UnityEngine;

public class SelectLevel : MonoBehaviour {
    private byte levelNum;
    public bool isLevelUnlocked;

    public void SetLevelNumber(byte levelNum)
    {
        this.levelNum = levelNum;
    }

    public void GoToMyLevel()
    {
        Debug.Log("Go to my level");
    }

    public void SetLevelUnlocked(bool unlocked)
    {
        this.isLevelUnlocked = unlocked;
    }

    public bool GetLevelUnlocked()
    {
        return isLevelUnlocked;
    }

    public void RevealLevel()
    {
        SetLevelUnlocked(true);
    }
    public void HideLevel()
    {
        SetLevelUnlocked(false);
    }
}
