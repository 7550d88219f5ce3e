/*
 * Sets this object's Text, or its TextMesh when Is3DText is set, from the localized label keyed by
 * LabelName. If Localization is not ready on enable or on ForceRefresh, a pending flag is set.
 * Update clears that flag and fills the text once localization is ready.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class SetLabel : MonoBehaviour
{
	public string LabelName;

	public bool Is3DText;

	public bool hasSuffix;

	public string suffix;

	private bool waitUpdate;

	public void SetLabelName(string s)
	{
		this.LabelName = s;
	}

	public void SetLabelNameWithSuffix(string s1, string s2)
	{
		this.LabelName = s1;
		this.suffix = s2;
		this.hasSuffix = true;
	}

	public void ForceRefresh()
	{
		if (Localization.Instance != null && Localization.Instance.IsReady)
		{
			this.SetText();
		}
		else
		{
			this.waitUpdate = true;
		}
	}

	protected virtual void SetText()
	{
		string label = this.GetLabel();
		// An empty lookup leaves the current text untouched.
		if (label.Length > 0)
		{
			if (this.Is3DText)
			{
				base.GetComponent<TextMesh>().text = label;
			}
			else
			{
				// The suffix is appended only on this UI Text path, never on TextMesh.
				base.GetComponent<Text>().text = ((!this.hasSuffix) ? label : (label + this.suffix));
			}
		}
	}

	protected virtual void Update()
	{
		if (this.waitUpdate && Localization.Instance.IsReady)
		{
			this.waitUpdate = false;
			this.SetText();
		}
	}

	protected virtual void OnEnable()
	{
		if (Localization.Instance != null && Localization.Instance.IsReady)
		{
			this.SetText();
		}
		else
		{
			this.waitUpdate = true;
		}
	}

	protected virtual string GetLabel()
	{
		return Localization.Instance.GetLabel(this.LabelName);
	}
}
