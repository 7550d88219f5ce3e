using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Shows or hides the saving and saving-error indicators
/// </summary>
public class SavingIconManager : MonoBehaviour {
	public UnityEvent showIsSavingStatus;
	public UnityEvent hideIsSavingStatus;
	public bool isError;


	static SavingIconManager instance; //rolling save
	static SavingIconManager errorInstance; //error message

	/// <summary>
	/// One instance of each kind, normal and error. A duplicate destroys the older object and the
	/// newer one is registered.
	/// </summary>
	void Awake() {
		if(isError) {
			if(errorInstance != null) {
				Debug.LogError("Warning!  Multiple instance of saving icon ! Taking the most recent one.");
				DestroyObject(errorInstance.gameObject);
				errorInstance = this;
			}else {
				errorInstance = this;
			}
		} else {
			if(instance != null) {
				Debug.LogError("Warning!  Multiple instance of saving icon ! Taking the most recent one.");
				DestroyObject(instance.gameObject);
				instance = this;
			} else {
				instance = this;
			}
		}
	}

	/// <summary>
	/// Clears the normal instance only when this object is the registered one.
	/// </summary>
	void OnDestroy() {
		if(instance == this) {
			instance = null;
		}
	}

	public static void DisplayIsSaving(bool show)  {
		DisplayIcon(instance, show);
	}

	public static void DisplaySavingError(bool show)  {
		DisplayIcon(errorInstance, show);
	}

	/// <summary>
	/// Does nothing when no instance is registered, so calls made before Awake or after destroy are
	/// ignored.
	/// </summary>
	static void DisplayIcon(SavingIconManager manager, bool show)  {
		if(manager != null) {
			if(show) {
				if(manager.showIsSavingStatus != null) {
					manager.showIsSavingStatus.Invoke();
				}
			} else if(!show) {
				if(manager.hideIsSavingStatus != null) {
					manager.hideIsSavingStatus.Invoke();
				}
			}
		}
	}
}
