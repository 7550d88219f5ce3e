/*
 * Shows a reward as unlocked once the social level passes its own level or social XP reaches 5000,
 * and as locked otherwise, checking every frame.
 */
using UnityEngine;

public class SocialReward : MonoBehaviour
{

    public GameObject Lock;
    public GameObject Unlock;
    private int lvl;

    public void Init(int lvl)
    {
        this.lvl = lvl;
    }

    void Update()
    {
        if (FriendsProfileManager.socialProfile == null)
        {
            return;
        }

        // Level 2 unlocks at social level 3, not 2; Lock's active state is checked so the objects
        // are toggled only on a change.
        if (lvl < FriendsProfileManager.socialProfile.socialLvl)
        {
            if (Lock.activeSelf)
            {
                Lock.SetActive(false);
                Unlock.SetActive(true);
            }
        }
        else if (FriendsProfileManager.socialProfile.socialXP >= 5000)
        {
            if (Lock.activeSelf)
            {
                Lock.SetActive(false);
                Unlock.SetActive(true);
            }
        }
        else
        {
            if (!Lock.activeSelf)
            {
                Lock.SetActive(true);
                Unlock.SetActive(false);
            }
        }


    }
}
