/*
 * Displays a won item as a thumbnail with its image, name or amount, star rating, medal sprite and
 * effect. Init first clears everything through ResetThumbnail and then fills the texts and sprite.
 * With nbRun left at -1, it reveals the stars one by one through a repeating ShowStars invoke that
 * shares idx and rating. Otherwise it turns the rated stars on at once. ResetWheel restores the
 * sprite captured in Awake and lights every star.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamblingRewards : MonoBehaviour
{
	public Image itemImage;
	public Image[] starsImage;

	[Header("References Only For WinPanel")]
	public Text runText;
	public Text itemNameText;

	[Header("Medals")]
	public Image medal;
	public Sprite[] medalModels;
	[Header("FX")]
	public GameObject[] fxs;
	int idx;
	bool showingStars;
	int rating;
	public float starDelay = 1f;
	Sprite defaultSprite;
	public void Awake()
	{
		defaultSprite = itemImage.sprite;
	}
	/// <summary>
	/// Rating is used as a 1-based index into fxs and medalModels, so a rating of 3 selects fxs[2]
	/// and medalModels[2], and each array must hold at least rating entries. The run label shows
	/// nbRun + 1, so run 0 displays as 1.
	/// </summary>
	public void Init(XMLStructure.ShopItems.CityBuilderShop.Item pItemWon, int nbRun = -1)
	{
		ResetThumbnail();

		showingStars = false;
		idx = 0;
		StopAllCoroutines();
		if(runText!=null)
			runText.text = (nbRun + 1).ToString();
		if(itemNameText!=null)
			itemNameText.text = (pItemWon.Type == XMLStructure.ShopItems.TypeOfItem.Currency ? pItemWon.Currency.Amount.ToString() : Localization.Instance.GetLabel(pItemWon.Id));
		itemImage.sprite = (pItemWon.Type == XMLStructure.ShopItems.TypeOfItem.Currency ? ProfileManager.GetCoinSprite(pItemWon.Currency.Id) : Resources.Load<Sprite>(ShopManagerV2.GetThumbPath(pItemWon, 1)));
		if (nbRun == -1)
		{
			// Cancels any ShowStars repeat left from an earlier reveal before idx, already set to
			// 0, starts counting again.
			CancelInvoke();
			gameObject.SetActive(true);
			itemImage.gameObject.SetActive(true);
			rating = pItemWon.Gambling.rating;
			if(fxs.Length>0)
				fxs[rating-1].SetActive(true);
			if (medal != null)
				medal.sprite = medalModels[rating - 1];
			showingStars = true;
			// The first tick fires after one frame's deltaTime and then every starDelay seconds.
			// With rating 3 and starDelay 1, stars appear at about 0, 1 and 2 seconds, and the
			// fourth tick resets idx and cancels the repeat.
			InvokeRepeating("ShowStars", Time.deltaTime, starDelay);

		}
		else
		{
			itemImage.gameObject.SetActive(true);
			for (int i = 0; i < pItemWon.Gambling.rating; ++i)
				starsImage[i].gameObject.SetActive(true);
			if(fxs.Length>0)
				fxs[pItemWon.Gambling.rating-1].SetActive(true);
			if (medal != null)
				medal.sprite = medalModels[pItemWon.Gambling.rating - 1];
			gameObject.SetActive(true);
		}
	}
	void ShowStars()
	{
		if (idx < rating)
		{
			starsImage[idx].gameObject.SetActive(true);
			idx++;
		}
		else
		{
			showingStars = false;
			idx = 0;
			CancelInvoke();
		}
	}
	/// <summary>
	/// This also hides the whole panel, so Init has to reactivate gameObject after calling it.
	/// </summary>
	public void ResetThumbnail()
	{
		if (runText != null)
			runText.text = string.Empty;
		if (itemNameText != null)
			itemNameText.text = string.Empty;
		for (int i = 0; i < starsImage.Length; ++i)
			starsImage[i].gameObject.SetActive(false);
		for (int i = 0; i < fxs.Length; ++i)
			fxs[i].SetActive(false);
		itemImage.gameObject.SetActive(false);
		gameObject.SetActive(false);
	}
	public void ResetWheel()
	{
		itemImage.sprite = defaultSprite;
		for (int i = 0; i < starsImage.Length; ++i)
			starsImage[i].gameObject.SetActive(true);
	}
}
