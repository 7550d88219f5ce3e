/*
 * Fills the level-up popup for a given level with the level number, a medal sprite by level band,
 * up to two unlock entries and a follow-up dialogue. The unlock data for level n is read at index
 * n of XpCap.listobjUnlock. Each entry is a slash-separated path whose second-to-last segment
 * decides how its title and level text appear. A dialogue whose start condition matches this level
 * is loaded into the dial and decides whether the dial continues or closes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;


public class CityBuilderPopupLvlUp : MonoBehaviour
{
    
	public Text UILevel;
	public Image picElement1;
	public Image picElement2;
	public Text titleElement1;
	public Text titleElement2;

    public Text levelElement1;
	public Text levelElement2;

	public Image picMedal;

	public CityBuilderDial dial;

    public void UpdatePopup(int level)
    {
		SetUILevel (level);
		SetMedal (level);
 
		// Without an unlock entry at this index, only the level text and medal change, and
		// dial.actionAfterDial keeps its earlier value.
		if (CityBuilderProfileManager.XpCap.listobjUnlock.Count > level) {

			XMLStructure.XpCap.objUnlock objUnloxkEl = CityBuilderProfileManager.XpCap.listobjUnlock [level];
           
			string[] s1 = objUnloxkEl.obj1.Split ('/');
			string[] s2 = objUnloxkEl.obj2.Split ('/');




            // An empty first segment, as an empty obj1 gives, hides the whole element block; any
            // other value needs at least two segments.
            if (s1 [0] != string.Empty) {
				picElement1.transform.parent.parent.gameObject.SetActive (true);
				// For ordinary unlocks the last segment ends in a level after an underscore: a
				// last segment of Mill_3 gives the label key Mill and the text "niveau 3".
				if (s1 [s1.Length - 2] != "MiniGame" && s1 [s1.Length - 2] != "Plot" && s1[s1.Length - 2] != "Relic"){
					string[] ss1 = s1 [s1.Length - 1].Split ('_');
					if (ss1 [0] == string.Empty) {
						picElement1.transform.parent.parent.gameObject.SetActive (false);
					} else {
						picElement1.transform.parent.parent.gameObject.SetActive (true);
					}
					titleElement1.text = Localization.Instance.GetLabel (s1 [s1.Length - 1].Remove (s1 [s1.Length - 1].Length - 2));

					levelElement1.text = "niveau " + ss1 [ss1.Length - 1];
				}else if(s1 [s1.Length - 2] == "MiniGame" || s1 [s1.Length - 2] == "Relic"){
					string clearObj1 = s1 [s1.Length - 1].Remove (s1 [s1.Length - 1].Length - 2);
					titleElement1.text = Localization.Instance.GetLabel (clearObj1);
					levelElement1.text = " ";
				}else{
					titleElement1.text = Localization.Instance.GetLabel (s1 [s1.Length - 1]);
					levelElement1.text = " ";
				}

            } else {
				 picElement1.transform.parent.parent.gameObject.SetActive (false);
			}

			Sprite image = new Sprite();

			// Thumbnails load from City Builder/Thumb/ plus the full path, with Plot/ swapped for
			// Icons/; this swap is stored back into the shared unlock entry after s1 was split.
			if(objUnloxkEl.obj1.Contains("Plot")){
				objUnloxkEl.obj1 = objUnloxkEl.obj1.Replace("Plot/","Icons/");
				image = Resources.Load<Sprite>("City Builder/Thumb/" + objUnloxkEl.obj1);
			}else{
				image = Resources.Load<Sprite>("City Builder/Thumb/" + objUnloxkEl.obj1);
			}
			picElement1.sprite = image;

			if (s2 [0] != string.Empty) {

				// The second element follows the same rules, except that every branch sets its
				// visibility and the Plot/ swap stays in a local string.
				if (s2 [s2.Length - 2] != "MiniGame" && s2 [s2.Length - 2] != "Plot" && s2[s2.Length - 2] != "Relic") {
					string[] ss2 = s2 [s2.Length - 1].Split ('_');
					titleElement2.text = Localization.Instance.GetLabel (s2 [s2.Length - 1].Remove (s2 [s2.Length - 1].Length - 2));
					if (ss2 [0] == string.Empty) {
						picElement2.transform.parent.parent.gameObject.SetActive (false);
					} else {
						picElement2.transform.parent.parent.gameObject.SetActive (true);
                    }

					Sprite image2 = new Sprite();
					image2 = Resources.Load<Sprite>("City Builder/Thumb/" + objUnloxkEl.obj2);
					picElement2.sprite = image2;

					levelElement2.text = "niveau " + ss2 [ss2.Length - 1];
				}
				else{
					picElement2.transform.parent.parent.gameObject.SetActive (true);
					if(s2 [s2.Length - 2] == "MiniGame" || s2 [s2.Length - 2] == "Relic"){
						string clearObj2 = s2 [s2.Length - 1].Remove (s2 [s2.Length - 1].Length - 2);
						titleElement2.text = Localization.Instance.GetLabel (clearObj2);
						levelElement2.text = " ";
					}else{
						titleElement2.text = Localization.Instance.GetLabel (s2 [s2.Length - 1]);
						levelElement2.text = " ";
					}

					Sprite image2 = new Sprite();
					image2 = Resources.Load<Sprite>("City Builder/Thumb/" + objUnloxkEl.obj2.Replace("Plot/","Icons/"));
					picElement2.sprite = image2;
				}


            } else {
				picElement2.transform.parent.parent.gameObject.SetActive (false);
			}



			// The first dialogue with a level start condition and this exact level is used, and
			// its first line is shown at once.
			XMLStructure.DialogueEditor.Dialogue dia = CityBuilderProfileManager.Dial.dialoguesData.Find (x => x.startCondition == XMLStructure.DialogueEditor.StartCondition.lvl && x.level == level);
            if (dia != null) {
                dial.actionAfterDial = CityBuilderDial.AfterDial.dialogue;
                dial.ActiveCollect (false);
                dial.ActiveObjectifCounter(false);
                dial.ActiveReward(false);
                dial.SetDialogueCharacter(dia.dialogues[0].character);
                dial.SetText(dia.dialogues[0].dialogue, string.Empty, string.Empty);
                dial.SetDialogue(dia);
                // With more than one line the dial goes on to the rest of the lines; with a single
                // line it closes.
                if (dia.dialogues.Count > 1)
                {
                    dial.actionAfterDial = CityBuilderDial.AfterDial.multiDial;
                }
                else
                {
                    dial.actionAfterDial = CityBuilderDial.AfterDial.close;
                }
            }
            else {
				dial.actionAfterDial = CityBuilderDial.AfterDial.close;
			}
		}
    }

	public void SetMedal(int level){

		// Level 25, for example, falls in the 20 band and gets xp20.
		if (level >= 40)
			picMedal.sprite = Resources.Load<Sprite>("City Builder/Thumb/Icons/xp40");
		else if (level >= 30)//level >= 30
			picMedal.sprite = Resources.Load<Sprite>("City Builder/Thumb/Icons/xp30");
		else if (level >= 20)//level >= 20
			picMedal.sprite = Resources.Load<Sprite>("City Builder/Thumb/Icons/xp20");
		else if (level >= 10)
			picMedal.sprite = Resources.Load<Sprite>("City Builder/Thumb/Icons/xp10");
		else//level < 10
			picMedal.sprite = Resources.Load<Sprite>("City Builder/Thumb/Icons/xp");

	}

	public void SetActive(bool _bool){
		gameObject.SetActive (true);
	}

	public void SetUILevel(int level){
		UILevel.text = level.ToString ();
	}

}
