/*
 * Runs the paged friend panels with three tabs (inbox, remove, and Facebook friends to add), each
 * shown through a pool of ten reusable rows. On the first frame the SDK reports a login, it asks
 * FacebookManager for the friends list, for the name of every pending invitation and of every
 * known player with a Facebook id, and then builds the three pools. Later frames and the arrow and
 * toggle handlers redraw the visible tab by copying a ten-entry slice of FacebookManager's list
 * into the rows. PageOnToggle keeps the current page of each tab: 0 inbox, 1 remove, 2 Facebook.
 * While initialized but logged out, every frame disconnects from the game server.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Facebook.Unity;

/// <summary>
/// Allow to handle information about facebook users
/// </summary>
public class FacebookUIManager : MonoBehaviour
{
    #region Public Field

    public FriendsHubManager FHManager;
    public Transform HolderToAddFriend;
    public Transform HolderToInbox;
    public Transform HolderToRemoveFriend;

    public Toggle FacebookToggle;
    public Toggle InboxToggle;
    public Toggle RemoveToggle;

    public Text PageNumber;

    public Button LeftArrow;
    public Button RightArrow;

    #endregion

    #region Private Field

    /// <summary>
    /// Set once and never cleared here, so the requests and pools are created once per component.
    /// </summary>
    private bool initFacebookPage = false;

    private List<FacebookUIInteraction> facebookObject;
    private List<FacebookUIInteraction> inboxObject;
    private List<FacebookUIInteraction> removeObject;

    private int[] PageOnToggle = new int[3];
    
    #endregion

    #region Unity Method

    private void Update()
    {
        if (FB.IsInitialized)
        {
            if (FB.IsLoggedIn == true)
            {
                #region InitUI
                if (!initFacebookPage)
                {
                    initFacebookPage = true;
                    FacebookManager.Instance.GetFriends();

                    foreach(string fId in FriendsProfileManager.SocialProfile.socialInvitation)
                    {
                        FacebookManager.Instance.GetInboxName(fId);
                    }

                    foreach (XMLStructure.Social.SocialPlayer player in FriendsProfileManager.SocialProfile.players)
                    {
                        // Players with an empty facebookId get no name lookup.
                        if (player.facebookId != string.Empty)
                        {
                            FacebookManager.Instance.GetRemoveName(player.facebookId);
                        }
                    }

                    // The pools are built in the same frame, so the redraw below already has rows
                    // to fill when the lists arrive.
                    GenerateInboxPage();
                    GenerateRemovePage();
                    GenerateFacebookPage();
                }
                #endregion

                #region UpdatePage

                // Once the inbox list exists, the inbox pool is redrawn every frame, whichever tab
                // is shown.
                if (FacebookManager.Instance.InboxToggleData != null)
                {
                    UpdatePage(inboxObject);
                }

                // At most one further tab is redrawn per frame, checked in the order remove,
                // inbox, Facebook, and only when that tab's toggle is on.
                if (FacebookManager.Instance.removeDataChanged && RemoveToggle.isOn)
                {
                    UpdatePage(removeObject);
                }
                else if (FacebookManager.Instance.inboxDataChanged && InboxToggle.isOn)
                {
                    UpdatePage(inboxObject);
                }
                else if (FacebookManager.Instance.friendsDataChanged && FacebookToggle.isOn)
                {
                    UpdatePage(facebookObject);
                }

                #endregion
            }
            else
            {
                // Runs every frame while the SDK is initialized but not logged in.
                NetManager.Instance.Disconnect();
                return;
            }
        }
    }

    #endregion

    #region Public Method

    /// <summary>
    /// occur click : Next
    /// </summary>

    public void NextPage()
    {
        // After moving forward there is always an earlier page, so the left arrow becomes usable.
        LeftArrow.interactable = true;
        if (InboxToggle.isOn)
        {
            PageOnToggle[0]++;
            // Example: 25 entries gives (25 - 1) / 10 = 2, capped at 5; the right arrow is disabled
            // once the page index reaches that limit.
            int limit = (FacebookManager.Instance.InboxToggleData.Count - 1) / 10;
            ManageArrowStatus(PageOnToggle[0], Mathf.Min(limit, 5), RightArrow);

            UpdatePage(inboxObject);
        }
        else if (RemoveToggle.isOn)
        {
            PageOnToggle[1]++;
            int limit = (FacebookManager.Instance.RemoveToggleData.Count - 1) / 10;
            ManageArrowStatus(PageOnToggle[1], Mathf.Min(limit, 5), RightArrow);

            UpdatePage(removeObject);
        }
        else if (FacebookToggle.isOn)
        {
            PageOnToggle[2]++;
            int limit = (FacebookManager.Instance.FriendsToggleData.Count - 1) / 10;
            ManageArrowStatus(PageOnToggle[2], Mathf.Min(limit, 5), RightArrow);

            UpdatePage(facebookObject);
        }
    }

    /// <summary>
    /// occur click : Previous
    /// </summary>
    public void PreviousPage()
    {
        RightArrow.interactable = true;
        if (InboxToggle.isOn)
        {
            PageOnToggle[0]--;
            // With 0 as nb, the left arrow is disabled once the page index reaches 0; going from
            // page 1 back to page 0 disables it.
            ManageArrowStatus(0, PageOnToggle[0], LeftArrow);

            UpdatePage(inboxObject);
        }
        else if (RemoveToggle.isOn)
        {
            PageOnToggle[1]--;
            ManageArrowStatus(0, PageOnToggle[1], LeftArrow);

            UpdatePage(removeObject);
        }
        else if (FacebookToggle.isOn)
        {
            PageOnToggle[2]--;
            ManageArrowStatus(0, PageOnToggle[2], LeftArrow);

            UpdatePage(facebookObject);
        }
    }

    /// <summary>
    /// Linked with toggle "Facebook"(sign)/Inbox/Remove/
    /// </summary>
    public void ChangleToggle()
    {
        // Switching tabs redraws the newly selected one and keeps the page it had before.
        if (InboxToggle.isOn)
        {
            UpdatePage(inboxObject);
        }
        else if (RemoveToggle.isOn)
        {
            UpdatePage(removeObject);
        } else if (FacebookToggle.isOn)
        {
            UpdatePage(facebookObject);
        }
    }
    #endregion

    #region Private Method

    private void UpdatePageText()
    {
        if (InboxToggle.isOn)
        {
            // Pages are stored from 0 and shown from 1, so index 0 displays "1".
            PageNumber.text = (PageOnToggle[0] + 1).ToString();
        }
        else if (RemoveToggle.isOn)
        {
            PageNumber.text = (PageOnToggle[1] + 1).ToString();
        }
        else if (FacebookToggle.isOn)
        {
            PageNumber.text = (PageOnToggle[2] + 1).ToString();
        }
    }

    /// <summary>
    /// Copies entries page*10 through page*10+9 of the matching list into the rows, initializing
    /// one row per entry and hiding the rest. For example, 13 remove entries on page 1 fill rows 0
    /// to 2 from entries 10 to 12 and hide rows 3 to 9. The page label follows the active toggle,
    /// and a null list returns after only the label changes.
    /// </summary>
    private void UpdatePage(List<FacebookUIInteraction> lFacebookInteraction)
    {
        List<FacebookManager.Friend> tempList = new List<FacebookManager.Friend>();
        UpdatePageText();
        int j = 0;

        // The branch is chosen by the component type of the pool's rows, so callers select the tab
        // by passing its pool.
        if (lFacebookInteraction[0] is FacebookInbox)
        {
            if (FacebookManager.Instance.InboxToggleData == null)
            {
                return;
            }
            j = PageOnToggle[0] * 10;
            for (int i = j; i < j + 10 && i < FacebookManager.Instance.InboxToggleData.Count; i++)
            {
                tempList.Add(new FacebookManager.Friend(FacebookManager.Instance.InboxToggleData[i].Id, FacebookManager.Instance.InboxToggleData[i].Name));
            }

            int index;
            for (index = 0; index < tempList.Count; index++)
            {
                inboxObject[index].init(tempList[index].Id, tempList[index].Name, FHManager);
                inboxObject[index].gameObject.SetActive(true);
            }

            for (; index < inboxObject.Count; index++)
            {
                inboxObject[index].gameObject.SetActive(false);
            }
        }
        else if (lFacebookInteraction[0] is FacebookRemove)
        {
            if (FacebookManager.Instance.RemoveToggleData == null)
            {
                return;
            }
            j = PageOnToggle[1] * 10;
            for (int i = j; i < j + 10 && i < FacebookManager.Instance.RemoveToggleData.Count; i++)
            {
                tempList.Add(new FacebookManager.Friend(FacebookManager.Instance.RemoveToggleData[i].Id, FacebookManager.Instance.RemoveToggleData[i].Name));
            }

            int index;
            for (index = 0; index < tempList.Count; index++)
            {
                removeObject[index].init(tempList[index].Id, tempList[index].Name, FHManager);
                removeObject[index].gameObject.SetActive(true);
            }

            for (; index < inboxObject.Count; index++)
            {
                removeObject[index].gameObject.SetActive(false);
            }
        }
        else if (lFacebookInteraction[2] is FacebookAddFriend)
        {
            if (FacebookManager.Instance.FriendsToggleData == null)
            {
                return;
            }
            j = PageOnToggle[2] * 10 ;
            for (int i = j; i < j + 10 && i < FacebookManager.Instance.FriendsToggleData.Count; i++)
            {
                tempList.Add(new FacebookManager.Friend(FacebookManager.Instance.FriendsToggleData[i].Id, FacebookManager.Instance.FriendsToggleData[i].Name));
            }

            int index;
            for (index = 0; index < tempList.Count; index++)
            {
                facebookObject[index].init(tempList[index].Id, tempList[index].Name, FHManager);
                facebookObject[index].gameObject.SetActive(true);
            }

            for (; index < inboxObject.Count; index++)
            {
                facebookObject[index].gameObject.SetActive(false);
            }
        }

    }

    private void GenerateInboxPage()
    {
        inboxObject = new List<FacebookUIInteraction>();

        GameObject goInboxFriend = PreloadAssets.Instance.GetAssets("InboxFriend");

        // Ten rows per pool matches the ten-entry page that UpdatePage fills.
        for (int i = 0; i < 10; i++)
        {
            GameObject instance = Instantiate(goInboxFriend);
            // Passing false keeps the prefab's local layout under the holder instead of preserving
            // its world position.
            instance.transform.SetParent(HolderToInbox, false);
            // Renaming gives the instance the prefab's name instead of Unity's "(Clone)" suffix.
            instance.name = goInboxFriend.name;

            FacebookInbox FI = instance.GetComponent<FacebookInbox>();
            inboxObject.Add(FI);
        }

        // Each newly built pool starts its tab on the first page.
        PageOnToggle[0] = 0;
    }

    private void GenerateRemovePage()
    {
        removeObject = new List<FacebookUIInteraction>();

        GameObject goRemoveFriend = PreloadAssets.Instance.GetAssets("RemoveFriend");

        for (int i = 0; i < 10; i++)
        {
            GameObject instance = Instantiate(goRemoveFriend);
            instance.transform.SetParent(HolderToRemoveFriend, false);
            instance.name = goRemoveFriend.name;

            FacebookRemove FR = instance.GetComponent<FacebookRemove>();
            removeObject.Add(FR);
        }

        PageOnToggle[1] = 0;
    }

    private void GenerateFacebookPage()
    {
        facebookObject = new List<FacebookUIInteraction>();

        GameObject goAddFriend = PreloadAssets.Instance.GetAssets("AddFriend");

        for (int i = 0; i < 10; i++)
        {
            GameObject instance = Instantiate(goAddFriend);
            instance.transform.SetParent(HolderToAddFriend, false);
            instance.name = goAddFriend.name;

            FacebookAddFriend FAF = instance.GetComponent<FacebookAddFriend>();
            facebookObject.Add(FAF);
        }

        PageOnToggle[2] = 0;
    }

    /// <summary>
    /// Disables the arrow when nb reaches limit. NextPage passes the page and the last allowed
    /// page, and PreviousPage passes 0 and the page.
    /// </summary>
    private void ManageArrowStatus( int nb, int limit, Button arrow)
    {
        if (nb >= limit)
        {
            arrow.interactable = false;
        }
        else
        {
            arrow.interactable = true;
        }
    }
    #endregion
}
