/*
 * Spawns a copy of the FX prefab at this object's position with no rotation.
 */
using System;
using UnityEngine;

public class RunnerInstanciateFx : MonoBehaviour
{
	public GameObject FX;

	private void Start()
	{
	}

	public void CreateFX()
	{
		UnityEngine.Object.Instantiate(this.FX, base.transform.position, Quaternion.identity);
	}

	private void Update()
	{
	}
}
