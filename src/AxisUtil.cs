/*
 * Reads or writes one component of a Vector3 chosen by an Axis value.
 */
using UnityEngine;

public class AxisUtil
{
    public enum Axis
    {
        X = 0,
        Y,
        Z
    }

    public static float GetAxisValue( Axis a, Vector3 v )
    {
        switch ( a )
        {
            case Axis.X: return v.x;
            case Axis.Y: return v.y;
            case Axis.Z: return v.z;

            // An Axis value outside X, Y and Z reads as 0.
            default: return 0;
        }
    }
    
    /// <summary>
    /// Vector3 is a struct, so the caller gets a modified copy and must use the return value; an
    /// unknown axis returns v unchanged.
    /// </summary>
    public static Vector3 SetAxisValue( Axis a, Vector3 v, float f )
    {
        switch ( a )
        {
            case Axis.X:
                v.x = f;
                break;
            case Axis.Y:
                v.y = f;
                break;
            case Axis.Z:
                v.z = f;
                break;
             default:
                break;
        }
        return v;
    }
}
