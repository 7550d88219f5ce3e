/*
 * Power-up choice button. It selects this button's PowerUpManager as the current power-up, or
 * deselects it on a second click outside the tutorial. It then updates the selected icon and shows
 * CanvasToShow. During the PowerUpMenu tutorial step it also advances the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class MiniGolfSetPowerUp : MonoBehaviour {

    public MiniGolfManager mGM;
    public Image PowerSelected;
    public Sprite CurrentSprite;
    public GameObject CanvasToShow;

    public PowerUpManager pUM;
    public void SetPU()
    {
        if (mGM.mGTM.IsTutorial && mGM.mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.PowerUpMenu)
        {
            mGM.mGTM.PowerUpMenu();
        }

        if (mGM.CurrentPowerUp != pUM)
        {
            mGM.CurrentPowerUp = pUM;
            PowerSelected.GetComponent<ImageSetSprite>().SetSprite(CurrentSprite);
        }
        else
        {
            // During the tutorial a second click keeps the selection, so the power-up chosen for
            // the tutorial stays set.
            if (!mGM.mGTM.IsTutorial)
            {
                mGM.CurrentPowerUp = null;
                PowerSelected.GetComponent<ImageSetSprite>().SetSprite(null);
            }
        }

        CanvasToShow.SetActive(true);
    }
}
