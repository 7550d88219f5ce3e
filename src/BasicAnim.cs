/*
 * Base for the smooth animations. It only keeps the play flag, which each Play overload sets and
 * Stop clears, and enabling or disabling the component always stops it.
 */
using UnityEngine;

public class BasicAnim : MonoBehaviour
{
	protected bool play = false;
	
	public virtual void Play()
	{
		play = true;
	}
	
	public virtual void Play(Vector3 move, float t)
	{
		play = true;
	}
	
	public virtual void Play(float s, float time)
	{
		play = true;
	}
	
	public virtual void Stop()
	{
		play = false;
	}
	
	public bool IsPlaying()
	{
		return play;
	}

	#region MonoBehaviours
	void OnEnable()
	{
		Stop();
	}
	
	
	void OnDisable()
	{
		Stop();
	}
	#endregion
}
