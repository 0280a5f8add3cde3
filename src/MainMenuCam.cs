/*
 * Moves the menu camera along a row of position objects, one per world, and shows either the world
 * panel or the locked panel for the current world. The right arrow starts a half-second transition
 * that slides a shadow anchor toward zero and then steps forward. The left arrow and the settings
 * button jump at once. Every move runs the same steps in order: place the camera, pick the panel
 * from worldUnlockedStates, then set the name texts. All the arrays are indexed by
 * currentCameraPosition, so each needs an entry for every position the camera can reach.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuCam : MonoBehaviour {
    //the cam positions, the menus being the fist and last camera positions
    public GameObject[] CAM_POSITION = new GameObject[9];

    //the tableaus parented by the worlds
    public GameObject[] TABLEAUS = new GameObject[9];

    //current camera position
    public int currentCameraPosition = 1;

    //UI
    public string[] WORLD_NAMES = new string[9];
    public string[] CHAPTER_NAMES = new string[9];
    /// <summary>
    /// One colour per position, applied to both the world text and the chapter text.
    /// </summary>
    public Color[] TEXT_COLORS = new Color[9];
    public Text WorldName, ChapterName;

    // LOCKED STATES AND UI
    public bool[] worldUnlockedStates = new bool[9];
    /// <summary>
    /// Only one of these two groups is visible and clickable at a time; CheckLockedState picks
    /// which.
    /// </summary>
    public CanvasGroup WorldUI, LockedUI;

    /// <summary>
    /// Level bubbles that EnterWorld shows or hides; the same set is used whichever world is
    /// entered.
    /// </summary>
    public SelectLevel[] forestLevels = new SelectLevel[4];

    //how fast to transition the levels
    public float transitionTimer;
    /// <summary>
    /// Set by the right arrow and cleared once the transition ends and the camera has stepped
    /// forward.
    /// </summary>
    public bool swipingRight;

    //SHADOWS
    public RectTransform shadowRight;
    private float shadowSpeed;
    /// <summary>
    /// Anchor written to shadowRight.anchorMin; its x eases from 1 toward 0 during a transition and
    /// snaps back to 1 afterwards.
    /// </summary>
    private Vector2 growthAnchorR;

    void Start() {
        //initial cam position
        MoveCameraPosition(currentCameraPosition);
        CheckLockedState();
        UpdateText();

        //other stuff
        transitionTimer = 0.0f;
        swipingRight = false;
        shadowSpeed = 0.15f;
        growthAnchorR = new Vector2(1.0f,0.0f);

    }

    void Update() {    
        //keyboard input for swiping
        if (Input.GetKeyDown(KeyCode.RightArrow) && currentCameraPosition < CAM_POSITION.Length - 1)
        {
            // The bound check keeps the step inside the array; pressing again during a transition
            // only restarts the half second.
            transitionTimer = 0.5f;
            swipingRight = true;
        }

        //transitioning betwee the levels
        if (transitionTimer > 0)
        {
            transitionTimer -= Time.deltaTime;
            // Moves 15% of the remaining gap each frame: from 1 the x goes to 0.85, then about
            // 0.72, so the easing speed depends on frame rate.
            growthAnchorR.x = Mathf.Lerp(growthAnchorR.x, 0.0f, shadowSpeed);
            shadowRight.anchorMin = growthAnchorR;
        } else
        {
            if (swipingRight) { Debug.Log("Swipe right!"); }
            // The transition has ended, so the camera steps forward here once and the shadow is
            // reset.
            if (swipingRight && transitionTimer <= 0)
            {
				currentCameraPosition++;
				MoveCameraPosition (currentCameraPosition);
				CheckLockedState ();
				UpdateText ();
				swipingRight = false;
                transitionTimer = 0.0f;
                growthAnchorR.x = 1.0f;
                shadowRight.anchorMin = growthAnchorR;
            }
        }

        // Stepping left skips the transition and the shadow entirely.
        if (Input.GetKeyDown(KeyCode.LeftArrow) && currentCameraPosition > 0)
        {
            currentCameraPosition--;
            MoveCameraPosition(currentCameraPosition);
            CheckLockedState();
            UpdateText();
        }
    }
    private void MoveCameraPosition(int desiredCameraPosition)
    {
        transform.position = CAM_POSITION[desiredCameraPosition].transform.position;
    }
    //update the text in the UI
    private void UpdateText()
    {
        WorldName.text = WORLD_NAMES[currentCameraPosition];
        WorldName.color = TEXT_COLORS[currentCameraPosition];
        ChapterName.text = CHAPTER_NAMES[currentCameraPosition];
        ChapterName.color = TEXT_COLORS[currentCameraPosition];
    }

    public void SettingsButtonClick()
    {
        // Jumps straight to position 0, the first camera position.
        currentCameraPosition = 0;
        MoveCameraPosition(currentCameraPosition);
        CheckLockedState();
        UpdateText();
        Debug.Log("Liek u a settings?");
    }
    //Show or Hide World or Locked UI
    public void CheckLockedState()
    {
        if (worldUnlockedStates[currentCameraPosition])
        {
            ToggleWorldUI(true);
            ToggleLockedUI(false);
        }
        else
        {
            ToggleWorldUI(false);
            ToggleLockedUI(true);
        }
    }

    //Called when the Go To World Button is clicked. Hides TITLE, hides World UI, and unhides the bubble levels
    public void EnterWorld()
    {
        // Hides the current world's tableau and panel, then passes each bubble to RevealLevel or
        // HideLevel according to its unlock flag.
        TABLEAUS[currentCameraPosition].SetActive(false);
        ToggleWorldUI(false);
        foreach (SelectLevel level in forestLevels)
        {
            if (level.isLevelUnlocked)
            {
                level.RevealLevel();
            }
            else
            {
                level.HideLevel();
            }
        }
    }
    //Toggle UI if the world is locked
    void ToggleLockedUI(bool isShowing)
    {
        // Alpha, interactable and blocksRaycasts change together, so a hidden panel also stops
        // catching clicks.
        if (isShowing)
        {
            LockedUI.alpha = 1.0f;
            LockedUI.interactable = true;
            LockedUI.blocksRaycasts = true;
        } else
        {
            LockedUI.alpha = 0.0f;
            LockedUI.interactable = false;
            LockedUI.blocksRaycasts = false;
        }
    }
    //Toggle UI if the world is unlocked
    void ToggleWorldUI(bool isShowing)
    {
        if (isShowing)
        {
            WorldUI.alpha = 1.0f;
            WorldUI.interactable = true;
            WorldUI.blocksRaycasts = true;
        } else
        {
            WorldUI.alpha = 0.0f;
            WorldUI.interactable = false;
            WorldUI.blocksRaycasts = false;
        }
    }
}
