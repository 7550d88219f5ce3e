/*
 * Runs in edit mode as well as play mode; each frame while Import is set, Update calls ImportLD,
 * whose body is empty.
 */
using UnityEngine;
[ExecuteInEditMode]
public class ReImportLD : MonoBehaviour {
	
	public GameObject TrackParent;
	public GameObject[] sections;
	public GameObject screenEnd;
	public bool Import;
	private XMLStructure.Runner xmlRunner;

	GameObject borderPrefab;
	GameObject piquePrefab;
	GameObject heartPrefab;
	GameObject moveCoinPrefab;
	GameObject wayPoint;
	GameObject coinPrefab;
	GameObject enemyPrefab;
	GameObject groundPrefab;
	GameObject pillarPrefab;
	GameObject superCoinPrefab;
	GameObject enemy_MovePrefab;
	GameObject button_coinsPrefab;
	GameObject bMEPrefab;
	GameObject sEPrefab;

	// Update is called once per frame
	void Update () {
		// Checked every frame, in the editor too, so ImportLD keeps running until Import is
		// cleared.
		if(Import)
			ImportLD();
	}
	
	void ImportLD ()
	{
	}
	
}
