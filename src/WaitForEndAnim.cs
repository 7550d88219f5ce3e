/*
 * Each frame, makes button b clickable only while aIE reports that its animation has ended. When
 * no button is assigned, nothing changes. aIE must be set.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitForEndAnim : MonoBehaviour
{
	public AnimIsEnded aIE;
    public Button b;

	void Update()
	{
		if(aIE.IsEnded)
		{
            if (b != null)
            {
                b.interactable = true;
            }
		}
		else
		{
            if (b != null)
            {
                b.interactable = false;
            }
		}
	}
}
