/*
 * When enabled, sets the attached Text to the localized label followed by pm.level + 1; an empty
 * label leaves the text unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class RunnerLabelPause : MonoBehaviour
{
    public string LabelName;
    public PlayerManager pm;

    public void SetLabelName(string s)
    {
        LabelName = s;
    }

    protected virtual void OnEnable()
    {
        string title = GetLabel();
        if (title.Length > 0)
            GetComponent<Text>().text = title + " " + (pm.level + 1);
    }

    protected virtual string GetLabel()
    {
            return Localization.Instance.GetLabel(LabelName);
    }

}
