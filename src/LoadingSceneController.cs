/*
 * Loads the scene after this one if its build index exceeds the current level, otherwise loads the
 * current level.
 */
using UnityEngine;

public class LoadingSceneController : MonoBehaviour
{
    void Start()
    {
        byte currSceneNum = (byte)(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        if(currSceneNum > GlobalController.currentLevel)
            GlobalController.LoadSceneManual(currSceneNum + 1);
        else
            GlobalController.LoadSceneManual(GlobalController.currentLevel);
    }
}
