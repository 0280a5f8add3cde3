/*
 * Keeps the most recently started instance in a private static field.
 */
using UnityEngine;

public class AssetManager : MonoBehaviour
{
	private static AssetManager _instance;

	void Start ()
	{
		_instance = this;
	}

	void Update () {
		
	}
}
