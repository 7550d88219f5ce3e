/*
 * Moves one mini-game enemy toward targetPos in a coroutine, advancing speed × fixedUpdateRate
 * every fixedUpdateRate seconds. The loop ends once the unit attacks or dies. Either way it
 * reports to microGame and destroys itself after 0.4 s, so the hit or attack animation can play.
 */
using UnityEngine;
using System.Collections;

public class CityBuilderMicroUnit : MonoBehaviour {
	
	public float speed,
	distanceKill;

	public Vector3 targetPos;

	public float fixedUpdateRate = 0.02f;
	
	public Animator myAnimator;
	
	public GameObject myBtn;
	
	bool attack;
	bool dead;
	
	public CityBuilderMicroGame microGame;
	
	void Start () 
	{
		StartCoroutine( UpdateRoutine() );
	}
	
	/// <summary>
	/// The dead flag keeps a second tap from being counted twice.
	/// </summary>
	public void DestroyUnit()
	{
		CityBuilderManager.AudioInput.Play ("kill_insect");
		if (dead) 
			return;
		if(myBtn != null) Destroy (myBtn);
		myAnimator.Play("hit");
		Invoke ("destroyMe", 0.4f);
		microGame.DestroyUnit (gameObject);
		dead = true;
	}
	
	IEnumerator UpdateRoutine()
	{
		while (!attack && !dead) 
		{
			float step = speed * fixedUpdateRate;
			transform.localPosition = Vector3.MoveTowards (transform.localPosition, targetPos, step);
			if (Vector3.Distance (transform.localPosition, targetPos) <= distanceKill && !attack && !dead) {
				microGame.TakeDamage ();
				microGame.DestroyUnit (gameObject);
				myAnimator.Play ("attack");
				attack = true;
				dead = true;
				Invoke ("destroyMe", 0.4f);
			}
			yield return new WaitForSeconds (fixedUpdateRate);
		}
	}
	
	void destroyMe()
	{
		Destroy (gameObject);
	}
}
