/*
 * Swaps a UI Image's sprite and alpha, and falls back to the sprite the Image had when the
 * component was enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageSetSprite : MonoBehaviour
{
	Sprite IdleSprite;

	public void		SetIdleSprite()
	{
		SetSprite(null);
	}

	/// <summary>
	/// A null sprite restores the idle sprite; the alpha is set on every call and defaults to 1.
	/// </summary>
	public void		SetSprite(Sprite s, float AlphaColor = 1f)
	{
		GetComponent<Image>().sprite = s != null ? s : IdleSprite;
		Color col = GetComponent<Image>().color;
		col.a = AlphaColor;
		GetComponent<Image>().color = col;
	}

	void	OnEnable()
	{
		IdleSprite = GetComponent<Image>().sprite;
	}

	/// <summary>
	/// Restores the idle sprite with full alpha, so the next OnEnable records the same sprite
	/// again.
	/// </summary>
	void	OnDisable()
	{
		SetSprite(null);
	}
}
