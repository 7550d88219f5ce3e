/*
 * Wraps the Facebook SDK as one persistent instance: it initializes the SDK when enabled, logs in,
 * and sends Graph API requests whose callbacks fill the user profile, a map of per-friend picture
 * data and three friend lists. UI scripts start requests through the public methods and later poll
 * the results through the read-only properties, since each result exists only once its callback
 * has run. The inbox and remove edit methods raise public changed flags that the page UI checks to
 * know which tab to redraw. After a successful login, the user's own profile is requested while
 * none is held yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Will handle every interaction with the Facebook SDK
/// </summary>
public class FacebookManager : MonoBehaviour
{
    #region Public Field

    public bool IsEnable;

    /// <summary>
    /// Set by the inbox and remove list edit methods below, even when nothing was found to remove;
    /// the page UI reads these flags to choose which tab to redraw.
    /// </summary>
    public bool removeDataChanged;
    public bool inboxDataChanged;
    public bool friendsDataChanged;

    #endregion

    #region Private Field

    /// <summary>
    /// Backing field for Instance; it holds the first manager created while online and stays null
    /// offline.
    /// </summary>
    private static FacebookManager instance;

    /// <summary>
    /// Each list stays null until its first callback or addition creates it, so readers must check
    /// for null before touching Count or indexing.
    /// </summary>
    private List<Friend> friendsToggleData;
    private List<Friend> inboxToggleData;
    private List<Friend> removeToggleData;

    private FacebookUserData userData;

    /// <summary>
    /// Keyed by the id returned in each picture response; a repeated request for the same friend
    /// replaces that friend's entry.
    /// </summary>
    private Dictionary<string, FacebookData> fBData = new Dictionary<string, FacebookData>();

    #endregion

    #region Classes

    /// <summary>
    /// Hold Friends data : External class
    /// </summary>
    [Serializable]
    public class Friend
    {
        #region Private Field

        private string id;
        private string name;

        #endregion

        #region Constructor

        /// <summary>
        /// The parameterless form gives empty strings for id and name.
        /// </summary>
        public Friend()
        {
            this.id = string.Empty;
            this.name = string.Empty;
        }

        public Friend(string fId, string fName)
        {
            this.id = fId;
            this.name = fName;
        }

        #endregion

        #region Public Property

        /// <summary>
        /// Both values are read-only after construction, so an entry can only be changed by
        /// removing it and adding a new one.
        /// </summary>
        public string Id { get { return id; } }
        public string Name { get { return name; } }

        #endregion
    }

    /// <summary>
    /// Hold facebook picture and name info for each existing friends
    /// </summary>
    [Serializable]
    public class FacebookData
    {
        public string name;
        public string pictureUrl;
        
        /// <summary>
        /// Excluded from serialization, so a serialized copy keeps only name and pictureUrl.
        /// </summary>
        [NonSerialized]
        public Sprite picture;
    }

    [Serializable]
    public class FacebookUserData : FacebookData
    {
        /// <summary>
        /// The user's own record carries its id inside, whereas friend entries are identified by
        /// their key in FBData.
        /// </summary>
        public string id;
    }

    #endregion

    #region Singleton

    /// <summary>
    /// Null while offline, and null before the first Awake runs.
    /// </summary>
    public static FacebookManager Instance { get { return instance; } }

    private void Awake()
    {
        // Only the first manager created while online is kept; a later copy, or any copy while
        // ProfileManager.offline is set, destroys its own GameObject.
        if (!ProfileManager.offline && instance == null)
        {
            instance = this;
            // Survives scene loads, so the fetched lists and profile stay available across scenes.
            DontDestroyOnLoad(gameObject);
        }
        else
            Destroy(gameObject, 0f);
    }

    #endregion

    #region Method for the UI -> SocialStructure to store facebook infos

    /// <summary>
    /// These return the live lists, not copies, so callers see later additions and removals, and
    /// may get null before the first result arrives.
    /// </summary>
    public List<Friend> FriendsToggleData { get { return friendsToggleData; } } //Just the friend list that have the game installed
    public List<Friend> InboxToggleData { get { return inboxToggleData; } } //Just a list of friend that sent you a request
    public List<Friend> RemoveToggleData { get { return removeToggleData; } } //The different friend that you know

    #endregion

    #region Methods for the FacebookUI -> Easier access to objects

    public IDictionary<string, FacebookManager.FacebookData> FBData { get { return fBData; } }
    public FacebookManager.FacebookUserData UserData { get { return userData; } }

    #endregion

    #region Unity Method

    private void OnEnable()
    {
        // FB.Init runs each time the component is enabled, not only once at startup.
        FacebookInit();
    }

    #endregion


    #region Public Method

    /// <summary>
    /// Initialization for the FacebookSDK > mandatory
    /// </summary>
    public void FacebookInit()
    {
        // Success or failure is reported through onInitComplete; onHideUnity is told whenever the
        // game view is hidden or shown.
        FB.Init(onInitComplete, onHideUnity);
    }

    //Login

    public void FacebookLogInRead()
    {
        var perms = new List<string>() { "public_profile", "user_friends" };
        FB.LogInWithReadPermissions(perms, AuthCallback);
    }

    public void FacebookLogInPublish()
    {
        var perms = new List<string>() { "publish_actions" };
        FB.LogInWithPublishPermissions(perms, AuthCallback);
    }

    public void FacebookLogOut()
    {
        FB.LogOut();
    }

    public void FacebookInvite()
    {
        FB.Mobile.AppInvite( new System.Uri("adresse du jeu") , new System.Uri("adresse de la preview du jeu"), FacebookInviteCallback );
    }

    public void FacebookPublish()
    {
        FB.ShareLink(new Uri("addresse"), "Title", "Desc", new Uri("Photo"), ShareLinkCallback);
    }

    public void GetFriends()
    {
        // GetFriendsCallback rebuilds FriendsToggleData from the friends.data array of the
        // response, replacing the previous list.
        FB.API("/me?fields=id,name,friends&method=GET", HttpMethod.POST, GetFriendsCallback);
    }

    public void GetFacebookData(string fId)
    {
        Debug.Log("GetFBData : " + fId);
        // The response includes a 200x200 picture URL; GetFacebookDataCallback stores it in FBData
        // under the id found in the response.
        FB.API("/" + fId + "?fields=id,name,picture.width(200).height(200)&method=Get", HttpMethod.POST, GetFacebookDataCallback);
    }

    public void GetFriend(string fId)
    {
        // GetFriendCallBack appends to FriendsToggleData, so a GetFriends call must have completed
        // first for that list to exist.
        FB.API("/" + fId, HttpMethod.GET, GetFriendCallBack);
    }

    public void GetInboxName(string id)
    {
        // Each successful response adds one entry, so asking for the same id twice adds it twice.
        string query = string.Format("/{0}?fields=id,name", id);
        FB.API(query, HttpMethod.GET, GetInboxNameCallback);
    }

    public void GetRemoveName(string facebookId)
    {
        string query = string.Format("/{0}?fields=id,name", facebookId);
        FB.API(query, HttpMethod.GET, GetRemoveNameCallback);
    }
    #endregion

    #region Method to handle inbox data -> push into list

    /// <summary>
    /// Use for inbox -> get name + facebookId of order
    /// </summary>
    /// <param name="fId"></param>
    /// <param name="text"></param>
    public void RemoveFromInboxToggleData(string fId, string text)
    {
        // Entries match on both id and name; the loop does not stop early, so with duplicates the
        // last match is removed, and at most one entry goes per call. The inbox list must already
        // exist.
        int index = -1;
        for (int i = 0; i < inboxToggleData.Count; i++)
        {
            if (inboxToggleData[i].Id == fId && inboxToggleData[i].Name == text)
            {
                index = i;
            }
        }
        if (index != -1)
        {
            inboxToggleData.RemoveAt(index);
        }
        inboxDataChanged = true;
    }

    //Use for remove data -> get facebook id

    public void AddIntoRemoveToggleData(string fId, string text)
    {
        Friend friend = new Friend(fId, text);
        // The list is created on first use and has no duplicate check, so the same friend can be
        // added more than once.
        if (removeToggleData == null)
        {
            removeToggleData = new List<Friend>();
        }
        removeToggleData.Add(friend);
        removeDataChanged = true;
    }

    /// <summary>
    /// Use for remove data -> get facebook id
    /// </summary>
    /// <param name="fId"></param>
    public void RemoveFromRemoveToggleData(string fId, string text)
    {
        // Unlike the inbox version, this stops at the first entry whose id and name both match, so
        // with duplicates the earliest one is removed.
        int index = -1;
        for (int i = 0; i < removeToggleData.Count; i++)
        {
            if (removeToggleData[i].Id == fId && removeToggleData[i].Name == text)
            {
                index = i;
                break;
            }
        }

        if (index != -1)
        {
            removeToggleData.RemoveAt(index);
        }
        removeDataChanged = true;
    }
    #endregion

    #region Private Method

    //Get facebook data

    private void GetUserData()
    {

        // Asks for the signed-in user's id, name and a 200x200 picture URL; the callback turns the
        // answer into userData.
        FB.API("/me?fields=id,name,picture.width(200).height(200)&method=Get", HttpMethod.POST, GetFacebookUserDataCallback);

    }

    /// <summary>
    /// Walks the nested picture -&gt; data -&gt; url objects of the response, expecting id, name
    /// and picture to be present.
    /// </summary>
    private void GetFacebookUserDataCallback(IGraphResult result)
    {
        //Extract necessary field only
        string id = result.ResultDictionary["id"] as string;
        string name = result.ResultDictionary["name"] as string;
        IDictionary<string, object> picture = result.ResultDictionary["picture"] as IDictionary<string, object>;
        IDictionary<string, object> data = picture["data"] as IDictionary<string, object>;
        string url = data["url"] as string;

        // A new object is built each time, so a caller holding the previous reference keeps the
        // old values.
        userData = new FacebookUserData();
        userData.id = id;
        userData.name = name;
        userData.pictureUrl = url;

    }

    private void GetFacebookDataCallback(IGraphResult result)
    {
        //Extract necessary field only
        string id = result.ResultDictionary["id"] as string;
        string name = result.ResultDictionary["name"] as string;
        IDictionary<string, object> picture = result.ResultDictionary["picture"] as IDictionary<string, object>;
        IDictionary<string, object> data = picture["data"] as IDictionary<string, object>;
        string url = data["url"] as string;

        FacebookData facebookData = new FacebookData();
        facebookData.name = name;
        facebookData.pictureUrl = url;
        // Indexer assignment overwrites an existing entry for the same id rather than failing as
        // Add would.
        fBData[id] = facebookData;
    }

    //Friends -> Store result into data structure

    private void GetFriendsCallback(IGraphResult result)
    {
        // An empty or null Error means success; anything else goes to ManageFacebookError.
        if (string.IsNullOrEmpty(result.Error))
        {
            ManageFriendsRequest(result.ResultDictionary);
        }
        else
        {
            ManageFacebookError(result);
        }
    }

    private void GetFriendCallBack(IGraphResult result)
    {
        if (string.IsNullOrEmpty(result.Error))
        {
            ManageFriendRequest(result.ResultDictionary);
        }
        else
        {
            ManageFacebookError(result);
        }
    }

    private void GetInboxNameCallback(IGraphResult result)
    {
        if (string.IsNullOrEmpty(result.Error))
        {
            // The list is created on the first successful name lookup.
            if (inboxToggleData == null)
            {
                inboxToggleData = new List<Friend>();
            }
            string id = result.ResultDictionary["id"] as string;
            string name = result.ResultDictionary["name"] as string;

            inboxToggleData.Add(new Friend(id, name));
        }
        else
        {
            ManageFacebookError(result);
        }
    }

    private void GetRemoveNameCallback(IGraphResult result)
    {
        if (string.IsNullOrEmpty(result.Error))
        {
            if (removeToggleData == null)
            {
                removeToggleData = new List<Friend>();
            }
            string id = result.ResultDictionary["id"] as string;
            string name = result.ResultDictionary["name"] as string;

            removeToggleData.Add(new Friend(id, name));
        }
        else
        {
            ManageFacebookError(result);
        }
    }

    //Manage request

    private void ManageFriendsRequest(IDictionary<string, object> resultDictionary)
    {
        string id = resultDictionary["id"] as string;
        string name = resultDictionary["name"] as string;
        // Friends arrive as a nested object whose data member is a list, with each element a
        // dictionary holding id and name.
        IDictionary<string, object> friends = resultDictionary["friends"] as IDictionary<string, object>;
        List<object> data = friends["data"] as List<object>;

        // Replaced rather than appended, so each GetFriends response discards entries added
        // earlier through GetFriend.
        friendsToggleData = new List<Friend>();
        foreach (IDictionary<string, object> friend in data)
        {
            friendsToggleData.Add( ExtractFriendResult(friend) );
        }
    }

    private void ManageFriendRequest(IDictionary<string, object> resultDictionary)
    {
        // Requires the list built by ManageFriendsRequest; before that it is null.
        friendsToggleData.Add(ExtractFriendResult(resultDictionary));
    }

    private Friend ExtractFriendResult(IDictionary<string, object> friend)
    {
        string id = friend["id"] as string;
        string name = friend["name"] as string;

        return new Friend(id, name);
    }

    private void ManageFacebookError(IGraphResult result)
    {
        Debug.Log("error + " + result.Error);
        IDictionary<string, object> resultDictionary = result.ResultDictionary;


        // OAuthException errors return here and are logged only through the error text above.
        if ((string)resultDictionary["type"] == "OAuthException")
            return;

        // Only the listed codes print the response message; any other code leaves just the error
        // text logged above.
        switch ((int)resultDictionary["code"])
        {
            case 1:
            case 2:
            case 4:
            case -99:
            case 10:
            case 17:
            case 102:
            case 341:
            case 506:
            case 1609005:
                Debug.Log((string)resultDictionary["message"]);
                break;
        }
    }

    private void ShareLinkCallback(IShareResult result)
    {
        // A cancelled share goes through this branch too, so its log line may show an empty error.
        if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("ShareLink Error: " + result.Error);
        }
        else if (!string.IsNullOrEmpty(result.PostId))
        {
            // Print post identifier of the shared content
            Debug.Log(result.PostId);
        }
        else
        {
            // Share succeeded without postID
            Debug.Log("ShareLink success!");
        }
    }


    private void onHideUnity(bool isUnityShown)
    {
        Debug.Log("Is game shown: " + isUnityShown);
    }

    private void onInitComplete()
    {
        // A failed initialization is only logged; nothing here tries again.
        if (!FB.IsInitialized)
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    private void AuthCallback(ILoginResult result)
    {

        // Checks run in order: error, then cancellation, then a non-empty raw result counts as
        // success, and anything left is treated as an empty response.
        if (result == null)
        {
            Debug.Log("Null Response");
            return;
        }
        // Some platforms return the empty string instead of null.
        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("Error Response: " + result.Error);
        }
        else if (result.Cancelled)
        {
            Debug.Log("Cancelled Response: " + result.RawResult);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            Debug.Log("Success Response: " + result.RawResult);

            string userId = result.ResultDictionary["user_id"] as string;

            // The profile is requested only while none is held, so logging in again with a profile
            // already stored does not refresh it.
            if (userData == null)
            {
                GetUserData();
            }
        }
        else
        {
            Debug.Log("Empty Response");
        }
    }

    private void FacebookInviteCallback(IAppInviteResult result)
    {
    }
    #endregion

}
