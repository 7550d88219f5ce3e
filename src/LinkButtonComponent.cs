/*
 * Opens the given address through Application.OpenURL.
 */
using UnityEngine;

public class LinkButtonComponent : MonoBehaviour
{
	public void OpenLink(string adressWeb)
	{
		Application.OpenURL(adressWeb);
	}
}
