/*
 * Pairs Trigger with Untrigger, each passing the object responsible, so an implementer can reverse
 * what a trigger started.
 */
using UnityEngine;

/// <summary>
/// This describes an object that can be triggered by another to take action in some way
/// </summary>
public interface Triggerable
{

    void Trigger(GameObject triggeredBy);

    void Untrigger(GameObject triggeredBy);

}
