/*
 * A tutorial that compares an object's x with a show position, and with that position plus a hide
 * offset.
 */
using UnityEngine;

public class RunnerTutorial : Tutorial {

	public Vector3 PositionToShow;
	public Vector3 OffsetBeforeHide;
	public int index;

	public bool ObjectIsAfter(Vector3 objPos)
	{
		return objPos.x >= PositionToShow.x;
	}

	public bool CheckEnableStatus(Vector3 objPos)
	{
		return objPos.x <= PositionToShow.x + OffsetBeforeHide.x;
	}
}
