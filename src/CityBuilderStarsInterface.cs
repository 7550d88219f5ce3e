/*
 * Colors the first nbStars star images opaque white once the player save exists, checking every
 * frame until then and doing it only once.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityBuilderStarsInterface : MonoBehaviour
{
    public List<GameObject> stars;
    private bool init = false;


    void Update()
    {
        if (CityBuilderProfileManager.playerSave != null && !init)
        {
            init = true;
            UpdateStars();
        }
    }
    public void UpdateStars()
    {

        // stars must hold at least nbStars entries, and images past that count are never reset.
        for (int i = 0; i < CityBuilderProfileManager.playerSave.player.nbStars; i++)
        {
            stars[i].GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 1);
        }
    }

}
