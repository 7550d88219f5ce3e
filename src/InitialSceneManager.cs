/*
 * Runs the first scene. It shows an agreement panel until the player accepts it, preloads the
 * fakeMenu scene with activation held back, and lets that scene activate once the timed holder is
 * hidden and acceptance is recorded. The PlayerPrefs key CLUF stores 0 for not yet accepted and 1
 * for accepted.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitialSceneManager : MonoBehaviour
{
	public float TimeToHideWELRANIX = 3f;
	public GameObject CLUFHolder;
	public GameObject TF1Holder;
	public GameObject LoadingBar;
	bool loading = false;
	bool preload = false;
	float timerWELRANIX = 0;
	AsyncOperation aO;
	// Use this for initialization
	void Awake ()
	{
        if (!PlayerPrefs.HasKey("CLUF"))
        {
            PlayerPrefs.SetInt("CLUF", 0);
            PlayerPrefs.Save();
            ShowCLUF(true);
        }
        else
        if (PlayerPrefs.GetInt("CLUF") == 1)
        {
            ShowCLUF(false);
            loading = true;
        }
        else ShowCLUF(true);

	}
	void Update()
	{
		// Nothing starts while the engine splash screen is up, so both the scene preload and the
		// hide timer begin after it.
		if (!Application.isShowingSplashScreen)
		{
			if (aO == null)
			{
				
				aO = SceneManager.LoadSceneAsync("fakeMenu");
				aO.allowSceneActivation = false;
			}
			if (timerWELRANIX < TimeToHideWELRANIX)
			{
				timerWELRANIX += Time.deltaTime;
				// The strict greater-than hides the holder on the first frame the timer passes
				// TimeToHideWELRANIX.
				if (timerWELRANIX > TimeToHideWELRANIX)
				{
					TF1Holder.SetActive(false);
				}
				
			}
			if (!TF1Holder.activeSelf && loading)
			{
				loading = false;
				ChangeScene();
				
			}
		
		}
	}
    public void ValidCluf()
    {
        PlayerPrefs.SetInt("CLUF", 1);
        PlayerPrefs.Save();
        ShowCLUF(false);
        loading = true;
    }
    void ChangeScene()
    {
        aO.allowSceneActivation = true;
    }
    void ShowCLUF(bool show)
    {
        CLUFHolder.SetActive(show);
        LoadingBar.SetActive(!show);
    }
}
