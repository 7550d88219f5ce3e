/*
 * Each frame, moves the object toward a target by a Time.deltaTime fraction of the remaining
 * distance, and stops once it is within deltaMove.
 */
using UnityEngine;

public class LerpMovement : MonoBehaviour
{
	private bool		move;
	private Vector3		destination;
	/// <summary>
	/// Stop distance in world units; the object halts at this distance rather than exactly on the
	/// target.
	/// </summary>
	public	float		deltaMove = 1f;

	public void		MoveTo(Vector3 dest)
	{
		this.destination = dest;
		this.move = true;
	}

	void	Update()
	{
		if (move)
		{
			if (Vector3.Distance(this.transform.position, this.destination) > deltaMove)
			{
				// Moving a fraction of the remaining gap makes the motion slow down as the object
				// nears the target.
				this.transform.position = Vector3.Lerp(this.transform.position, this.destination, Time.deltaTime);
			}
			else
			{
				this.move = false;
			}
		}
	}
}
