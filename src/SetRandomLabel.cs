/*
 * Cycles a Text through localized labels in shuffled order, switching every TimeBetweenLabels
 * seconds. Unless SetLabelManually is set, the list holds every label with LabelNamePrefix. It is
 * shuffled in Start and again whenever SetLabelNameList replaces it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SetRandomLabel : MonoBehaviour
{
	public float TimeBetweenLabels;

	[Tooltip("Build a list with every label having this prefix")]
	public string LabelNamePrefix;

	[Space(20f)]
	[Tooltip("Don't forget to check this box if you want to set the list yourself, without using Label Name Prefix")]
	public bool SetLabelManually;

	[Tooltip("Don't forget to check set Label Manually if you want to modify this list yourself")]
	public List<string> LabelNames;

	private float timeUntilNextLabel;

	private int currentIndex;

	private void Start()
	{
		this.currentIndex = -1;
		// Negative starting values make the first Update show index 0 at once.
		this.timeUntilNextLabel = -1f;
		if (!this.SetLabelManually && this.LabelNamePrefix != string.Empty)
		{
			this.LabelNames = Localization.Instance.GetAllLabelsWithPrefix(this.LabelNamePrefix);
		}
		this.shuffleList();
	}

	private void Update()
	{
		this.timeUntilNextLabel -= Time.deltaTime;
		if (this.timeUntilNextLabel < 0f)
		{
			this.ResetLabel();
		}
	}

	public void SetLabelNameList(List<string> newList)
	{
		this.LabelNames.Clear();
		this.LabelNames.AddRange(newList);
		this.shuffleList();
	}

	private void shuffleList()
	{
		// Draws random entries out of the list one at a time into a new list, then refills the
		// original list in the drawn order.
		List<string> list = new List<string>(this.LabelNames.Count);
		while (this.LabelNames.Count != 0)
		{
			int index = UnityEngine.Random.Range(0, this.LabelNames.Count);
			list.Add(this.LabelNames[index]);
			this.LabelNames.RemoveAt(index);
		}
		this.LabelNames.AddRange(list);
	}

	private void ResetLabel()
	{
		// Wraps after the last name, so with 3 names the order runs 0, 1, 2, 0.
		this.currentIndex = ++this.currentIndex % this.LabelNames.Count;
		string label = this.GetLabel();
		if (label.Length > 0)
		{
			base.GetComponent<Text>().text = label;
		}
		this.timeUntilNextLabel = this.TimeBetweenLabels;
	}

	protected virtual string GetLabel()
	{
		return Localization.Instance.GetLabel(this.LabelNames[this.currentIndex]);
	}
}
