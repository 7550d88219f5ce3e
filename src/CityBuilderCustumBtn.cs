/*
 * Tracks pointer state on a UI button so that a release counts as a press only when it ends on the
 * same button without much movement. It exposes this state through the cursorInBtn, onPointerDown
 * and onPointerUp flags. It also finds a tutorial manager, under CityManager or otherwise under
 * TutoManager, and can advance its current step by the parent object's name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CityBuilderCustumBtn : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IPointerClickHandler, IPointerDownHandler {
	public bool cursorInBtn;
	public bool onPointerDown;
	public bool onPointerUp;
	public CityBuilderTutoManager tuto;
	public bool TouchDown;

	private FriendsManager FM;
	private bool friends = false;
	
	public void resetValue(bool _inBtn = false)
	{
		cursorInBtn = _inBtn;
		onPointerDown = false;
		onPointerUp = false;
	}
	
	/// <summary>
	/// Finding the manager under TutoManager switches to friends mode; in that mode the step
	/// advances only when FriendsManager is not loading a map.
	/// </summary>
	public void NextStepTuto()
	{
		if(tuto == null)
			tuto = GameObject.Find ("CityManager").GetComponent<CityBuilderTutoManager>();
		if(tuto == null)
		{
			tuto = GameObject.Find ("TutoManager").GetComponent<CityBuilderTutoManager>();
			friends = true;
		}
		if(tuto.startTuto)
		{
			if(friends && FM == null)
				FM = GameObject.Find ("CityManager").GetComponent<FriendsManager>();
			if(!friends || friends && !FM.loadingMapInProgress)
				tuto.NextStep(this.transform.parent.name);
		}
	}
	
	public void setTuto( CityBuilderTutoManager _tuto)
	{
		tuto = _tuto;
	}

	public void cursorInBtnFalse()
	{
		cursorInBtn = false;
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        cursorInBtn = true;

        if(tuto == null)
            tuto = GameObject.Find ("CityManager").GetComponent<CityBuilderTutoManager>();
        if(tuto == null)
            tuto = GameObject.Find ("TutoManager").GetComponent<CityBuilderTutoManager>();
    }

	/// <summary>
	/// Exit clears cursorInBtn only while a touch is held; a button under a taskHandler(Clone)
	/// parent also drops its press flags.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData)
	{        	
		if(TouchDown)
		{
			cursorInBtn = false;
			
			if(transform.parent.name == "taskHandler(Clone)")
			{
				this.onPointerDown = false;
				this.onPointerUp = false;
			}
		}
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		TouchDown = false;
		
        // A press is accepted only when every check passes: the pointer went down inside, the
        // release is click-eligible and the selected object is this button. Movement must be under
        // 30 on each axis, the pointer over UI, and the raw pressed object a child of this button.
        // Any failed check clears both flags.
        if(this.cursorInBtn && this.onPointerDown && eventData.eligibleForClick && eventData.selectedObject == this.gameObject)
		{
			if(Mathf.Abs (eventData.delta.x) < 30)
			{
				if(Mathf.Abs (eventData.delta.y) < 30)
				{
					if(EventSystem.current.IsPointerOverGameObject())
					{
						if(eventData.rawPointerPress.transform.parent.gameObject == this.gameObject)
						{
							// While the tutorial's start flag is set, it also schedules a call by
							// name to nextStep 0.1 seconds later.
							if(tuto.start)
							{
								this.onPointerUp = true;
								this.onPointerDown = false;
								this.Invoke("nextStep",0.1f);
							}
							else
							{
								this.onPointerUp = true;
								this.onPointerDown = false;
							}
						}
						else
						{
							this.onPointerUp = false;
							this.onPointerDown = false;
						}
					}
					else
					{
						this.onPointerUp = false;
						this.onPointerDown = false;
					}
				}
				else
				{
					this.onPointerUp = false;
					this.onPointerDown = false;
				}
			}
			else
			{
				this.onPointerUp = false;
				this.onPointerDown = false;
			}
		}
		else
		{
			this.onPointerUp = false;
			this.onPointerDown = false;
		}
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		TouchDown = true;
		
		// A down press counts only after OnPointerEnter or OnPointerClick has set cursorInBtn.
		if(this.cursorInBtn)
			this.onPointerDown = true;
	}
	
	public void OnPointerClick(PointerEventData eventData)
	{
		this.cursorInBtn = true;
	}
}
