/*
 * Shows on this object's Text how many power-ups of LabelName are available, re-reading the count
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUpSetAvailableLabel : SetLabel
{
    private Text text;
    
    void Update()
    {
        text.text = ProfileManager.GetPowerUpNbAvailable(LabelName).ToString();
    }

    protected override void OnEnable()
    {
        text = GetComponent<Text>();
    }
}
