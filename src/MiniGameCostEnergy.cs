/*
 * Exposes a public method that debits the given amount of Energy through ProfileManager.
 */
using UnityEngine;

public class MiniGameCostEnergy : MonoBehaviour {


	void Start () 
	{
	
	}
	
	void Update () 
    {
	}

    public void costEnergy(int cost)
    {
        ProfileManager.DebitCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy, cost);
    }
}
