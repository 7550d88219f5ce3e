/*
 * Every few seconds, shows one sample reward for a gambling category as a thumbnail with star
 * ratings. On each fixed step the timer grows, and once it passes secondsBeforeUpdate the manager
 * refreshes its available items. Then a random matching item is shown, or a random coin sprite
 * with a rating drawn from the rating range if the category contains currency. OnEnable presets
 * the timer so the first refresh happens on the next fixed step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GamblingBestAvailableReward : MonoBehaviour {

	[Header("Reference")]
	public GamblingManager refGamblingManager;
	public Image thumbnail;
	public GameObject[] ratings;

	[Header("Settings")]
	[SerializeField]
	private float secondsBeforeUpdate = 4f;
	[SerializeField]
	private string categorie;
	[SerializeField]
	private Vector2 rating;

	private float timer;
	/// <summary>
	/// Pool of coin sprites used for currency categories.
	/// </summary>
	private XMLStructure.Currencies.TypeOfCurrency[] currencies = { XMLStructure.Currencies.TypeOfCurrency.Hard, XMLStructure.Currencies.TypeOfCurrency.Smiley, XMLStructure.Currencies.TypeOfCurrency.Soft};

    void OnEnable()
    {
        timer = secondsBeforeUpdate;
    }

    void FixedUpdate() {
		timer += Time.fixedDeltaTime;
		if (timer > secondsBeforeUpdate) {
			RefreshThumbnail ();
		}
	}

	void RefreshThumbnail() {
		refGamblingManager.RefreshAvailableRewards ();
		int itemrating = 0;
		if (!categorie.Contains ("currency")) {
			// An item matches if any of its categories has an Id or filter containing categorie as
			// a substring.
			List<XMLStructure.ShopItems.CityBuilderShop.Item> items = refGamblingManager.availableItems.FindAll (x => x.Categories.Find (y => y.Id.Contains (categorie) || y.filter.Contains(categorie)) != null);

			if (items.Count == 0)
            {
				items = refGamblingManager.availableItems.FindAll (x => x.Categories.Find (y => y.Id.Contains("cat_decos")) != null);
			}
			// With nothing to show, the timer restarts, so a full interval passes before the next
			// try; the thumbnail and stars stay as they were.
			if (items.Count == 0) {
				timer = 0;
				return;
			}
			int i = UnityEngine.Random.Range (0, items.Count);
			itemrating = items [i].Gambling.rating;
			thumbnail.sprite = Resources.Load<Sprite> (ShopManagerV2.GetThumbPath (items [i], 1));
		} else {
			thumbnail.sprite = ProfileManager.GetCoinSprite (currencies[UnityEngine.Random.Range (0,currencies.Length)]);
			// The integer Range excludes its maximum, so adding one makes rating.y reachable: (2,
			// 4) yields 2, 3 or 4.
			itemrating = UnityEngine.Random.Range ((int)rating.x, (int)(rating.y + 1f));
		}
		// Lights the first itemrating stars; a rating of 3 with 5 stars shows three.
		for (int i = 0; i < ratings.Length; i++) {
			ratings [i].SetActive (i < itemrating);
		}
		timer = 0;
	}
}
