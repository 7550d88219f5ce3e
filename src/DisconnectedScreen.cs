/*
 * Shows and hides a disconnection overlay through a single instance that survives scene loads.
 * Disconnect turns on both overlay objects and sets the flag, and ResetScreen reverses both.
 * Update clears the overlay once the active scene is "fakeMenu". TryToReconnect destroys the
 * NetManager's object and this one, then loads "initialScene".
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DisconnectedScreen : MonoBehaviour {

    public GameObject DisconnectScreen;
    public GameObject DisconnectTxt;
    private static DisconnectedScreen instance;

    public static DisconnectedScreen Instance
    {
        get { return instance; }
    }

    private bool isDisconnected;

    public bool IsDisconnected
    {
        get { return isDisconnected; }
    }

    public void Disconnect()
    {
        isDisconnected = true;
        DisconnectScreen.SetActive(true);
        DisconnectTxt.SetActive(true);
    }

    public void ResetScreen()
    {
        isDisconnected = false;
        DisconnectScreen.SetActive(false);
        DisconnectTxt.SetActive(false);
    }

    public void TryToReconnect()
    {
        Destroy(NetManager.Instance.gameObject);
        SceneManager.LoadScene("initialScene");
        ResetScreen();
        Destroy(this.gameObject);
    }

    void Update()
    {
        if (IsDisconnected)
        {
            string currentScene = SceneManager.GetActiveScene().name;

            if (currentScene == "fakeMenu")
            {
                ResetScreen();
            }
        }
    }

    /// <summary>
    /// The first instance registers itself and persists. Any later copy destroys itself and returns
    /// before DontDestroyOnLoad, so only one overlay remains.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            GameObject.Destroy(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this.gameObject);
    }
}
