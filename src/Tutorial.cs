/*
 * Runs a tutorial step. OnEnable shows the localized label on Cartridge and turns on its parent.
 * LaunchAnim places and shows the world objects and hides ElementToDisable, and StopAnim reverses
 * both.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
	[System.Serializable]
	public class WorldObject
	{
		public GameObject img;
		public Vector3 position;
		public Vector3 rotation;
		public float smoothTimeAnim;
		public Vector3 movementAnim;
	}

	public GameObject Cartridge;
	public GameObject ParentAnim;
	public string currentLabel;
	public GameObject[] ElementToDisable;
	public bool blockHandler;
	public float delay;
	public List<WorldObject> wObject = new List<WorldObject> ();

	public void LaunchAnim ()
	{
		foreach (WorldObject obj in wObject) {
						obj.img.transform.localPosition = obj.position;
						obj.img.transform.localEulerAngles = obj.rotation;
						obj.img.gameObject.SetActive (true);
						BasicAnim bA = obj.img.GetComponent<BasicAnim> ();
						// An animation already playing is left alone. A positive smoothTimeAnim
						// picks the movement overload.
						if (bA != null && !bA.IsPlaying ()) {
								if (obj.smoothTimeAnim > 0) {
										bA.Play (obj.movementAnim, obj.smoothTimeAnim);
								} else {
										bA.Play ();
								}

						}
		}
						foreach (GameObject go in ElementToDisable) {
								go.SetActive (false);
						}
		}

	public void StopAnim ()
	{
		HideWorldObject ();
		// Re-enables every listed element, whatever its state was before LaunchAnim.
		foreach (GameObject go in ElementToDisable) {
			go.SetActive (true);
		}
	}

	public void ShowWorldObject ()
	{
		foreach (WorldObject obj in wObject) {
						// Null entries are skipped here but not in LaunchAnim.
						if (obj != null)
								obj.img.gameObject.SetActive (true);
		}
	}

	public void HideWorldObject ()
	{
		foreach (WorldObject obj in wObject) {
						if (obj != null)
								obj.img.gameObject.SetActive (false);
		}
	}

	public bool GetActiveSelfCartridge ()
	{
		// Visibility refers to Cartridge's parent, the object OnEnable activates.
		return Cartridge.transform.parent.gameObject.activeSelf;
	}

	public void HideCartridge ()
	{
		Cartridge.transform.parent.gameObject.SetActive (false);
	}

	public void ChangeLabel (string newLabel)
	{
		currentLabel = newLabel;
		Cartridge.GetComponent<Text> ().text = Localization.Instance.GetLabel (currentLabel);
	}

	protected virtual void OnEnable ()
	{
		if (Cartridge != null) {
			Cartridge.transform.parent.gameObject.SetActive (true);
			Cartridge.GetComponent<Text> ().text = Localization.Instance.GetLabel (currentLabel);
		}


	}
}
