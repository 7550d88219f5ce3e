/*
 * Toggles the power-up menu from a button that is usable only during the mini-golf ball selection
 * phase. Each click flips the handler, the listed canvases and, outside early tutorial steps, the
 * power-up selection flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ButtonPowerUp : MonoBehaviour
{
    public Handler refHandler;
    public MiniGolfManager mGM;

    public List<GameObject> CanvasToHide;
    public List<GameObject> CanvasToShow;

    public Button Current;

    public AudioManager aManager;

    public void ChangeStatusPowerUpMenu()
    {
        refHandler.HandlerActivate = !refHandler.HandlerActivate;

        mGM.AManager.Play("inventory", true);

        // In a tutorial, the selection flag only toggles from the PowerUpChoose step onward.
        if (!mGM.mGTM.IsTutorial || mGM.mGTM.IsTutorial && mGM.mGTM.CurrentStep >= MiniGolfTutorialManager.TutorialStep.PowerUpChoose)
            mGM.PowerUpSelection = !mGM.PowerUpSelection;

        // Each listed object has its active state flipped, so the show and hide lists are handled
        // the same way.
        foreach (GameObject go in this.CanvasToShow)
            go.SetActive(!go.activeSelf);
        foreach (GameObject go in this.CanvasToHide)
            go.SetActive(!go.activeSelf);
    }

    void Update()
    {
        // While the first shown canvas is open, the handler is forced off every frame, so this
        // list needs at least one entry.
        if (CanvasToShow[0].activeSelf)
            refHandler.HandlerActivate = false;

        if (mGM.CurrentGamePhase != MiniGolfManager.GamePhase.BallSelection && Current.IsInteractable())
            Current.interactable = false;
        else if (mGM.CurrentGamePhase == MiniGolfManager.GamePhase.BallSelection)
            Current.interactable = true;
    }
}
