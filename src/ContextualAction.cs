/*
 * Drives a context menu of up to as many buttons as there are serialized slots, each tied to an
 * action type, an optional callback and an optional price or bonus. A caller first calls Init with
 * a title and a reference object, then calls SetAction once per button, filling slots in order,
 * and then RefreshActivation to hide unused slots. OnClick later routes a button index to the
 * stored callback. Reset and OnDisable clear the lists and tell the referenced Building or
 * CityBuilderHero that the menu has closed. Update eases the scrollbar size up toward a target set
 * by SetScroll.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class ContextualAction : MonoBehaviour 
{
	[SerializeField] public Image cooldownImg;
	public enum TypeOfAction
	{
		None = -1,
		SpeedUp,
		Upgrade,
		PlayMiniGame,
		Rent,
		Start,
		Hero,
		Fix,
		Clean,
		Tasks,
		Cancel,
		Collect,
		Stats,
		Options,
		Social,
		Architect,
		Cycle,
		RentCycle,
		PlayGambling
	}


	// Sprites
	public List<Sprite> lIcon;

	// Buttons
	public List<CA_CallBacks> CallBacks;

	// Callbacks
	public List<System.Action<int>> ActionCallBack
	{
		get;
		set;
	}

	// Action
	public List<TypeOfAction> ListOfContext
	{
		get;
		set;
	}

	public MiniGolfSetLabel Label; // Label of the title
	public ShopLoadData sLD; // Shop reference

	// Scenes
	public GameObject HelpHolder; // Help holder
	public UnityEngine.UI.Text HelpTxt; // Help txt
	public UnityEngine.UI.Image HelpImg;
	public GameObject notifNewTask;

	public GameObject PreviewHolder; // Preview of the decoration

	// Scrolls
	public Scrollbar Scroll;
	public Text ScrollText;
	public CityBuilderManager CM;

	private string currentObject; // Description (title)
	private object currentRef; // Reference object

	/// <summary>
	/// Size the scrollbar grows toward in Update and snaps to in ResetScroll.
	/// </summary>
	private float scrollTargetValue;

	public void OnClick(int idx)
	{
		// Raw button ids map to callback slots: -2 to 4, -1 to 2, 1 to 1, 2 to 3, and any other id
		// (0 included) to 0. The chosen slot index is also the argument passed to the callback.
		int indexCallBack = 0;
		CityBuilderManager.AudioInput.Play("clic_button");

		switch (idx)
		{
			case -2:
				indexCallBack = 4;
				break;
			case -1:
				indexCallBack = 2;
				break;
			case  2:
				indexCallBack = 3;
				break;
			case  1:
				indexCallBack = 1;
				break;
			default:
				break;
		}

		// Indexing throws if fewer actions were set than the mapped slot needs, for example id -2
		// with only three actions.
		if (ActionCallBack[indexCallBack] != null)
		{
			ActionCallBack[indexCallBack].Invoke(indexCallBack);
		}

        // Tutorial steps only react to the centre (0), left (-1) and right (1) ids, and only after
        // the callback has run.
        if (CM.TutoManager.startTuto)
        {
            if (idx == 0)
            {
                    CM.TutoManager.NextStep("btn_center");
            }
            if (idx == -1)
            {
                    CM.TutoManager.NextStep("btn_left");
            }
            if (idx == 1)
            {
                    CM.TutoManager.NextStep("btn_right");
            }

        }
	}

	public object GetCurrentRef()
	{
		return currentRef;
	}


	public void Init(string name, object reference) // Init menu
	{
        // Must run before SetAction, which reads ActionCallBack.Count and would fail on a null
        // list. Existing lists are cleared rather than replaced, so outside holders of them see
        // the reset.
        notifNewTask.SetActive(false);
        currentObject = name;
		currentRef = reference;

        if (ListOfContext == null)
        {
            ListOfContext = new List<TypeOfAction> ();
        }
        else
        {
            ListOfContext.Clear();
        }
			
		if (ActionCallBack == null)
		{
			ActionCallBack = new List<System.Action<int>> ();
		}
		else
		{
			ActionCallBack.Clear();
		}
	}

	public void OpenHelp() // Open Help
	{		
		HelpHolder.gameObject.SetActive(true);

		string helpLabel = "help_";

		// The help key and image come from the building type in lower case, so a type of Shop
		// gives "help_shop" and loads the sprite "help_shop" from Resources.
		if(currentRef is Building)
		{
			string buildingType = ((Building)currentRef).BuildingSettings.CurrentType.ToString().ToLower();
			helpLabel += buildingType;
			HelpImg.sprite = Resources.Load<Sprite>("City Builder/Sprites/Other/help_"+buildingType);

			if(!HelpImg.gameObject.activeSelf)
			{
				HelpImg.gameObject.SetActive(true);
			}
		}
		else if(currentRef is CityBuilderHero)
		{
			helpLabel += "hero";
			HelpImg.sprite = Resources.Load<Sprite>("City Builder/Sprites/Other/help_hero");

			if(!HelpImg.gameObject.activeSelf)
			{
				HelpImg.gameObject.SetActive(true);
			}
		}
		else
		{
			if(HelpImg.gameObject.activeSelf)
			{
				HelpImg.gameObject.SetActive(false);
			}

			// Other references get no image and use the title passed to Init as the key suffix.
			helpLabel += currentObject;
		}

		// Display label
		HelpTxt.text = Localization.Instance.GetLabel (helpLabel);

	}

	public void CloseHelp() // Close help
	{
		HelpHolder.gameObject.SetActive(false);
	}

	// Set an action of the menu
	public void SetAction(TypeOfAction tOC, Action<int> method = null, bool isEnable = true, string concatLabel = "", CA_Action _action = null, XMLStructure.HeroEffects heroBonus=null)
	{
		// Slot index equals the count of actions added since Init, so the third SetAction call
		// fills CallBacks[2].
		int index = ActionCallBack.Count;
		ListOfContext.Add(tOC);
		ActionCallBack.Add(method);

		CallBacks[index].button.interactable = isEnable;

		// The button must have children named "Image" and "Action"; they receive the icon and the
		// label.
		Image img = CallBacks[index].button.transform.FindChild("Image").GetComponent<Image>(); 

		Sprite sprite;

		if(_action == null)
		{
			sprite = GetSpriteFromContext (tOC, index);

			if (sprite != null && img != null)
			{
				img.sprite = sprite;
			}

			CallBacks[index].price.SetActive(false);
		}
		else
		{
			UnityEngine.UI.Text price = CallBacks[index].price.GetComponent<UnityEngine.UI.Text>();
			// Currency data must be an XMLStructure.Currencies.LocalCurrency; the cast fails for
			// any other type. The price reads as a minus sign followed by the amount, for example
			// "-50", next to the coin sprite for the currency id.
			price.color = _action.Color; 

			switch(_action.ObjectType)
			{
			case ContextualAction.CA_Action.actionType.Currency:
				if(_action != null)
				{	
					// Price fields
					XMLStructure.Currencies.LocalCurrency cost = (XMLStructure.Currencies.LocalCurrency)_action.Data;
					if(price != null && cost != null)
					{
						price.text = "-" + cost.Amount;
						img.sprite = ProfileManager.GetCoinSprite((int)cost.Id);
						CallBacks[index].price.SetActive(true);
					}
				}
				// A white color is the CA_Action default, so a disabled action with no custom
				// color shows its price in red.
				if(!isEnable && _action.Color == Color.white)
				{
					price.color = Color.red;
				}

				XMLStructure.Currencies.LocalCurrency data = (XMLStructure.Currencies.LocalCurrency)_action.Data;

				if(data != null)
				{
					img.sprite = ProfileManager.GetCoinSprite((int)data.Id);
					price.text = "-" + data.Amount;
					CallBacks[index].price.SetActive(true);
				}

				break;

			case ContextualAction.CA_Action.actionType.Lvl:

				UnityEngine.UI.Text priceLvl = CallBacks[index].price.GetComponent<UnityEngine.UI.Text>();
				// Data must be a boxed int here; a level of 5 shows the "runner_level" label
				// followed by "5".
				priceLvl.text = Localization.Instance.GetLabel("runner_level") + (int)_action.Data;
				sprite = GetSpriteFromContext (tOC, index);

				if (sprite != null && img != null)
				{
					img.sprite = sprite;
				}

				CallBacks[index].price.SetActive(true);

				break;

			case ContextualAction.CA_Action.actionType.Pop:
				// The reference from Init must be a Building or a CityBuilderHero; anything else
				// fails the hero cast.
				if(currentRef is Building)
				{
					img.sprite = ((Building)currentRef).PlotManager.CBManager.ClassicShop.Pop;
				}
				else
				{
					img.sprite = ((CityBuilderHero)currentRef).myPlot.CBManager.ClassicShop.Pop;
				}

				if(!isEnable && _action.Color == Color.white)
				{
					price.color = Color.red;
				}
				price.text = "-" + (int)_action.Data;

				CallBacks[index].price.SetActive(true);
				break;

			default:
				break;
			}

		}

		string labelConcat = GetLabelFromContext (tOC, index, concatLabel);

		// RentCycle yields a single space, which passes this check and blanks the button text.
		if(labelConcat.Length > 0)
		{
			UnityEngine.UI.Text txt = CallBacks[index].button.transform.FindChild("Action").GetComponent<UnityEngine.UI.Text> ();
			if (txt != null)
			{	
				txt.text = labelConcat;
			}
		}
		if(heroBonus != null)
		{
			CallBacks[index].bonus.SetActive(true);
			// The hero effect value is shown as a percentage with an icon for its effect type;
			// with no bonus the badge is hidden so an earlier bonus on the slot does not linger.
			CallBacks[index].bonusText.text = StringFormatingTools.FormatFloatToDifferentialPercentage(heroBonus.EffectValue);
			CallBacks[index].bonusIcon.sprite = ShopManagerV2.GetIconFromHeroEffect(heroBonus.Type);
		}
		else
		{
			CallBacks[index].bonus.SetActive(false);
		}
	}

	// Reset
	public void Reset()
	{
        if(ListOfContext != null)
        {
            ListOfContext.Clear ();
        }

		if (ActionCallBack != null)
		{
			ActionCallBack.Clear ();
		}

		CloseHelp ();

		currentObject = string.Empty;

		// Closing the menu is passed on to the referenced object before the reference is dropped.
		if (currentRef is Building) 
		{
			((Building)currentRef).ClickOn();
		}
		else if (currentRef is CityBuilderHero) 
		{
			((CityBuilderHero)currentRef).CloseContext ();
		}

		currentRef = null;

        // reset timer
        cooldownImg.transform.parent.gameObject.SetActive(false);
        ResetScroll();
	}

	public void ResetScroll()
	{
		// Snaps at once, with no easing from Update.
		this.Scroll.size = scrollTargetValue;
	}

	public void SetScrollText(string s)
	{ 
		ScrollText.text = s;
	}

	// Set value of the scrollbar
	public void SetScroll(float value)
	{
		scrollTargetValue = value;
	}

	// Enable UI
	public virtual void RefreshActivation()
	{						
		for (int i = 0; i < CallBacks.Count; i++) 
		{
			// Slots past the actions set since Init, or marked None, are hidden together with
			// their price and bonus badges.
			if (i < ListOfContext.Count && ListOfContext [i] != TypeOfAction.None) 
			{
				CallBacks [i].button.gameObject.SetActive (true);
			} else {
				CallBacks [i].button.gameObject.SetActive (false);
				CallBacks [i].price.SetActive (false);
				CallBacks [i].bonus.SetActive (false);
			}
		}
	}


	// Get fill out from building for contextual action
	public void UpdateFillOut(int value = -1, int duration = 0)
	{		
        // A negative value hides the cooldown. Otherwise fill is the share already elapsed: value
        // 30 of duration 120 gives 1 - 0.25 = 0.75. The division expects a positive duration.
        if (value < 0)
        {
			cooldownImg.transform.parent.gameObject.SetActive(false);
			cooldownImg.gameObject.SetActive(false);
        }
        else
        {
			cooldownImg.transform.parent.gameObject.SetActive(true);
			cooldownImg.gameObject.SetActive(true);

            cooldownImg.fillAmount = 1f - (((float)value) / ((float)duration));
        }
	}

	// Enable action from callback
	public bool EnableAction(Action<int> action, bool isEnable)
	{		
		bool success = false;

		if(this.ActionCallBack.Contains(action))
		{
			// Delegate equality picks the first slot whose callback matches, so with duplicate
			// callbacks only the earliest slot changes.
			int index = this.ActionCallBack.FindIndex(x=>x == action);

			this.CallBacks[index].button.interactable = isEnable;
		}

		return success;

	}

	private string GetLabelFromContext(TypeOfAction tOC, int id, string concatLabel)
	{
		if(tOC == TypeOfAction.RentCycle)
		{
			return " ";
		}

		// The key is built as btn_ plus the type in lower case plus the suffix, so Upgrade with
		// "_max" becomes "btn_upgrade_max"; Hero drops the "btn_" prefix.
		string baseString = "btn_{0}{1}";

		if (tOC == TypeOfAction.Hero) 
		{
			baseString = "{0}{1}";
		}

		return Localization.Instance.GetLabel(string.Format(baseString, tOC.ToString().ToLower(), concatLabel));
	}

	// Sprite from context
	private Sprite GetSpriteFromContext(TypeOfAction tOC, int id)
	{
		switch (tOC) 
		{
			case TypeOfAction.SpeedUp:
				return lIcon.Find(x => x.name.Contains("forward"));
			case TypeOfAction.Rent:
			case TypeOfAction.RentCycle:
				return lIcon.Find(x => x.name.Contains("rent"));
			case TypeOfAction.Start:
			case TypeOfAction.PlayMiniGame:
				return lIcon.Find(x => x.name.Contains("play"));
			case TypeOfAction.PlayGambling:
				return lIcon.Find(x => x.name.Contains("gacha"));
			case TypeOfAction.Collect:
				return lIcon.Find(x => x.name.Contains("collect"));
			case TypeOfAction.Clean:
			case TypeOfAction.Cancel:
				return lIcon.Find(x => x.name.Contains("cross"));
			case TypeOfAction.Fix:
			case TypeOfAction.Upgrade:
				return lIcon.Find(x => x.name.Contains("lvl_up"));
			case TypeOfAction.Hero:
			{
				// Hero uses the slot index as the hero number, offset by one, so slot 0 loads
				// "hero_1_neutral" from Resources rather than from lIcon.
				string path = string.Format("City Builder/Thumb/Heros/hero_{0}_neutral", id+1);
				return Resources.Load<Sprite>(path);
			}
			case TypeOfAction.Stats:
				return lIcon.Find(x => x.name.Contains("hero"));
			case TypeOfAction.Architect:
				return lIcon.Find(x => x.name.Contains("architect"));
			case TypeOfAction.Tasks:
				return lIcon.Find(x => x.name.Contains("task"));
			case TypeOfAction.Options:
				return lIcon.Find(x => x.name.Contains("options"));
			case TypeOfAction.Social:
				return lIcon.Find(x => x.name.Contains("hero_skill"));
			case TypeOfAction.Cycle:
				return lIcon.Find(x => x.name.Contains("cycle"));
			default:
				return null;
		}

	}

	// Update slider value while decreasing
	void Update () 
	{
		if(this.Scroll.IsActive())
		{			
			// Growth eases by a frame-dependent share of the gap: size 0.2, target 1 and deltaTime
			// 0.02 give 0.216. A smaller target is applied at once.
			if(scrollTargetValue > this.Scroll.size)
			{
				Scroll.size = Mathf.Lerp(Scroll.size, scrollTargetValue, Time.deltaTime);
			}
			else if(scrollTargetValue < this.Scroll.size)
			{				
				Scroll.size = scrollTargetValue;
			}
		}

	}

	protected virtual	void OnEnable()
	{
		ResetScroll();
	}

	protected void OnDisable()
	{
		// Reset already calls ResetScroll, so zeroing the size afterward leaves the bar empty
		// until OnEnable snaps it back to the stored target.
		Reset();
		CloseHelp();
		PreviewHolder.SetActive(false);
		Scroll.size = 0;		
	}

	[System.Serializable]
	public class CA_CallBacks
	{
		public Button button;
		public GameObject price;
		public GameObject bonus;
		public Text bonusText;
		public Image bonusIcon;
	}

	/// <summary>
	/// Describes how SetAction fills a slot's price badge; Data is read as a LocalCurrency for
	/// Currency and as an int for Pop and Lvl.
	/// </summary>
	public class CA_Action
	{
		public enum actionType
		{
			None = -1,
		    Currency,
		    Pop,
			Lvl
		};

		// Type of the object
		private actionType objectType;

		/// <summary>
		/// Gets the type of the object.
		/// </summary>
		/// <value>The type of the object.</value>
		public actionType ObjectType
		{
			get
			{
				return objectType;
			}
		} // end ObjectType

		//Data 
		private System.Object data;

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <value>The data.</value>
		public object Data
		{
			get
			{
				return data;
			}
		} // end Data

		// color
		private Color color;
		/// <summary>
		/// Defaults to white, which SetAction treats as having no custom color and turns red when
		/// the action is disabled.
		/// </summary>
		public Color Color
		{
			get
			{
				return color;
			}
		} //end color

		/// <summary>
		/// Initializes a new instance of the <see cref="ContextualAction.CA_Action"/> class.
		/// </summary>
		public CA_Action ()
		{
			this.objectType = actionType.None;
			this.data = null;
			this.color = Color.white;
		} // end CA_Action.CA_Action

		/// <summary>
		/// Initializes a new instance of the <see cref="ContextualAction.CA_Action"/> class.
		/// </summary>
		/// <param name="aT">The action type.</param>
		/// <param name="d">The action data.</param>
		public CA_Action (actionType aT, System.Object d)
		{
			this.objectType = aT;
			this.data = d;
			this.color = Color.white;
		} // end CA_Action.CA_Action

		public CA_Action (actionType aT, System.Object d, Color c)
		{
			this.objectType = aT;
			this.data = d;
			this.color = c;
		} // end CA_Action.CA_Action
	}

}
