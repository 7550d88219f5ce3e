/*
 * Drives the sign-in panel. Sign starts a read-permission login, and Update then polls every
 * frame, while signTry is set and the SDK reports a login, for the profile that FacebookManager
 * fetches after login. Once the profile arrives, its picture is downloaded a single time through a
 * coroutine. When the sprite is ready, the name and image are filled in, a FacebookSign request is
 * sent with the user's id and the friends hub is asked for friends, all once until LogOut resets
 * the flags. OnEnable hides the panel when offline.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using Facebook.Unity;

public class FacebookSignUI : MonoBehaviour
{
    #region Public Field

    public Text UserName;
    public Image UserImage;


    public GameObject SignIn;
    public GameObject Connected;

    public FriendsHubManager FHM;

    /// <summary>
    /// Update does nothing until this is set, either by Sign or by a caller.
    /// </summary>
    public bool signTry = false; //This boolean is a work around to handle the button apparition

    #endregion

    #region Private Field

    /// <summary>
    /// fbUIInit and thumbOnLoad make the GUI setup and the picture download happen once; LogOut
    /// clears both.
    /// </summary>
    private bool fbUIInit = false;
    private bool localLvlAttempted = false;
    private bool launchLocalCheck = false;
    private bool facebookLvlAttempted = false;
    private bool thumbOnLoad = false;
    private Sprite Thumb;

    #endregion

    #region TempMethod

    public static int lvl = 0;

    #endregion

    #region Public Method

    public void Sign()
    {
        if (FB.IsInitialized)
        {
            signTry = true;
            FacebookManager.Instance.FacebookLogInRead();
        }
        else
        {
            Debug.LogError("FB is not init");
        }
    }


    public void Associate()
    {
        StringBuilder sb = new StringBuilder();
        // The identity string has the form deviceId@facebookId and needs UserData loaded; with a
        // null UserData the id access throws.
        sb.AppendFormat("{0}@{1}", SystemInfo.deviceUniqueIdentifier, FacebookManager.Instance.UserData.id);
        string IdentityData = sb.ToString();

        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.AssociateCamping, IdentityData);
    }

    public void LogOut()
    {
        FacebookManager.Instance.FacebookLogOut();
        Connected.SetActive(false);
        SignIn.SetActive(true);
        signTry = false;
        fbUIInit = false;
        thumbOnLoad = false;
        // Clearing Thumb and the flags makes the next Sign repeat the picture download and the GUI
        // setup.
        Thumb = null;
    }

    #endregion

    #region Unity Method

    private void Update()
    {
        if (FB.IsInitialized && signTry)
        {
            if (FB.IsLoggedIn == true)
            {
                if (!Connected.activeSelf)
                {
                    Connected.SetActive(true);
                }
                if (FHM.ScrollView.horizontal == false)
                {
                    FHM.ScrollView.horizontal = true;
                }


                if (FacebookManager.Instance.UserData != null)
                {
                    if (Thumb == null)
                    {
                        // Without this flag a new download would start every frame while the first
                        // one is still pending.
                        if (!thumbOnLoad)
                        {
                            Debug.Log("Load thumb");
                            thumbOnLoad = true;
                            StartCoroutine(GetThumb(FacebookManager.Instance.UserData.pictureUrl));
                        }
                    }
                    else if (!fbUIInit)
                    {
                        Debug.Log("set GUI");
                        fbUIInit = true;
                        SetGUI();
                        // This runs only after Thumb exists, so SetGUI always has the sprite to
                        // show.
                        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.FacebookSign, FacebookManager.Instance.UserData.id);

                        FHM.GetFriends();
                    }
                }
            }

        }
    }

    void SetGUI()
    {
        UserName.text = FacebookManager.Instance.UserData.name;
        UserImage.sprite = Thumb;
    }

    IEnumerator GetThumb(string url)
    {
        WWW www = new WWW(url);
        yield return www;


        // The sprite covers the whole downloaded texture, with its pivot at the centre.
        Thumb = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
    }


    private void OnEnable()
    {
        if (ProfileManager.offline)
        {
            SignIn.SetActive(false);
            this.gameObject.SetActive(false);
        }
        else if (!FB.IsLoggedIn)
        {
            SignIn.SetActive(true);
        }
        else
        {
            SignIn.SetActive(false);
            // Logged in but without a profile: logging in again makes AuthCallback request the
            // profile.
            if (FacebookManager.Instance.UserData == null)
            {
                FacebookManager.Instance.FacebookLogInRead();
            }
        }
    }
    #endregion
}
