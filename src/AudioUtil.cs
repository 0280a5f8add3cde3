/*
 * Holds Unity audio spatialization settings in one serializable struct, with default distances for
 * callers that give only a blend.
 */
using System;
using UnityEngine;

public class AudioUtil
{
    /// <summary>
    /// Blend, distance range and rolloff; unset arguments fall back to DEFAULT_MIN_DISTANCE,
    /// DEFAULT_MAX_DISTANCE and logarithmic rolloff.
    /// </summary>
    [Serializable]
    public struct SpatialProfile
    {
        public float spatialBlend;
        public float minDistance;
        public float maxDistance;
        public AudioRolloffMode rolloff;

        public SpatialProfile( float blend, float min = DEFAULT_MIN_DISTANCE, float max = DEFAULT_MAX_DISTANCE, AudioRolloffMode ro = AudioRolloffMode.Logarithmic )
        {
            spatialBlend = blend;
            minDistance = min;
            maxDistance = max;
            rolloff = ro;
        }
    }

    public const float DEFAULT_MIN_DISTANCE = 1, DEFAULT_MAX_DISTANCE = 500;
}
