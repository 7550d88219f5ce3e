/*
 * Base for a power-up button. The available count is read each frame from ProfileManager under the
 * GameObject's name, PlayPowerUp runs the subclass's Play only when that count is positive, and
 * Used spends one and writes the new count back.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUpManager : MonoBehaviour {

    public Button PowerUpButton;
    public Image CurrentPowerUpImage;
    public AudioManager AManager;
    /// <summary>
    /// Stays at -1 until the first Update with a button assigned, so PlayPowerUp does nothing
    /// before then.
    /// </summary>
    protected int nbAvailable = -1;

	// Update is called once per frame
	protected virtual void Update ()
    {
        if (PowerUpButton == null) return;

        nbAvailable = ProfileManager.GetPowerUpNbAvailable(name);
    }

    #region Public method

    public void PlayPowerUp()
    {
        if (nbAvailable > 0)
        {
           Play();
        }
    }

    public void ButtonClick()
    {
        Click();
    }

    public void StopPowerUp()
    {
        Stop();
    }

    public virtual void Used()
    {
        // The next Update rereads this count from the profile that UpdateProfile has just written.
        nbAvailable--;
        UpdateProfile();
        if (CurrentPowerUpImage != null)
        {
            CurrentPowerUpImage.GetComponent<ImageSetSprite>().SetSprite(null, 1f);
        }
    }

    protected virtual void Play()
    {
    }

    protected virtual void Stop()
    {
        if (CurrentPowerUpImage != null)
        {
            CurrentPowerUpImage.GetComponent<ImageSetSprite>().SetSprite(null, 1f);
        }
    }
    #endregion

    #region Protected methods
    protected virtual void Click()
    {
    }
    #endregion

    #region Privated methods

    protected void UpdateProfile()
    {
        ProfileManager.UpdatePowerUpProfile(new XMLStructure.PowerUpProfile.PowerUp() { PowerUpName = name, nbAvailable = nbAvailable });
    }
    #endregion
}
