using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Super Class for the UI changing the name + facebook data
/// </summary>
public class FacebookUIInteraction : MonoBehaviour
{
    public FriendsHubManager FHManager;

    public Text NameUI;

    protected string fId;

    /// <summary>
    /// Called each time a pooled row is reused for another friend.
    /// </summary>
    public void init(string id, string name, FriendsHubManager fhm)
    {
        fId = id;
        NameUI.text = name;

        FHManager = fhm;
    }
}
