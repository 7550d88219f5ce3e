/*
 * Sets whether a minigame button can be pressed and charges energy when it is used. Petanque and
 * daily minigolf buttons are enabled only if the profile can pay costEnergy energy. Other buttons
 * are disabled only when their cup status icon is the lock sprite. UpdateBtn reruns the same check
 * on demand, and Click loads the chosen minigame only after the energy debit succeeds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class RunnerLockEnergy : MonoBehaviour {

    public MiniGameLoader Loader;
    public bool petanque;
    public bool dailyMinigolf;
    public int costEnergy = 4;

    void Start ()
    {
      
	}
	
	void Update ()
    {
        
	}

    public void UpdateBtn()
    {
        OnEnable();
    }

    void OnEnable()
    {

        if (petanque)
        {
            // Child 6 is shown when a running daily quest targets this button's parent by name; it
            // is not hidden otherwise.
            if (CityBuilderDailyQuest.Instance.DailyQuestUpAndRunning() && CityBuilderDailyQuest.Instance.IsCurrentPetanqueTarget(transform.parent.name))
            {
                transform.GetChild(6).gameObject.SetActive(true);
            }

            if (!ProfileManager.CanBuy(new XMLStructure.Currencies.LocalCurrency() { Id = XMLStructure.Currencies.TypeOfCurrency.Energy, Amount = costEnergy }, true))
            {
                GetComponent<UnityEngine.UI.Button>().interactable = false;
            }
            else
            {
                GetComponent<UnityEngine.UI.Button>().interactable = true;
            }
            return;
        }
        else if (dailyMinigolf)
        {   
            if (!ProfileManager.CanBuy(new XMLStructure.Currencies.LocalCurrency() { Id = XMLStructure.Currencies.TypeOfCurrency.Energy, Amount = costEnergy }, true))
            {
                GetComponent<UnityEngine.UI.Button>().interactable = false;
            }
            else
            {
                GetComponent<UnityEngine.UI.Button>().interactable = true;
            }
            // Child 1's text shows the cost as a negative number, for example -4 with the default
            // cost.
            transform.GetChild(1).GetComponentInChildren<UnityEngine.UI.Text>().text = "-" + costEnergy.ToString();
            return;
        }

        // When offline, the button keeps whatever interactable state it had.
        if (ProfileManager.offline)
            return;

        Transform cup = transform.FindChild("cup");
        UnityEngine.UI.Image status = null;

        if (cup != null)
            status = cup.FindChild("status").gameObject.GetComponent<UnityEngine.UI.Image>();
        // A missing cup or status leaves isLocked false, so the button is enabled.
        bool isLocked = false;

        if (status != null)
        {
            if (status.sprite.name != "icon_lock")
                isLocked = false;
        }
        if (status != null)
        {
            if (status.sprite.name == "icon_lock")
                isLocked = true;
        }
        if (isLocked)
            GetComponent<UnityEngine.UI.Button>().interactable = false;
        else
            GetComponent<UnityEngine.UI.Button>().interactable = true;
    }

    public void Click(int idx)
    {
      
        if(ProfileManager.DebitCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy,costEnergy))
        {
            Loader.Load(idx);
        }
        else
        {
        }
    }

    public void DebitDailyEnergyCost()
    {
        // Debits without checking the result, unlike Click.
        ProfileManager.DebitCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy, costEnergy);
    }

}
