/*
 * Hands out feedback objects from pools set up in the scene: the children of each entry in pools
 * (kept under this object, which survives scene loads) are used in turn, and each one handed out
 * is switched off and on so its effect starts again.
 */
using UnityEngine;

public class PoolManager : MonoBehaviour
{
    private static PoolManager _instance;

    public GameObject[] pools = new GameObject[0];

    private int[] nextIndex;

    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);
        nextIndex = new int[pools.Length];
    }

    /// <summary>
    /// The next object of the pool, activated; null for an unknown index or an empty pool.
    /// </summary>
    public static GameObject GetPooledObject(byte poolIndex)
    {
        if (!_instance || poolIndex >= _instance.pools.Length || !_instance.pools[poolIndex] || _instance.pools[poolIndex].transform.childCount == 0)
        {
            return null;
        }

        Transform pool = _instance.pools[poolIndex].transform;
        GameObject pooledObject = pool.GetChild(_instance.nextIndex[poolIndex]++ % pool.childCount).gameObject;
        pooledObject.SetActive(false);
        pooledObject.SetActive(true);
        return pooledObject;
    }

    public static void EndLevel(bool destroyMyself)
    {
        if (destroyMyself && _instance)
        {
            Destroy(_instance.gameObject);
        }
    }
}
