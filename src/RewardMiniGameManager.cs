/*
 * Shows the three reward thumbnails of a world for mini-golf or runner and unlocks them by how
 * many courses of that world the player has validated. updateReward loads the sprites by world
 * number and counts the matching profile's records for course world-1 with a validated reward. It
 * then lights up each reward whose threshold of 3, 6 or 9 is reached and dims the rest.
 */
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;

public class RewardMiniGameManager : MonoBehaviour {


	public Image obj1;
	public GameObject lock1;
	public GameObject fxVictory1;
	public Image obj2;
	public GameObject lock2;
	public GameObject fxVictory2;
	public Image obj3;
	public GameObject lock3;
	public GameObject fxVictory3;
	public GameObject myProfile;
	public bool miniGolf;



	public void updateReward(int world ){
		int nbReward = 0;
		if (miniGolf) {
			// The sprite suffixes _3, _6 and _9 match the unlock thresholds; above world 2 the
			// third reward is a hat instead of a decoration.
			obj1.sprite = Resources.Load<Sprite>("City Builder/Thumb/deco/deco_minigolf_"+world.ToString()+"_3");
			obj2.sprite = Resources.Load<Sprite> ("City Builder/Thumb/deco/deco_minigolf_"+world.ToString()+"_6");
			if (world <= 2)
				obj3.sprite = Resources.Load<Sprite> ("City Builder/Thumb/deco/deco_minigolf_"+world.ToString()+"_9");
			else
				obj3.sprite = Resources.Load<Sprite> ("City Builder/Thumb/Hats/hat_minigolf_"+world.ToString()+"_9");
				
			MiniGolfProfileManager profile = myProfile.GetComponent<MiniGolfProfileManager>();
			// Course is parsed as an integer, so world 1 counts course "0". Mini-golf checks the
			// first reward of a record, while runner checks the last one and skips records without
			// rewards.
			nbReward = profile.CurrentMiniGolfProfile.MiniGolfRecord.FindAll(x => int.Parse(x.Course) == world-1 && x.Rewards[0].validate == true).Count;
			
		} else {
			obj1.sprite = Resources.Load<Sprite>("City Builder/Thumb/deco/deco_runner_"+world.ToString()+"_3");
			obj2.sprite = Resources.Load<Sprite> ("City Builder/Thumb/deco/deco_runner_"+world.ToString()+"_6");
			if (world <= 2)
				obj3.sprite = Resources.Load<Sprite> ("City Builder/Thumb/deco/deco_runner_"+world.ToString()+"_9");
			else
				obj3.sprite = Resources.Load<Sprite> ("City Builder/Thumb/Hats/hat_runner_"+world.ToString()+"_9");
			
			RunnerProfileManager profile = myProfile.GetComponent<RunnerProfileManager>();
			nbReward = profile.CurrentRunnerProfile.RunnerRecord.FindAll(x => int.Parse(x.Course) == world-1 && x.Rewards.Count > 0 && x.Rewards[x.Rewards.Count - 1].validate == true).Count;
		}

		// Example: 7 validated courses unlock the first two rewards, and the third stays locked
		// and dimmed.
		if (nbReward >= 3) {
			obj1.color = Color.white;
			lock1.SetActive(false);
			fxVictory1.SetActive(true);
		} else {
            // A dark grey tint together with the lock object marks a reward not yet earned.
            obj1.color = new Color(0.25f, 0.25f, 0.25f, 255);
            lock1.SetActive(true);
			fxVictory1.SetActive(false);
		}
		if (nbReward >= 6) {
			obj2.color = Color.white;
			lock2.SetActive(false);
			fxVictory2.SetActive(true);
		} else {
            obj2.color = new Color(0.25f, 0.25f, 0.25f, 255);
            lock2.SetActive(true);
			fxVictory2.SetActive(false);
		}
		if (nbReward >= 9) {
			obj3.color = Color.white;
			lock3.SetActive(false);
			fxVictory3.SetActive(true);
		} else {
            obj3.color = new Color(0.25f, 0.25f, 0.25f, 255);
            lock3.SetActive(true);
			fxVictory3.SetActive(false);
		}
	}
}
