/*
 * Hides the watched Image's GameObject once its alpha is exactly zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheckAlpha : MonoBehaviour {

    public Image toCheck;

    void Update()
    {
        if (toCheck.color.a == 0)
        {
            toCheck.gameObject.SetActive(false);
        }
    }
}
