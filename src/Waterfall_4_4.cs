/*
 * Animates a waterfall by blending two blend shapes on every child skinned mesh, inactive ones
 * included. Trigger flips the direction and restarts a full transition, and the forward direction
 * first waits out delayTime. Untrigger also flips the direction but runs only a third of the
 * transition. During a transition shape 0 moves between 100 and 0, while shape 1 rises to 100 at
 * the midpoint and falls back.
 */
using UnityEngine;

public class Waterfall_4_4 : MonoBehaviour, Triggerable {
    public float transitionTime = 1;
    public float delayTime = 1.25f;


    SkinnedMeshRenderer[] meshRenderers;

    private float delayTimer = 0;
    private float transitionTimer = 0;
    /// <summary>
    /// True blends shape 0 out; false blends it back in.
    /// </summary>
    private bool movingForward = false;

	// Use this for initialization
	void Awake() {
        meshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
        
    }
	
	// Update is called once per frame
	void Update () {
        if (delayTimer > 0)
        {
            delayTimer -= Time.deltaTime;
        }

        // The delay holds back only the forward direction; the reverse blend starts straight away.
        if (!movingForward || delayTimer <= 0)
        {
            if (transitionTimer > 0)
            {
                transitionTimer -= Time.deltaTime;

                float shapeWeight1;
                float shapeWeight2;

                if (movingForward)
                {
                    // Lerp clamps its fraction, so shape 0 drops from 100 to 0 over the first half
                    // and then stays at 0.
                    shapeWeight1 = Mathf.Lerp(0, 100, (transitionTimer - (transitionTime / 2)) / (transitionTime / 2));

                    if (transitionTimer > transitionTime / 2)
                    {
                        shapeWeight2 = 100 - shapeWeight1;
                    }
                    else
                    {
                        shapeWeight2 = Mathf.Lerp(0, 100, transitionTimer / (transitionTime / 2));
                    }
                }
                else
                {
                    shapeWeight1 = Mathf.Lerp(100, 0, transitionTimer / (transitionTime / 2));

                    if (transitionTimer < transitionTime / 2)
                    {
                        shapeWeight2 = 100 - shapeWeight1;
                    }
                    else
                    {
                        shapeWeight2 = Mathf.Lerp(100, 0, (transitionTimer - (transitionTime / 2)) / (transitionTime / 2));
                    }
                }

                // On the last frame the weights snap to the end pose: shape 0 at 0 going forward
                // or 100 going back, and shape 1 at 0.
                if (transitionTimer <= 0)
                {
                    shapeWeight1 = (movingForward ? 0 : 100);
                    shapeWeight2 = 0;
                }

                for(byte i = 0; i < meshRenderers.Length; i++)
                {
                    meshRenderers[i].SetBlendShapeWeight(0, shapeWeight1);
                    meshRenderers[i].SetBlendShapeWeight(1, shapeWeight2);
                }
            }
        }
	}

    void Triggerable.Trigger(GameObject triggeredBy)
    {
        delayTimer = delayTime;
        transitionTimer = transitionTime;
        movingForward = !movingForward;
    }

    void Triggerable.Untrigger(GameObject triggeredBy)
    {
        if (delayTimer <= 0 && transitionTimer <= 0)
        {
            delayTimer = 0;
            // The weights are still computed against the full transitionTime, so with a value of 1
            // the backward curve starts at its last third: shape 0 near 33 and shape 1 near 67.
            transitionTimer = transitionTime / 3;

        }
        else
        {
            // During a transition the timer becomes a third of the time already spent; with
            // transitionTime 1 and 0.4 left, it becomes 0.2.
            transitionTimer = (transitionTime - transitionTimer) / 3;
        }

        movingForward = !movingForward;
    }
}
