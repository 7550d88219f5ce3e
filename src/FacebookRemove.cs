/*
 * Removes a friend: tells the server, drops the id-and-name entry from FacebookManager's remove
 * list, then removes it from the hub scroll.
 */
using UnityEngine;
using UnityEngine.UI;

public class FacebookRemove : FacebookUIInteraction
{
    #region Methods

    public void RemoveFriend()
    {
        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.RemoveFriend, fId);
        FacebookManager.Instance.RemoveFromRemoveToggleData(fId, NameUI.text);
        FHManager.RemoveFromScroll(fId);
    }

    #endregion
}
