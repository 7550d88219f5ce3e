using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Allows popup secret developper tools
/// </summary>
public class TutorialMaskHandler : MonoBehaviour 
{
	//Can be used to launch an event 
	public UnityEvent secretEventToFire; //This type allows to bind the event in the editor

	private uint clickCount = 0u;
	public uint numberOfClicksToActivate = 10u;

	/// <summary>
	/// The countdown resets each time the object is enabled, so clicks never carry over between
	/// showings.
	/// </summary>
	void OnEnable() {
		clickCount = numberOfClicksToActivate;
	}

	public void Click () 
	{
		// Once the count reaches zero it stays there; the event fires only once until the object
		// is enabled again.
		if(clickCount > 0) {
			--clickCount;
			if(clickCount <= 0) {
				secretEventToFire.Invoke();
				gameObject.SetActive(false);
			}
		}
	}
}
