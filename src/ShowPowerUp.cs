/*
 * On enable, shows the first child only when the profile holds a nonzero count of the power-up
 * named by LabelName.
 */
using UnityEngine;
using static XMLStructure;

public class ShowPowerUp : MonoBehaviour
{
	public string LabelName;

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnEnable()
	{
		if (ProfileManager.GetPowerUpNbAvailable(this.LabelName) == 0)
		{
			base.transform.GetChild(0).gameObject.SetActive(false);
		}
		else
		{
			base.transform.GetChild(0).gameObject.SetActive(true);
		}
	}
}
