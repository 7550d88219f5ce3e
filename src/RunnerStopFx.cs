/*
 * Ends an effect by destroying or hiding it, acting on the parent when destroyParent is set and
 * otherwise on this object.
 */
using System;
using UnityEngine;

public class RunnerStopFx : MonoBehaviour
{
	private Animator myAnimator;

	public bool destroyParent = true;

	private void Start()
	{
		this.myAnimator = base.GetComponent<Animator>();
	}

	private void Update()
	{
	}

	public void Destroy()
	{
		if (this.destroyParent)
		{
			UnityEngine.Object.Destroy(base.transform.parent.gameObject);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public void Hide()
	{
		if (this.destroyParent)
		{
			base.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			base.gameObject.SetActive(false);
			// Only this branch re-enables the Animator cached in Start.
			this.myAnimator.enabled = true;
		}
	}
}
