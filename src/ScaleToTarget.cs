/*
 * Moves one axis of the local scale linearly to targetValue over scaleTime each time it is
 * triggered or untriggered, starting from the value at that moment.
 */
using UnityEngine;

public class ScaleToTarget : MonoBehaviour, Triggerable
{
	public AxisUtil.Axis axis;
	public float targetValue;
	// Duration for the scaling - This value also affects the speed
	public float scaleTime = 0.25f;
	private float scaleTimer;
	private float previousValue;

	// Use this for initialization
	void Start ()
	{
		previousValue = AxisUtil.GetAxisValue(axis, this.transform.localScale);
	}

	// Update is called once per frame
	void Update ()
	{
		if (scaleTimer > 0) {
			scaleTimer -= Time.deltaTime;

			if (scaleTimer > 0) {
				// Each frame removes deltaTime/scaleTime of the total change, e.g. going from 1 to
				// 3 over 0.25 s, a 0.05 s frame adds 0.4.
				float nextValue = AxisUtil.GetAxisValue(axis, this.transform.localScale) - (previousValue - targetValue) * Time.deltaTime / scaleTime;
				this.transform.localScale = AxisUtil.SetAxisValue(axis, this.transform.localScale, nextValue);
			} else {
				this.transform.localScale = AxisUtil.SetAxisValue(axis, this.transform.localScale, targetValue);
			}
		}
	}

	void Triggerable.Trigger(GameObject triggeredBy)
	{
		previousValue = AxisUtil.GetAxisValue(axis, this.transform.localScale);
		scaleTimer = scaleTime;
	}

	void Triggerable.Untrigger(GameObject triggeredBy)
	{
		previousValue = AxisUtil.GetAxisValue(axis, this.transform.localScale);
		scaleTimer = scaleTime;
	}
}
