/*
 * Only stores itself as the static instance on Start; Update does nothing.
 */
using UnityEngine;

public class MaterialManager : MonoBehaviour
{
    private static MaterialManager _instance;

    void Start()
    {
        _instance = this;
    }

    void Update()
    {
    }

}
