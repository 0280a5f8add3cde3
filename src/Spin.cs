/*
 * Rotates this object about one local axis at spinSpeed degrees per second; any axis other than X
 * or Y spins about Z.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
    public float spinSpeed = 0;
    public AxisUtil.Axis direction;

    // Update is called once per frame
    void Update()
    {
        if(direction == AxisUtil.Axis.X)
        {
            transform.Rotate(spinSpeed * Time.deltaTime, 0, 0);
        }
        else if(direction == AxisUtil.Axis.Y)
        {
            transform.Rotate(0, spinSpeed * Time.deltaTime, 0);
        }
        else
        {
            transform.Rotate(0, 0, spinSpeed * Time.deltaTime);
        }
    }
}
