/*
 * Sets the title text and icon sprite of a UI item.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetTextAndIcon : MonoBehaviour
{
	public Text Title;

	public Image Icon;

	public void SetTitle(string newText)
	{
		this.Title.text = newText;
	}

	public void SetIcon(Sprite newSprite)
	{
		this.Icon.sprite = newSprite;
	}
}
