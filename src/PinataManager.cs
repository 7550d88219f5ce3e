/*
 * Counts pinata taps and fires UnityEvents: hit actions until it opens, opened actions on the
 * final tap, then late actions after lateActionsDelay seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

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
		// Counts taps in currentHitPoints, so totalHitPoints keeps its starting value. Taps after
		// opening do nothing.
		if(currentHitPoints >= System.Math.Max (totalHitPoints, 1))
			return;
		currentHitPoints += 1;
		
		// With totalHitPoints 3, taps one and two fire the hit actions and tap three opens it; a
		// value of 0 or less opens it on the first tap.
		if(currentHitPoints >= totalHitPoints)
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
