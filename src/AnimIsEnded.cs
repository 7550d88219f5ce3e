using UnityEngine;

/// <summary>
/// Tells whether the animation on this object has played to its end. End is called by the
/// animation's event; enabling the object again starts a new wait.
/// </summary>
public class AnimIsEnded : MonoBehaviour
{
	public bool IsEnded { get; private set; }

	void OnEnable()
	{
		IsEnded = false;
	}

	protected virtual void End()
	{
		IsEnded = true;
	}
}
