/*
 * Runs the world-select screen, where a rotating shadow triangle shows swipe progress between two
 * world canvases and music, ambience and a transition sound crossfade. Callers use the static
 * methods through the single instance stored in Awake. SetMovingToWorld picks the destination
 * world, SetShadowPosition turns the swipe position into a 0–1 blend that it passes to
 * HandleRatioChange, and SetCurrentWorld commits a world and retargets the arrows. StartDragging
 * and StopDragging hide and restore the level buttons, and Update advances every timer-driven
 * fade. LoadLevel starts a sound fade-out, and Update loads the level once the screen cover is
 * opaque.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; every static method reaches the manager through it, so none of them can be
    /// called before Awake runs.
    /// </summary>
    private static LevelSelectManager _instance;

	public Camera mainCam;
	public Camera cam1;
	public Camera cam2;

    public Canvas canvas;
	public GameObject shadowTriangle;
    public GameObject[] canvases;
    public CanvasGroup lockedWorldCanvasGroup;
    public CanvasGroup upArrow;
    public CanvasGroup downArrow;

    /// <summary>
    /// currentWorld is the world framed by cam1 and canvas 1; movingToWorld is the swipe
    /// destination framed by cam2 and canvas 2.
    /// </summary>
    private byte currentWorld;
    private byte movingToWorld;

    private RectTransform triangleTransform;

    public float soundFadeTime = 0.5f;
    public float waitForFadeTime = 0.25f;
	public float fadeTime = 0.25f;

    private float targetAlpha;
    private float targetOrthographicSize;

	/// <summary>
	/// Triangle geometry derived once in Start from the canvas size and read by SetShadowPosition
	/// on every swipe frame.
	/// </summary>
	private float shadowPosOffset;
	private float shadowWidth;
	private float shadowHeight;
	private float maxAngle;
	private float transitionAngle;

	private float width;
    private float height;
	private float shadowAngle;

    /// <summary>
    /// The latest two blend values from SetShadowPosition; 0 or 1 means resting on a world and
    /// anything between means mid-swipe.
    /// </summary>
    private float ratio = 1f;
    private float previousRatio = 1f;
    public AudioClip[] worldMusics;
    public AudioClip[] worldAmbiences;
    public AudioClip[] shadowSounds;
    /// <summary>
    /// Slot roles as the code uses them: 0 current music, 1 outgoing music, 2 current ambience, 3
    /// outgoing ambience, 4 transition sound. HandleRatioChange uses slot 5 as swap scratch, so the
    /// array needs at least six entries.
    /// </summary>
    public AudioSource[] audioSources;

    private float arrowAlphaTimer = 0f;
    private static float ARROW_ALPHA_TIME = 0.5f;
    
    private float upArrowTargetAlpha = 1f;
    private float downArrowTargetAlpha = 1f;

    private float musicFadeOutTimer = 0f;
    private float musicFadeInTimer = 0f;
    private float ambienceFadeTimer = 0f;
    /// <summary>
    /// The slot the music fade-out acts on: 0 until the swipe crosses the midpoint, then 1, because
    /// the slots are swapped at that point.
    /// </summary>
    private byte musicFadeOutIdx = 0;
    /// <summary>
    /// World whose music and ambience are playing; it switches to movingToWorld at the midpoint, so
    /// mid-swipe it can differ from currentWorld.
    /// </summary>
    private byte currentWorldForSound;

    private CanvasGroup[] textGroups;
    private CanvasGroup[] buttonsGroups;

	private bool isDragging = false;
	private float fadeTimer = 0f;
    private bool buttonsFadingOut = true;
    private float waitForFadeTimer = 0f;
    
    /// <summary>
    /// -1 means no load is pending; any value of 0 or more makes Update fade the sounds and load
    /// that level.
    /// </summary>
    private int loadingLevelNum = -1;
    public UI_RevealAfterSeconds screenCover;
    private float fadeSoundOutTimer = 0f;
    /// <summary>
    /// One entry per audio slot 0–4, captured in LoadLevel as the starting point of the fade-out.
    /// </summary>
    private float[] audioSourceFadingFromVolumes = new float[5];

    private void Awake() {
        // Static methods depend on this reference, and the screen is kept awake while this scene
        // runs.
        _instance = this;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void Start()
    {
        uiController.HideUI();
        
        // Get rects and dimensions for ui elements
		triangleTransform = shadowTriangle.GetComponent<RectTransform>();
		SetShadowPosition(0f);
        width = canvas.GetComponent<RectTransform>().rect.width;
        height = canvas.GetComponent<RectTransform>().rect.height;

		// The apex sits shadowPosOffset left of the anchor. Example with an 800x600 canvas: offset
		// 400, shadowWidth = sqrt(1200² + 300²) ≈ 1237.
		shadowPosOffset = width/2f;
		shadowWidth = Mathf.Sqrt((shadowPosOffset+width)*(shadowPosOffset+width) + height*height/4f);
		// The two atans are the angles of half the height seen at distances 400 and 1200 (36.87°
		// and 14.04° in the example). The base makes the half-opening half their difference,
		// 11.4°, so shadowHeight ≈ 2·1237·tan 11.4° ≈ 500.
		shadowHeight = 2f*shadowWidth*Mathf.Tan((Mathf.Atan(height/(2f*shadowPosOffset)) - Mathf.Atan(height/(2f*(shadowPosOffset+width))))/2f);
		// Example: ceil((3·36.87 − 14.04)/2) = ceil(48.29) = 49 degrees of rotation at either end
		// of the swipe.
		maxAngle = Mathf.Ceil(Mathf.Rad2Deg*(3f*Mathf.Atan(height/(2f*shadowPosOffset)) - Mathf.Atan(height/(2f*(shadowPosOffset+width))))/2f);
		// Example: (36.87 + 14.04)/2 ≈ 25.46°, the half-width of the band where SetShadowPosition
		// blends linearly.
		transitionAngle = Mathf.Rad2Deg*(Mathf.Atan(height/(2f*shadowPosOffset)) + Mathf.Atan(height/(2f*(shadowPosOffset+width))))/2f;
		// atan undoes the tan above, so this is the half-opening, 11.4° in the example.
		shadowAngle = Mathf.Atan(shadowHeight/(2f*shadowWidth))*180/Mathf.PI;
		
        triangleTransform.sizeDelta = new Vector2(shadowWidth, shadowHeight);
		triangleTransform.anchoredPosition = new Vector2(-shadowPosOffset, 0f);

		// Both indices start at 0, so both canvases are registered before SetCurrentWorld replaces
		// canvas 1.
		LevelSelectSwiper.SetCanvas1(canvases[currentWorld]);
	    LevelSelectSwiper.SetCanvas2(canvases[movingToWorld]);

        textGroups = new CanvasGroup[canvases.Length];
        buttonsGroups = new CanvasGroup[canvases.Length];
        for(byte i = 0; i < canvases.Length; i++) {
            // Each world canvas must hold its text group as child 0 and its button group as child
            // 1. The text starts hidden.
            textGroups[i] = canvases[i].transform.GetChild(0).GetComponent<CanvasGroup>();
            buttonsGroups[i] = canvases[i].transform.GetChild(1).GetComponent<CanvasGroup>();

            // The first Text gets the world name and the second gets the subtitle. Inactive
            // children are included.
            Text[] texts = textGroups[i].GetComponentsInChildren<Text>(true);
            texts[0].text = GlobalController.GetWorldName(i);
            texts[1].text = GlobalController.GetWorldSubtitle(i);

            textGroups[i].alpha = 0f;
        }

        SetCurrentWorld(GlobalController.currentWorld);
		currentWorldForSound = currentWorld;

        // Place the locked world canvas after the last unlocked world so it shows half way in between arrows
        if(GlobalController.unlockedWorld < canvases.Length - 1) {
            // SetParent keeps the world scale by default, so the local position and scale are
            // reset to sit at the new parent's origin at unit size.
            lockedWorldCanvasGroup.transform.SetParent(canvases[GlobalController.unlockedWorld + 1].transform);
            lockedWorldCanvasGroup.transform.localPosition = Vector3.zero;
            lockedWorldCanvasGroup.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        else
            lockedWorldCanvasGroup.transform.localPosition = new Vector3(-100f, -100f, -100f);
        
        // If current world is the first world or last world, hide an arrow
        if(currentWorld <= 0) {
            // Set directly so the arrow starts invisible. SetCurrentWorld already set its target
            // to 0, so the Update fade keeps it there.
            downArrow.alpha = 0f;
        }
        if(currentWorld >= 7) {
            upArrow.alpha = 0f;
        }

        // Set all level button alpha and interactibility based on whether or not they are unlocked
        SetAllLevelButtonStates();
        // Must follow SetAllLevelButtonStates, because SetButtonsEnabled reads the alphas that
        // call sets.
        SetButtonsEnabled(currentWorld, true);

        // music and ambient sounds
        audioSources[0].clip = worldMusics[currentWorldForSound];
        // Music and ambience start silent. The two timers below make Update raise slots 0 and 2
        // while lowering slots 4 and 3.
        audioSources[0].volume = 0f;
        audioSources[0].Play();

        audioSources[2].clip = worldAmbiences[currentWorldForSound];
        audioSources[2].volume = 0f;
        audioSources[2].Play();
        
        musicFadeInTimer = soundFadeTime;
        ambienceFadeTimer = soundFadeTime;

        // fade from black
        screenCover.FadeOut();
    }

    private void Update() {
        // Update button alphas over time for arrow buttons
        if(arrowAlphaTimer > 0f) {
            arrowAlphaTimer -= Time.deltaTime;
            // Lerps from the target back toward the current alpha, so each frame closes part of
            // the remaining gap. When the timer passes zero, t clamps to 0 and the alpha lands
            // exactly on the target.
            upArrow.alpha = Mathf.Lerp( upArrowTargetAlpha, upArrow.alpha, arrowAlphaTimer / ARROW_ALPHA_TIME );
            downArrow.alpha = Mathf.Lerp( downArrowTargetAlpha, downArrow.alpha, arrowAlphaTimer / ARROW_ALPHA_TIME );
        }

        // A zero here mutes every volume Update writes while the timers keep running.
        float soundToggle = 1;
        if(!GlobalController.musicEnabled)
            soundToggle = 0;
            
        // Music and ambience sounds
        if(musicFadeOutTimer > 0f) {
            musicFadeOutTimer -= Time.deltaTime;
            // Lowers the music slot being faded out and raises slot 4 as the complement of slot 0.
            audioSources[musicFadeOutIdx].volume = Mathf.Max(musicFadeOutTimer/soundFadeTime, 0f) * soundToggle;
            audioSources[4].volume = (1f - audioSources[0].volume) * soundToggle;
        }

        if(musicFadeInTimer > 0f) {
            musicFadeInTimer -= Time.deltaTime;
            // The reverse of the fade-out: with soundFadeTime 0.5 and 0.2 left, slot 4 is at 0.4
            // and slot 0 at 0.6.
            audioSources[4].volume = Mathf.Max(musicFadeInTimer/soundFadeTime, 0f) * soundToggle;
            audioSources[0].volume = (1f - audioSources[4].volume) * soundToggle;
        }

        if(ambienceFadeTimer > 0f) {
            ambienceFadeTimer -= Time.deltaTime;
            // Same crossfade for ambience: the outgoing slot 3 drops to 0 while the incoming slot
            // 2 rises.
            audioSources[3].volume = Mathf.Max(ambienceFadeTimer/soundFadeTime, 0f) * soundToggle;
            audioSources[2].volume = (1f - audioSources[3].volume) * soundToggle;
        }

        // fade text and buttons from one to another
		if(fadeTimer > 0f) {
            fadeTimer -= Time.deltaTime;
            // Rises from 0 to 1 as fadeTimer runs down: with fadeTime 0.25 and 0.1 left it is 0.6,
            // or 0.4 when fading out. Past zero it clamps to exactly 0 or 1, which lets the == 0
            // test below fire.
            float alpha = Mathf.Lerp(1f, 0f, fadeTimer/fadeTime);
            if(buttonsFadingOut)
                alpha = 1f - alpha;
            
            // Worlds beyond unlockedWorld keep their groups untouched.
            if(GlobalController.unlockedWorld >= currentWorld)
            {        
                // The text is the complement of the buttons, so it shows while the buttons are
                // hidden.
                textGroups[currentWorld].alpha = 1f - alpha;
                buttonsGroups[currentWorld].alpha = alpha;
                if(alpha == 0 && buttonsGroups[currentWorld].gameObject.activeSelf) {
                    buttonsGroups[currentWorld].gameObject.SetActive(false);
                }
                else if(alpha > 0 && !buttonsGroups[currentWorld].gameObject.activeSelf)
                    buttonsGroups[currentWorld].gameObject.SetActive(true);
            }
        }

        if(waitForFadeTimer > 0) {
            waitForFadeTimer -= Time.deltaTime;
            // StopDragging sets this delay, and the fade-in only starts once the delay runs out.
            if(waitForFadeTimer <= 0)
                fadeTimer = fadeTime;
        }
        
        if(loadingLevelNum >= 0) {
            fadeSoundOutTimer -= Time.deltaTime;
            // frac goes from 1 to 0 over the cover's fade time, and each slot falls from its
            // snapshot volume to 0. Lerp clamps negative fractions to 0.
            float frac = fadeSoundOutTimer / screenCover.fadeTime;
            audioSources[0].volume = Mathf.Lerp(0f, audioSourceFadingFromVolumes[0], frac) * soundToggle;
            audioSources[1].volume = Mathf.Lerp(0f, audioSourceFadingFromVolumes[1], frac) * soundToggle;
            audioSources[2].volume = Mathf.Lerp(0f, audioSourceFadingFromVolumes[2], frac) * soundToggle;
            audioSources[3].volume = Mathf.Lerp(0f, audioSourceFadingFromVolumes[3], frac) * soundToggle;
            audioSources[4].volume = Mathf.Lerp(0f, audioSourceFadingFromVolumes[4], frac) * soundToggle;

            // Resetting to -1 makes the load happen once.
            if(screenCover.GetAlpha() >= 1f) {
                GlobalController.LoadLevel(loadingLevelNum);
                loadingLevelNum = -1;
            }
        }

    }
	
    // Every button must be set to its correct alpha value and interactability
    void SetAllLevelButtonStates(){
        // Children whose index is below childCount/2 − 1 are level buttons with three state
        // grandchildren; later children except index 0 are world buttons. With 12 children, 0–4
        // are level buttons and 5–11 world buttons.
        for(byte i = 0; i < buttonsGroups.Length; i++) {
            
            // WORLD UNLOCKED
            if(i < GlobalController.unlockedWorld) {
                for(byte j = 0; j < buttonsGroups[i].transform.childCount; j++) {

                    // Not world button
                    if(j < buttonsGroups[i].transform.childCount/2f - 1f) {
                        buttonsGroups[i].transform.GetChild(j).GetChild(0).GetComponent<CanvasGroup>().alpha = 0f;
                        buttonsGroups[i].transform.GetChild(j).GetChild(1).GetComponent<CanvasGroup>().alpha = 0f;
                        buttonsGroups[i].transform.GetChild(j).GetChild(2).GetComponent<CanvasGroup>().alpha = 1f;
                    }
                    // World button
                    else if (j > 0) {
                        buttonsGroups[i].transform.GetChild(j).GetChild(0).gameObject.SetActive(false);
                    }
                }
            }

            // WORLD LOCKED
            else if(i > GlobalController.unlockedWorld) {
                // In a locked world every level shows its first grandchild, and the whole group is
                // deactivated.
                for(byte j = 0; j < buttonsGroups[i].transform.childCount; j++) {

                    // Not world button
                    if(j < buttonsGroups[i].transform.childCount/2f - 1f) {
                        buttonsGroups[i].transform.GetChild(j).GetChild(0).GetComponent<CanvasGroup>().alpha = 1f;
                        buttonsGroups[i].transform.GetChild(j).GetChild(1).GetComponent<CanvasGroup>().alpha = 0f;
                        buttonsGroups[i].transform.GetChild(j).GetChild(2).GetComponent<CanvasGroup>().alpha = 0f;
                    }
                    // World button
                    else if (j > 0) {
                        buttonsGroups[i].transform.GetChild(j).GetChild(1).gameObject.SetActive(false);
                    }
                }
                buttonsGroups[i].gameObject.SetActive(false);
            }

            // WORLD PARTIALLY UNLOCKED
            else {
                for(byte j = 0; j < buttonsGroups[i].transform.childCount; j++) {

                    // Not world button
                    if(j < buttonsGroups[i].transform.childCount/2f - 1f) {
                        buttonsGroups[i].transform.GetChild(j).GetChild(0).GetComponent<CanvasGroup>().alpha = 0f;
                        buttonsGroups[i].transform.GetChild(j).GetChild(1).GetComponent<CanvasGroup>().alpha = 0f;
                        buttonsGroups[i].transform.GetChild(j).GetChild(2).GetComponent<CanvasGroup>().alpha = 0f;

                        // Example with unlockedLevelNumberWithinWorld 3: j 0–2 show the third
                        // grandchild, j 3 shows the second and deactivates the third, and j 4
                        // onward show the first.
                        if(j-1 > GlobalController.unlockedLevelNumberWithinWorld - 1) {
                            buttonsGroups[i].transform.GetChild(j).GetChild(0).GetComponent<CanvasGroup>().alpha = 1f;
                        }
                        else if(j-1 < GlobalController.unlockedLevelNumberWithinWorld - 1) {
                            buttonsGroups[i].transform.GetChild(j).GetChild(2).GetComponent<CanvasGroup>().alpha = 1f;
                        }
                        else {
                            buttonsGroups[i].transform.GetChild(j).GetChild(1).GetComponent<CanvasGroup>().alpha = 1f;
                            buttonsGroups[i].transform.GetChild(j).GetChild(2).gameObject.SetActive(false);
                        }
                    }
                    // World button
                    else if (j > 0) {
                        // With 12 children and the value 3, j − 7 ≥ 3 holds for j 10 and 11, which
                        // lose their second grandchild; j 5–9 lose their first.
                        if(j-buttonsGroups[i].transform.childCount/2f - 1f >= GlobalController.unlockedLevelNumberWithinWorld) {
                            buttonsGroups[i].transform.GetChild(j).GetChild(1).gameObject.SetActive(false);
                        }
                        else {
                            buttonsGroups[i].transform.GetChild(j).GetChild(0).gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }

    // handles ratio changes and plays appropriate sounds and/or fades sounds
    void HandleRatioChange(float newRatio) {
        previousRatio = ratio;
        ratio = newRatio;

        // just left one
        if( (ratio != 0f && ratio != 1f) && (previousRatio == 0f || previousRatio == 1f) )
        {
            // Leaving a rest point fades slot 0 out and brings in the transition sound. Moving up
            // from world w uses shadowSounds[w]; moving down uses w − 1.
            musicFadeOutTimer = soundFadeTime;
            musicFadeOutIdx = 0;
            if(movingToWorld > currentWorld) {
                audioSources[4].clip = shadowSounds[currentWorldForSound];
            }
            else {
                audioSources[4].clip = shadowSounds[currentWorldForSound-1];
            }
            audioSources[4].volume = 0f;
            // A transition sound still playing from an earlier swipe is not restarted.
            if(!audioSources[4].isPlaying) {
                audioSources[4].Play();
            }
        }

        // just went into one
        if( (ratio == 0f || ratio == 1f) && (previousRatio != 0f && previousRatio != 1f) ) {
            // Returning without crossing resumes from where the fade-out stopped. With 0.5 and 0.2
            // left, the fade-in gets 0.3, so slot 0 starts at 0.4, the volume it had reached.
            if(musicFadeOutIdx == 0) {
                musicFadeInTimer = soundFadeTime - musicFadeOutTimer;
                musicFadeOutTimer = 0f;
            }
            else {
                // After a crossing, the new music gets a full fade-in.
                musicFadeInTimer = soundFadeTime;
            }
        }

        // passing 50/50 point and we are not swiping on a transition (from or to a level select screen)
        if( (ratio != 0f && ratio != 1f) && (previousRatio != 0f && previousRatio != 1f) ) {
            if( (ratio < 0.5f && previousRatio >= 0.5f) || (ratio > 0.5f && previousRatio <= 0.5f) ) {
                
                // A running ambience crossfade is reversed from its current point, so the volumes
                // continue without a jump after the swap.
                if(ambienceFadeTimer <= 0f)
                    ambienceFadeTimer = soundFadeTime;
                else
                    ambienceFadeTimer = soundFadeTime - ambienceFadeTimer;
                // Swaps slots 2↔3 and 0↔1 through slot 5, so the incoming world's sounds sit in
                // slots 0 and 2. Slot 5 is left pointing at the same source as slot 1.
                audioSources[5] = audioSources[2];
                audioSources[2] = audioSources[3];
                audioSources[3] = audioSources[5];
                audioSources[5] = audioSources[0];
                audioSources[0] = audioSources[1];
                audioSources[1] = audioSources[5];


                // The running music fade-out now continues on the old music in slot 1.
                musicFadeOutIdx = 1;
                if(ratio > 0.5f)
                    currentWorldForSound = movingToWorld;
                else
                    currentWorldForSound = currentWorld;
                // The new ambience starts silent, and the ambience timer above raises it.
                audioSources[2].clip = worldAmbiences[currentWorldForSound];
                audioSources[2].volume = 0f;
                if(!audioSources[2].isPlaying) {
                    audioSources[2].Play();
                }

                audioSources[0].clip = worldMusics[currentWorldForSound];
                if(!audioSources[0].isPlaying) {
                    audioSources[0].Play();
                }
            }
        }

    }

    // Called every frame on swiping with arguments -1 to 1
	public static float SetShadowPosition(float ratio)  
	{
        // turn bidirectional to single direction and get angle of shadow from ratio
        float oneDirectionalRatio = ratio;
        // Maps both swipe directions onto 0..1: -0.25 becomes 0.75.
        if(ratio < 0f)
        {
            oneDirectionalRatio = 1f + ratio;
        }
		// With maxAngle 49, 0.5 gives 0° and 0.25 gives -24.5°.
		float rotationAngle = Mathf.Lerp(-_instance.maxAngle, _instance.maxAngle, oneDirectionalRatio);
		
        // Outside the linear band, the result snaps to 0 or 1.
        float toReturn = Mathf.Round(oneDirectionalRatio);
        
        // create a deadzone around 90 degrees; everything greater is treated as if it were at maxAngle
        if(rotationAngle > -_instance.transitionAngle && rotationAngle < _instance.transitionAngle)
            toReturn = (rotationAngle + _instance.transitionAngle) / (2f*_instance.transitionAngle);
        // Inside ±transitionAngle the value is linear: -24.5° with 25.46 gives 0.96/50.92 ≈ 0.019,
        // which this line flips to ≈ 0.981.
        toReturn = 1f - toReturn; 

        // Set rotation
		_instance.triangleTransform.rotation = Quaternion.Euler(0f, 0f, rotationAngle);

        // if ratio is 0 or 1, no difficult math, exiting early
        if(toReturn == 0f || toReturn == 1f)
        {
            // Example: ratio 0.1 gives -39.2°, outside the band, so it rounds to 0, flips to 1,
            // and returns 0.
            if(ratio > 0)
            {
                _instance.HandleRatioChange(1f-toReturn);
                return 1f - toReturn;
            }
            _instance.HandleRatioChange(toReturn);
            return toReturn;
        }

        // find height of right corner of shadow triangle
		float cornerHeight;
		// Whether the flipped value is below 0.5 decides which edge's angle, offset by the
		// half-opening, sets the corner height at distance shadowPosOffset + width.
		if(1f - 2f*Mathf.Abs(toReturn) > 0)
			cornerHeight = (_instance.shadowPosOffset + _instance.width)*Mathf.Tan( (rotationAngle - _instance.shadowAngle) * Mathf.PI / 180 );
		else
			cornerHeight = -(_instance.shadowPosOffset + _instance.width)*Mathf.Tan( (rotationAngle + _instance.shadowAngle) * Mathf.PI / 180 );

		// t is same as ratio, but in terms of half height
		if(1f - 2f*Mathf.Abs(toReturn) > 0)
            toReturn = (_instance.height/2f - cornerHeight)/_instance.height;
        else
            toReturn = (_instance.height/2f + cornerHeight)/_instance.height;

		// A negative corner height is clamped to the midpoint.
		if(cornerHeight < 0f)
			toReturn = 0.5f;

		// Mirrors the flip applied on the early-exit path for non-negative ratios.
		if(ratio >= 0)
				toReturn = 1f - toReturn;

        // Every path reports its result to HandleRatioChange, so the sound transitions follow the
        // shadow.
        _instance.HandleRatioChange(toReturn);

        return toReturn;
	}

    public static byte GetCurrentWorld() {
        return _instance.currentWorld;
    }
	public static void SetCurrentWorld(byte w)
	{
        _instance.currentWorld = w;
        // Camera x is 5w − 10: world 0 at -10, world 3 at 5. cam2 uses the same formula.
        _instance.cam1.transform.position = new Vector3(5f*w - 10f, 1f, 0f);
        LevelSelectSwiper.SetCanvas1(_instance.canvases[w]);
        
        // always show both arrows
        _instance.upArrowTargetAlpha = 1f;
        _instance.downArrowTargetAlpha = 1f;

        // unless at the first world
        if(w <= 0)
            _instance.downArrowTargetAlpha = 0f; 
        // or at the top or not unlocked yet
        else if(w > GlobalController.unlockedWorld || w >= 7 )
            _instance.upArrowTargetAlpha = 0f;

        // Restarts the arrow fade so Update eases both arrows to the new targets.
        _instance.arrowAlphaTimer = ARROW_ALPHA_TIME;
	}

    public static void SetMovingToWorld(byte w){
        // Repeated worlds and worlds 8 and above are ignored, so cam2 and canvas 2 only move on a
        // change.
        if(_instance.movingToWorld != w && w < 8) {
            _instance.movingToWorld = w;
            _instance.cam2.transform.position = new Vector3(5f*w - 10f, 1f, 0f);
            LevelSelectSwiper.SetCanvas2(_instance.canvases[w]);
        }
    }

    // Hides level buttons when dragging, also fades in and out based on fadeTimer
	public static void StartDragging() {
        _instance.isDragging = true;

        _instance.buttonsFadingOut = true;
        // Cancels a pending delayed fade-in. A fade that is running is reversed instead: with 0.25
        // and 0.1 left it gets 0.15, so the alpha continues from the same value.
        if(_instance.waitForFadeTimer > 0f) {
            _instance.waitForFadeTimer = 0f;
        }
        else if(_instance.fadeTimer > 0f)
            _instance.fadeTimer = _instance.fadeTime - _instance.fadeTimer;
        else
            _instance.fadeTimer = _instance.fadeTime;

        // Every world's text is shown, and its buttons are hidden and deactivated at once.
        for(byte i = 0; i < _instance.canvases.Length; i++) {
            _instance.textGroups[i].alpha = 1f;
            _instance.buttonsGroups[i].alpha = 0f;
            _instance.buttonsGroups[i].gameObject.SetActive(false);
        }
        _instance.SetButtonsEnabled(_instance.currentWorld, false);
    }

    public static void StopDragging() {
        _instance.isDragging = false;
        _instance.buttonsFadingOut = false;
        
        // Reverses a running fade; otherwise Update waits waitForFadeTime before fading the
        // buttons in.
        if(_instance.fadeTimer > 0f)
            _instance.fadeTimer = _instance.fadeTime - _instance.fadeTimer;
        else
            _instance.waitForFadeTimer = _instance.waitForFadeTime;
        _instance.SetButtonsEnabled(_instance.currentWorld, true);
    }

    void SetButtonsEnabled(byte worldNum, bool enabled) {
        buttonsGroups[worldNum].interactable = enabled;
        buttonsGroups[worldNum].blocksRaycasts = enabled;

        // Only level-button children are visited. Their second and third grandchildren become
        // clickable only when enabled and their alpha is exactly 1.
        for(byte i = 0; i < buttonsGroups[worldNum].transform.childCount/2f - 1f; i++){
            if(enabled && buttonsGroups[worldNum].transform.GetChild(i).GetChild(1).GetComponent<CanvasGroup>().alpha == 1)
                buttonsGroups[worldNum].transform.GetChild(i).GetChild(1).GetComponent<Button>().interactable = true;
            else
                buttonsGroups[worldNum].transform.GetChild(i).GetChild(1).GetComponent<Button>().interactable = false;
            
            if(enabled && buttonsGroups[worldNum].transform.GetChild(i).GetChild(2).GetComponent<CanvasGroup>().alpha == 1)
                buttonsGroups[worldNum].transform.GetChild(i).GetChild(2).GetComponent<Button>().interactable = true;
            else
                buttonsGroups[worldNum].transform.GetChild(i).GetChild(2).GetComponent<Button>().interactable = false;
        }
    }


    public static bool GetIsDragging() {
        return _instance.isDragging;
    }

    public void LoadLevel(int levelNum) {
        screenCover.Reset();
        loadingLevelNum = levelNum;
        // The snapshot taken below is the volume each slot fades from while Update counts this
        // timer down.
        fadeSoundOutTimer = screenCover.fadeTime;
        audioSourceFadingFromVolumes[0] = audioSources[0].volume;
        audioSourceFadingFromVolumes[1] = audioSources[1].volume;
        audioSourceFadingFromVolumes[2] = audioSources[2].volume;
        audioSourceFadingFromVolumes[3] = audioSources[3].volume;
        audioSourceFadingFromVolumes[4] = audioSources[4].volume;
    }

}
