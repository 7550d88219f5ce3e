/*
 * Sends friend invitations through NetManager, either to a typed player id or to the inherited
 * fId.
 */
using UnityEngine;
using UnityEngine.UI;

public class FacebookAddFriend : FacebookUIInteraction
{
    public Text InputId;
    public void SendInviteByPlayerId()
    {
        int _id = 0;
        // Non-numeric input sends nothing, and a parsed id is re-formatted to plain decimal before
        // sending.
        if (int.TryParse(InputId.text, out _id))
        {
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Invitation, _id.ToString());
        }

    }

    public void SendInvite()
    {
        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Invitation, fId);
    }
}
