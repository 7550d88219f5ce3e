/*
 * Resets gravity and time scale, resets the network client when going to "fakeMenu" online, then
 * loads the named scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour {

	public void	Load(string name) 
	{
		Physics.gravity = new Vector3(0f, -19.62f, 0f);
		if (name == "fakeMenu" && ProfileManager.offline == false)
			((Client)(NetManager.Instance)).Reset();
		Time.timeScale = 1f;
		SceneManager.LoadScene(name);
	}

}
