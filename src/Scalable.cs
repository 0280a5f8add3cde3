/*
 * Contract for objects that can be scaled by an amount, with the object that caused it passed
 * along.
 */
using UnityEngine;

public interface Scalable {

    void Scale(float amount, GameObject triggeredBy);
}
