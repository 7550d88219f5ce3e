/*
 * Runs the hero panel of the city builder: a dressing menu that shows a spinning 3D preview of one
 * hero with head, chest and tool accessories attached and a row of inventory buttons per slot,
 * plus a task list split into construction, available, extra and locked sections. ClickMenuHero
 * rebuilds the whole menu in a fixed order: refresh inventory stocks, record what every hero wears
 * (DetectUsedItems), spawn the body (LoadHero), attach accessories to that body
 * (LoadHetSetPreview), then fill the slot buttons and hints. ClickTask instantiates task rows into
 * listInterface, and ClearTask or clearInterface destroy them. The currentFocusHero index is
 * shared by ClickHero, ClearMenuHero, ClearPreviewAndLoadNextHero and CanLure, each reading it in
 * its own way. Update spins the preview or follows a drag, and toggles the lure animation every
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine.UI;
using static XMLStructure;
using static XMLStructure.Currencies;
using static XMLStructure.HeroAccessories;
using static XMLStructure.HeroEffects;
using static XMLStructure.HerosModel;
using System.Linq;
using System;
using static XMLStructure.CityBuilderInventory;
using static XMLStructure.CityBuilderTasks;

/// <summary>
/// MonoBehaviour holding both the dressing-room menu and the task list for the heroes in listHero;
/// its lists and preview objects persist between openings and are torn down and rebuilt on each
/// click.
/// </summary>
public class CityBuilderInterfaceHeros : MonoBehaviour
{
	#region attribut
	/// <summary>
	/// Prefab cloned once per head item in DrawDressingItemsInUI; the clone must carry a
	/// CityBuilderButtonHead, a "btn" child with Image and Button, a "selected" child, and a fifth
	/// child (index 4) used as the wearer badge.
	/// </summary>
	public GameObject HeadInterface;
	/// <summary>
	/// Prefab cloned once per chest item, with the same child layout that DrawDressingItemsInUI
	/// expects from the head prefab.
	/// </summary>
	public GameObject ChestInterface;
	/// <summary>
	/// Prefab cloned once per tool item, with the same child layout that DrawDressingItemsInUI
	/// expects from the head prefab.
	/// </summary>
	public GameObject ToolInterface;
	/// <summary>
	/// Prefab cloned once per accessory set the player owns at least one piece of; its "btn" child
	/// holds a Button and, at child index 1, a Text for the set name.
	/// </summary>
	public GameObject SetInterface;

	/// <summary>
	/// Head items in the player's inventory, re-read from CityBuilderManager each time
	/// ClickMenuHero runs; each Item's Name doubles as the accessory id and the thumbnail file
	/// name.
	/// </summary>
	public List<Item> headSetStock;
	/// <summary>
	/// Chest items, refreshed alongside headSetStock; Name is used both as the accessory id and
	/// under the "Thumb/Sets" folder for its sprite.
	/// </summary>
	public List<Item> chestSetStock;
	/// <summary>
	/// Tool items, refreshed alongside headSetStock; Name is used both as the accessory id and
	/// under the "Thumb/Sets" folder for its sprite.
	/// </summary>
	public List<Item> toolSetStock;

	/// <summary>
	/// Source of the inventory lists (through its CityBuilderManager component) and of CBM, which
	/// gives access to the tutorial state, shop, camera and the in-game HUD widgets.
	/// </summary>
	public CityBuilderHerosManager herosManager;

	/// <summary>
	/// Task list panel; ClickTask turns it on and ClearTask or clearInterface turn it off, and
	/// ClickHero clears tasks only while it is active.
	/// </summary>
	public GameObject HUDListInterface;
    /// <summary>
    /// Anchor for head buttons: each clone is parented here and placed at its local position plus
    /// 300 units to the right per index.
    /// </summary>
    public GameObject HUDRefHead;
    public GameObject HUDRefChest;
    public GameObject HUDRefTool;
	public GameObject HUDRefSet;
	/// <summary>
	/// Every slot and set button created by DrawDressingItemsInUI; they are destroyed when the menu
	/// is reopened, cleared or advanced to the next hero.
	/// </summary>
	public List<GameObject> listButton;
	public List<GameObject> listSetsGO;
	public bool listTaskOpen;
	/// <summary>
	/// Root of the hero menu; ClickMenuHero expects a "HeroPreview/Hint/bg" path under it whose
	/// first child holds the effect icon and text.
	/// </summary>
	public GameObject MenuHero;
	public bool MenuHeroOpen;
	public Text MenuName;
	/// <summary>
	/// The body preview is parented to this transform's parent and copies its local position,
	/// rotation and scale, so moving this object moves where the hero appears.
	/// </summary>
	public Transform mesh3DPos;
	/// <summary>
	/// Navigation anchor for the task list: its grandparent holds the "primary", "secondary",
	/// "tertiary", "disabled", "division0" and "division2" containers, and its great-grandparent
	/// carries the ScrollRect.
	/// </summary>
	public Transform positionRef;
    public GameObject statHero;
	/// <summary>
	/// Prefab for one task row; its first child must hold "Task", "Timer", "Reward" and "bg"
	/// children and a CityBuilderTaskButton-style CityBuilderButtonTask component.
	/// </summary>
	public GameObject TaskInterface;

	/// <summary>
	/// Thumbnail of the hero the next ClickHero call will focus; set to hero 1 in Start and updated
	/// by ClickHero.
	/// </summary>
	public Image HUDIcon;
	/// <summary>
	/// Background tint for rows rewarding soft currency, and the fallback for any currency other
	/// than Smiley.
	/// </summary>
	public Color colorSC;
	/// <summary>
	/// Background tint for construction rows, which reward XP.
	/// </summary>
	public Color colorEXP;
	public Color colorSmiley;
	/// <summary>
	/// Shown while CanLure is true and hidden otherwise; Update resets its scale to one when it
	/// hides it.
	/// </summary>
	public GameObject LureAnim;
    public GameObject equippedHat;
    public GameObject equippedChest;
    public GameObject equippedTool;
    /// <summary>
    /// Turned on by CheckFullSetEquipped when all three equipped items carry the same set number.
    /// </summary>
    public GameObject fullSetFeedback;
    /// <summary>
    /// Shown in ClickMenuHero when the opened hero is busy.
    /// </summary>
    public GameObject busyHint;
	/// <summary>
	/// Title of the set hint: the localized set id when a full set is worn, otherwise the
	/// "hero_set" label.
	/// </summary>
	public Text setTextId;

    /// <summary>
    /// Slot selector used by UpdatePreviewItemSprite and UpdateItemHint to choose the matching
    /// button and hint object.
    /// </summary>
    public enum BodyPart
    {
        Hat,
        Chest,
        Tool
    }

    /// <summary>
    /// Dressing view; its children 3 to 6 hold the set, hat, chest and tool hints, each with the
    /// hint object at grandchild index 2.
    /// </summary>
    public GameObject dressingPanel;
    /// <summary>
    /// Stats view; ShowDressing keeps exactly one of it and dressingPanel active.
    /// </summary>
    public GameObject statsPanel;

	/// <summary>
	/// The single body instance shown in the menu; LoadHero destroys and replaces it, and Update
	/// rotates it only when it is not null.
	/// </summary>
	private GameObject heroBodyPreview;
    /// <summary>
    /// Spin factor for the idle rotation: Update turns the body by rotationActive * 5 degrees per
    /// second, so 10 gives 50 degrees per second.
    /// </summary>
    private int rotationActive = 10;
	/// <summary>
	/// Head accessory instance attached to the body; replaced on each LoadHetSetPreview call.
	/// </summary>
	private GameObject heroHeadPreview;
	private GameObject heroChestPreview;
	private GameObject heroToolPreview;
    /// <summary>
    /// Second copy of the tool placed on the body's mirrored anchor, created only when the tool's
    /// accessory data has DualWielding set.
    /// </summary>
    private GameObject heroToolDuplicatePreview;

	/// <summary>
	/// All task rows created by ClickTask, across every section; allocated in Start, emptied by
	/// ClearTask and clearInterface.
	/// </summary>
	private List<GameObject> listInterface;
	/// <summary>
	/// Shared hero cursor. ClickHero uses it as the index of the hero to click and then moves it
	/// one ahead; ClearMenuHero and ClearPreviewAndLoadNextHero read it as one past the focused
	/// hero; CanLure compares it directly with each index.
	/// </summary>
	public int currentFocusHero;

	/// <summary>
	/// Scratch list for ClickTask: first the regular available tasks, then overwritten with the
	/// extra set returned by FillTaskAvailable(true).
	/// </summary>
	private List<XMLStructure.CityBuilderTasks.Settings> myTask;
	#endregion

	/// <summary>
	/// The heroes this panel works on; looked up by Name everywhere, so names are expected to be
	/// unique.
	/// </summary>
	public List<CityBuilderHero> listHero{ get; set; }

    /// <summary>
    /// Head ids worn by any hero, the opened hero included; rebuilt by DetectUsedItems and read
    /// when drawing buttons and by FullSetAvailable.
    /// </summary>
    private List<string> headsetsInUse;
    /// <summary>
    /// Chest ids worn by any hero, excluding the "chest" placeholder; rebuilt by DetectUsedItems.
    /// </summary>
    private List<string> chestsetsInUse;
    /// <summary>
    /// Tool ids worn by any hero, excluding the "tool" placeholder; rebuilt by DetectUsedItems.
    /// </summary>
    private List<string> toolsetsInUse;

    /// <summary>
    /// When true, Update sets the preview's yaw from the horizontal drag instead of spinning it.
    /// </summary>
    private bool freeRotationMode = false;
    /// <summary>
    /// Screen x where the current drag started, from the mouse or, if present, the first touch.
    /// </summary>
    private float InitxPos;
    /// <summary>
    /// Preview yaw at the moment free rotation was switched on; Update adds the drag angle to it.
    /// </summary>
    private float OffsetYRotation;

	/// <summary>
	/// Replaces the first '@' and everything after it with the localized label of nameBuilding;
	/// strings without '@' come back unchanged. Example: "Build @ now" becomes "Build " followed by
	/// the label, so text after the marker is dropped.
	/// </summary>
	public string PopupText(string strbase, string nameBuilding)
	{
		string result = strbase;

		if (strbase.Contains("@")) {

			int tmp = result.IndexOf("@");
			result = result.Remove (tmp);
			result = result.Insert (tmp, Localization.Instance.GetLabel (nameBuilding));
		}

		return result;
	}

    #region CLICK

    /// <summary>
    /// Opens the dressing menu for the hero whose Name equals ID; ID must match a hero in listHero
    /// and a model in HerosModel, otherwise the lookups return null and the method throws when
    /// reading them.
    /// </summary>
    public void ClickMenuHero(string ID)
    {
        // Stocks are reloaded on every opening so buttons reflect purchases made since the last
        // time.
        headSetStock = herosManager.GetComponent<CityBuilderManager>().ListHeadInventory();
        chestSetStock = herosManager.GetComponent<CityBuilderManager>().ListChestInventory();
        toolSetStock = herosManager.GetComponent<CityBuilderManager>().ListToolInventory();


        //Detection des sets déjà utilisés
        DetectUsedItems();



        CityBuilderHero myHero = listHero.Find(delegate(CityBuilderHero x) {
			return x.Name == ID;
		});

		//Preview 3D Hero
		LoadHero (ID); 

		//Preview 3D set sur Body + ReLoad
		LoadHetSetPreview (ID);
		
		// Buttons from a previous opening are destroyed and the list cleared before
		// DrawDressingItemsInUI adds the new set.
		for (int i = 0; i < listButton.Count; i++) {
			
			Destroy (listButton [i]);
		}
		
		listButton.Clear ();
		MenuHero.SetActive (true);
		ShowIngameUI (false);
        
		// Puts the freshly spawned preview into animator state 0.
		heroBodyPreview.GetComponent<Animator> ().SetInteger ("state", 0);

		//RIGHT
		HeroModel _hero_ = CityBuilderProfileManager.HerosModel.listHero.Find (delegate(HeroModel x) {
			return x.name == ID;
		});

        /***Menu Hero Active Effect***/
        MenuHero.transform.FindChild("HeroPreview").FindChild("Hint").FindChild("bg").GetChild(0).GetComponentInChildren<Image>().sprite =
            ShopManagerV2.GetIconFromHeroEffect(_hero_.EffectList[0].Type);
        MenuHero.transform.FindChild("HeroPreview").FindChild("Hint").FindChild("bg").GetChild(0).GetComponentInChildren<Text>().text =
            StringFormatingTools.GetDescriptionFromAccessoryEffect(_hero_.EffectList[0]) + " " +
                StringFormatingTools.FormatFloatToDifferentialPercentage(_hero_.EffectList[0].EffectValue);

		// Child 5 of the stats object is assumed to hold a "gauge" Image, emptied here on every
		// opening.
		statHero.transform.GetChild(5).FindChild("gauge").GetComponent<Image>().fillAmount = 0.0f;
		MenuName.text = Localization.Instance.GetLabel (myHero.myHeroSave.name);

        if (myHero.myHeroSave.busy)
        {
            busyHint.SetActive(true);
        }
        else
        {
            busyHint.SetActive(false);
        }

        // Slot buttons first, then the inventory rows, then the set and item hints, all built for
        // the same hero.
        InitCBBHForPreviewItems(myHero);
        DrawDressingItemsInUI(myHero);
        CheckFullSetEquipped(myHero);
		
	}

    /// <summary>
    /// Fills the task list for the hero named ID in four sections: construction jobs (primary),
    /// regular tasks (secondary), extra tasks (tertiary), and greyed-out tasks for missing
    /// buildings (disabled). Every row goes into listInterface so one ClearTask call removes them
    /// all.
    /// </summary>
    public void ClickTask(string ID)
    {
        CityBuilderHero myHero = listHero.Find(x => x.Name == ID);

        // Scrolling is locked while the tutorial runs and re-enabled otherwise.
        if (herosManager.CBM.TutoManager.startTuto)
        {
            positionRef.parent.parent.parent.GetComponent<ScrollRect>().enabled = false;
        }
        else
        {
            positionRef.parent.parent.parent.GetComponent<ScrollRect>().enabled = true;
        }

        // Opening the task list clears the hero's new-competence flag.
        myHero.newComp = false;
        HUDListInterface.SetActive(true);
        myTask = myHero.myTaskManager.FillTaskAvailable(false);

        var constructTask = new List<CityBuilderTaskInGame.ConstructTask>();
        constructTask = myHero.myTaskManager.TaskConstruct();

        // One primary row per construction job returned by the hero's task manager.
        for (int i = 0; i < constructTask.Count; i++)
        {
            var constructTaskSetting = CityBuilderProfileManager.Buildings.BuildingsSettings.Find(
                x => x.Name == constructTask[i].targetBuildingID);

            // Relic buildings are left out when the player's soft currency is below the cost of
            // their first evolution level; for example a cost of 500 with 300 soft coins skips the
            // row.
            if (constructTaskSetting.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic)
            {
                if (constructTaskSetting.CurrentType ==
                    XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic)
                {
                    if (
                        ProfileManager.currentCurrencies.listOfCurrency.Find(delegate(LocalCurrency x)
                        {
                            return x.Id == XMLStructure.Currencies.TypeOfCurrency.Soft;
                        }).Amount < constructTaskSetting.BuildingsEvolutionSettings[0].Currency.Amount)
                    {
                        continue;
                    }
                }
            }
            
            



            var constructInterface = Instantiate(TaskInterface);
            // Construction rows live in the "primary" container, reached through positionRef's
            // grandparent.
            constructInterface.transform.SetParent(positionRef.parent.parent.FindChild("primary"));
            constructInterface.transform.localScale = Vector3.one;

            // The task label may contain an '@' placeholder, which PopupText replaces with the
            // target building's name.
            constructInterface.transform.GetChild(0)
                .FindChild("Task")
                .GetComponent<Text>()
                .text = PopupText(Localization.Instance.GetLabel(constructTask[i].taskConstructBulding.ID),
                    Localization.Instance.GetLabel(constructTask[i].targetBuildingID));

            // Icons are looked up by the task category in lower case, e.g. "hero_skill_" plus the
            // category name.
            constructInterface.transform.GetChild(0).FindChild("Task").GetChild(0).GetChild(0).GetComponent<Image>()
                .sprite =
                Resources.Load<Sprite>("City Builder/Thumb/Icons/hero_skill_" + constructTask[i].taskConstructBulding.category
                    .ToString().ToLower());

            // Duration and XP both come from the building's first evolution level; construction
            // rows get no hero-effect multiplier.
            constructInterface.transform.GetChild(0).FindChild("Timer")
                .GetComponent<Text>()
                .text = GetTimer(constructTaskSetting.BuildingsEvolutionSettings[0].TimeToUp);

            constructInterface.transform.GetChild(0).FindChild("Reward")
                .GetComponent<Text>()
                .text = constructTaskSetting.BuildingsEvolutionSettings[0].GainXP.ToString();
            constructInterface.transform.GetChild(0).FindChild("Reward").GetChild(0).GetChild(0).GetComponent<Image>()
                .sprite = Resources.Load<Sprite>("City Builder/Thumb/Currency/xp_text");;
            constructInterface.transform.GetChild(0).FindChild("bg")
                .GetComponent<Image>()
                .color = colorEXP;

            // The row's button carries the hero, task, target building and path position so
            // clicking it can start the construction.
            CityBuilderButtonTask task1 = constructInterface.transform.GetChild(0).GetComponent<CityBuilderButtonTask>();
            task1.myHero = myHero;
            task1.myTask = constructTask[i].taskConstructBulding;
            task1.interfaceHero = this;
            task1.targetBuildingID = constructTask[i].targetBuildingID;
            task1.myPathPos = constructTask[i].myPathPos;
            listInterface.Add(constructInterface);
        }

        // Both the primary container and its divider are hidden when there are no construction
        // jobs.
        if (constructTask.Count == 0)
        {
            positionRef.parent.parent.FindChild("primary").gameObject.SetActive(false);
            positionRef.parent.parent.FindChild("division0").gameObject.SetActive(false);
        }
        else
        {
            positionRef.parent.parent.FindChild("primary").gameObject.SetActive(true);
            positionRef.parent.parent.FindChild("division0").gameObject.SetActive(true);
        }

        // Regular tasks go into "secondary", each showing time and reward adjusted by the hero's
        // effects for that task category.
        for (int i = 0; i < myTask.Count; i++)
        {
            var task = Instantiate(TaskInterface);
            task.transform.SetParent(positionRef.parent.parent.FindChild("secondary"));
            task.transform.localScale = Vector3.one;
            task.transform.GetChild(0).FindChild("Task").GetComponent<Text>().text =
                Localization.Instance.GetLabel(myTask[i].ID);
            task.transform.GetChild(0).FindChild("Task").GetChild(0).GetChild(0).GetComponent<Image>().sprite =
                Resources.Load<Sprite>("City Builder/Thumb/Icons/hero_skill_" + myTask[i].category.ToString().ToLower());

            //TASK SPEED
            float bonusTimeFromHeroEffects = myHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.TaskTime,
                myTask[i].category.ToString());
            // Shows the Bonus badge only when the multiplier differs from 1.
            FillBonusText(task.transform.GetChild(0).FindChild("Timer"), bonusTimeFromHeroEffects);
            task.transform.GetChild(0).FindChild("Timer").GetComponent<Text>().text =
                GetTimer((int) (myTask[i].TimeActionSecond*bonusTimeFromHeroEffects))
                    .ToString();

            //TASK REWARD
            var bonusGainFromHeroEffects = myHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.TaskGain,
                myTask[i].category.ToString());
            // The reward formula result is multiplied by the TaskGain multiplier and truncated to
            // an int; for example 100 times 1.25 gives 125. Only the first reward entry of each
            // task is used.
            var finalTaskReward = (int) (CityBuilderTaskInGame.FormuleRewardFromTask(myTask[i].reward[0].Amount, myTask[i])*
                                         bonusGainFromHeroEffects);
            FillBonusText(task.transform.GetChild(0).FindChild("Reward"), bonusGainFromHeroEffects);
            task.transform.GetChild(0).FindChild("Reward").GetComponent<Text>().text = finalTaskReward.ToString();

            var reward = new Sprite();
            // The coin icon is chosen from the currency id's integer value.
            reward = ProfileManager.GetCoinSprite((int) myTask[i].reward[0].Id);

            // Soft currency and any other currency use colorSC; only Smiley rewards get
            // colorSmiley.
            if (myTask[i].reward[0].Id == XMLStructure.Currencies.TypeOfCurrency.Soft)
                task.transform.GetChild(0).FindChild("bg").GetComponent<Image>().color = colorSC;
            else if (myTask[i].reward[0].Id == XMLStructure.Currencies.TypeOfCurrency.Smiley)
                task.transform.GetChild(0).FindChild("bg").GetComponent<Image>().color = colorSmiley;
            else
                task.transform.GetChild(0).FindChild("bg").GetComponent<Image>().color = colorSC;



            task.transform.GetChild(0).FindChild("Reward").GetChild(0).GetChild(0).GetComponent<Image>().sprite = reward;

            // Wires the row's button to this hero, this task and this panel.
            CityBuilderButtonTask task1 = task.transform.GetChild(0).GetComponent<CityBuilderButtonTask>();
            task1.myHero = myHero;
            task1.myTask = myTask[i];
            task1.interfaceHero = this;
            listInterface.Add(task);
        }

        // When the hero has a new task flagged, the first row in listInterface (construction rows
        // included) whose task has the same category, other than "task_04" and "task_23", gets its
        // quest bubble shown; nothing is shown if no row matches.
        if (myHero.newTask != null && myHero.newtaskB == true)
        {
            var listSameCategory = listInterface.Find(x =>
                x.transform.FindChild("task(Clone)").GetComponent<CityBuilderButtonTask>().myTask.category ==
                myHero.newTask.category && x.transform.FindChild("task(Clone)").GetComponent<CityBuilderButtonTask>().myTask.ID != "task_04" && x.transform.FindChild("task(Clone)").GetComponent<CityBuilderButtonTask>().myTask.ID != "task_23");
            if (listSameCategory != null)
                listSameCategory.transform.FindChild("Quest_bubble").gameObject.SetActive(true);
        }

        // Second call asks the task manager for the extra list, which replaces myTask for the
        // tertiary section.
        myTask = myHero.myTaskManager.FillTaskAvailable(true);

        // The tertiary container and its divider appear only when that extra list is non-empty.
        if (myTask.Count == 0)
        {
            positionRef.parent.parent.FindChild("tertiary").gameObject.SetActive(false);
            positionRef.parent.parent.FindChild("division2").gameObject.SetActive(false);
        }
        else
        {
            positionRef.parent.parent.FindChild("tertiary").gameObject.SetActive(true);
            positionRef.parent.parent.FindChild("division2").gameObject.SetActive(true);
        }

        // Same row layout as the secondary section, placed under "tertiary".
        for (int i = 0; i < myTask.Count; i++)
        {
            var task = Instantiate(TaskInterface);
            task.transform.SetParent(positionRef.parent.parent.FindChild("tertiary"));
            task.transform.localScale = Vector3.one;
            task.transform.GetChild(0).FindChild("Task").GetComponent<Text>().text =
                Localization.Instance.GetLabel(myTask[i].ID);
            task.transform.GetChild(0).FindChild("Task").GetChild(0).GetChild(0).GetComponent<Image>().sprite =
                Resources.Load<Sprite>("City Builder/Thumb/Icons/hero_skill_" + myTask[i].category.ToString().ToLower());

            //TASK SPEED
            float bonusTimeFromHeroEffects = myHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.TaskTime,
                myTask[i].category.ToString());
            FillBonusText(task.transform.GetChild(0).FindChild("Timer"), bonusTimeFromHeroEffects);
            task.transform.GetChild(0).FindChild("Timer").GetComponent<Text>().text =
                GetTimer((int) (myTask[i].TimeActionSecond*bonusTimeFromHeroEffects))
                    .ToString();

            var bonusGainFromHeroEffects = myHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.TaskGain,
                myTask[i].category.ToString());
            var finalTaskReward = (int) (CityBuilderTaskInGame.FormuleRewardFromTask(myTask[i].reward[0].Amount, myTask[i])*
                                         bonusGainFromHeroEffects);
            FillBonusText(task.transform.GetChild(0).FindChild("Reward"), bonusGainFromHeroEffects);
            task.transform.GetChild(0).FindChild("Reward").GetComponent<Text>().text = finalTaskReward.ToString();

            var reward = new Sprite();
            reward = ProfileManager.GetCoinSprite((int) myTask[i].reward[0].Id);

            if (myTask[i].reward[0].Id == XMLStructure.Currencies.TypeOfCurrency.Soft)
                task.transform.GetChild(0).FindChild("bg").GetComponent<Image>().color = colorSC;
            else if (myTask[i].reward[0].Id == XMLStructure.Currencies.TypeOfCurrency.Smiley)
                task.transform.GetChild(0).FindChild("bg").GetComponent<Image>().color = colorSmiley;
            else
                task.transform.GetChild(0).FindChild("bg").GetComponent<Image>().color = colorSC;


            task.transform.GetChild(0).FindChild("Reward").GetChild(0).GetChild(0).GetComponent<Image>().sprite = reward;

            CityBuilderButtonTask task1 = task.transform.GetChild(0).GetComponent<CityBuilderButtonTask>();
            task1.myHero = myHero;
            task1.myTask = myTask[i];
            task1.interfaceHero = this;
            listInterface.Add(task);
        }


        int[] iNeedBuildings =new int[4]{5, 8, 14, 18 };
        // For each of these building names that the hero's CityBuilderTaskInGame reports as
        // missing, a locked row previews the task that targets that building.
        string[] nameOfBuildingsByTab = new string[4]{"playground", "swimming_pool", "sanitary", "relic_reception"};
        for (int i = 0; i < iNeedBuildings.Length; i++)
        {
            if (!myHero.GetComponent<CityBuilderTaskInGame>().getHasBuilding(nameOfBuildingsByTab[i]))
            {
                var task = Instantiate(TaskInterface);
                // Takes the first task setting whose targetBuildingID matches; a building with no
                // such task leaves TaskSettings null.
                var TaskSettings = CityBuilderProfileManager.Tasks.TaskSettings.Find(x => x.targetBuildingID == nameOfBuildingsByTab[i]);
                task.transform.SetParent(positionRef.parent.parent.FindChild("disabled"));
                task.transform.localScale = Vector3.one;
                task.transform.GetChild(0).FindChild("Task").GetComponent<Text>().text =
					Localization.Instance.GetLabel(TaskSettings.ID);
                task.transform.GetChild(0).FindChild("Task").GetChild(0).GetChild(0).GetComponent<Image>().sprite =
                    Resources.Load<Sprite>("City Builder/Thumb/Icons/hero_skill_" + TaskSettings.category.ToString().ToLower());

                //TASK SPEED
                float bonusTimeFromHeroEffects = myHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.TaskTime,
                    TaskSettings.category.ToString());
                FillBonusText(task.transform.GetChild(0).FindChild("Timer"), bonusTimeFromHeroEffects);
                int Timer = (int)(TaskSettings.TimeActionSecond * bonusTimeFromHeroEffects);
                task.transform.GetChild(0).FindChild("Timer").GetComponent<Text>().text =
                    GetTimer(Timer);

                //TASK REWARD
                var bonusGainFromHeroEffects = myHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.TaskGain,
                    TaskSettings.category.ToString());
                var finalTaskReward =
                    (int)
                    (CityBuilderTaskInGame.FormuleRewardFromTask(TaskSettings.reward[0].Amount, TaskSettings)*
                     bonusGainFromHeroEffects);
                FillBonusText(task.transform.GetChild(0).FindChild("Reward"), bonusGainFromHeroEffects);
                task.transform.GetChild(0).FindChild("Reward").GetComponent<Text>().text = finalTaskReward.ToString();

                var reward = new Sprite();
                reward = ProfileManager.GetCoinSprite((int)TaskSettings.reward[0].Id);
                task.transform.GetChild(0).FindChild("Reward").GetChild(0).GetChild(0).GetComponent<Image>().sprite = reward;

                // Locked rows get the hero and panel but no task, and their button is made
                // non-interactable below.
                CityBuilderButtonTask task1 = task.transform.GetChild(0).GetComponent<CityBuilderButtonTask>();
                task1.myHero = myHero;
                task1.interfaceHero = this;
                listInterface.Add(task);

                task.transform.GetChild(0).GetComponent<Button>().interactable = false;
            }
        }
    }
    #endregion

    #region DRESSING ROOM

    /// <summary>
    /// Rebuilds the accessory instances on the current body preview from the hero's saved head,
    /// chest and tool ids; LoadHero must have created heroBodyPreview first.
    /// </summary>
    public void LoadHetSetPreview(string ID)
    {
        CityBuilderHero myHero = listHero.Find(delegate(CityBuilderHero x) { return x.Name == ID; });

		// Previous accessory objects are removed first so reloading never stacks duplicates on the
		// anchors.
		Destroy(heroHeadPreview);
		Destroy(heroChestPreview);
		Destroy(heroToolPreview);
		Destroy(heroToolDuplicatePreview);

		// A missing body is only logged; execution continues and the next GetComponent call on it
		// will throw.
		if (heroBodyPreview == null) {
            
				Debug.LogError ("BODY PREVIEW IS NULL ?? " + ID);
		}


		// Anchor transforms on the body where each accessory is attached.
		GameObject attributHead = heroBodyPreview.GetComponent<CityBuilderRefHead> ().myHead;
		GameObject attributChest = heroBodyPreview.GetComponent<CityBuilderRefHead> ().myChest;
		GameObject attributTool = heroBodyPreview.GetComponent<CityBuilderRefHead> ().myTool;
        GameObject attributDuplicateTool = heroBodyPreview.GetComponent<CityBuilderRefHead>().mirroredTool;

        // The head is always instantiated, from the HeadSets folder, using the saved headSet id
        // with no placeholder check.
        heroHeadPreview = Instantiate(Resources.Load(("City Builder/Prefabs/HeadSets/" + myHero.myHeroSave.headSet))) as GameObject;
		heroHeadPreview.transform.parent = attributHead.transform;
		heroHeadPreview.transform.position = attributHead.transform.position;
		heroHeadPreview.transform.localEulerAngles = Vector3.zero;
		heroHeadPreview.transform.localScale = Vector3.one;

        // Chest is skipped when the id is empty or the "chest" placeholder, meaning no chest
        // accessory is worn.
        if (myHero.myHeroSave.chestSet != "chest" && !string.IsNullOrEmpty(myHero.myHeroSave.chestSet))
        {
            heroChestPreview = Instantiate(Resources.Load(("City Builder/Prefabs/Sets/" + myHero.myHeroSave.chestSet))) as GameObject;
            heroChestPreview.transform.parent = attributChest.transform;
            heroChestPreview.transform.position = attributChest.transform.position;
            heroChestPreview.transform.localEulerAngles = Vector3.zero;
            heroChestPreview.transform.localScale = Vector3.one;
        }

        // Tool follows the same rule with the "tool" placeholder; it is snapped to the anchor's
        // local origin rather than its world position.
        if (myHero.myHeroSave.toolSet != "tool" && !string.IsNullOrEmpty(myHero.myHeroSave.toolSet))
        {
            heroToolPreview =
                Instantiate(Resources.Load(("City Builder/Prefabs/Sets/" + myHero.myHeroSave.toolSet))) as
                    GameObject;
            heroToolPreview.transform.parent = attributTool.transform;
            heroToolPreview.transform.localPosition = Vector3.zero;
            heroToolPreview.transform.localEulerAngles = Vector3.zero;
            heroToolPreview.transform.localScale = Vector3.one;

            // The tool id must exist in AccessoriesList; when it is dual-wielded a second copy is
            // placed on the mirrored anchor.
            if (CityBuilderProfileManager.HeroAccessories.AccessoriesList.Find(x => x.Id == myHero.myHeroSave.toolSet).DualWielding)
            {
                heroToolDuplicatePreview =
                    Instantiate(Resources.Load(("City Builder/Prefabs/Sets/" + myHero.myHeroSave.toolSet))) as GameObject;
                heroToolDuplicatePreview.transform.parent = attributDuplicateTool.transform;
                heroToolDuplicatePreview.transform.localPosition = Vector3.zero;
                heroToolDuplicatePreview.transform.localEulerAngles = Vector3.zero;
                heroToolDuplicatePreview.transform.localScale = Vector3.one;
            }
        }
            
         
		
    }


    /// <summary>
    /// Cycles focus through the heroes: resets every hero's context, clicks the hero at
    /// currentFocusHero (wrapping to 0 if out of range), then moves the cursor one ahead and shows
    /// that next hero's thumbnail.
    /// </summary>
    public void ClickHero()
    {
        foreach (var _hero_ in listHero)
        {
            _hero_.ResetContext();
        }

        if (currentFocusHero >= listHero.Count)
        {
            currentFocusHero = 0;
        }

        listHero[currentFocusHero].ClickUp(false);

        // After this step currentFocusHero names the hero the next call will click, e.g. with 3
        // heroes and index 2 clicked it wraps to 0.
        if (listHero.Count > currentFocusHero + 1)
            currentFocusHero++;
        else
            currentFocusHero = 0;


        // The thumbnail uses only the last character of the hero's Name, so a hero named "hero_3"
        // loads "hero_3_neutral"; with a single hero the icon is left unchanged.
        if (listHero.Count > 1)
        {
            string s;
            if (listHero.Count > currentFocusHero)
            {
                s = string.Format("City Builder/Thumb/Heros/hero_{0}_neutral", listHero[currentFocusHero].Name.Substring(listHero[currentFocusHero].Name.Length - 1));
            }
            else
            {
                s = string.Format("City Builder/Thumb/Heros/hero_{0}_neutral", listHero[0].Name.Substring(listHero[currentFocusHero].Name.Length - 1));
            }

            HUDIcon.sprite = Resources.Load<Sprite>(s);
        }

        // Any open task list or hero menu is closed because it belonged to the previously focused
        // hero.
        if (HUDListInterface.activeSelf == true)
            ClearTask();
        if (MenuHero.activeSelf == true)
            ClearMenuHero();
    }

    /// <summary>
    /// Switches the menu between the dressing view and the stats view.
    /// </summary>
    public void ShowDressing(bool show)
    {
        dressingPanel.SetActive(show);
        statsPanel.SetActive(!show);
    }


    public void ClickRotate(int speed)
    {
        // Any non-zero speed turns free rotation on and zero turns it off; the magnitude is not
        // used.
        ActivateFreeRotationMode(speed == 0 ? false : true);
    }

    /// <summary>
    /// Entering free rotation records the drag start x and the current yaw so Update can rotate
    /// relative to them; heroBodyPreview must exist at that moment.
    /// </summary>
    public void ActivateFreeRotationMode(bool activate)
    {
        freeRotationMode = activate;
        if (freeRotationMode)
        {
            InitxPos = Input.mousePosition.x;

            OffsetYRotation = heroBodyPreview.transform.localEulerAngles.y;

            if (Input.touchCount > 0)
            {
                // A touch overrides the mouse position as the drag origin.
                InitxPos = Input.touches[0].position.x;
            }
        }
    }


    /// <summary>
    /// Closes the hero menu, restores the in-game UI and shop, and reopens the context of the hero
    /// before currentFocusHero unless that hero is busy.
    /// </summary>
    public void ClearMenuHero()
    {
        MenuHero.SetActive(false);
        ShowIngameUI(true);

        if (!herosManager.CBM.Shop.transform.parent.gameObject.activeInHierarchy)
        {
            herosManager.CBM.Shop.transform.parent.gameObject.SetActive(true);
        }

        // Treats the cursor as one past the focused hero: 0 maps to Count so that currentFocusHero
        // - 1 addresses the last hero, e.g. 3 heroes and cursor 0 reopens index 2.
        if (currentFocusHero == 0)
        {
            currentFocusHero = listHero.Count;
        }

        // Guards against an empty list, where the mapping above leaves the cursor at 0.
        if (currentFocusHero >= 1)
        {
            if (!listHero[currentFocusHero - 1].myHeroSave.busy)
            {
                listHero[currentFocusHero - 1].OpenContextFromCBIH();
            }
        }

        for (int i = 0; i < listButton.Count; i++)
        {

            Destroy(listButton[i]);
        }
    }

    /// <summary>
    /// Closes the current menu and opens the next hero's menu, moving the camera to that hero.
    /// </summary>
    public void ClearPreviewAndLoadNextHero()
    {
        MenuHero.SetActive(false);

        for (int i = 0; i < listButton.Count; i++)
        {
            Destroy(listButton[i]);
        }

        listButton.Clear();

        // One-based wraparound: with 3 heroes, 1 becomes 2, and 3 becomes 1; the hero at cursor
        // minus one is then opened.
        currentFocusHero = currentFocusHero + 1 > listHero.Count ? 1 : currentFocusHero + 1;
        ClickMenuHero(listHero[currentFocusHero - 1].Name);
        herosManager.CBM.CurrentCameraHolder.Focus(listHero[currentFocusHero - 1].gameObject);
    }

    public void ClearTask(bool delay = false)
    {
        // The delayed path runs clearInterface by its method name after 0.1 s, so renaming that
        // method would silently break this call.
        if (delay)
            Invoke("clearInterface", 0.1f);
        else
        {
            HUDListInterface.SetActive(false);

            for (int i = 0; i < listInterface.Count; i++)
            {

                Destroy(listInterface[i]);
            }

            listInterface.Clear();
        }
    }

    #endregion

    /// <summary>
    /// Swaps the thumbnail on an equipped-slot button; hats come from the "Thumb/Hats" folder,
    /// chests and tools from "Thumb/Sets".
    /// </summary>
    public void UpdatePreviewItemSprite(BodyPart itemType, string accessoryId)
    {
        switch (itemType)
        {
            case BodyPart.Hat:
                Sprite hatSprite = Resources.Load<Sprite>("City Builder/Thumb/Hats/" + accessoryId);
                equippedHat.transform.FindChild("btn").GetComponent<Image>().GetComponent<Image>().sprite = hatSprite;
                break;
            case BodyPart.Chest:
                Sprite chestSprite = Resources.Load<Sprite>("City Builder/Thumb/Sets/" + accessoryId);
                equippedChest.transform.FindChild("btn").GetComponent<Image>().GetComponent<Image>().sprite = chestSprite;
                break;
            case BodyPart.Tool:
                Sprite toolSprite = Resources.Load<Sprite>("City Builder/Thumb/Sets/" + accessoryId);
                equippedTool.transform.FindChild("btn").GetComponent<Image>().GetComponent<Image>().sprite = toolSprite;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Decides whether the hero wears a full set by comparing the two-character set number at the
    /// end of each equipped id, updates the set and per-slot hints, and returns the result.
    /// </summary>
    public bool CheckFullSetEquipped(CityBuilderHero myHero, bool fromFullSetClick = false)
    {
        string hatSetNumber = string.Empty;
        bool allItemFromSetEquipped;
        string chestSetNumber = string.Empty;
        string toolSetNumber = string.Empty;

        // A "_gold" variant drops its five-character suffix before taking the last two characters,
        // so "hat_07_gold" and "hat_07" both yield "07"; ids shorter than the characters taken
        // make Substring throw.
        if (myHero.myHeroSave.headSet.Contains("_gold"))
        {
            hatSetNumber = myHero.myHeroSave.headSet.Substring(0, myHero.myHeroSave.headSet.Length - 5);
            hatSetNumber = hatSetNumber.Substring(hatSetNumber.Length - 2);
        }
        else
        {
            hatSetNumber = myHero.myHeroSave.headSet.Substring(myHero.myHeroSave.headSet.Length - 2);
        }

        if (myHero.myHeroSave.chestSet.Contains("_gold"))
        {
            chestSetNumber = myHero.myHeroSave.chestSet.Substring(0, myHero.myHeroSave.chestSet.Length - 5);
            chestSetNumber = chestSetNumber.Substring(chestSetNumber.Length - 2);
        }
        else
        {
            chestSetNumber = myHero.myHeroSave.chestSet.Substring(myHero.myHeroSave.chestSet.Length - 2);
        }

        if (myHero.myHeroSave.toolSet.Contains("_gold"))
        {
            toolSetNumber = myHero.myHeroSave.toolSet.Substring(0, myHero.myHeroSave.toolSet.Length - 5);
            toolSetNumber = toolSetNumber.Substring(toolSetNumber.Length - 2);
        }
        else
        {
            toolSetNumber = myHero.myHeroSave.toolSet.Substring(myHero.myHeroSave.toolSet.Length - 2);
        }


        // FULL SET EQUIPPED
        if (myHero.myHeroSave.headSet.Contains("hero") == false && string.Equals(hatSetNumber, chestSetNumber)
            && string.Equals(chestSetNumber, toolSetNumber))
        {
            // A full set needs a head id without "hero" in it and the same number on all three
            // slots; the set is then looked up as "set_" plus that number, e.g. "set_07".
            fullSetFeedback.SetActive(true);
            allItemFromSetEquipped = true;
            UpdateSetHint(CityBuilderProfileManager.HeroAccessories.SetsList.Find(
                x => x.Id == "set_" + hatSetNumber));
        }
        else
        {
            fullSetFeedback.SetActive(false);
            allItemFromSetEquipped = false;
            UpdateSetHint();
        }

        // Per-slot hints are shown for real accessories and hidden for the defaults: a head id
        // containing "hero", the "chest" placeholder or the "tool" placeholder.
        if (myHero.myHeroSave.headSet.Contains("hero") == false)
        {
            UpdateItemHint(BodyPart.Hat, CityBuilderProfileManager.HeroAccessories.AccessoriesList.Find(
                x => x.Id == myHero.myHeroSave.headSet));
        }
        else
        {
            UpdateItemHint(BodyPart.Hat);
        }

        if (string.Equals("chest", myHero.myHeroSave.chestSet) == false)
        {
            UpdateItemHint(BodyPart.Chest, CityBuilderProfileManager.HeroAccessories.AccessoriesList.Find(
                x => x.Id == myHero.myHeroSave.chestSet));
        }
        else
        {
            UpdateItemHint(BodyPart.Chest);
        }

        if (string.Equals("tool", myHero.myHeroSave.toolSet) == false)
        {
            UpdateItemHint(BodyPart.Tool, CityBuilderProfileManager.HeroAccessories.AccessoriesList.Find(
                x => x.Id == myHero.myHeroSave.toolSet));
        }
        else
        {
            UpdateItemHint(BodyPart.Tool);
        }

        return allItemFromSetEquipped;
    }

    #region HELPERS

    /// <summary>
    /// Shows or hides the rest of the game UI around the hero menu; during the tutorial each HUD
    /// widget on CBM is toggled individually and the method returns early.
    /// </summary>
    void ShowIngameUI(bool show)
    {
        if (herosManager.CBM.TutoManager.startTuto)
        {
            if (show == false)
            {
                herosManager.CBM.SetXp.Hide();
                herosManager.CBM.SetEnergy.Hide();
                herosManager.CBM.ReceptionObject.SetActive(false);
                herosManager.CBM.QuestObject.SetActive(false);
                herosManager.CBM.StaffObject.SetActive(false);
                herosManager.CBM.Shop.gameObject.SetActive(false);
                herosManager.CBM.CurrencyObject.SetActive(false);
                herosManager.CBM.StarsObject.SetActive(false);
                herosManager.CBM.SmileyObject.SetActive(false);
                herosManager.CBM.PopText.transform.parent.parent.parent.gameObject.SetActive(false);
            }
            else
            {
                herosManager.CBM.SetXp.Show();
                herosManager.CBM.SetEnergy.Show();
                herosManager.CBM.ReceptionObject.SetActive(true);
                herosManager.CBM.QuestObject.SetActive(true);
                herosManager.CBM.StaffObject.SetActive(true);
                herosManager.CBM.Shop.gameObject.SetActive(true);
                herosManager.CBM.CurrencyObject.SetActive(true);
                herosManager.CBM.StarsObject.SetActive(true);
                herosManager.CBM.SmileyObject.SetActive(true);
                herosManager.CBM.PopText.transform.parent.parent.parent.gameObject.SetActive(true);
            }

            return;
        }


        // Outside the tutorial only this object's fourth child is toggled.
        if (show == true)
            transform.GetChild(3).gameObject.SetActive(true);
        else
            transform.GetChild(3).gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills or hides one slot's effect hint: hat, chest and tool use dressingPanel children 4, 5
    /// and 6, each with the hint at grandchild 2; a null item hides it.
    /// </summary>
    private void UpdateItemHint(BodyPart itemType, Accessory item = null)
    {
        switch (itemType)
        {
            case BodyPart.Hat:
                GameObject itemHint = dressingPanel.transform.GetChild(4).GetChild(2).gameObject;
                if (item != null)
                {
                    itemHint.SetActive(true);
                    // Text is the effect description plus its value as a percentage difference;
                    // the icon goes on the first Image found under that Text.
                    itemHint.GetComponentInChildren<Text>().text =
                        StringFormatingTools.GetDescriptionFromAccessoryEffect(item.Effect) + " " +
                        StringFormatingTools.FormatFloatToDifferentialPercentage(item.Effect.EffectValue);
                    itemHint.GetComponentInChildren<Text>()
                        .GetComponentInChildren<Image>()
                        .sprite = ShopManagerV2.GetIconFromHeroEffect(item.Effect.Type);
                }
                else
                {
                    itemHint.SetActive(false);
                }
                break;
            case BodyPart.Chest:
                itemHint = dressingPanel.transform.GetChild(5).GetChild(2).gameObject;
                if (item != null)
                {
                    itemHint.SetActive(true);
                    itemHint.GetComponentInChildren<Text>().text =
                        StringFormatingTools.GetDescriptionFromAccessoryEffect(item.Effect) + " " +
                        StringFormatingTools.FormatFloatToDifferentialPercentage(item.Effect.EffectValue);
                    itemHint.GetComponentInChildren<Text>()
                        .GetComponentInChildren<Image>()
                        .sprite = ShopManagerV2.GetIconFromHeroEffect(item.Effect.Type);
                }
                else
                {
                    itemHint.SetActive(false);
                }
                break;
            case BodyPart.Tool:
                itemHint = dressingPanel.transform.GetChild(6).GetChild(2).gameObject;
                if (item != null)
                {
                    itemHint.SetActive(true);
                    itemHint.GetComponentInChildren<Text>().text =
                        StringFormatingTools.GetDescriptionFromAccessoryEffect(item.Effect) + " " +
                        StringFormatingTools.FormatFloatToDifferentialPercentage(item.Effect.EffectValue);
                    itemHint.GetComponentInChildren<Text>()
                        .GetComponentInChildren<Image>()
                        .sprite = ShopManagerV2.GetIconFromHeroEffect(item.Effect.Type);
                }
                else
                {
                    itemHint.SetActive(false);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows or hides the full-set bonus hint; null hides it and restores the generic "hero_set"
    /// title.
    /// </summary>
    private void UpdateSetHint(XMLStructure.HeroAccessories.Set set = null)
    {
        if (set != null)
        {
            dressingPanel.transform.GetChild(3).GetChild(2).gameObject.SetActive(true);
            // The description comes from the effect of the set's first accessory, while the
            // displayed value is the set's own EffectBonus.
            Accessory accessory =
                CityBuilderProfileManager.HeroAccessories.AccessoriesList.Find(x => x.Id == set.SetAccessories[0]);

            dressingPanel.transform.GetChild(3).GetChild(2).GetComponentInChildren<Text>().text =
                StringFormatingTools.GetDescriptionFromAccessoryEffect(accessory.Effect) + " " +
                StringFormatingTools.FormatFloatToDifferentialPercentage(set.EffectBonus);

            setTextId.text = Localization.Instance.GetLabel(set.Id);
        }
        else
        {
            dressingPanel.transform.GetChild(3).GetChild(2).gameObject.SetActive(false);
            setTextId.text = Localization.Instance.GetLabel("hero_set");
        }
    }

    /// <summary>
    /// Decides whether the lure animation plays: true when the focused hero (the one whose index
    /// equals currentFocusHero) is neither busy nor collecting and the city context currently
    /// points at anything other than that hero.
    /// </summary>
    private bool CanLure()
    {
        if (listHero == null)
            return false;

        for (int i = 0; i < listHero.Count; i++)
        {
            // Every other index is skipped, so at most one hero is checked; an out-of-range cursor
            // makes the method return false.
            if (listHero[i].myHeroSave.busy || listHero[i].myHeroSave.Collect || i != currentFocusHero)
                continue;

            // The current context reference may be any object; a null reference is not a
            // CityBuilderHero, so it falls to the else branch and returns true.
            object objetTouchur = listHero[i].cityManager.Context.GetCurrentRef();

            if (objetTouchur is CityBuilderHero )
            {

                if ((CityBuilderHero)objetTouchur != listHero[i])
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Closes the task list and destroys all its rows; target of the delayed Invoke in ClearTask.
    /// </summary>
    void clearInterface()
    {
        HUDListInterface.SetActive(false);

        for (int i = 0; i < listInterface.Count; i++)
        {

            Destroy(listInterface[i]);
        }

        listInterface.Clear();
    }
    #endregion

    #region INIT DESSING ROOM ITEMS

    /// <summary>
    /// Formats a duration in seconds with at most its two largest units, using "j" for days.
    /// Examples: 90061 gives "01j01h", 3600 gives "01h", 125 gives "02min 05", 45 gives "45s"; zero
    /// or negative input returns an empty string.
    /// </summary>
    string GetTimer(int t)
    {
        var time = new TimeSpan(0, 0, t);
        string timer = string.Empty;
        if (time.Days > 0)
        {
            if (time.Hours != 0)
                timer = string.Format("{0:00}j{1:00}h", time.Days, time.Hours);
            else
                timer = string.Format("{0:00}j", time.Days);
        }
        else if (time.Hours > 0)
        {
            if (time.Minutes != 0)
                timer = string.Format("{0:00}h{1:00}min", time.Hours, time.Minutes);
            else
                timer = string.Format("{0:00}h", time.Hours);
        }
        else if (time.Minutes > 0)
        {
            if (time.Seconds != 0)
                timer = string.Format("{0:00}min {1:00}", time.Minutes, time.Seconds);
            else
            {
                timer = string.Format("{0:00}min", time.Minutes);
            }
        }
        else if (time.Seconds > 0)
        {
            timer = string.Format("{0:00}s", time.Seconds);
        }
        return timer;
    }

    #region 3D PREVIEW

    // used when opening hero menu
    void LoadHero(string ID)
    {
		// Replaces the body preview with a fresh instance of the hero's model, placed with
		// mesh3DPos's local transform under its parent.
		CityBuilderHero myHero = listHero.Find(delegate(CityBuilderHero x) { return x.Name == ID; });

        Destroy(heroBodyPreview);
        heroBodyPreview = Instantiate(Resources.Load(("City Builder/Prefabs/Characters/Models/" + myHero.myHeroSave.model))) as GameObject;
        heroBodyPreview.transform.parent = mesh3DPos.parent;
        heroBodyPreview.transform.localPosition = mesh3DPos.localPosition;
        heroBodyPreview.transform.localRotation = mesh3DPos.localRotation;
        heroBodyPreview.transform.localScale = mesh3DPos.localScale;
        heroBodyPreview.name = "heroBodyPreview";

        // The mesh child is looked up under two capitalisations; if neither exists the texture
        // assignment throws.
        Transform myRenderer = heroBodyPreview.transform.FindChild("Skin_ref:Mesh");

        if (myRenderer == null)
        {
            myRenderer = heroBodyPreview.transform.FindChild("Skin_ref:mesh");
        }

        // Applies the hero's saved texture to the mesh's material.
        myRenderer.GetComponent<Renderer>().material.mainTexture =
            Resources.Load<Texture>("City Builder/Texture/Characters/" + myHero.myHeroSave.texture);
    }

    /// <summary>
    /// Rebuilds the three in-use lists from every hero's saved equipment, skipping empty ids and
    /// duplicates; the lists are reused after the first call rather than reallocated.
    /// </summary>
    void DetectUsedItems()
    {
        if (listHero == null)
            return;
        if (headsetsInUse == null)
            headsetsInUse = new List<string>();
        else headsetsInUse.Clear();

        if (chestsetsInUse == null)
            chestsetsInUse = new List<string>();
        else chestsetsInUse.Clear();

        if (toolsetsInUse == null)
            toolsetsInUse = new List<string>();
        else toolsetsInUse.Clear();

        string setId = null;
        for (int i = 0; i < listHero.Count; i++)
        {
            setId = listHero[i].myHeroSave.headSet;

            if (!string.IsNullOrEmpty(setId) && headsetsInUse.Contains(setId) == false)
            {
                headsetsInUse.Add(setId);
            }

            setId = listHero[i].myHeroSave.chestSet;

            // The "chest" and "tool" placeholders mean nothing is worn, so they are never marked
            // as in use; head ids have no placeholder check.
            if (!string.IsNullOrEmpty(setId) && chestsetsInUse.Contains(setId) == false
                && string.Equals(setId, "chest") == false)
            {
                chestsetsInUse.Add(setId);
            }

            setId = listHero[i].myHeroSave.toolSet;

            if (!string.IsNullOrEmpty(setId) && toolsetsInUse.Contains(setId) == false
                && string.Equals(setId, "tool") == false)
            {
                toolsetsInUse.Add(setId);
            }
        }
    }

    /// <summary>
    /// Returns false when any piece of the set is worn by some hero other than myHero; the set id
    /// must exist in SetsList or the lookup throws.
    /// </summary>
    bool FullSetAvailable(string setID, CityBuilderHero myHero)
    {
        List<string> fullset =
            CityBuilderProfileManager.HeroAccessories.SetsList.Find(x => x.Id == setID).SetAccessories;

        for (int i = 0; i < fullset.Count; i++)
        {
            // A piece counts as taken when it is in any in-use list and differs from what myHero
            // wears in that slot, so pieces the hero already wears do not block the set.
            if (headsetsInUse.Contains(fullset[i]) == true &&
                string.Equals(fullset[i], myHero.myHeroSave.headSet) == false)
            {
                return false;
            }
            if (chestsetsInUse.Contains(fullset[i]) == true &&
                string.Equals(fullset[i], myHero.myHeroSave.chestSet) == false)
            {
                return false;
            }
            if (toolsetsInUse.Contains(fullset[i]) == true &&
                string.Equals(fullset[i], myHero.myHeroSave.toolSet) == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Sets up the three equipped-slot buttons for the hero, storing the shown id in each
    /// CityBuilderButtonHead and disabling them while the hero is busy.
    /// </summary>
    void InitCBBHForPreviewItems(CityBuilderHero myHero)
    {
        CityBuilderButtonHead cBBH = equippedHat.GetComponent<CityBuilderButtonHead>();
        cBBH.hero = myHero;
        cBBH.interfacehero = this;

        // The new Sprite is overwritten by the loaded thumbnail on every path.
        Sprite hat = new Sprite();

        // Loading head of the hero
        if(string.Equals(myHero.myHeroSave.headSet,CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == myHero.myHeroSave.name).headSet) == false)
        {
            // A head that differs from the model's default head shows its own thumbnail; the
            // default head shows the generic "hat" thumbnail but keeps the default id.
            hat = Resources.Load<Sprite>("City Builder/Thumb/Hats/" + myHero.myHeroSave.headSet);
            cBBH.idHead = myHero.myHeroSave.headSet;
        }
        else
        {
            hat = Resources.Load<Sprite>("City Builder/Thumb/Hats/hat");
            cBBH.idHead = CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == myHero.myHeroSave.name).headSet;
        }

        equippedHat.transform.FindChild("btn").GetComponent<Image>().GetComponent<Image>().sprite = hat;

        if (myHero.myHeroSave.busy == false)
        {
            equippedHat.transform.FindChild("btn").GetComponent<Button>().interactable = true;
        }
        else
        {
            equippedHat.transform.FindChild("btn").GetComponent<Button>().interactable = false;
        }

        cBBH = equippedChest.GetComponent<CityBuilderButtonHead>();
        cBBH.hero = myHero;
        cBBH.interfacehero = this;

        Sprite chest = new Sprite();

        // Loading chest of the hero
        if (string.Equals(myHero.myHeroSave.chestSet, "chest") == false)
        {
            // A real chest id shows its thumbnail; the "chest" placeholder falls back to the chest
            // id from the hero's static model.
            chest = Resources.Load<Sprite>("City Builder/Thumb/Sets/" + myHero.myHeroSave.chestSet);
            cBBH.idChest = myHero.myHeroSave.chestSet;
        }
        else
        {
            chest = Resources.Load<Sprite>("City Builder/Thumb/Sets/" + CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == myHero.myHeroSave.name).chestSet);
            cBBH.idChest = CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == myHero.myHeroSave.name).chestSet;
        }

        equippedChest.transform.FindChild("btn").GetComponent<Image>().GetComponent<Image>().sprite = chest;

        if (myHero.myHeroSave.busy == false)
        {
            equippedChest.transform.FindChild("btn").GetComponent<Button>().interactable = true;
        }
        else
        {
            equippedChest.transform.FindChild("btn").GetComponent<Button>().interactable = false;
        }

        cBBH = equippedTool.GetComponent<CityBuilderButtonHead>();
        cBBH.hero = myHero;
        cBBH.interfacehero = this;

        Sprite tool = new Sprite();

        // Loading tool of the hero
        if (string.Equals(myHero.myHeroSave.toolSet, "tool") == false)
        {
            // Same fallback as the chest: the "tool" placeholder is replaced by the model's
            // default tool id and thumbnail.
            tool = Resources.Load<Sprite>("City Builder/Thumb/Sets/" + myHero.myHeroSave.toolSet);
            cBBH.idTool = myHero.myHeroSave.toolSet;
        }
        else
        {
            tool = Resources.Load<Sprite>("City Builder/Thumb/Sets/" + CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == myHero.myHeroSave.name).toolSet);
            cBBH.idTool = CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == myHero.myHeroSave.name).toolSet;
        }

        equippedTool.transform.FindChild("btn").GetComponent<Image>().GetComponent<Image>().sprite = tool;

        if (myHero.myHeroSave.busy == false)
        {
            equippedTool.transform.FindChild("btn").GetComponent<Button>().interactable = true;
        }
        else
        {
            equippedTool.transform.FindChild("btn").GetComponent<Button>().interactable = false;
        }
    }

    #endregion

    /// <summary>
    /// Builds one button row per slot from the inventory stocks and one row of set buttons; each
    /// button is stored in listButton and bound to the hero through its CityBuilderButtonHead.
    /// </summary>
    private void DrawDressingItemsInUI(CityBuilderHero myHero)
    {
        // head set  : items
        for (int i = 0; i < headSetStock.Count; i++)
        {
			// Buttons are spaced 300 units apart from the anchor's position, so the fourth item
			// (index 3) sits 900 units right.
			GameObject head = Instantiate(HeadInterface);
			head.transform.SetParent(HUDRefHead.transform);
			head.transform.localScale = HUDRefHead.transform.localScale;
			head.transform.localRotation = HUDRefHead.transform.localRotation;
            
			Sprite hat = Resources.Load<Sprite>("City Builder/Thumb/Hats/" + headSetStock[i].Name);
			head.transform.FindChild("btn").GetComponent<Image>().GetComponent<Image>().sprite = hat;
			head.transform.localPosition = HUDRefHead.transform.localPosition + Vector3.right * 300 * i;

			CityBuilderButtonHead cBBH = head.GetComponent<CityBuilderButtonHead>();
			cBBH.hero = myHero;
			cBBH.idHead = headSetStock[i].Name;
			cBBH.interfacehero = this;
            
			if (myHero.myHeroSave.busy == false)
				head.GetComponentInChildren<Button>().interactable = true;
			else
				head.GetComponentInChildren<Button>().interactable = false;
            

			// The item the hero already wears is marked "selected"; an item worn by another hero
			// is disabled and shows that hero's neutral thumbnail on child 4, taken from the first
			// such hero in listHero.
			if (myHero.myHeroSave.headSet == cBBH.idHead) {
                
				head.transform.FindChild("selected").gameObject.SetActive(true);
			}
			else if (headsetsInUse.Contains(cBBH.idHead)) {
                
				head.GetComponentInChildren<Button>().interactable = false;
				foreach (CityBuilderHero hero in listHero) {
                    
					if (hero.myHeroSave.headSet == cBBH.idHead) {
						
						head.transform.GetChild(4).gameObject.SetActive(true);
						head.transform.GetChild(4).GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("City Builder/Thumb/Heros/" + hero.Name +"_neutral");
						break;
					}
				}
			}
			listButton.Add(head);
        }

        // Chest set  : items
        for (int i = 0; i < chestSetStock.Count; i++)
        {
			// Chest buttons follow the same layout and wearer rules as the head row, keyed on
			// chestSet.
			GameObject chest = Instantiate(ChestInterface);
			chest.transform.SetParent(HUDRefChest.transform);
			chest.transform.localScale = HUDRefChest.transform.localScale;
			chest.transform.localRotation = HUDRefChest.transform.localRotation;
			
			Sprite chestSprite = Resources.Load<Sprite>("City Builder/Thumb/Sets/" + chestSetStock[i].Name);
			chest.transform.FindChild("btn").GetComponent<Image>().GetComponent<Image>().sprite = chestSprite;
			chest.transform.localPosition = HUDRefChest.transform.localPosition + Vector3.right * 300 * i;

			CityBuilderButtonHead cBBH = chest.GetComponent<CityBuilderButtonHead>();
			cBBH.hero = myHero;
			cBBH.idChest = chestSetStock[i].Name;
			cBBH.interfacehero = this;
			
			if (myHero.myHeroSave.busy == false)
				chest.GetComponentInChildren<Button>().interactable = true;
			else
				chest.GetComponentInChildren<Button>().interactable = false;
			

			// set en cours d'utilisation
			if (myHero.myHeroSave.chestSet == cBBH.idChest) {
				// Selected state for the hero's own chest; busy state was already applied above.
				chest.transform.FindChild("selected").gameObject.SetActive(true);
			}
			else if (chestsetsInUse.Contains(cBBH.idChest)) {
				// Another hero wears this chest, so the button is locked and that wearer's
				// thumbnail shown.
				chest.GetComponentInChildren<Button>().interactable = false;
				foreach (CityBuilderHero hero in listHero) {

					if (hero.myHeroSave.chestSet == cBBH.idChest) {
						
						chest.transform.GetChild(4).gameObject.SetActive(true);
						chest.transform.GetChild(4).GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("City Builder/Thumb/Heros/" + hero.Name +"_neutral");
						break;
					}
				}
			}
			listButton.Add(chest);
        }

        // Tool set  :items
        for (int i = 0; i < toolSetStock.Count; i++)
        {
			// Tool buttons follow the same layout and wearer rules, keyed on toolSet.
			GameObject tool = Instantiate(ToolInterface);
			tool.transform.SetParent(HUDRefTool.transform);
			tool.transform.localScale = HUDRefTool.transform.localScale;
			tool.transform.localRotation = HUDRefTool.transform.localRotation;
			
			Sprite toolSprite = Resources.Load<Sprite>("City Builder/Thumb/Sets/" + toolSetStock[i].Name);
			tool.transform.FindChild("btn").GetComponent<Image>().GetComponent<Image>().sprite = toolSprite;
			tool.transform.localPosition = HUDRefTool.transform.localPosition + Vector3.right * 300 * i;
			
			CityBuilderButtonHead cBBH = tool.GetComponent<CityBuilderButtonHead>();
			cBBH.hero = myHero;
			cBBH.idTool = toolSetStock[i].Name;
			cBBH.interfacehero = this;
			

			if (myHero.myHeroSave.busy == false)
				tool.GetComponentInChildren<Button>().interactable = true;
			else
				tool.GetComponentInChildren<Button>().interactable = false;
			

			// Selected state for the hero's own tool.
			if (myHero.myHeroSave.toolSet == cBBH.idTool) {
				tool.transform.FindChild("selected").gameObject.SetActive(true);
			}
			else if (toolsetsInUse.Contains(cBBH.idTool)) {
				
				// Another hero wears this tool, so the button is locked and that wearer's
				// thumbnail shown.
				tool.GetComponentInChildren<Button>().interactable = false;
				foreach (CityBuilderHero hero in listHero) {
                    
					if (hero.myHeroSave.toolSet == cBBH.idTool) {
                        
						tool.transform.GetChild(4).gameObject.SetActive(true);
						tool.transform.GetChild(4).GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("City Builder/Thumb/Heros/" + hero.Name +"_neutral");
						break;
						
					}
				}
			}
			listButton.Add(tool);
		}

        // full set : items
        for (int i = 0; i < CityBuilderProfileManager.HeroAccessories.SetsList.Count; i++)
        {
            // A set button appears only if the inventory holds at least one of the set's pieces.
            bool hasOnePiece = false;
            for (int j = 0; j < CityBuilderProfileManager.HeroAccessories.SetsList[i].SetAccessories.Count; j++)
            {
                if (
                    CityBuilderProfileManager.currentInventory.InventoryItem.Find(
                        x => x.Name == CityBuilderProfileManager.HeroAccessories.SetsList[i].SetAccessories[j]) != null)
                {
                    hasOnePiece = true;
                    break;
                }
            }

            if (hasOnePiece == true)
            {
                GameObject tmp = Instantiate(SetInterface);
                tmp.transform.SetParent(HUDRefSet.transform);
                tmp.transform.localScale = HUDRefSet.transform.localScale;
                tmp.transform.localRotation = HUDRefSet.transform.localRotation;
                // Position uses the set's index in SetsList, so skipped sets leave empty 300-unit
                // gaps between shown buttons.
                tmp.transform.localPosition = HUDRefSet.transform.localPosition + Vector3.right*300*i;

                tmp.transform.FindChild("btn").GetChild(1).GetComponent<Text>().text =
                    Localization.Instance.GetLabel(CityBuilderProfileManager.HeroAccessories.SetsList[i].Id);

                // The set can be clicked only when the hero is free and no piece is worn by
                // another hero.
                if (myHero.myHeroSave.busy == false && FullSetAvailable(CityBuilderProfileManager.HeroAccessories.SetsList[i].Id, myHero))
                {
                    tmp.transform.FindChild("btn").GetComponent<Button>().interactable = true;
                }
                else
                {
                    tmp.transform.FindChild("btn").GetComponent<Button>().interactable = false;
                }

                CityBuilderButtonHead cBBH = tmp.GetComponent<CityBuilderButtonHead>();
                cBBH.hero = myHero;
                cBBH.idSet = CityBuilderProfileManager.HeroAccessories.SetsList[i].Id;
                cBBH.interfacehero = this;

                // Existing listeners are removed first so only the set click below runs.
                tmp.transform.FindChild("btn").GetComponent<Button>().onClick.RemoveAllListeners();

                // cBBH and tmp are declared inside the loop, so each lambda captures the button of
                // its own iteration.
                tmp.transform.FindChild("btn")
                    .GetComponent<Button>()
                    .onClick.AddListener(() => { tmp.GetComponent<CityBuilderButtonHead>().ClickButtonSet(cBBH.idSet); });
                    
                listButton.Add(tmp);
            }
        }
    }

	/// <summary>
	/// Turns on the Bonus badge under a Timer or Reward object and writes the multiplier as a
	/// percentage difference; a multiplier of exactly 1 leaves the badge as instantiated.
	/// </summary>
	private void FillBonusText(Transform parentObject, float pNumber)
	{
		if (pNumber != 1.0f) {
			var bonusObject = parentObject.FindChild("Bonus").gameObject;
			bonusObject.SetActive(true);
			bonusObject.GetComponentInChildren<Text>().text = StringFormatingTools.FormatFloatToDifferentialPercentage(pNumber);
		}
	}
	#endregion
    #region BASE FUNCTION 

    // Use this for initialization
    void Start ()
	{
		// The task lists are created here, so ClickTask and ClearTask must not run before Start.
		myTask = new List<XMLStructure.CityBuilderTasks.Settings>();

		listInterface = new List<GameObject>();

        // The HUD icon starts on the first hero's thumbnail, matching currentFocusHero's initial
        // value of 0.
        HUDIcon.sprite = Resources.Load<Sprite>(("City Builder/Thumb/Heros/hero_1_neutral"));
    }
	
	// Update is called once per frame
	void Update ()
	{
        // No rotation happens until LoadHero has created a preview.
        if (heroBodyPreview != null){
            if (freeRotationMode)
            {
                float CurrentPosX = Input.mousePosition.x;
                if (Input.touchCount > 0)
                {
                    CurrentPosX = Input.touches[0].position.x;
                }

                // One degree of yaw per pixel of drag, taken modulo 360 and added to the yaw saved
                // at activation; dragging 100 pixels left from the start turns the body 100
                // degrees.
                float computeX = InitxPos - CurrentPosX;

                // mod value from -360 to 360
                computeX %= 360;

                var yEulerAngle = heroBodyPreview.transform.localEulerAngles;
                yEulerAngle.y = (computeX) + OffsetYRotation;
                heroBodyPreview.transform.localEulerAngles = yEulerAngle;
            }
            else // normal mode rotation
            {
                // Idle spin proportional to frame time so the speed does not depend on frame rate.
                heroBodyPreview.transform.Rotate(0, rotationActive * Time.deltaTime * 5, 0);
            }
        }

        // The lure animation is turned on when CanLure becomes true and turned off, with its scale
        // reset, when it becomes false.
        if(CanLure())
        {
            if(LureAnim.activeSelf == false)
                LureAnim.SetActive(true);
        }
        else if(LureAnim.activeSelf == true)
        {
            LureAnim.SetActive(false);
            LureAnim.transform.localScale = Vector3.one;
        }
    }

    #endregion


}
