using UnityEngine;
using System.Collections;
using UnityEngine.Events;

/// <summary>
/// Counts taps down from totalHitPoints. The last tap fires the opened actions, then the late
/// actions after lateActionsDelay seconds.
/// </summary>
public class PinataManager : MonoBehaviour
{
	public UnityEvent onPinataHitActions;
	public UnityEvent openedPinataActions;
	public float lateActionsDelay;
	public UnityEvent latePinataActions;
	
	int currentHitPoints;
	public int totalHitPoints = 3;
	
	public void Hit()
	{
		// Decrements the public field itself, so the starting value is gone after opening. Further
		// taps keep firing the opened actions.
		totalHitPoints -= 1;
		
		if(totalHitPoints <= 0)
		{
			openedPinataActions.Invoke ();
			StartCoroutine (ExecuteLateActionsWithDelay (lateActionsDelay));
		}
		else
		{
			onPinataHitActions.Invoke ();
		}
	}
	
	IEnumerator ExecuteLateActionsWithDelay(float delay)
	{
		yield return new WaitForSeconds (delay);
		
		latePinataActions.Invoke ();
	}
}
