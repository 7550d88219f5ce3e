/*
 * Before each render, swaps the block's shared material for the one RunnerMatForBlock returns for
 * the parent's x scale, skipping materials whose name contains "ground"; the lookup object named
 * "Runner" is found in OnEnable.
 */
using UnityEngine;

public class RunnerBlockGetMat : MonoBehaviour
{
	RunnerMatForBlock RMFB;
	Renderer rend;
	public void OnWillRenderObject(){
		// Reads Renderer.sharedMaterial, so no per-object material copy is created.
		if(RMFB!=null && rend!=null && !rend.sharedMaterial.name.Contains("ground")){
			Material m = RMFB.GetMyMat(transform.parent.localScale.x);
			// Assigns only on a change, so an unchanged material is left alone.
			if(rend.sharedMaterial != m){
				rend.sharedMaterial = m;
			}
		}
	}

	void OnEnable(){
		rend = GetComponent<Renderer>();
		GameObject obj = GameObject.Find("Runner");
		if(obj!=null){
			RMFB = obj.GetComponent<RunnerMatForBlock>();
		}
	}
}
