/*
 * Raises a CollectingItemEvent with 2 and this object when a GameObject named "Sphere" enters its
 * trigger.
 */
using TapBattle;
using UnityEngine;

public class CompletionPoint : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name.Equals("Sphere"))
        {
            EventManager.TriggerEvent(new CollectingItemEvent(2, gameObject));
        }
    }
}
