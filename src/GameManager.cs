/*
 * Networked base for game managers. OnEnable sets up the camera and builds the particle manager
 * only once, and the other hooks are empty overridable stubs.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
public class GameManager : NetworkBehaviour
{
	public ParticleManager pM;
	public WaitScreen wS;

	protected virtual void OnEnable()
	{
		InitCamera();
		if (pM != null && !pM.Initialised)
			pM.Create();
	}

	protected virtual void LateUpdate()
	{
	}
	protected virtual void InitCamera()
	{
	}
	public virtual void ShowResult(bool result)
	{
	}
}
