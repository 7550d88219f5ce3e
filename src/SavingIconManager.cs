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
	/// One instance of each kind, normal and error. A duplicate destroys the older object, but the
	/// static field still points to it and the newer one is not registered.
	/// </summary>
	void Awake() {
		if(isError) {
			if(errorInstance != null) {
				Debug.LogError("Warning!  Multiple instance of saving icon ! Taking the most recent one.");
				DestroyObject(errorInstance.gameObject);
			}else {
				errorInstance = this;
			}
		} else {
			if(instance != null) {
				Debug.LogError("Warning!  Multiple instance of saving icon ! Taking the most recent one.");
				DestroyObject(instance.gameObject);
			} else {
				instance = this;
			}
		}
	}

	/// <summary>
	/// Clears only the normal instance, even when the error instance is destroyed.
	/// </summary>
	void OnDestroy() {
		instance = null;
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
