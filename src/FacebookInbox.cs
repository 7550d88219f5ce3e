/*
 * AcceptFriend sends an AcceptFriend request and passes fId and the shown name to FacebookManager
 * and fId to FHManager, while CancelInvite sends CancelInvite and removes the entry from inbox
 * toggle data.
 */
using UnityEngine;
using UnityEngine.UI;

public class FacebookInbox : FacebookUIInteraction {
    public void AcceptFriend()
    {
        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.AcceptFriend, fId);
        FacebookManager.Instance.AddIntoRemoveToggleData(fId,NameUI.text);
        FHManager.AcceptFriend(fId);
    }

    public void CancelInvite()
    {
        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.CancelInvite, fId);
        FacebookManager.Instance.RemoveFromInboxToggleData(fId, NameUI.text);
    }
}
