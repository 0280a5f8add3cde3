/*
 * Looks up, by the terrain name a node carries, the walking cost, the Animator bool the walkers
 * set on it and the footstep sounds played there. Unlisted terrains cost 1 and have no parameter.
 * The single instance survives scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainManager : MonoBehaviour
{
    [System.Serializable]
    public class TerrainType
    {
        public string name;
        public float cost = 1f;                         //Divides walking speed and weighs paths
        public string animatorParameter = string.Empty;
        public string[] footstepSounds = new string[0]; //One is picked at random for each step
    }

    private static TerrainManager _instance;

    public TerrainType[] terrains = new TerrainType[0];

    private Dictionary<string, TerrainType> terrainDict;

    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);

        terrainDict = new Dictionary<string, TerrainType>(terrains.Length);
        for (int i = 0; i < terrains.Length; i++)
        {
            terrainDict[terrains[i].name] = terrains[i];
        }
    }

    private static TerrainType GetTerrain(string terrain)
    {
        TerrainType terrainType = null;
        if (_instance && terrain != null)
        {
            _instance.terrainDict.TryGetValue(terrain, out terrainType);
        }
        return terrainType;
    }

    public static float GetTerrainCost(string terrain)
    {
        TerrainType terrainType = GetTerrain(terrain);
        return terrainType != null && terrainType.cost > 0 ? terrainType.cost : 1f;
    }

    /// <summary>
    /// Empty for a terrain without a parameter.
    /// </summary>
    public static string GetAnimatorParameter(string terrain)
    {
        TerrainType terrainType = GetTerrain(terrain);
        return terrainType != null ? terrainType.animatorParameter : string.Empty;
    }

    public static void DoFootstep(string terrain, Vector3 position, Quaternion rotation, Transform parent, float spatialBlend, float volume, float minDistance, float maxDistance, AudioRolloffMode rolloff)
    {
        TerrainType terrainType = GetTerrain(terrain);
        if (terrainType != null && terrainType.footstepSounds.Length > 0)
        {
            SoundManager.PlaySoundAt(terrainType.footstepSounds[Random.Range(0, terrainType.footstepSounds.Length)], position, spatialBlend, volume, 1f, 0f, minDistance, maxDistance, rolloff);
        }
    }

    public static void EndLevel(bool destroyMyself)
    {
        if (destroyMyself && _instance)
        {
            Destroy(_instance.gameObject);
        }
    }
}
