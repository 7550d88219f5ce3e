/*
 * Each frame, resizes the text and this RectTransform to twice the text's preferred width and
 * height.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerAutoFitScrolling : MonoBehaviour
{
    public Text text;

    private void Update()
    {
        text.rectTransform.sizeDelta = new Vector2(text.preferredWidth * 2, text.preferredHeight * 2);
        GetComponent<RectTransform>().sizeDelta = new Vector2(text.preferredWidth * 2, text.preferredHeight * 2);
    }
}
