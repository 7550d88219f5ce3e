/*
 * Shows and hides tutorial steps by index, turning the handler off while a step marked
 * blockHandler is shown and back on when that step stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialManager : MonoBehaviour
{
	public List<Tutorial> currentTutorial;

	//manage who's not touchable
	public Handler handler;

	public virtual void LaunchStep(int idx)
	{
		currentTutorial[idx].gameObject.SetActive(true);
		currentTutorial[idx].LaunchAnim();

		if (currentTutorial[idx].blockHandler)
		{
			handler.HandlerActivate = false;
		}
	}

	public virtual void StopStep(int idx)
	{
		// Negative indexes are ignored.
		if (idx < 0)
		{
			return;
		}

		currentTutorial[idx].gameObject.SetActive(false);
		currentTutorial[idx].StopAnim();

		if (currentTutorial[idx].blockHandler)
		{
			handler.HandlerActivate = true;
		}
	}
}
