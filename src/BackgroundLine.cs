/*
 * Shifts this object along local z by as much as the target has moved since Start.
 */
using UnityEngine;

public class BackgroundLine : MonoBehaviour {
    public Transform movevementTarget;
    float targetStartPosition;
    float startPosition;
	void Start () {
        startPosition = transform.localPosition.z;
        targetStartPosition = movevementTarget.localPosition.z;
	}
	
	void Update () {
        Vector3 newPos = transform.localPosition;
        // Example: this started at z 5 and the target at 2; the target is now at 10, so z becomes
        // 5 + 10 - 2 = 13.
        newPos.z = startPosition + movevementTarget.localPosition.z - targetStartPosition;
        transform.localPosition = newPos;
    }
}
