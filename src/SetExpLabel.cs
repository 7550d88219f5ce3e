/*
 * Fills the camping level display from CityBuilderProfileManager: the level number, an XP icon
 * picked per band of ten levels, XP over cap text, and a scrollbar size. At level 50 or above it
 * shows the max marker, fills the bar and blanks the XP text. Show and Hide toggle the scrollbar's
 * parent object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetExpLabel : MonoBehaviour
{
	public Scrollbar myScrollbar;

	public Text Level;

	public Text XP;

	public Image xPImage;

	public GameObject maxGo;

	public void RefreshUI()
	{
		if (CityBuilderProfileManager.PlayerSave == null || CityBuilderProfileManager.PlayerSave.player == null)
		{
			return;
		}
		int levelCamping = CityBuilderProfileManager.GetLevelCamping();
		this.Level.text = levelCamping.ToString();
		// Bands: below 10 uses xP, 10–19 uses xP10, 20–29 uses xP20, 30–39 uses xP30, and 40 or
		// above uses xP40.
		if (levelCamping < 10)
		{
			Sprite sprite = Resources.Load<Sprite>("City Builder/Thumb/Icons/xP");
			this.xPImage.sprite = sprite;
		}
		else if (levelCamping < 20)
		{
			Sprite sprite2 = Resources.Load<Sprite>("City Builder/Thumb/Icons/xP10");
			this.xPImage.sprite = sprite2;
		}
		else if (levelCamping < 30)
		{
			Sprite sprite3 = Resources.Load<Sprite>("City Builder/Thumb/Icons/xP20");
			this.xPImage.sprite = sprite3;
		}
		else if (levelCamping < 40)
		{
			Sprite sprite4 = Resources.Load<Sprite>("City Builder/Thumb/Icons/xP30");
			this.xPImage.sprite = sprite4;
		}
		else
		{
			Sprite sprite5 = Resources.Load<Sprite>("City Builder/Thumb/Icons/xP40");
			this.xPImage.sprite = sprite5;
		}
		this.XP.text = CityBuilderProfileManager.GetXPCamping() + " / " + CityBuilderProfileManager.playerSave.player.xpCap;
		if (CityBuilderProfileManager.GetXPCamping() > 0)
		{
			float num = (float)CityBuilderProfileManager.GetXPCamping() / (float)CityBuilderProfileManager.GetXPCapCamping();
			// Divides by 10 until the integer part is 0, so a ratio of 0.4 stays 0.4 while 2.5
			// becomes 0.25.
			while ((int)num > 0)
			{
				num /= 10f;
			}
			this.myScrollbar.size = num;
		}
		else
		{
			this.myScrollbar.size = 0f;
		}
		if (CityBuilderProfileManager.playerSave.player.levelCamping >= 50)
		{
			this.maxGo.SetActive(true);
			this.myScrollbar.size = 1f;
			this.XP.text = string.Empty;
		}
	}

	public void Show()
	{
		this.myScrollbar.transform.parent.gameObject.SetActive(true);
	}

	public void Hide()
	{
		this.myScrollbar.transform.parent.gameObject.SetActive(false);
	}
}
