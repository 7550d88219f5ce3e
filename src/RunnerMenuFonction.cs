/*
 * Handles the pause menu. Pausing freezes time, turns off the camera's RunnerHandler and enables
 * retry only if the player has enough energy. Unpausing restores time and the handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class RunnerMenuFonction : MonoBehaviour {

	public Button retry;
	public LoadRunner loader;

	// Use this for initialization
	void Start () {
		// Replaces the inspector value with the LoadRunner on this same object, because
		// ActivePause reads its world.
		loader = GetComponent<LoadRunner> ();
	}

	// Update is called once per frame
	void Update () {
	}

	public void ActivePause()
	{
		Time.timeScale = 0;
		Camera.main.GetComponent<RunnerHandler>().HandlerActivate = false;

        // Retry costs 1 energy in world 0 and 2 in any other world, and the button's price label
        // shows that same cost.
        var currencyEnergy = ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy);

        //activite t'il de l'argent
        if (currencyEnergy.Amount < (loader.world == 0 ? 1 : 2))
			retry.interactable = false;
		else
			retry.interactable = true;

        retry.transform.FindChild("Bubble").FindChild("Price").GetComponent<Text>().text = "- " + (loader.world == 0 ? 1 : 2);
	}

	public void DesactivePause()
	{
		Time.timeScale = 1;
		Camera.main.GetComponent<RunnerHandler>().HandlerActivate = true;
	}

    public void TimeScaleOne()
    {
        Time.timeScale = 1;
    }
}
