/*
 * Empty trigger hook, requiring a Collider, for subclasses to override.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DetectEnd : MonoBehaviour {

	protected virtual void OnTriggerEnter(Collider other) {
	}
}
