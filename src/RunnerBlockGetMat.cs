using UnityEngine;

/// <summary>
/// Swaps a block's material by its parent's x scale just before rendering; ground materials are
/// kept.
/// </summary>
public class RunnerBlockGetMat : MonoBehaviour
{
	RunnerMatForBlock RMFB;
	public void OnWillRenderObject(){
		// Reads Renderer.material, which creates a per-object material copy.
		if(RMFB!=null && !GetComponent<Renderer>().material.name.Contains("ground")){
			GetComponent<Renderer>().material = RMFB.GetMyMat(transform.parent.localScale.x);
		}
	}

	void OnEnable(){
		GameObject obj = GameObject.Find("Runner");
		if(obj!=null){
			RMFB = obj.GetComponent<RunnerMatForBlock>();
		}
	}
}
