/*
 * Activates the listed screen whose name matches, ignoring case, and then shows a random localized
 * tip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WaitScreen : MonoBehaviour
{
	public List<GameObject> Screens;

	public string BaseLabel;

	public int MaxTips;

	public Text Hint;

	public void ShowScreen(string name)
	{
		GameObject gameObject = this.Screens.Find((GameObject x) => x.name.ToLower() == name.ToLower());
		if (gameObject != null)
		{
			gameObject.SetActive(true);
			this.ShowHint();
		}
	}

	private void ShowHint()
	{
		// Unity's integer Range excludes the maximum, so with MaxTips 5 the tip key ends in 1 to
		// 4.
		int num = UnityEngine.Random.Range(1, this.MaxTips);
		this.Hint.text = Localization.Instance.GetLabel(string.Format("{0}_{1}", this.BaseLabel, num));
		this.Hint.transform.parent.parent.gameObject.SetActive(true);
	}
}
