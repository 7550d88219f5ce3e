/*
 * Fills a mission popup with the player's progress toward three goals, read from the static player
 * save. Maximum population is shown against goal 0, total gold against goal 1 and total energy
 * against goal 2, along with the first reward's amount. One updatePopup overload also sets the
 * star image's fill from a validation count, and the other leaves that image as it is. SetActive
 * only shows or hides the popup object.
 */
using UnityEngine;
using UnityEngine.UI;

public class CityBuilderStarPopup : MonoBehaviour
{
    public GameObject questPopup;
    public Image starPict;
    public Scrollbar scrollbar1;
    public Text currentNumber1;
    public Text currentObjectif1;
    public Scrollbar scrollbar2;
    public Text currentNumber2;
    public Text currentObjectif2;
    public Scrollbar scrollbar3;
    public Text currentNumber3;
    public Text currentObjectif3;
    public Text Reward;

    public void SetActive(bool _bool)
    {
        questPopup.SetActive(_bool);
    }

    /// <summary>
    /// countValide is read as decimal digits and each '1' counts as one star, so 101 becomes "101",
    /// which gives two stars and a fill of 2/3, and 11 becomes "011", also two stars.
    /// </summary>
    public void updatePopup(XMLStructure.CityBuilderMission.Settings myMission,int countValide)
    {
        int nbStar = 0;
        // D3 pads to at least three digits, so 1 becomes "001"; a value above 999 keeps all its
        // digits, and every '1' among them still counts.
        string validation = countValide.ToString("D3");
        for (int i = 0; i < validation.Length; i++) if (validation[i] == '1') nbStar++;
        starPict.fillAmount = nbStar / 3f;

        // Each bar size is the current value divided by the goal, both as floats, so a goal count
        // of 0 gives infinity or NaN rather than an exception. goals needs at least three entries
        // and reward at least one.
        scrollbar1.size = (float)CityBuilderProfileManager.playerSave.player.maxPopulation / (float)myMission.goals[0].count;
        currentNumber1.text = CityBuilderProfileManager.playerSave.player.maxPopulation.ToString();
        currentObjectif1.text = myMission.goals[0].count.ToString();
        scrollbar2.size = (float)CityBuilderProfileManager.playerSave.player.goldTotal / (float)myMission.goals[1].count;
        currentNumber2.text = CityBuilderProfileManager.playerSave.player.goldTotal.ToString();
        currentObjectif2.text = myMission.goals[1].count.ToString();
        scrollbar3.size = (float)CityBuilderProfileManager.playerSave.player.energyTotal / (float)myMission.goals[2].count;
        currentNumber3.text = CityBuilderProfileManager.playerSave.player.energyTotal.ToString();
        currentObjectif3.text = myMission.goals[2].count.ToString();
        Reward.text = myMission.reward[0].Amount.ToString();
    }
    /// <summary>
    /// Same as the other overload without the star fill, so starPict keeps whatever fill it already
    /// had.
    /// </summary>
    public void updatePopup(XMLStructure.CityBuilderMission.Settings myMission)
    {
        scrollbar1.size = (float)CityBuilderProfileManager.playerSave.player.maxPopulation / (float)myMission.goals[0].count;
        currentNumber1.text = CityBuilderProfileManager.playerSave.player.maxPopulation.ToString();
        currentObjectif1.text = myMission.goals[0].count.ToString();
        scrollbar2.size = (float)CityBuilderProfileManager.playerSave.player.goldTotal / (float)myMission.goals[1].count;
        currentNumber2.text = CityBuilderProfileManager.playerSave.player.goldTotal.ToString();
        currentObjectif2.text = myMission.goals[1].count.ToString();
        scrollbar3.size = (float)CityBuilderProfileManager.playerSave.player.energyTotal / (float)myMission.goals[2].count;
        currentNumber3.text = CityBuilderProfileManager.playerSave.player.energyTotal.ToString();
        currentObjectif3.text = myMission.goals[2].count.ToString();
        Reward.text = myMission.reward[0].Amount.ToString();
    }
}
