using UnityEngine;

public class alignQuadToCamera : MonoBehaviour
{
	public Camera cam;
	private float camOrthographicSize;
	private static float MAX_ASPECT_RATIO = 0.75f;

	// Use this for initialization
	void Start ()
	{
		camOrthographicSize = cam.orthographicSize;
	}
	
	// Update is called once per frame
	void Update ()
	{
		DoUpdate();
	}

	public void DoUpdate()
	{
		this.transform.localScale = new Vector3(camOrthographicSize * 2 * MAX_ASPECT_RATIO,
												camOrthographicSize * 2 / Mathf.Cos(this.transform.rotation.eulerAngles.x * Mathf.PI / 180), // Using this.transform.rotation because transform.rotation doesn't work when loading another scene.
												1);
	}
}
