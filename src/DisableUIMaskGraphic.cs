/*
 * In Awake, opts this object's UI Text and/or Image out of parent masks, depending on the two
 * Inspector flags. Each flag needs the matching component on the object.
 */
using UnityEngine;

public class DisableUIMaskGraphic : MonoBehaviour 
{
    public bool IsText = false;
    public bool IsImage = false;

    // Use this for initialization
    public void Awake () 
    {
        if(IsText)
        {
            GetComponent<UnityEngine.UI.Text>().maskable = false;
        }

         if(IsImage)
         {
             GetComponent<UnityEngine.UI.Image>().maskable = false;
         }
	}
}
