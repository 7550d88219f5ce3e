/*
 * On the first Update after POCS is enabled, sizes this RectTransform once to a square whose side
 * is POCS.width times the screen width.
 */
using UnityEngine;

public class StrokeAutoSizeViewRect : MonoBehaviour
{
	public PetanqueOrthoCamSetup POCS;

	private bool init;

    private void Setup()
    {
		float width =  POCS.width * Screen.width;
		Debug.Log(Screen.width);
		GetComponent<RectTransform>().sizeDelta = new Vector2( width, width );
    }

	void Update()
	{
		if( POCS.enabled && !init)
		{
			init = true;
			Setup();
		}
	}
}
