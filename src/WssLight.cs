/*
 * Drives a Light's range, intensity and colour from its own fields, and can make the range
 * flicker. In a level that is not optimized, Start copies the Light's settings into the fields and
 * Update writes them back every frame. In an optimized level no Light is touched and only the
 * fields change. Flicker picks a new range below maxRange every FLICKER_FREQUENCY seconds.
 */
using UnityEngine;

public class WssLight : MonoBehaviour
{
    public bool levelIsOptimized;
    private const float FLICKER_FREQUENCY = 0.1f;
    public float range; // The base range of the light
    public float intensity;
    public Color color;
    private float maxRange;
    public bool isFlickering;

    public float rangeChange = 0.1f;
    private float flickerTimer = FLICKER_FREQUENCY;

    private Light light;
    /// <summary>
    /// Range captured in Awake from the inspector value; -1 marks it as not yet set.
    /// </summary>
    private float targetMaxRange = -1;

    void Awake()
    {
        targetMaxRange = range;
    }

    // Use this for initialization
    void Start()
    {
        if (!levelIsOptimized)
        {
            light = GetComponent<Light>();
            range = light.range;
            intensity = light.intensity;
            color = light.color;
        }
        maxRange = range;
        if (targetMaxRange == -1)
        {
            targetMaxRange = range;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (isFlickering)
        {
            if (flickerTimer <= 0)
            {
                float amount = Random.Range(0, rangeChange);
                if (targetMaxRange > 0)
                {
                    // Scales the dip by maxRange over targetMaxRange: with rangeChange 0.1,
                    // maxRange 4 and targetMaxRange 2, the dip can reach 0.2.
                    amount *= maxRange / targetMaxRange;
                }
                range = maxRange - amount;
                if (range < 0)
                {
                    range = 0;
                }
                // Adds instead of resetting, so leftover time carries into the next period.
                flickerTimer += FLICKER_FREQUENCY;
            }
            flickerTimer -= Time.deltaTime;
        }

        if (!levelIsOptimized)
        {
            light.range = range;
            light.intensity = intensity;
            light.color = color;
        }
    }

    /// <summary>
    /// Sets both the current range and the ceiling that flicker dips below.
    /// </summary>
    public void SetRange(float r)
    {
        range = r;
        maxRange = r;
    }

    public float GetMaxRange()
    {
        return maxRange;
    }

    public void ToggleFlickering()
    {
        isFlickering = !isFlickering;
    }
}
