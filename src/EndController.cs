/*
 * Button handlers: open a URL, or end every level-wide system as a final level and return to the
 * level select scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndController : MonoBehaviour
{
	public void OpenUrl(string url) {
		Application.OpenURL(url);
	}

	public void PlayAgain() {
		Node.EndLevel();
		Boundary.EndLevel();
		TerrainManager.EndLevel(true);
		FXMachine.EndLevel(true);
		SoundManager.EndLevel(true);
		PoolManager.EndLevel(true);
		BreathManager.EndLevel(true);

		SceneManager.LoadScene(uiController.LEVEL_SELECT_IDX);
	}
}
