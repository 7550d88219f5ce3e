/*
 * Merges a group of child coins into one larger coin and splits it back. Start records each direct
 * child and its world position in the parallel coins and poscoin collections and picks a scale.
 * CreateSuper pulls the children to the center, hides them and grows the superCoin visual.
 * deleteSuper hides that visual and returns each child to its recorded position. Both coroutines
 * run for timer seconds and rely on coins and poscoin sharing indices, so DestroySuperCoin needs
 * Start to have filled poscoin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SuperCoin : MonoBehaviour
{
	/// <summary>
	/// Entries set in the Inspector only decide whether Start rescales the object; Start then
	/// replaces them with the direct children.
	/// </summary>
	public List<Transform> coins;
    private Vector3[] poscoin;
    public int valueSuperCoin;
	public GameObject superCoin;
	public GameObject FXFusion;
	public bool Piece3d;
	/// <summary>
	/// Duration in seconds of both the merge and the split phases.
	/// </summary>
	private float timer = 0.5f;
	private float targetSize;


	void Start()
	{
		if (superCoin == null)
		{
			// Fallback to the first child of the direct child named GameObject; later name checks
			// leave that holder child visible and its collider untouched.
			superCoin = transform.FindChild ("GameObject").GetChild (0).gameObject;
		}
        poscoin = new Vector3[transform.childCount];
		superCoin.transform.localScale = new Vector3 (1f, 1f, 1f);

        // Scale tiers by value: 0 to 4 keep 1, 5 to 7 give 1.3, 8 to 10 give 1.6, and above 10
        // give 2; a value still 0 here falls in the first tier.
        if (coins.Count == 0)
        {
            if (valueSuperCoin <= 4)
            {
                transform.localScale = new Vector3(1f, 1f, 1f);
            }
            if (valueSuperCoin > 4 && valueSuperCoin <= 7)
            {
                transform.localScale = new Vector3(1.3f, 1.3f, 1f);
            }
            if (valueSuperCoin > 7 && valueSuperCoin <= 10)
            {
                transform.localScale = new Vector3(1.6f, 1.6f, 1f);
            }
            if (valueSuperCoin > 10)
            {
                transform.localScale = new Vector3(2f, 2f, 1f);
            }
        }
        coins.Clear ();
         
		for (int idxChild = 0; idxChild < transform.childCount; ++idxChild)
		{
			coins.Add (transform.GetChild(idxChild)); 
            poscoin[idxChild] = transform.GetChild(idxChild).position;
		}

		// A zero value is derived as one less than the child count, so 6 children give 5.
		if (valueSuperCoin == 0)
		{	
			valueSuperCoin 				= transform.childCount - 1;
		}

	}
	
	public void deleteSuper ()
	{
		StartCoroutine ("DestroySuperCoin");
	}

	public void CreateSuper ()
	{
		StartCoroutine ("CreateSuperCoin");
	}

	void Update ()
	{
	}

	IEnumerator CreateSuperCoin ()
	{
		targetSize 					= 0;
		float time 					= 0;
		GameObject newFXFusion 		= Instantiate(FXFusion,transform.position + new Vector3(0,0,-1),Quaternion.identity) as GameObject;

		while (time <= timer)
		{
			for (int idxCoin = 0; idxCoin < coins.Count; ++idxCoin)
			{
				if (coins [idxCoin] != null)
				{
					Transform childCoin							= coins [idxCoin].transform;
					// Each coin slides toward the center at 10 units per second, and non-holder
					// coins have their SphereCollider switched off while merging.
					childCoin.position 							= Vector3.MoveTowards (childCoin.position, transform.position, Time.deltaTime * 10);
                    if (coins[idxCoin].name != "GameObject")
                    {
                        coins[idxCoin].GetComponent<SphereCollider>().enabled = false;
                    }
				}
				else
				{
					// A destroyed coin compares equal to null; removing it and shifting poscoin
					// left keeps both collections index-aligned, and stepping idxCoin back
					// re-checks the element that moved into this slot.
					coins.RemoveAt (idxCoin);
					for (int idxPos = idxCoin; idxPos < poscoin.Length - 1; ++idxPos)
					{
						poscoin[idxPos] = poscoin[idxPos + 1];
					}
					--idxCoin;
				}
			}
			time += Time.deltaTime;
			yield return null;
		}

		for (int idxCoin = 0; idxCoin < coins.Count; ++idxCoin)
		{
            if (coins[idxCoin].name != "GameObject")
            {
                coins[idxCoin].gameObject.SetActive(false);
            }
		}

		if (superCoin != null && !Piece3d)
		{
			superCoin.GetComponent<Renderer> ().enabled = true;
		}

		GetComponent<BoxCollider> ().enabled = true;

        // Size tiers use coins.Count, which includes the holder child and excludes removed coins,
        // so 6 entries give 2.3.
        if (coins.Count <= 4)
        {
            targetSize = 1f;
        }
        if (coins.Count > 4 && coins.Count <= 7)
        {
            targetSize = 2.3f;
        }
        if (coins.Count > 7 && coins.Count <= 10)
        {
            targetSize = 2.6f;
        }
        if (coins.Count > 10)
        {
            targetSize = 3f;
        }
        superCoin.transform.localScale = Vector3.zero;
		// Growth adds 10 per second on every axis and stops only once x exceeds targetSize, so the
		// final scale ends slightly above it.
		while (superCoin.transform.localScale.x <= targetSize)
		{
                superCoin.transform.localScale += Vector3.one * Time.deltaTime * 10f;
            yield return null;
        }

        yield return null; 
	}

	IEnumerator DestroySuperCoin ()
	{
		float time = 0; 

		if (superCoin != null && !Piece3d)
		{
			superCoin.GetComponent<Renderer> ().enabled = false;
		}

		GetComponent<BoxCollider> ().enabled = false;

		// Every child, the holder included, is reactivated before the positions are restored.
		for (int idxCoin = 0; idxCoin < coins.Count; ++idxCoin)
		{
			coins [idxCoin].gameObject.SetActive (true);
		}
        while (time <= timer)
        {
            for (int idxCoin = 0; idxCoin < coins.Count; ++idxCoin)
            {
                // Positions are reapplied every frame for timer seconds, so each coin snaps back
                // to the world position Start recorded.
                coins[idxCoin].transform.position = poscoin[idxCoin];
            }
            time += Time.deltaTime;
            yield return null;
        }
        yield return null;
	}
}
