/*
 * Fills a shop help panel for one building's settings at a chosen level by writing sprites,
 * amounts and durations into named children of four help views. LoadCompleteInformation runs four
 * loaders, and each branches on the building type. Types ordered before Leisure hide the build and
 * cycle views. House, Leisure and Business get different cost and gain layouts, and only Leisure
 * shows the max view. Every value is read from BuildingsEvolutionSettings[lvl], and durations in
 * seconds are formatted by convertTime with localized unit labels.
 */
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;

public class ShopLoadData : MonoBehaviour {
	public Color Black;
	public Color Green;
	public Color Red;

	/// <summary>
	/// The loaders find children of these views by names such as "content", "costContent",
	/// "gainContent" and "Image". If a child is renamed, FindChild returns null and the following
	/// GetComponent call throws.
	/// </summary>
	public GameObject BuildHelpView;
	public GameObject CycleHelpView;
	public GameObject StaffHelpView;
	public GameObject MaxHelpView;

    /// <summary>
    /// Population icon, placed in the cost slot for Leisure and Business and in the first gain slot
    /// for House.
    /// </summary>
    public Sprite Pop { get; set; }
    public Sprite Clock { get; set; }
    public Sprite Cooldown { get; set; }

    /// <summary>
    /// lvl indexes BuildingsEvolutionSettings, so it must be a valid index into that list.
    /// LoadCostInfo must run before LoadGainInfo, because only LoadCostInfo hides CycleHelpView for
    /// types before Leisure; LoadGainInfo returns without touching it.
    /// </summary>
    public void LoadCompleteInformation(CityBuilderBuildingsSettings.Settings settings, int lvl = 0) {
        LoadBuildInfo(settings, lvl);
        LoadCostInfo(settings, lvl);
        LoadGainInfo(settings, lvl);
        LoadExtraInfo(settings, lvl);
    }

    private void LoadBuildInfo(CityBuilderBuildingsSettings.Settings settings, int lvl = 0) {
        // Relies on enum order: any type declared before Leisure has no build info, and
        // StaffHelpView is left in whatever state it had.
        if (settings.CurrentType < CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure) {
            BuildHelpView.SetActive(false);
        } else {
            if (settings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House) {
                StaffHelpView.SetActive(false);
            } else {
                StaffHelpView.SetActive(true);
            }

            Transform vContent = BuildHelpView.transform.FindChild("content");
            Transform vTime = vContent.FindChild("Text");

            Text vLabelBuilTime = vTime.GetComponent<Text>();
            // TimeToUp is a count of seconds, as convertTime expects.
            vLabelBuilTime.text = convertTime(settings.BuildingsEvolutionSettings[lvl].TimeToUp);

            BuildHelpView.SetActive(true);
        }
    }

    private void LoadCostInfo(CityBuilderBuildingsSettings.Settings settings, int lvl = 0) {
        if (settings.CurrentType < CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure) {
            CycleHelpView.gameObject.SetActive(false);
            return;
        }

        Transform vTransContent = CycleHelpView.transform.FindChild("costContent");
        
        Transform vTransCost = vTransContent.FindChild("cost");
        Transform vTransTime = vTransContent.FindChild("time");
        
        Text vLabelCost = vTransCost.GetComponent<Text>();
        Text vLabelTime = vTransTime.GetComponent<Text>();
        
        Image vImgCost = vTransCost.FindChild("Image").GetComponent<Image>();
        Image vImgTime = vTransTime.FindChild("Image").GetComponent<Image>();
        
        // Leisure and Business pay population each cycle, shown in red with a minus sign, so a
        // Population of 12 reads "-12".
        if (settings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure || settings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Business) {
            vImgCost.sprite = Pop;
            vLabelCost.text = "-" + settings.BuildingsEvolutionSettings[lvl].Population.ToString();
            vLabelCost.color = Red;
            vTransCost.gameObject.SetActive(true);
        } else if (settings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House) {
            // House pays its CycleCost in a currency, and the currency id selects the coin sprite.
            vImgCost.sprite = ProfileManager.GetCoinSprite((int) settings.BuildingsEvolutionSettings[lvl].CycleCost.Id);
            vLabelCost.text = "-" + settings.BuildingsEvolutionSettings[lvl].CycleCost.Amount.ToString();
            vLabelCost.color = Red;
            vTransCost.gameObject.SetActive(true);
        } else {
            // Other types have no cycle cost, so the cost row is hidden while the cycle duration
            // still shows.
            vTransCost.gameObject.SetActive(false);
        }

        vLabelTime.text = convertTime(settings.BuildingsEvolutionSettings[lvl].CycleDuration);

        CycleHelpView.SetActive(true);
    }

    private void LoadGainInfo(CityBuilderBuildingsSettings.Settings settings, int lvl = 0) {
        // For these types CycleHelpView has already been hidden by LoadCostInfo.
        if (settings.CurrentType < CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure) {
            return;
        }
        
        Transform vTransContent = CycleHelpView.transform.FindChild("gainContent");
        
        Transform[] vTransGain = new Transform[2];
        vTransGain[0] = vTransContent.transform.FindChild("gain01");
        vTransGain[1] = vTransContent.transform.FindChild("gain02");

        // House shows its population in the first slot and the first CycleGain entry in the
        // second.
        if (settings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House) {
            vTransGain[0].FindChild("Image").GetComponent<Image>().sprite = Pop;
            vTransGain[0].GetComponent<Text>().text = settings.BuildingsEvolutionSettings[lvl].Population.ToString();

            vTransGain[1].FindChild("Image").GetComponent<Image>().sprite = ProfileManager.GetCoinSprite ((int) settings.BuildingsEvolutionSettings[lvl].CycleGain[0].Id);
            vTransGain[1].GetComponent<Text>().text = settings.BuildingsEvolutionSettings[lvl].CycleGain[0].Amount.ToString();
            vTransGain[1].gameObject.SetActive(true);
        }else if (settings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure) {
            // Leisure fills both slots from CycleGain[0] and CycleGain[1], so its gain list needs
            // at least two entries.
            for (int i=0; i<vTransGain.Length; i++) {
                string vAmt = settings.BuildingsEvolutionSettings[lvl].CycleGain[i].Amount.ToString();

                vTransGain[i].FindChild("Image").GetComponent<Image>().sprite = ProfileManager.GetCoinSprite ((int) settings.BuildingsEvolutionSettings[lvl].CycleGain[i].Id);

                // Soft currency gains are shown as a range up to three times the amount, e.g. 50 reads
                // "50~150".
                if (settings.BuildingsEvolutionSettings[lvl].CycleGain[i].Id == XMLStructure.Currencies.TypeOfCurrency.Soft) {
                    vAmt = vAmt + "~" + (3 * settings.BuildingsEvolutionSettings[lvl].CycleGain[i].Amount);
                }
                vTransGain[i].GetComponent<Text>().text = vAmt;
            }

            vTransGain[1].gameObject.SetActive(true);
        }else {
            // Every other type shows only the first CycleGain entry, and the second slot is
            // hidden.
            vTransGain[0].FindChild("Image").GetComponent<Image>().sprite = ProfileManager.GetCoinSprite ((int) settings.BuildingsEvolutionSettings[lvl].CycleGain[0].Id);
            vTransGain[0].GetComponent<Text>().text = settings.BuildingsEvolutionSettings[lvl].CycleGain[0].Amount.ToString();

            vTransGain[1].gameObject.SetActive(false);
        }
    }

    private void LoadExtraInfo(CityBuilderBuildingsSettings.Settings settings, int lvl = 0) {
        // Only Leisure buildings show the cooldown view; every other type hides it.
        if (settings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure) {
            MaxHelpView.SetActive(false);
            return;
        }
        
        MaxHelpView.SetActive(true);
        
        Transform vContent = MaxHelpView.transform.FindChild("content");
        Transform vTime = vContent.FindChild("Text");
        
        Text vLabelBuilTime = vTime.GetComponent<Text>();
        vLabelBuilTime.text = convertTime(settings.BuildingsEvolutionSettings[lvl].CooldownTime);
    }

    /// <summary>
    /// Splits a count of seconds into days, hours, minutes and seconds and joins the parts, each
    /// padded to two digits and followed by its localized unit label. For example, 3725 becomes 1
    /// h, 2 min and 5 s, printed as "01" plus the hour label, "02" plus the min label and "05" plus
    /// the sec label. 3600 prints only "01" and the hour label.
    /// </summary>
    private string convertTime(int t) {
		string vA = string.Empty;

		int vDays = t / (60*60*24);
		int vHours = (t % (60*60*24)) / (60*60);
		int vMin = (t % (60*60*24) % (60*60)) / 60;
		int vSec = t % (60*60*24) % (60*60) % 60;

		// Zero parts are skipped, so 0 or any negative t returns an empty string. The "00" format
		// only sets a minimum width, so 100 days prints as "100".
		if (vDays > 0) {
            vA += string.Format("{0:00}{1}", vDays, Localization.Instance.GetLabel("shop_day"));
        }

		if (vHours > 0) {
            vA += string.Format("{0:00}{1}", vHours, Localization.Instance.GetLabel("shop_hour"));
        }

		if (vMin > 0) {
            vA += string.Format("{0:00}{1}", vMin, Localization.Instance.GetLabel("shop_min"));
        }
		
		if (vSec > 0) {
            vA += string.Format("{0:00}{1}", vSec, Localization.Instance.GetLabel("shop_sec"));
        }

		return vA;
	}
}
