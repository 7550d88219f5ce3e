/*
 * Copies this object's label name to a target SetLabel and shows the target. Enabling this
 * component hides the target, so target must be assigned.
 */
using UnityEngine;

[RequireComponent(typeof(SetLabel))]
public class CopyLabelTo : MonoBehaviour 
{
	public SetLabel target;

	public void Copy()
	{
		target.LabelName = GetComponent<SetLabel>().LabelName;
		target.gameObject.SetActive(true);
	}

	void OnEnable()
	{
		target.gameObject.SetActive(false);
	}
}
