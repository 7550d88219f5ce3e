/*
 * Redo power-up. Click spends a use, removes the last shot from the count, asks the manager to
 * replay it and updates the profile. Update disables the button when no shot has been taken, right
 * after a use, or outside ball selection unless the tutorial is running.
 */
using UnityEngine;

public class PowerUpReShot : PowerUpManager {
    
    public MiniGolfManager mGM;
    uint backupNbShot = 0;
    bool used;

    protected override void Click()
    {
        if (nbAvailable <= 0)
            return;

        // Records the shot count after the undo. For example, nbShot 3 stores 2 and drops nbShot
        // to 2.
        backupNbShot = mGM.nbShot - 1;
        used = true;
        nbAvailable--;
        mGM.nbShot--;
        mGM.ReDoLastShot();
        UpdateProfile();
        AManager.Play("redo", true);
    }

    protected override void Update()
    {
        base.Update();

        if (mGM.nbShot == 0 || used || (!mGM.mGTM.IsTutorial && mGM.CurrentGamePhase != MiniGolfManager.GamePhase.BallSelection))
        {
            PowerUpButton.interactable = false;
        }
        else
            PowerUpButton.interactable = true;

        // Once a new shot pushes nbShot above the stored count, used clears and the button can
        // work again.
        if (mGM.nbShot > backupNbShot)
        {
            used = false;
            backupNbShot = 0;
        }
    }
}
