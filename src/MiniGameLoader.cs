/*
 * Switches to a mini game by enabling every ObjectToShow entry and disabling every ObjectToHide
 * entry, then plays the AudioName clip through aM.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MiniGameLoader : MonoBehaviour 
{
	public List<GameObject> ObjectToHide = new List<GameObject>();
	public List<GameObject> ObjectToShow = new List<GameObject>();
	public AudioManager aM;
	public string AudioName;

    public virtual void Load(int idx)
    {
		foreach (GameObject go in ObjectToShow)
			go.SetActive(true);
		foreach (GameObject go in ObjectToHide)
			go.SetActive(false);

		aM.Play(AudioName);
	}
}
