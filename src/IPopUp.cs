/// <summary>
/// A popup that PopupManager shows at most once, when it is due.
/// </summary>
public interface IPopUp
{
	bool HasBeenPopupBeenShown();
	bool ShouldItBeShown();
	void ShowPopup();
	void HidePopup();
}
