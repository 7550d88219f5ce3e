/*
 * Base MonoBehaviour for one placed city-builder building. It keeps a private copy of the
 * building's settings and its saved grid data, and moves the building through build or upgrade,
 * production cycle, cooldown, collect and validation states held in boolean flags. A coroutine
 * started in OnEnable ticks about once per second: it advances scrollTime, polls CBTimer and
 * refreshes the bubbles and the contextual menu. Each state change is written to
 * BuildingData.Cycle through SetCurrentCycleInGrid, with finished work stored as a Collect record
 * whose data reads "Type@extra". The Restore methods rebuild the flags from that record on load,
 * so Init or SetPlotManager must run first.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;


public class Building : MonoBehaviour
{

    /// <summary>
    /// Countdown driven through LaunchTimer, SkipTimer, TimerIsInProgress and GetTimerSecond.
    /// UpdatePlayGamePhase clears the in-progress flags from its state, while scrollTime and
    /// scrollDuration only feed the progress displays.
    /// </summary>
    public CityBuilderTimer CBTimer;

    #region components

    /// <summary>
    /// World-space canvas root for this building's bubbles. Init points its Canvas at Camera.main
    /// and may swap its size for flipped buildings. Disaster FX objects are looked up among its
    /// children by name.
    /// </summary>
    public RectTransform HolderGUI;

    /// <summary>
    /// Bubble that shows a gain or a cost; SetGain writes its first currency row and
    /// UpdateGainGUIStatus decides whether it stays visible.
    /// </summary>
    public GameObject GainGUI;
    public Image GainGUICurrency1Image;
    public Text GainGUICurrency1Text;

    public Image GainGUICurrency2Image;
    public Text GainGUICurrency2Text;

    /// <summary>
    /// Construction progress bubble. BuildGUIScroll.size is its 0..1 fill, eased upward in Update,
    /// and BuildGUIText shows the remaining time formatted by GetTimer.
    /// </summary>
    public GameObject BuildGUI;
    public Scrollbar BuildGUIScroll;
    public Text BuildGUIText;
    public Image BuildGUIImage;

    /// <summary>
    /// Bubble holding either the neutral thumbnail of the hero working here or the emergency
    /// thumbnail taken from the classic shop.
    /// </summary>
    public GameObject StaffGUI;
    public Image StaffGUIImage;

    /// <summary>
    /// Shown while a finished build or repair waits for the player to validate it through
    /// ValidUpgradeCallBack.
    /// </summary>
    public GameObject ValidGUI;

    /// <summary>
    /// Footprint-sized markers; when the building is flipped, Init sets ArrowGUI to ScaleZ by
    /// ScaleX and swaps the width and height of AoEGUI and GroundGUI.
    /// </summary>
    public RectTransform ArrowGUI;
    public RectTransform AoEGUI;
    public RectTransform GroundGUI;
    #endregion

    /// <summary>
    /// Check if have a hero in building.
    /// </summary>
    public bool heroInBuilding;

    public BuildingAstar BuildingAStar;

    #region Private components

    /// <summary>
    /// Cache behind GainGUICurrency1Parent, filled on first read from the gain text's parent.
    /// </summary>
    private GameObject gainGUICurrency1Parent;
	/// <summary>
	/// Per-instance deep copy built by CopySettings in Init, so changing CurrentBuildingSetting
	/// here never alters the settings object that was passed in.
	/// </summary>
	private XMLStructure.CityBuilderBuildingsSettings.Settings _BuildingSettings;

    /// <summary>
    /// Get BuildingSettings.
    /// </summary>
    public XMLStructure.CityBuilderBuildingsSettings.Settings BuildingSettings
    {
        get
        {
            return _BuildingSettings;
        }
    }

    /// <summary>
    /// Length in seconds of the window after a speed-up request during which it can still be
    /// cancelled; once scrollCancelTime reaches it, UpdatePlayGamePhase confirms and pays.
    /// </summary>
    protected float scrollCancelDuration = 5;
    /// <summary>
    /// Seconds spent in that window, advanced by UpdateTime and set back to 0 when the choice
    /// starts, is cancelled or is confirmed.
    /// </summary>
    protected float scrollCancelTime;
    /// <summary>
    /// Set by DetermineCanSpeed and switched off by UpdateContext under 10 seconds remaining; it
    /// enables the speed-up action in the context menus.
    /// </summary>
    protected bool canSpeed;
    /// <summary>
    /// Result of DetermineCanEvolve; enables the upgrade action and the hero build actions in
    /// ToBuildContext.
    /// </summary>
    protected bool canEvolve;
    /// <summary>
    /// Set by Init for the Relic type; relics are charged even while MustBeBuilded and get
    /// RelicRebuildContext instead of the hero list.
    /// </summary>
    protected bool isRelic;
	/// <summary>
	/// Seconds elapsed in the current build, cycle or cooldown as shown in bars and texts;
	/// scrollDuration below is the total. Both are 0 when idle and after a forced finish.
	/// </summary>
	protected float scrollTime;
	protected float scrollDuration;

    /// <summary>
    /// Scaffold renderer and the blend-shape index currently weighted to 100, kept so FlipScaffold
    /// can zero the old shape before choosing a new one.
    /// </summary>
    private SkinnedMeshRenderer scaffoldSMR;
    private int scaffoldIdx;

    /// <summary>
    /// Plot owning this building; Init or SetPlotManager must set it before the managers, the
    /// update loop or any save can work.
    /// </summary>
    protected PlotManager _PlotManager;

    /// <summary>
    /// Contextual action panel handed to Init; ManageContext fills it according to the current
    /// state.
    /// </summary>
    protected ContextualAction _Context;

    protected GameObject scaffold;

    protected Animator _Animator;

    /// <summary>
    /// Help button inside the context panel, found by path on the first CloseContext and then
    /// reused.
    /// </summary>
    protected GameObject btn_help;
    #endregion

    #region Public Variables
    /// <summary>
    /// Check if building must be build.
    /// </summary>
    public bool MustBeBuilded
    {
        get;
        set;
    }

    /// <summary>
    /// Check if upgrade need a hero to start.
    /// </summary>
    public bool UpgradeNeedHero
    {
        get;
        set;
    }

    /// <summary>
    /// Check if building is flipped.
    /// </summary>
    public bool IsFlip
    {
        get;
        set;
    }

    /// <summary>
    /// Get account gainMultiplier to apply a special multiplier.
    /// </summary>
    protected float _GainMultiplier = 1;

    /// <summary>
    /// Save the gain the start of new cycle.
    /// </summary>
    protected float _GainMultiplierOnStart;
    #endregion

    #region Common Variables

	/// <summary>
	/// Price of a speed-up, in hard currency (Init sets the Id). DetermineCanSpeed sets Amount to
	/// one unit per started 900 seconds left, or 0 when nothing runs.
	/// </summary>
	protected XMLStructure.Currencies.LocalCurrency accelerationAmount = new XMLStructure.Currencies.LocalCurrency();
    /// <summary>
    /// Minor repair cost.
    /// </summary>
    protected XMLStructure.Currencies.LocalCurrency repairAmount = new XMLStructure.Currencies.LocalCurrency();
	/// <summary>
	/// Saved state of the building in the grid: plot, ID, position, evolution level, disaster,
	/// emergency flag and the Cycle record with its type, start Date, data string and gain list.
	/// </summary>
	protected XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData _BuildingData;
	public string EnemyMicroGame;

    /// <summary>
    /// Get BuildingData.
    /// </summary>
    public XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData BuildingData
    {
        get
        {
            return _BuildingData;
        }
    }

    /// <summary>
    /// Get UpgradeInProgress.
    /// </summary>
    public bool UpgradeInProgress
    {
        get
        {
            return _UpgradeInProgress;
        }
    }

    /// <summary>
    /// Get EvolutionMustBeValidated.
    /// </summary>
    public bool EvolutionMustBeValidated
    {
        get
        {
            return _EvolutionMustBeValidated;
        }
    }

    /// <summary>
    /// Get CycleInProgress.
    /// </summary>
    public bool CycleInProgress
    {
        get
        {
            return _CycleInProgress;
        }
    }

    /// <summary>
    /// Get CycleCanBeCollected.
    /// </summary>
    public bool CycleCanBeCollected
    {
        get
        {
            return _CycleCanBeCollected;
        }
    }

    /// <summary>
    /// Get CoolDownInProgress.
    /// </summary>
    public bool CoolDownInProgress
    {
        get
        {
            return _CoolDownInProgress;
        }
    }

    /// <summary>
    /// Get PlotManager.
    /// </summary>
    public PlotManager PlotManager
    {
        get
        {
            return _PlotManager;
        }
    }

    /// <summary>
    /// Get the associate hero in building.
    /// </summary>
    public CityBuilderHero CurrentHero { get; set; }

    /// <summary>
    /// Get OnMoveTree.
    /// </summary>
    public bool OnMoveTree
    {
        get
        {
            return _OnMoveTree;
        }
    }

    /// <summary>
    /// Get GainGUICurrency1Parent.
    /// </summary>
    public GameObject GainGUICurrency1Parent
    {
        get
        {
            // Resolved from the gain text's parent on first use, so GainGUICurrency1Text must be
            // assigned before any bubble or animation uses this.
            if (gainGUICurrency1Parent == null)
            {
                gainGUICurrency1Parent = GainGUICurrency1Text.transform.parent.gameObject;
            }
            return gainGUICurrency1Parent;
        }
    }

	/// <summary>
	/// Runtime state flags. ManageContext and ShowGUI test them in a fixed priority order, so when
	/// several are set the first one tested decides what is shown.
	/// </summary>
	protected bool _CycleNeedHero;
	protected bool _CycleInProgress;
	protected bool _CycleCanBeCollected;
	protected bool _UpgradeInProgress;
	protected bool _EvolutionMustBeValidated;
	/// <summary>
	/// True during the speed-up cancel window opened by SpeedUpCallBack.
	/// </summary>
	protected bool _OnAccelerationChoice;
	/// <summary>
	/// True while this building has the context panel open; most refresh paths rebuild the panel
	/// only when it is set.
	/// </summary>
	protected bool _OnContext;
    /// <summary>
    /// Latch so UpdateContext disables speed-up only once when fewer than 10 seconds remain;
    /// cleared when scrollTime returns to 0 or the context closes.
    /// </summary>
    private bool _ScrollUnder10sTest;
	protected bool _CoolDownInProgress;
	/// <summary>
	/// Set through WaitForHero; ManageContext then shows WaitForHeroContext, and starting a build
	/// or cycle clears it.
	/// </summary>
	protected bool _WaitForHero;
	/// <summary>
	/// True only when ManageContext fell through to UsualContext; every other branch sets it false.
	/// </summary>
	protected bool _ContextOnUsualCycle;
    protected bool _OnMoveTree;
    /// <summary>
    /// Computed by UpdatePlayGamePhase and applied to StaffGUI by UpdateRoutine after each
    /// Play-phase tick.
    /// </summary>
    protected bool _ShowStaffGUI;

    /// <summary>
    /// Handle of the running UpdateRoutine, so OnEnable and OnDisable can stop exactly that
    /// coroutine.
    /// </summary>
    private Coroutine updateCoroutine;

    CityBuilderHerosManager herosManager;
    protected CityBuilderHerosManager HerosManager
    {
        get
        {
            // Looked up lazily on the GameObject of _PlotManager.CBManager, so it needs the plot
            // manager set first.
            if (herosManager == null)
            {
                herosManager = _PlotManager.CBManager.gameObject.GetComponent<CityBuilderHerosManager>();
            }
            return herosManager;
        }
    }

    CityBuilderMissionManager missionManager;
    protected CityBuilderMissionManager MissionManager
    {
        get
        {
            if(missionManager == null)
            {
                // Same lazy lookup as HerosManager; mission reports in Init, StartCallBack,
                // CollectCallBack and ValidUpgradeCallBack go through it.
                missionManager = _PlotManager.CBManager.GetComponent<CityBuilderMissionManager>();
            }
            return missionManager;
        }
    }
    #endregion

    #region MonoBehaviour functions
    protected virtual void OnEnable()
    {
        // A previous routine is stopped first so re-enabling never leaves two update loops
        // running.
        if(updateCoroutine != null)
        {
            StopCoroutine(updateCoroutine);
        }
        updateCoroutine = StartCoroutine(UpdateRoutine());
    }

    void OnDisable()
    {
        // Clearing the handle lets the next OnEnable start cleanly.
        if(updateCoroutine != null)
        {
            StopCoroutine(updateCoroutine);
            updateCoroutine = null;
        }
    }

    /// <summary>
    /// Target fill for BuildGUIScroll set by SetBuildGUIValue; Update moves the actual size toward
    /// it every frame while the bubble is visible.
    /// </summary>
    float BuildGUIScrollTargetValue = 0;
    protected virtual void Update()
    {
        if (BuildGUIScroll != null && BuildGUI.activeSelf)
        {
            float val = BuildGUIScroll.size;

            // si val < BuildGUIScrollTargetValue, alors on lache progressivement (on lisse le changement) sinon coupe net
            if(BuildGUIScrollTargetValue > val)
            {
                // Lerp with Time.deltaTime closes that fraction of the gap each frame: at 60
                // frames per second about 1.7 percent, so rising from 0.2 toward 0.8 gives about
                // 0.21 after one frame.
                val = Mathf.Lerp(val, BuildGUIScrollTargetValue, Time.deltaTime);
            }
            else if(BuildGUIScrollTargetValue < val)
            {
                val = BuildGUIScrollTargetValue;
            }
            

            SetBuildGUIValueNow(val);
        }
    }
    #endregion

    #region Visual functions
    /// <summary>
    /// A click routed here only closes an open context; it never opens one.
    /// </summary>
    public void ClickOn()
    {
        if (_OnContext)
        {
            CloseContext();
        }
    }

    /// <summary>
    /// Restores the building's bubbles after HideGUI or a preview, choosing one status bubble plus
    /// any disaster FX or emergency bubble.
    /// </summary>
    public virtual void ShowGUI()
    {
        if (GroundGUI != null)
        {
			// Full opacity for the ground marker; HideGUI sets it to half.
			GroundGUI.FindChild ("Image").GetComponent<Image> ().color = new Color (1f, 1f, 1f, 1f);
        }
        switch (_BuildingSettings.CurrentType)
        {
            case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path:
            case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco:
                // Path and Deco only show their holder; their update routine exits at once, so
                // they never get status bubbles.
                HolderGUI.gameObject.SetActive(true);
                break;
            default:
                Transform t = HolderGUI.transform.FindChild("ground");

				// Only types whose enum value is 3000 or less get a status bubble, and only the
				// first matching state shows: collectable, upgrading, awaiting validation, then
				// hero present.
				if ((int)_BuildingSettings.CurrentType <= 3000)
                {
                    if (_CycleCanBeCollected)
                    {
                        ShowUI(GainGUI, 1);
                    }
                    else if (_UpgradeInProgress)
                    {
                        ShowUI(BuildGUI, 1);
                    }
                    else if (_EvolutionMustBeValidated)
                    {
                        ShowUI(ValidGUI, 1);
                    }
                    else if (heroInBuilding)
                    {
                        ShowUI(StaffGUI, 1);
                    }
                }

                if (BuildingData != null)
                {
                    if (BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
                    {
                        // The FX object is the HolderGUI child named by the disasterGUI entry for
                        // the current disaster; a missing child is simply skipped.
                        Transform disasterGUItrans = HolderGUI.transform.FindChild(CityBuilderProfileManager.DisastersFX.disasterGUI.Find(x => x.disaster == _BuildingData.CurrentDisaster).NameHolderFX);
                        if (disasterGUItrans != null)
                        {
                            disasterGUItrans.gameObject.SetActive(true);
                        }
                    }
                    else if (BuildingData.Emergency)
                    {
                        // The emergency bubble needs ClassicShop for its thumbnail; without it no
                        // emergency bubble is shown here.
                        if (_PlotManager.CBManager.ClassicShop != null)
                        {
                            StaffGUIImage.sprite = _PlotManager.CBManager.ClassicShop.CBPM.EmergencyBehaviour.Thumbnail;
                            ShowUI(StaffGUI, 1);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Switches every mesh material, and the scaffold's, to the manager's StandardShader when it
    /// uses another one, then redisplays the bubbles through ShowGUI.
    /// </summary>
    public virtual void EnableCollider()
    {
        Renderer rend = transform.FindChild("mesh").GetComponent<Renderer>();
        foreach (Material mat in rend.materials)
        {
            if (mat.shader != _PlotManager.CBManager.StandardShader)
            {
                mat.shader = _PlotManager.CBManager.StandardShader;
            }
        }
        if (scaffold != null)
        {
            Renderer rendS = scaffold.transform.FindChild("mesh").GetComponent<Renderer>();
            if (rendS.material.shader != _PlotManager.CBManager.StandardShader)
            {
                rendS.material.shader = _PlotManager.CBManager.StandardShader;
            }
        }
        ShowGUI();
    }

    /// <summary>
    /// Sets the emergency flag, plays the feedback sound and, online, sends plot@id@x@z@True;
    /// ClickUp and UpdatePlayGamePhase then react to the flag.
    /// </summary>
    public void LaunchEmergency()
    {
        _BuildingData.Emergency = true;
        CityBuilderManager.AudioInput.Play("feedback_emergency");
        if (!ProfileManager.offline)
        {
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Emergency, string.Format("{0}@{1}@{2}@{3}@{4}", (int)_BuildingData.PlotID, _BuildingData.ID, _BuildingData.Position.x, _BuildingData.Position.z, true));
        }
    }

    /// <summary>
    /// Counterpart of ShowGUI: dims the ground marker and hides the status bubble chosen by the
    /// same priority chain, without the 3000 type gate.
    /// </summary>
    public virtual void HideGUI()
    {
        if (GroundGUI != null)
        {
            GroundGUI.FindChild("Image").GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
        }
        switch (_BuildingSettings.CurrentType)
        {
            case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path:
            case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco:
                ShowUI(HolderGUI.gameObject, 0);
                ShowUI(GainGUI, 0);
                break;
            default:
                Transform t = HolderGUI.transform.FindChild("ground");

                if (_CycleCanBeCollected)
                {
                    ShowUI(GainGUI, 0);
                }
                else if (_UpgradeInProgress)
                {
                    ShowUI(BuildGUI, 0);
                }
                else if (_EvolutionMustBeValidated)
                {
                    ShowUI(ValidGUI, 0);
                }
                else if (heroInBuilding)
                {
                    ShowUI(StaffGUI, 0);
                }

                // A staff bubble left visible is hidden as well, even when the chain above picked
                // another bubble.
                if (StaffGUI != null && StaffGUI.activeSelf)
                {
                    ShowUI(StaffGUI, 0);
                }

                if (BuildingData != null)
                {
                    if (BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
                    {
                        Transform disasterGUItrans = HolderGUI.transform.FindChild(CityBuilderProfileManager.DisastersFX.disasterGUI.Find(x => x.disaster == _BuildingData.CurrentDisaster).NameHolderFX);
                        if (disasterGUItrans != null)
                        {
                            disasterGUItrans.gameObject.SetActive(false);
                        }
                    }
                    else if (BuildingData.Emergency)
                    {
                        StaffGUIImage.sprite = _PlotManager.CBManager.ClassicShop.CBPM.EmergencyBehaviour.Thumbnail;
                        ShowUI(StaffGUI, 0);
                    }
                }
                break;
        }
    }

    public virtual void DisableCollider()
    {
        // Turns the meshes into see-through previews: materials not already on PreviewShader
        // switch to it with alpha 0.25, then the bubbles are hidden.
        Renderer rend = transform.FindChild("mesh").GetComponent<Renderer>();
        foreach (Material mat in rend.materials)
        {
            if (mat.shader != _PlotManager.CBManager.PreviewShader)
            {
                mat.shader = _PlotManager.CBManager.PreviewShader;
                Color c = mat.color;
                c.a = 0.25f;

                mat.color = c;
            }
        }
        if (scaffold != null)
        {
            Renderer rendS = scaffold.transform.FindChild("mesh").GetComponent<Renderer>();
            if (rendS.material.shader != _PlotManager.CBManager.PreviewShader)
            {
                rendS.material.shader = _PlotManager.CBManager.PreviewShader;
                Color c = rendS.material.color;
                c.a = 0.25f;
                rendS.material.color = c;
            }
        }
        HideGUI();
    }

    public void ResetPathTentative()
    {
    }
    #endregion

    #region BuildingData

    /// <summary>
    /// Gives the building fresh empty data whose Cycle and gain list exist, so code that reads
    /// Cycle.gain finds a list.
    /// </summary>
    public void FactoBuildingData()
    {
		_BuildingData = new XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData();
		_BuildingData.Cycle = new XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleTime();
		_BuildingData.Cycle.gain = new List<XMLStructure.Currencies.LocalCurrency>();
    }
	/// <summary>
	/// Sets up a placed building from its settings. With reloadMap true the data assigned by
	/// SetBuildingInGrids is kept and true is returned; otherwise new data is made and false is
	/// returned only when no evolution step matched.
	/// </summary>
	public virtual bool Init(Transform t, XMLStructure.CityBuilderBuildingsSettings.Settings _b,
        bool reloadMap, ContextualAction context, bool isFlip = false)
    {
        // Copying comes first because later lines write CurrentBuildingSetting, which must not
        // change the shared settings.
        CopySettings(_b);

        IsFlip = isFlip;

        accelerationAmount.Id = XMLStructure.Currencies.TypeOfCurrency.Hard;

        _PlotManager = t.GetComponent<PlotManager>();

        if (HolderGUI != null)
        {
            HolderGUI.GetComponent<Canvas>().worldCamera = Camera.main;
        }

        // A flipped building occupies ScaleZ by ScaleX cells, so the footprint rects exchange
        // width and height; a 2 by 3 building becomes 3 by 2.
        if (IsFlip)
        {
            if (HolderGUI != null)
            {
                HolderGUI.sizeDelta = new Vector2(_b.ScaleZ, _b.ScaleX);
            }
            if (AoEGUI != null)
            {
                AoEGUI.sizeDelta = new Vector2(AoEGUI.sizeDelta.y, AoEGUI.sizeDelta.x);
            }
            if (ArrowGUI != null)
            {
                ArrowGUI.sizeDelta = new Vector2(_b.ScaleZ, _b.ScaleX);
            }
            if (GroundGUI != null)
            {
                GroundGUI.sizeDelta = new Vector2(GroundGUI.sizeDelta.y, GroundGUI.sizeDelta.x);
            }
        }

        if (!reloadMap)
        {
			_BuildingData = new XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData ();
			_BuildingData.Cycle = new XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleTime ();
			_BuildingData.Cycle.type = XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None;

            _BuildingData.CurrentDisaster = XMLStructure.DisasterFX.TypeOfDisaster.None;

            // In the Architect phase the building starts at the level held by BManager.PwLvl:
            // PwLvl 3 selects the step numbered 2 and records EvolutionLvl 3. Find leaves null
            // when no step matches, which makes Init return false.
            if (_PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect)
            {
                _BuildingSettings.CurrentBuildingSetting = _BuildingSettings.BuildingsEvolutionSettings.
                    Find(x => (int)x.CurrentStep == _PlotManager.BManager.PwLvl - 1);
                _BuildingData.EvolutionLvl = (byte)_PlotManager.BManager.PwLvl;
            }
            else
            {
                // Other phases start every new building at its first evolution step.
                _BuildingSettings.CurrentBuildingSetting = _BuildingSettings.BuildingsEvolutionSettings[0];
            }
            
            // A purchase is reported to missions only in the Build phase and never for obstacles.
            if(_BuildingSettings.CurrentType != XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles)
                if (_PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Build)
                {
                    MissionManager.BuyBulding(BuildingSettings.Name);
                }
        }

        // Relics report the purchase on every Init, reload included, and isRelic switches them to
        // relic pricing and context.
        if(_BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic)
        {
            CityBuilderMissionManager cbmm = MissionManager;
            if(cbmm != null)
            {
                cbmm.BuyBulding(BuildingSettings.Name);
            }
            isRelic = true;
        }
		else
		{
			// Types whose enum value exceeds 4000 get a plot-specific ground sprite: plot
			// CurrentID 2 loads buildingground_03 from the Other sprites folder.
			if((int)_BuildingSettings.CurrentType > 4000)
                if(GroundGUI != null)
				{
					GroundGUI.transform.FindChild("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>(
						string.Format("{0}_{1:00}", "City Builder/Sprites/Other/buildingground", (int)_PlotManager.CurrentID + 1));
				}
        }

        // A null context keeps the panel already assigned.
        if (context != null)
        {
            _Context = context;
        }

        _Animator = GetComponent<Animator>();

        if (reloadMap)
        {
            return true;
        }
        else
        {
            if (_BuildingSettings.CurrentBuildingSetting == null)
                return false;
            else
                return true;
        }
    }

    /// <summary>
    /// Shows or hides the scaffold if one was created; otherwise nothing happens.
    /// </summary>
    public void DrawScaffold(bool enable)
    {
        if (scaffold != null)
        {
            scaffold.gameObject.SetActive(enable);
        }
    }

    /// <summary>
    /// Instantiates the preloaded Scaffold prefab under the building and weights the blend shape
    /// named scaffold.{x}{z} to 100. Flipped buildings swap the sizes, so a 2 by 3 building uses
    /// scaffold.32. Nothing happens if the asset is not preloaded.
    /// </summary>
    public void CreateScaffold()
    {
        GameObject prefScaffold = PreloadAssets.Instance.GetAssets("Scaffold");

        if (prefScaffold != null)
        {
            int x = _BuildingSettings.ScaleX;
            int z = _BuildingSettings.ScaleZ;

            if (IsFlip)
            {
                x = _BuildingSettings.ScaleZ;
                z = _BuildingSettings.ScaleX;
            }

            scaffold = (GameObject)Instantiate(prefScaffold);

            scaffold.transform.localScale = Vector3.one;
            scaffold.transform.position = transform.position;
            // The position is set before parenting; assigning transform.parent keeps the world
            // position, so the scaffold stays on the building.
            scaffold.transform.parent = transform;

            scaffold.transform.name = prefScaffold.name;

            scaffoldSMR = scaffold.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>();
            scaffoldIdx = scaffoldSMR.sharedMesh.GetBlendShapeIndex(string.Format("scaffold.{0}{1}", x, z));
            scaffoldSMR.SetBlendShapeWeight(scaffoldIdx, 100);
        }
    }

    /// <summary>
    /// Call after IsFlip changes: the shape chosen earlier is zeroed before the shape for the new
    /// orientation is weighted, so only one footprint shows.
    /// </summary>
    public void FlipScaffold()
    {
        if (scaffold == null)
            return;

        int x = _BuildingSettings.ScaleX;
        int z = _BuildingSettings.ScaleZ;

        if (IsFlip)
        {
            x = _BuildingSettings.ScaleZ;
            z = _BuildingSettings.ScaleX;
        }

		scaffoldSMR.SetBlendShapeWeight (scaffoldIdx, 0);

        scaffoldSMR = scaffold.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>();
        scaffoldIdx = scaffoldSMR.sharedMesh.GetBlendShapeIndex(string.Format("scaffold.{0}{1}", x, z));
        scaffoldSMR.SetBlendShapeWeight(scaffoldIdx, 100);
    }

    /// <summary>
    /// Works only on ComplexBuilding instances, since the cast throws otherwise; zeroes the blend
    /// shape named {object name}.lvl_{step} when the mesh has one.
    /// </summary>
    public void DebugRestoreBuildingShape()
    {
        ComplexBuilding bC = (ComplexBuilding)this;
        int idxBuilding = bC.SMR.sharedMesh.GetBlendShapeIndex(string.Format("{0}.lvl_{1}", name, (int)BuildingSettings.CurrentBuildingSetting.CurrentStep));
        if (idxBuilding != -1)
            bC.SMR.SetBlendShapeWeight(idxBuilding, 0);
    }

    public virtual void FlipLight()
    {
    }
    #endregion
        
    #region Launch UI 

    /// <summary>
    /// Starts a build, upgrade or repair from the current state and returns whether it started.
    /// Houses pay here; other types start straight away with a hero-scaled duration.
    /// </summary>
    public virtual bool LaunchUpgrade()
    {
        bool ret = false;
        XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings settings;
        // Rebuilding or repairing reuses the current step; otherwise the target is the next step,
        // and only steps numbered below 4 qualify, so past that none is found and nothing starts.
        if (MustBeBuilded || _BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
        {
            settings = _BuildingSettings.CurrentBuildingSetting;
        }
        else
        {
            settings = _BuildingSettings.BuildingsEvolutionSettings.
                Find(x => (int)x.CurrentStep < 4 && (int)x.CurrentStep == (int)_BuildingSettings.CurrentBuildingSetting.CurrentStep + 1);
        }
        if (settings != null)
        {
            XMLStructure.Currencies.LocalCurrency cost = new XMLStructure.Currencies.LocalCurrency(settings.Currency.Id, 0);
            // A building that still must be built costs nothing here unless it is a relic.
            if (!MustBeBuilded || isRelic)
            {
                cost.Amount = settings.Currency.Amount;
            }
            int time = settings.TimeToUp;
            // Repair replaces the price with repairAmount from DetermineRepair and takes 5 percent
            // of TimeToUp, both scaled by hero effects: TimeToUp 600 gives 30 s, and a 0.8 time
            // effect gives 24 s; a price of 50 with a 0.5 cost effect becomes 25.
            if (_BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
            {
                cost.Amount = repairAmount.Amount;
                time = (int)(time * 0.05f);
                float valueHeroTime = 1;
                float valueHeroPrice = 1;
                if (CurrentHero != null)
                {
                    valueHeroTime = CurrentHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.RepairTime);
                    valueHeroPrice = CurrentHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.RepairCost);
                }
                cost.Amount = (int)(cost.Amount * valueHeroPrice);
                time = (int)(time * valueHeroTime);
            }
            // Houses start only when CanBuy passes and either the debit succeeds or
            // ProfileManager.GODMODE is set; an unaffordable price closes the context instead.
            if (_BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House)
            {
                if (CityBuilderProfileManager.CanBuy(cost, false))
                {
                    if (_PlotManager.CBManager.DebitCurrencyCB(cost) || ProfileManager.GODMODE)
                    {
                        UpgradeBuilding(settings, cost.Amount, time);
                        ret = true;
                    }
                }
                else
                {
                    CloseContext();
                }
            }
            else
            {
                // Other types are not debited in this method; DebitBeforeConstruct computes the
                // same price. Outside repair, the hero's BuildTime effect scales the duration,
                // e.g. 300 s with 0.5 becomes 150 s.
                float valueHero = 1;
                if (_BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None && CurrentHero != null)
                {
                    valueHero = CurrentHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.BuildTime);
                }
                time = (int)(time * valueHero);
                UpgradeBuilding(settings, cost.Amount, time);
                ret = true;
            }
        }
        // An open panel is rebuilt so it reflects the new state at once.
        if (_OnContext)
        {
            ManageContext();
            UpdatePlayGamePhase();
        }
        return ret;
    }

    /// <summary>
    /// Applies LaunchUpgrade's target and price rules with the hero given as argument and returns
    /// true only when the price is affordable and the debit succeeds. The &amp;&amp; stops before
    /// DebitCurrencyCB when CanBuy fails, and false is returned when no target step exists.
    /// </summary>
    public bool DebitBeforeConstruct(CityBuilderHero pHero = null)
    {
        bool ret = false;
        XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings settings;
        if (MustBeBuilded || _BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
        {
            settings = _BuildingSettings.CurrentBuildingSetting;
        }
        else
        {
            settings = _BuildingSettings.BuildingsEvolutionSettings.
                Find(x => (int)x.CurrentStep < 4 && (int)x.CurrentStep == (int)_BuildingSettings.CurrentBuildingSetting.CurrentStep + 1);
        }
        if (settings != null)
        {
            XMLStructure.Currencies.LocalCurrency cost = new XMLStructure.Currencies.LocalCurrency(settings.Currency.Id, 0);
            if (!MustBeBuilded || isRelic)
            {
                cost.Amount = settings.Currency.Amount;
            }
            if (_BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
            {
                cost.Amount = repairAmount.Amount;
                float valueHeroPrice = 1;
                if (pHero != null)
                {
                    valueHeroPrice = pHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.RepairCost);
                }
                cost.Amount = (int)(cost.Amount * valueHeroPrice);
            }
            ret = CityBuilderProfileManager.CanBuy(cost, false) && _PlotManager.CBManager.DebitCurrencyCB(cost);
        }
        return ret;
    }

    /// <summary>
    /// Treats a tap on the building's GUI as a tap on the building, and focuses the camera on it
    /// when handled and not already focused.
    /// </summary>
    public virtual void ClickUpGUI()
    {
        if (ClickUp(false) && !_PlotManager.CBManager.CurrentCameraHolder.OnFocus)
        {
            _PlotManager.CBManager.CurrentCameraHolder.Focus(gameObject);
        }
    }

    /// <summary>
    /// Handles a tap and returns whether it was handled. After a selection sound and tutorial
    /// gating, the first matching case acts: architect mode, emergency micro-game, collect,
    /// disaster dialogue, and finally the context menu.
    /// </summary>
    public virtual bool ClickUp(bool isArchitect = false)
    {
        if (_BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House)
        {
            CityBuilderManager.AudioInput.Play("select_house");
        }
        else if (_BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles)
        {
            CityBuilderManager.AudioInput.Play("select_generic");
        }
        else
        {
            CityBuilderManager.AudioInput.Play("select_building");
        }

        // The sound plays even when the building has no data yet.
        if (_BuildingData == null)
        {
            return false;
        }
        // During the tutorial only the object named by the current step's targetClick responds;
        // currentStep is treated as 1-based when indexing stepTuto.
        if (_PlotManager.CBManager.TutoManager.startTuto && CityBuilderProfileManager.CityTuto.stepTuto[_PlotManager.CBManager.TutoManager.currentStep - 1].targetClick != gameObject.name)
        {
            return false;
        }
        if (!_CycleInProgress && !_OnAccelerationChoice && !_UpgradeInProgress)
        {
            // When idle, steps 46 to 52 advance only if a finished build waits for validation; any
            // other idle click advances the tutorial with this building's ID. A busy building
            // refuses clicks while the tutorial runs.
            if (_PlotManager.CBManager.TutoManager.currentStep >= 46 && _PlotManager.CBManager.TutoManager.currentStep <= 52)
            {
                if (_EvolutionMustBeValidated)
                {
                    _PlotManager.CBManager.TutoManager.NextStep(_BuildingData.ID);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                _PlotManager.CBManager.TutoManager.NextStep(_BuildingData.ID);
            }
        }
        else if (_PlotManager.CBManager.TutoManager.startTuto)
        {
            return false;
        }

        // Architect mode only closes an open context and reports the tap as handled.
        if (isArchitect)
        {
            if (_OnContext)
            {
                CloseContext();
            }
            return true;
        }

        // An emergency during Play launches the micro-game and hides every building GUI, each
        // plot's HidePNJ content and the heroes on all plots; CleanEmergency shows them again.
        if (_PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Play && _BuildingData != null && _BuildingData.Emergency)
        {
            _PlotManager.CBManager.LaunchMicroGame(this);
            foreach (PlotManager pM in _PlotManager.CBManager.Plots)
            {
                foreach (Building b in pM.Buildings)
                {
                    b.HideGUI();
                }
                pM.HidePNJ();
            }
            _PlotManager.CBManager.BuilderHerosManager.HideHeros();
            return true;
        }

        if (_CycleCanBeCollected)
        {
            CollectCallBack(0);
            return true;
        }

        // A disaster with no repair running goes to the dialogue handling instead of the normal
        // menu.
        if (_BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None && !_UpgradeInProgress)
        {
            return ManageDisasterClickUp(isArchitect);
        }

        // Paths get no context; other buildings open it, or rebuild it when already open.
        if (BuildingSettings.CurrentType != XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
        {
            if (_OnContext)
            {
                ManageContext();
            }
            else
            {
                OpenContextHeroTaskInBuilding();
            }
        }
        return true;
    }

    public void SetPlotManager(PlotManager pM)
    {
        _PlotManager = pM;
    }

    /// <summary>
    /// Opens the hero's own context when a hero works here, except for leisure buildings and while
    /// a build runs or awaits validation; otherwise opens the building context.
    /// </summary>
    public void OpenContextHeroTaskInBuilding()
    {
        if (heroInBuilding && !(this is LeisureManager) && !_UpgradeInProgress && !_EvolutionMustBeValidated)
        {
            if (HerosManager != null)
            {
                // The hero is matched by its building's grid position, compared on truncated x and
                // z, not by reference; if none matches, no context opens at all.
                CityBuilderHero hero = HerosManager.Heros.Find(x => x.CurrentBuilding != null &&
                    (int)x.CurrentBuilding.BuildingData.Position.x == (int)BuildingData.Position.x &&
                    (int)x.CurrentBuilding.BuildingData.Position.z == (int)BuildingData.Position.z);
                if (hero != null)
                {
                    hero.ClickUp(true);
                }
            }
        }
        else
        {
            OpenContext();
        }
    }

    /// <summary>
    /// Shows the disaster dialogue, or the closing dialogue once the repair awaits validation, and
    /// returns true in every case.
    /// </summary>
    public virtual bool ManageDisasterClickUp(bool isArchitect = false)
    {
        if (!_EvolutionMustBeValidated)
        {
            // Cycle.data containing hero means a hero repair is under way, so the hero's context
            // opens instead of the dialogue.
            if (_BuildingData != null && _BuildingData.Cycle != null && _BuildingData.Cycle.data != null && _BuildingData.Cycle.data.Contains("hero"))
            {
                OpenContextHeroTaskInBuilding();
                return true;
            }
            XMLStructure.DisasterFX.DisasterGUI disasterGUI = CityBuilderProfileManager.DisastersFX.disasterGUI.Find(x => x.disaster == _BuildingData.CurrentDisaster);
            _PlotManager.CBManager.dial.SetDialogueCharacter(disasterGUI.character);
            _PlotManager.CBManager.dial.SetText(disasterGUI.dialogueStart, string.Empty, string.Empty);
            _PlotManager.CBManager.dial.ActiveObjectifCounter(false);
            _PlotManager.CBManager.dial.ActiveCollect(false);
            _PlotManager.CBManager.dial.ActiveReward(false);
            // The icon name uses the disaster enum value plus one: value 0 loads Icons/disaster_1.
            _PlotManager.CBManager.dial.SetIcon("Icons/disaster_" + ((int)disasterGUI.disaster + 1).ToString());
        }
        else
        {
            _PlotManager.CBManager.dial.SetDialogueCharacter(CityBuilderProfileManager.DisastersFX.characterEnd);
            _PlotManager.CBManager.dial.SetText(CityBuilderProfileManager.DisastersFX.dialogueEnd, string.Empty, string.Empty);
            _PlotManager.CBManager.dial.ActiveObjectifCounter(false);
            _PlotManager.CBManager.dial.ActiveCollect(false);
            _PlotManager.CBManager.dial.ActiveReward(false);
            _PlotManager.CBManager.dial.ActiveTips(false);
        }
        // Both branches hand control back to this building with the disaster action once the
        // dialogue closes.
        _PlotManager.CBManager.dial.actionAfterDial = CityBuilderDial.AfterDial.disaster;
        _PlotManager.CBManager.dial.objAfterDial = gameObject;
        _PlotManager.CBManager.dial.SetActive(true);
        _PlotManager.CBManager.dial.ActiveMask(true);
        return true;
    }
    #endregion

    #region Add remove
    /// <summary>
    /// Marks the building as waiting for a hero; ManageContext then shows WaitForHeroContext until
    /// a build or cycle starts or StopCycle clears it.
    /// </summary>
    public void WaitForHero()
    {
        _WaitForHero = true;
    }

    public void DontWaitForHero()
    {
        _WaitForHero = false;
    }
    #endregion

    #region GetWaitForHero
    public bool GetWaitForHero()
    {
        return _WaitForHero;
    }
    #endregion

    /// <summary>
    /// Parses everything after the fourth character of the plot object's name, so a name whose tail
    /// is 12 gives 12. Int32.Parse throws when that tail is empty or not numeric, and Substring
    /// throws for names shorter than four characters.
    /// </summary>
    public int GetPlotID()
    {
        return Int32.Parse(_PlotManager.gameObject.name.Substring(4));
    }

    public void RestoreParent()
    {

    }

    /// <summary>
    /// Leaves the micro-game view by showing every building GUI, plot content and hero again. Only
    /// a win clears the flag, hides the staff bubble and saves: online by sending
    /// plot@id@x@z@False, offline by autosave.
    /// </summary>
    public void CleanEmergency(bool win)
    {
        foreach (PlotManager pM in _PlotManager.CBManager.Plots)
        {
            foreach (Building b in pM.Buildings)
            {
                b.ShowGUI();
            }
            pM.ShowPNJ();
        }
        _PlotManager.CBManager.BuilderHerosManager.ShowHeros();
        if (win)
        {
            BuildingData.Emergency = false;
            ShowUI(StaffGUI, 0);
            if (!ProfileManager.offline)
            {
                NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Emergency, string.Format("{0}@{1}@{2}@{3}@{4}", (int)_BuildingData.PlotID, _BuildingData.ID, _BuildingData.Position.x, _BuildingData.Position.z, false));
            }
            else
            {
                GPGSCenter.RequestAutoSave();
            }
        }
    }

    public void RestoreChild()
    {

    }

    #region UI GUI

    #region Public functions

	/// <summary>
	/// Starts a cycle through StartCallBack, which still checks and debits CycleCost.
	/// </summary>
	public void REFILLFORTEST()
	{
		StartCallBack(0);
	}

	/// <summary>
	/// Collects only a ready cycle with no emergency or disaster; with either of those it just
	/// closes the context.
	/// </summary>
	public void COLLECTFORTEST()
	{
		if(_CycleCanBeCollected && !BuildingData.Emergency && BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None)
		{
			CollectCallBack(0);
		}
        else if(BuildingData.Emergency || BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
        {
            CloseContext();
        }
	}
    #endregion

    /// <summary>
    /// Subclass hook for mesh progress; callers pass build progress in percent, with 100 meaning
    /// finished.
    /// </summary>
    public virtual void UpdateMesh(float value = -1)
    {
    }

    /// <summary>
    /// Tints the first child's material dark red at half alpha; ShowMesh resets it to white.
    /// </summary>
    public virtual void HideMesh()
    {
        transform.GetChild(0).GetComponent<MeshRenderer>().material.color = new Color(0.4f, 0f, 0f, 0.5f);
    }

    public virtual void ShowMesh()
    {
        transform.GetChild(0).GetComponent<MeshRenderer>().material.color = Color.white;
    }
    #endregion

    #region Parent & Child
    public void AddParent(Building p)
    {
    }

    public void RemoveParent(Building p)
    {
    }

    public void MoveTree(Building dest)
    {
    }

    public void SendPathPos()
    {
    }

    public void AddChild(Building c)
    {
    }

    public void RemoveChild(Building p)
    {
    }

    public void UpdateChild()
    {

    }

    public void UpdateParent(Vector3 oldPos)
    {
    }

    public void ResetBuildingDataPath()
    {
    }

    /// <summary>
    /// Returns the building to the inventory at level CurrentStep + 1, optionally stopping its
    /// cycle and releasing its hero first; obstacles are not stored. The plot then destroys it.
    /// </summary>
    public void GoToInventory(bool stopCycle = false)
    {
        if (stopCycle)
        {
            StopCycle();
        }
        if (_BuildingSettings.CurrentType != XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles)
        {
			CityBuilderProfileManager.AddInventoryItem(_BuildingSettings.Name, (int)_BuildingSettings.CurrentBuildingSetting.CurrentStep + 1, false);
        }

        _PlotManager.CurrentBuildingToMove = null;
		_PlotManager.CBManager.HintArchi.SetActive(true);

        _PlotManager.DestroyBuilding(this, false);
    }
    #endregion

    #region Manage Building

    #region Building in Grid
    /// <summary>
    /// Assigns loaded data; Init with reloadMap true does not replace it.
    /// </summary>
    public void SetBuildingInGrids(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData cityBuilderBuildingData)
    {
        _BuildingData = cityBuilderBuildingData;
    }
    #endregion

    #region Restore
    /// <summary>
    /// Rebuilds flags, timers and bubbles from the saved Cycle after loading. Elapsed time is now
    /// minus Cycle.Date, using device UTC time offline and the server date online.
    /// </summary>
    public virtual void RestoreCycle()
    {
        TimeSpan timespan;

        if (ProfileManager.offline)
        {
            // With SkipTime, a non-idle saved cycle is moved earlier by TimeElapsedSinceLastTime
            // seconds, so with 120 it appears 120 s older and that time counts as elapsed.
            if (PreloadAssets.Instance.SkipTime)
            {
				TimeSpan timeOffline = new TimeSpan(0, 0, PreloadAssets.Instance.TimeElapsedSinceLastTime);
                if (_BuildingData.Cycle.type != XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None)
                {
                    _BuildingData.Cycle.Date -= timeOffline;
                }
            }
            timespan = DateTime.UtcNow - _BuildingData.Cycle.Date;
        }
        else
        {
            timespan = NetManager.Instance.ServerDate - _BuildingData.Cycle.Date;
		}

        // A disaster cancels any running build, cycle or cooldown: with a hero attached the record
        // becomes a Building repair cycle tagged with the hero's name, else it is cleared.
        // CurrentHero must be set before this call.
        if(BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None && 
           _BuildingData.Cycle.type != XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None &&
           _BuildingData.Cycle.type != XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect)
        {
            if(CurrentHero != null)
            {
                _BuildingData.Cycle.type = XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Building;
                _BuildingData.Cycle.data = CurrentHero.Name;
            }
            else
            {
                _BuildingData.Cycle.type = XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None;
                _BuildingData.Cycle.data = null;
            }
        }

        switch (_BuildingData.Cycle.type)
        {
            case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Building:
                // A non-House build without data has no hero working on it, so it drops to idle;
                // houses build without a hero.
                if (_BuildingData.Cycle.data == null && BuildingSettings.CurrentType != XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House)
                {
                    _CycleInProgress = false;
                    _UpgradeInProgress = false;
                    _CoolDownInProgress = false;
                    _BuildingData.Cycle.data = null;
                } 
                else
                {
                    RestoreBuilding(timespan);
                }
                break;
            case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle:
                RestoreUsualCycle(timespan);
                break;
            case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown:
                RestoreCoolDown(timespan);
                break;
            // A Collect save stores the finished state as "Type@extra"; an empty value is treated
            // as a finished usual cycle, and "UsualCycle@null" becomes "UsualCycle".
            case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect:
                if(string.IsNullOrEmpty(_BuildingData.Cycle.data))
                {
                    _BuildingData.Cycle.data = "UsualCycle@";
                }
                else if(string.Equals(_BuildingData.Cycle.data, "UsualCycle@null"))
                {
                    _BuildingData.Cycle.data = "UsualCycle";
                }
                // The first element of the split is the type that EnumParse reads.
                RestoreCollect(_BuildingData.Cycle.data.Split('@'));
                break;
            case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None:
                _CycleInProgress = false;
                _UpgradeInProgress = false;
                _CoolDownInProgress = false;
                _BuildingData.Cycle.data = null;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Variant that restores with the supplied timespan instead of the measured elapsed time;
    /// offline SkipTime still shifts Cycle.Date. An empty Collect record becomes UsualCycle@null,
    /// read as a finished usual cycle.
    /// </summary>
    public virtual void RestoreCycleDebug(TimeSpan timespan)
    {
        TimeSpan elapsed;

        if (ProfileManager.offline)
        {
            if (PreloadAssets.Instance.SkipTime)
            {
                TimeSpan timeOffline = new TimeSpan(0, 0, PreloadAssets.Instance.TimeElapsedSinceLastTime);
                if (_BuildingData.Cycle.type != XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None)
                {
                    _BuildingData.Cycle.Date -= timeOffline;
                }
            }
            elapsed = DateTime.UtcNow - _BuildingData.Cycle.Date;
        }
        else
        {
            elapsed = NetManager.Instance.ServerDate - _BuildingData.Cycle.Date;
        }

        switch (_BuildingData.Cycle.type)
        {
            case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Building:
                RestoreBuilding(timespan);
                break;
            case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle:
                RestoreUsualCycle(timespan);
                break;
            case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown:
                RestoreCoolDown(timespan);
                break;
            case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect:
                if (string.IsNullOrEmpty(_BuildingData.Cycle.data))
                {
                    _BuildingData.Cycle.data = "UsualCycle@null";
                }
                RestoreCollect(_BuildingData.Cycle.data.Split('@'));
                break;
            case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None:
                _CycleInProgress = false;
                _UpgradeInProgress = false;
                _CoolDownInProgress = false;
                _BuildingData.Cycle.data = null;
                break;
            default:
                break;
        }
    }
	#endregion

	#region Launch
	/// <summary>
	/// Starts the production countdown and saves the cycle as UsualCycle starting now. A hero on
	/// the activity task scales it by its LeisureTime effect: CycleDuration 100 with 0.5 gives 50
	/// s.
	/// </summary>
	public virtual void LaunchTimer()
	{
        float heroValue = 1;
		if(CurrentHero != null && CurrentHero.currentTask.name == "activity")
        {
            heroValue = CurrentHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.LeisureTime);
        }
        if(_CycleInProgress)
        {
            // The bar's duration is set only when StartCallBack has already raised
            // _CycleInProgress; in TGodMode it is multiplied by MTimer while CBTimer still gets
            // the unscaled seconds.
            scrollDuration = _BuildingSettings.CurrentBuildingSetting.CycleDuration * heroValue * (CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1);
        }
        SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle);
        CBTimer.LaunchTimer((int)(_BuildingSettings.CurrentBuildingSetting.CycleDuration * heroValue));
		if (_OnContext)
		{
			ManageContext();
            UpdatePlayGamePhase();
		}
	}
	#endregion
    /// <summary>
    /// Shows the staff bubble with hero p's neutral thumbnail, loading the sprite only when its
    /// name differs from the one shown.
    /// </summary>
    public void ActiveStaff(string p)
    {
        ShowUI(StaffGUI, 1);
        if (StaffGUIImage.sprite.name != p + "_neutral")
        {
			StaffGUIImage.sprite = Resources.Load<Sprite>(string.Format("City Builder/Thumb/Heros/{0}_neutral", p));
        }
    }

	#region Cancel

	/// <summary>
	/// Releases the hero named ID from this building. Nothing happens unless heroInBuilding is set
	/// and a hero with that Name exists.
	/// </summary>
	public void CheckHero(string ID, bool collect = false)
	{
		if (heroInBuilding)
		{
            ShowUI(StaffGUI, 0);
            if (HerosManager != null)
            {
			    CityBuilderHero h = HerosManager.Heros.Find(x => x.Name == ID);
			    if (h != null)
			    {
                    if (!ProfileManager.offline)
                    {
                        // Online, the building is saved and the hero's task is closed on the
                        // server: CollectHero for construct or activity, FinishTask for any other.
                        NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(_BuildingData));
                        if (h.myHeroSave.taskSave != null)
                        {
                            if (h.myHeroSave.taskSave.idTask != "construct" && h.myHeroSave.taskSave.idTask != "activity")
                            {
                                NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.FinishTask, h.myHeroSave.name + "@" + h.myHeroSave.taskSave.idTask + "@1");
                            }
                            else
                            {
                                NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.CollectHero, h.myHeroSave.name + "@" + h.myHeroSave.taskSave.idTask + "@1");
                            }
                        }
                    }
				    // The hero's busy and travel state is reset, and the building forgets it;
				    // these steps run whatever task the hero had.
				    h.SetSaveBusy(false);
				    h.onRoadForTask = false;
				    h.myHeroSave.onRoad = false;
                    if (h.currentTask != null)
                    {
                        // Only a LeisureManager whose hero is not constructing also clears the
                        // task manager's building reference.
                        if (this is LeisureManager && h.currentTask.name != "construct")
                        {
                            h.myTaskManager.currentBuilding = null;
                            heroInBuilding = false;
                            CurrentHero = null;
                        }
                        else
                        {
                            heroInBuilding = false;
                            CurrentHero = null;
                        }
                    }
                    h.setCurrentTask (null, null);
                    heroInBuilding = false;
                    CurrentHero = null;
				    h.myHeroSave.taskSave = null;
				    // Clearing the data removes the hero name, so later restores and contexts no
				    // longer see a hero here.
				    _BuildingData.Cycle.data = null;
				    h.checkPosition ();
				    h.transform.FindChild ("mesh").gameObject.transform.eulerAngles = new Vector3 (0, -45f, 0);
				    // The hero is placed 0.2 units toward negative x and positive z from the
				    // building, with its mesh turned to -45 degrees of yaw.
				    Vector3 pos = transform.position;
				    pos.x -= 0.2f;
				    pos.z += 0.2f;
				    h.transform.position = pos;
			    }
            }
		}
	}
	#endregion

    #region Cycle
    /// <summary>
    /// Interrupts whatever the building is doing when a disaster strikes, then shows the disaster
    /// FX.
    /// </summary>
    public virtual void LaunchDisaster()
    {
        // Keeps the current type name, which replaces Cycle.data after the forced finish below.
        string valueBackup = _BuildingData.Cycle.type.ToString();
        if (_BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle)
        {
            if (this is LeisureManager)
            {
                CheckHero(_BuildingData.Cycle.data);
            }
            // ConfirmAcceleration(true) ends the cycle or cooldown at once without payment; the
            // data then becomes the saved type name and the record is reset to None with the
            // current date.
            ConfirmAcceleration(true);
            _BuildingData.Cycle.data = valueBackup;

            SetCurrentCycleInGrid();
        }
        else if (_BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown)
        {
            ConfirmAcceleration(true);
            _BuildingData.Cycle.data = valueBackup;
            SetCurrentCycleInGrid();
        }
        else if (_BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect && this is LeisureManager)
        {
            // A leisure building's Collect record holds Type@hero, so the second field names the
            // hero to release.
            string ID = _BuildingData.Cycle.data.Split('@')[1];
            CheckHero(ID);
            SetCurrentCycleInGrid();
        }

        // Runtime flags are all cleared here without a second hero check.
        StopCycle(false);

        Transform disasterGUItrans = HolderGUI.transform.FindChild(CityBuilderProfileManager.DisastersFX.disasterGUI.Find(x => x.disaster == _BuildingData.CurrentDisaster).NameHolderFX);
        if (disasterGUItrans != null)
        {
            disasterGUItrans.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the runtime cycle flags, zeroes the scroll values and skips CBTimer. checkHero first
    /// releases the hero named by Cycle.data; cycleEvenBeCollected keeps a pending collect.
    /// _EvolutionMustBeValidated is left as it is.
    /// </summary>
    public virtual void StopCycle(bool checkHero = true, bool cycleEvenBeCollected = false)
    {
        if(checkHero)
        {
            CheckHero(_BuildingData.Cycle.data);
        }
        _CycleInProgress = false;
        if(!cycleEvenBeCollected)
        {
		    _CycleCanBeCollected = false;
        }
        _CoolDownInProgress = false;
        _UpgradeInProgress = false;
        _WaitForHero = false;
        _OnAccelerationChoice = false;

        scrollTime = 0;
        scrollDuration = 0;
        CBTimer.SkipTimer();
    }

    /// <summary>
    /// Same as StopCycle but also clears _EvolutionMustBeValidated.
    /// </summary>
    public virtual void StopCycleDebug(bool checkHero = true, bool cycleEvenBeCollected = false)
    {
        if (checkHero)
        {
            CheckHero(_BuildingData.Cycle.data);
        }
        _CycleInProgress = false;
        if (!cycleEvenBeCollected)
        {
            _CycleCanBeCollected = false;
        }
        _CoolDownInProgress = false;
        _UpgradeInProgress = false;
        _WaitForHero = false;
        _OnAccelerationChoice = false;

        scrollTime = 0;
        scrollDuration = 0;
        CBTimer.SkipTimer();
        _EvolutionMustBeValidated = false;
    }
    #endregion

    #endregion

    #region UpStart
    /// <summary>
    /// Hides the gain, build, staff and validation bubbles through ShowUI with force 0.
    /// </summary>
    public virtual void HideAllUI()
	{
        ShowUI(GainGUI, 0);
        ShowUI(BuildGUI, 0);
        ShowUI(StaffGUI, 0);
        ShowUI(ValidGUI, 0);
    }
    #endregion 

    #region UpFinish
    /// <summary>
    /// Finishes the current timer immediately without payment.
    /// </summary>
    public void TOTEST()
    {
        ConfirmAcceleration(true);
    }

    /// <summary>
    /// Same transitions as ConfirmAcceleration's success path, but with no debit, an error log
    /// naming the hero, and UpdateContext in place of CloseContext, so the panel stays open.
    /// </summary>
    public void ConfirmAccelerationForced()
    {
        if(CurrentHero != null)
        {
            UnityEngine.Debug.LogError("CONFIRM ACCELERATION FORCED > " + CurrentHero.Name);
        }
        CBTimer.SkipTimer();
        if (_UpgradeInProgress)
		{
            _UpgradeInProgress = false;
            _EvolutionMustBeValidated = true;
            string val;
            if (heroInBuilding)
            {
                // With a hero the data becomes Type@hero, so validation can release the hero
                // later; without one it holds only the type name.
                val = string.Format("{0}@{1}", BuildingData.Cycle.type, BuildingData.Cycle.data);
            }
            else
            {
                val = BuildingData.Cycle.type.ToString();
            }
            BuildingData.Cycle.data = val;
            SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect);
            ShowUI(BuildGUI, 0);

        }
        else if (_CycleInProgress)
        {
            _CycleInProgress = false;
            _CycleCanBeCollected = true;
            SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
            string val;
            if (BuildingData.Cycle.data != null && BuildingData.Cycle.data != string.Empty)
            {
                // Data already in Type@extra form keeps its extra fields with the first replaced
                // by the type; plain data becomes Type@data, so abc with type UsualCycle becomes
                // UsualCycle@abc.
                string[] datas = BuildingData.Cycle.data.Split('@');
                if (datas.Length > 1)
                {
                    datas[0] = BuildingData.Cycle.type.ToString();
                    val = string.Empty;
                    for (int i = 0; i < datas.Length; i++)
                    {
                        if (i != 0)
                        {
                            val += '@';
                        }
                        val += datas[i];
                    }
                }
                else
                {
                    val = string.Format("{0}@{1}", BuildingData.Cycle.type, BuildingData.Cycle.data);
                }
            }
            else
            {
                val = BuildingData.Cycle.type.ToString();
            }
            BuildingData.Cycle.data = val;
            SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect);
        }
        else if (_CoolDownInProgress)
        {
            _CoolDownInProgress = false;
            BuildingData.Cycle.data = null;
            SetCurrentCycleInGrid();
        }
		UpdateContext();

        scrollDuration = 0;
        scrollTime = 0;
    }

    /// <summary>
    /// Sets the eased target; values are clamped, so 1.3 targets 1 and -0.2 targets 0.
    /// </summary>
    public void SetBuildGUIValue(float pNextValue)
    {
        BuildGUIScrollTargetValue = Mathf.Clamp(pNextValue, 0, 1);
    }

    /// <summary>
    /// Sets the bar immediately, clamped to 0..1, bypassing the easing in Update.
    /// </summary>
    public void SetBuildGUIValueNow(float pNextValue)
    {
        BuildGUIScroll.size = Mathf.Clamp(pNextValue, 0, 1);
    }

    #endregion

    #region Context UI

    #region Public
    /// <summary>
    /// Opens the panel for this building. When the panel is already visible, Reset first clears the
    /// actions it held, and ManageContext then fills it for the current state.
    /// </summary>
    public virtual void OpenContext()
	{
        if (_Context.gameObject.activeSelf)
        {
            _Context.Reset();
        }
		_OnContext = true;
		if (!_Context.gameObject.activeSelf)
		{
			_Context.gameObject.SetActive(true);
		}
		ManageContext();
        UpdatePlayGamePhase();
	}
	#endregion

	#region Close context info
	/// <summary>
	/// Acts only while open: restores the help button to on, hides the panel, its scroll bar and
	/// sLD, and clears UpgradeNeedHero so the next opening does not start on the hero list.
	/// </summary>
	public virtual void CloseContext()
	{
		if(_OnContext)
        {
            if (btn_help == null)
            {
                btn_help = _Context.transform.FindChild("holder").FindChild("title").FindChild("btn_help").gameObject;
            }

			btn_help.transform.FindChild("on").gameObject.SetActive(true);
			btn_help.transform.FindChild("off").gameObject.SetActive(false);

			_Context.gameObject.SetActive(false);
			_Context.Scroll.gameObject.SetActive(false);
			_OnContext = false;
			_Context.sLD.gameObject.SetActive(false);

            UpgradeNeedHero = false;

             _Context.Reset(); // ATTENTION : Reset context only when it's really closed

            _ScrollUnder10sTest = false;
		}
	}
	#endregion

    #region Auto open ?
    /// <summary>
    /// Opens the gamble animation through OpenGambleCallBack.
    /// </summary>
    public virtual void PopupMajOpenGamble()
    {
        OpenGambleCallBack(0);
    }
    #endregion

    #endregion 

    #region Copy Settings
    /// <summary>
    /// Deep-copies each evolution step, currency objects included, and the top-level fields.
    /// CurrentBuildingSetting starts as a blank step, so Init or a Restore method must pick a real
    /// one before its values mean anything.
    /// </summary>
    private void CopySettings(XMLStructure.CityBuilderBuildingsSettings.Settings s)
    {
		_BuildingSettings = new XMLStructure.CityBuilderBuildingsSettings.Settings ();
		_BuildingSettings.BuildingsEvolutionSettings = new List<XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings> ();
        foreach(XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings evo in s.BuildingsEvolutionSettings)
        {
			XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings currentEvolution = new XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings ();
			currentEvolution.CooldownTime = evo.CooldownTime;
			currentEvolution.Currency = new XMLStructure.Currencies.LocalCurrency ();
            currentEvolution.Currency.Id = evo.Currency.Id;
            currentEvolution.Currency.Amount = evo.Currency.Amount;
			currentEvolution.CurrentStep = evo.CurrentStep;
			currentEvolution.CycleCost = new XMLStructure.Currencies.LocalCurrency ();
			currentEvolution.CycleCost.Id = evo.CycleCost.Id;
			currentEvolution.CycleCost.Amount = evo.CycleCost.Amount;
            currentEvolution.CycleDuration = evo.CycleDuration;
			currentEvolution.CycleGain = evo.CycleGain;
			currentEvolution.GainXP = evo.GainXP;
			currentEvolution.PercentYield = evo.PercentYield;
			currentEvolution.Population = evo.Population;
			currentEvolution.TimeToUp = evo.TimeToUp;
			currentEvolution.UnlockByMission = evo.UnlockByMission;
			currentEvolution.UnlockLvl = evo.UnlockLvl;

            _BuildingSettings.BuildingsEvolutionSettings.Add(currentEvolution);
        }

		_BuildingSettings.AllowMultipleCreation = s.AllowMultipleCreation;
		_BuildingSettings.AutoCollect = s.AutoCollect;
		_BuildingSettings.CurrentType = s.CurrentType;
		_BuildingSettings.IdxheroInHeroSave = s.IdxheroInHeroSave;
		_BuildingSettings.Name = s.Name;
		_BuildingSettings.ScaleX = s.ScaleX;
		_BuildingSettings.ScaleZ = s.ScaleZ;
		_BuildingSettings.Value = s.Value;

		_BuildingSettings.CurrentBuildingSetting = new XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings ();
    }
    #endregion

    #region Get timer in string
    /// <summary>
    /// Formats seconds with the largest unit present, two digits each, j for days. One second is
    /// added first: 59.2 becomes 60.2, shown as 01m00s. A total under one second gives an empty
    /// string.
    /// </summary>
    private string GetTimer(float t)
    {
		var ts = TimeSpan.FromSeconds(t + 1);
        string str = string.Empty;
        if (ts.Days > 0)
        {
            str = string.Format("{0:00}j{1:00}h{2:00}m", ts.Days, ts.Hours, ts.Minutes);
        }
        else if (ts.Hours > 0)
        {
            str = string.Format("{0:00}h{1:00}m{2:00}s", ts.Hours, ts.Minutes, ts.Seconds);
        }
        else if (ts.Minutes > 0)
        {
            str = string.Format("{0:00}m{1:00}s", ts.Minutes, ts.Seconds);
        }
        else if (ts.Seconds > 0)
        {
            str = string.Format("{0:00}s", ts.Seconds);
        }
        return str;
    }

    /// <summary>
    /// Same format without the extra second: 3725 gives 01h02m05s and 0 gives an empty string.
    /// </summary>
    private string GetTimer(int t)
    {
        var ts = new TimeSpan(0, 0, t);
        string str = string.Empty;
        if (ts.Days > 0)
        {
            str = string.Format("{0:00}j{1:00}h{2:00}m", ts.Days, ts.Hours, ts.Minutes);
        }
        else if (ts.Hours > 0)
        {
            str = string.Format("{0:00}h{1:00}m{2:00}s", ts.Hours, ts.Minutes, ts.Seconds);
        }
        else if (ts.Minutes > 0)
        {
            str = string.Format("{0:00}m{1:00}s", ts.Minutes, ts.Seconds);
        }
        else if (ts.Seconds > 0)
        {
            str = string.Format("{0:00}s", ts.Seconds);
        }
        return str;
    }

    #endregion

    #region First Construct Type
    /// <summary>
    /// Returns true only the first time a building of each listed category is validated, setting
    /// the player's flag for it; other categories always return false.
    /// </summary>
    private bool FirstConstructType(XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding type)
    {
        if (type == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Business && !CityBuilderProfileManager.playerSave.player.ConstructBusiness)
        {
            CityBuilderProfileManager.playerSave.player.ConstructBusiness = true;
            return true;
        }
        else if (type == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Essential && !CityBuilderProfileManager.playerSave.player.ConstructEssantial)
        {
            CityBuilderProfileManager.playerSave.player.ConstructEssantial = true;
            return true;
        }
        else if (type == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure && !CityBuilderProfileManager.playerSave.player.ConstructLeisure)
        {
            CityBuilderProfileManager.playerSave.player.ConstructLeisure = true;
            return true;
        }
        else if (type == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.MiniGame && !CityBuilderProfileManager.playerSave.player.ConstructMinigame)
        {
            CityBuilderProfileManager.playerSave.player.ConstructMinigame = true;
            return true;
        }
        else if (type == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Special && !CityBuilderProfileManager.playerSave.player.ConstructSpecial)
        {
            CityBuilderProfileManager.playerSave.player.ConstructSpecial = true;
            return true;
        }
        return false;
    }
    #endregion

    #region Lauch upgrade
    /// <summary>
    /// Commits a build or upgrade to the given step and starts its timer; the price is only used
    /// for the relic cost bubble.
    /// </summary>
    private void UpgradeBuilding(XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings settings, int cost, int time)
    {
        // HousingManager stops its own cycle first, which also releases any hero named in the
        // data.
        if(this is HousingManager)
        {
            StopCycle();
        }
        if (scaffold != null)
        {
            scaffold.gameObject.SetActive(true);
        }

        // From here on the building's settings are the target step, which RestoreBuilding and the
        // contexts read.
        _BuildingSettings.CurrentBuildingSetting = settings;

        if (isRelic)
        {
            // Relics show the paid price as a negative bubble with its currency sprite.
            SetGain("-" + cost, ProfileManager.GetCoinSprite((int)_BuildingSettings.CurrentBuildingSetting.Currency.Id));
            ShowUI(GainGUI, 1);
            GainGUICurrency1Parent.GetComponent<Animator>().Play("collect_bubble");
        }

        // Saves the record as Building starting now, the date RestoreBuilding later measures from.
        SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Building);
        // In TGodMode the bar's duration is multiplied by MTimer while the timer gets the real
        // seconds.
        scrollDuration = time * (CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1);
        CBTimer.LaunchTimer(time);
        
        _Context.sLD.gameObject.SetActive(false);
        SetBuildGUI();
        _UpgradeInProgress = true;
        _WaitForHero = false;
        UpgradeNeedHero = false;
        CityBuilderManager.AudioInput.Play("construct_start");
    }
    #endregion

    #region Restore
	/// <summary>
	/// Resumes or finishes a build from elapsed time t.
	/// </summary>
	protected virtual void RestoreBuilding(TimeSpan t)
	{
        if (BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
        {
            // A repair restores the level reached (EvolutionLvl - 1, clamped); an upgrade uses
            // index EvolutionLvl, the step being built, capped at the last entry. With
            // EvolutionLvl 2 and 4 steps, repair uses index 1 and upgrade index 2.
            _BuildingSettings.CurrentBuildingSetting = _BuildingSettings.BuildingsEvolutionSettings[Mathf.Clamp(_BuildingData.EvolutionLvl - 1, 0, _BuildingSettings.BuildingsEvolutionSettings.Count - 1)];
        }
        else
        {
            _BuildingSettings.CurrentBuildingSetting = _BuildingSettings.BuildingsEvolutionSettings[Math.Min((int)_BuildingData.EvolutionLvl, _BuildingSettings.BuildingsEvolutionSettings.Count - 1)];
        }
		if (_BuildingSettings.CurrentType != XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House)
		{
			// Non-house builds are done by the hero standing at the building's position;
			// heroInBuilding is set even if none is found.
			CurrentHero = HerosManager.FindHeroAtPosition(BuildingData.Position);
			heroInBuilding = true;
		}
        int time = _BuildingSettings.CurrentBuildingSetting.TimeToUp;
        float valueHero = 1;
        if(BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
        {
            // Repairs take 5 percent of TimeToUp, further scaled by a present hero's RepairTime
            // effect.
            time = (int)(time * 0.05f);
            if(CurrentHero != null)
            {
                valueHero = CurrentHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.RepairTime);
            }
        }
        else if(_BuildingSettings.CurrentType != XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House && CurrentHero != null)
        {
            valueHero = CurrentHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.BuildTime);
        }
        time = (int)(time * valueHero);
        DrawScaffold(true);
		// Finished while away: the record becomes Collect with Building@hero or Building and the
		// validation bubble shows. Otherwise the timer resumes: TimeToUp 300 with 120 s elapsed
		// leaves 180 s and the mesh at 40 percent.
		if (t.TotalSeconds > time)
		{
            MustBeBuilded = false;
            _EvolutionMustBeValidated = true;
			if (BuildingData.Cycle.data != null)
			{
				BuildingData.Cycle.data = BuildingData.Cycle.type.ToString() + '@' + BuildingData.Cycle.data;
			}
			else
			{
				BuildingData.Cycle.data = BuildingData.Cycle.type.ToString();
			}
            UpdateMesh(100);
            ShowUI(ValidGUI, 1);
            SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect);
        }
        else
        {
            UpdateMesh((float)t.TotalSeconds * 100f / time);
			int timeLeft = time - (int)t.TotalSeconds;
			CBTimer.LaunchTimer(timeLeft);
            scrollDuration = time;
			scrollTime = (int)t.TotalSeconds;
			SetBuildGUI();
			_WaitForHero = false;
			_UpgradeInProgress = true;
		}
	}

    /// <summary>
    /// Refreshes the panel's fill display only while its cooldown image is visible, passing soft -1
    /// and hard 0.
    /// </summary>
    protected virtual void UpdateFillOut()
	{
		if(_Context.cooldownImg.transform.parent.gameObject.activeSelf)
		{
			int soft = -1;
			int hard = 0;
            _Context.UpdateFillOut(soft, hard);
		}
	}
    
	#region Restore Cycle
	/// <summary>
	/// Resumes or finishes a production cycle from elapsed time t.
	/// </summary>
	protected virtual void RestoreUsualCycle(TimeSpan t)
	{
		// The multiplier is snapshotted so a later CycleGain uses the value at cycle start.
		_GainMultiplierOnStart = _GainMultiplier;
        int time = _BuildingSettings.CurrentBuildingSetting.CycleDuration;
        // Here the LeisureTime effect applies whenever a hero is set, whatever its task.
        if(CurrentHero != null)
        {
            time = (int)(time * CurrentHero.GetHeroEffectValueFromType(XMLStructure.HeroEffects.EffectType.LeisureTime));
        }
        // Finished while away: the record becomes Collect with UsualCycle@data or UsualCycle and
        // the stored gain shows. Otherwise CycleDuration 100 with 30 s elapsed leaves 70 s.
        if (t.TotalSeconds > time)
		{
			_CycleCanBeCollected = true;
			if (BuildingData.Cycle.data != null)
			{
				BuildingData.Cycle.data = BuildingData.Cycle.type.ToString() + '@' + BuildingData.Cycle.data;
			}
			else
			{
				BuildingData.Cycle.data = BuildingData.Cycle.type.ToString();
			}
            SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect);
            if(_BuildingData.Cycle.gain.Count > 0)
            {
                SetGain(_BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)_BuildingData.Cycle.gain[0].Id));
            }
            // Obstacles always draw their mesh at 100 percent, running or finished.
            if (_BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles)
            {
                UpdateMesh(100);
            }
        }
        else
        {
            UpdateMesh((float)t.TotalSeconds * 100f / time);
            int timeLeft = time - (int)t.TotalSeconds;
            CBTimer.LaunchTimer(timeLeft);
            scrollDuration = time;
            scrollTime = (int)t.TotalSeconds;
    		if (_BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles)
    		{
    			UpdateMesh(100);
    		}
            _CycleInProgress = true;
		}
	}

	/// <summary>
	/// Resumes or ends a cooldown from elapsed time against CooldownTime; 600 with 250 s elapsed
	/// leaves 350 s.
	/// </summary>
	protected virtual void RestoreCoolDown(TimeSpan t)
	{
		if (t.TotalSeconds > _BuildingSettings.CurrentBuildingSetting.CooldownTime)
		{
			_CoolDownInProgress = false;
		}
		else
		{
			int timeLeft = _BuildingSettings.CurrentBuildingSetting.CooldownTime - (int)t.TotalSeconds;
			CBTimer.LaunchTimer(timeLeft);
			scrollDuration = _BuildingSettings.CurrentBuildingSetting.CooldownTime;
			scrollTime = (int)t.TotalSeconds;
			_CoolDownInProgress = true;
		}
		// A gain list of exactly two entries makes the building collectable during the cooldown;
		// data containing @ marks a hero as still present.
		if (BuildingData.Cycle.gain != null && BuildingData.Cycle.gain.Count == 2)
		{
			_CycleCanBeCollected = true;
			string[] dataSplit = _BuildingData.Cycle.data.Split('@');
            if(dataSplit.Length > 1)
            {
                heroInBuilding = true;
            }
			SetGain(_BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)_BuildingData.Cycle.gain[0].Id));
		}
	}
    #endregion

    #region Restore Collect
	/// <summary>
	/// Restores a finished state from the parts of a Collect record; the first part names the state
	/// that finished.
	/// </summary>
	protected virtual void RestoreCollect(string[] dataSplit)
	{
        // A first part containing hero is read as a usual cycle.
        if(dataSplit[0].Contains("hero"))
        {
            dataSplit[0] = "UsualCycle";
        }
		XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType restoreType = EnumParse.ParseEnum< XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType>(dataSplit[0]);
		switch (restoreType)
		{
			case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle:
                if(BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None)
                {
                    _CycleCanBeCollected = true;
                }
                else
                {
                    _CycleCanBeCollected = false;
                }
                // An empty gain list is rebuilt by CycleGain from the current step before it is
                // displayed.
                if (_BuildingData.Cycle.gain.Count == 0)
				{
					CycleGain();
				}
                SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
                if (_BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles)
                {
                    UpdateMesh(100);
                }
                break;
			case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Building:
                // A finished build waits for validation with the scaffold still shown.
                MustBeBuilded = false;
                _EvolutionMustBeValidated = true;
                ShowUI(ValidGUI, 1);
                DrawScaffold(true);
                break;
			case XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown:
                break;
		}
		// A Collect record never resumes a timer, so every in-progress flag is cleared.
		_CycleInProgress = false;
		_UpgradeInProgress = false;
		_CoolDownInProgress = false;
	}
    #endregion
	#endregion

	#region ShowUI
	/// <summary>
	/// Outside the Play phase any visible object is hidden whatever force says; a hidden one still
	/// follows the rules below. force 0 hides, 1 shows, and the default -1 only shows.
	/// </summary>
	protected virtual void ShowUI(GameObject toShow, int force = -1)
	{
		if (toShow == null)
		{
			return;
		}
		if(_PlotManager.CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Play && toShow.activeSelf)
		{
			toShow.SetActive(false);
		}
		else if (force != -1)
		{
			if (force == 0 && toShow.activeSelf)
			{
				toShow.SetActive(false);
			}
			else if (force == 1 && !toShow.activeSelf)
			{
				toShow.SetActive(true);
			}
		}
		else if(!toShow.activeSelf)
		{
			toShow.SetActive(true);
		}
	}
	#endregion

	#region Gain 
	/// <summary>
	/// Shows the step's GainXP in the gain bubble with the XP sprite, skipped from camping level 50
	/// on; the XP credit itself is made by the caller.
	/// </summary>
	protected virtual void GainXP()
	{
        if(CityBuilderProfileManager.playerSave.player.levelCamping >= 50)
        {
            return;
        }
        SetGain(BuildingSettings.CurrentBuildingSetting.GainXP.ToString(), CityBuilderProfileManager.GetXPSprite());
		ShowUI(GainGUI, 1);
		Animator anim = GainGUICurrency1Parent.GetComponent<Animator>();
		if (anim != null)
		{
			anim.Play("collect_bubble");
		}
	}

	/// <summary>
	/// Replaces the cycle's gain list with one entry from the step's first CycleGain, or zero Soft
	/// when the step has none, then saves online.
	/// </summary>
	protected virtual void CycleGain()
	{
		_BuildingData.Cycle.gain = new List<XMLStructure.Currencies.LocalCurrency>();
		XMLStructure.Currencies.LocalCurrency gain = new XMLStructure.Currencies.LocalCurrency();
        if(BuildingSettings.CurrentBuildingSetting.CycleGain.Count == 0)
        {
            gain.Id = XMLStructure.Currencies.TypeOfCurrency.Soft;
            gain.Amount = 0;
        }
        else
        {
            gain.Id = BuildingSettings.CurrentBuildingSetting.CycleGain[0].Id;
            // A CycleGain of 50 with _GainMultiplierOnStart 1.5 stores 75; the cast truncates, so
            // 1.25 gives 62.
            gain.Amount = (int)(BuildingSettings.CurrentBuildingSetting.CycleGain[0].Amount * _GainMultiplierOnStart);
        }
		_BuildingData.Cycle.gain.Add(gain);
        if (!ProfileManager.offline)
        {
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(BuildingData));
        }
	}

    /// <summary>
    /// Caps an energy gain at CBManager.MaxEnergy, also storing that cap in the profile: with 95 of
    /// 100 held, a gain of 10 is cut to 5 before crediting and the energy label refreshes.
    /// </summary>
    protected void CreditSpecialResources(XMLStructure.Currencies.LocalCurrency lC)
    {
        int maxValue = 0;
		maxValue = _PlotManager.CBManager.MaxEnergy;

        ProfileManager.currentCurrencies.maxEnergy = maxValue;

        int? val = ProfileManager.GetCurrencyAmount(XMLStructure.Currencies.TypeOfCurrency.Energy);

        if (val.Value + lC.Amount > maxValue)
        {
            lC.Amount = maxValue - val.Value;
        }
        _PlotManager.CBManager.CreditCurrencyCB(lC, true);
        _PlotManager.CBManager.SetEnergy.RefreshLabel();
    }

    /// <summary>
    /// Zero amounts leave the bubble untouched, so a zero gain never shows; only the first currency
    /// row is written.
    /// </summary>
    protected virtual void SetGain(string text, Sprite icon)
    {
        if (text == "-0" || text == "+0" || text == "0")
        {
            return;
        }
        GainGUICurrency1Parent.SetActive(true);
        GainGUICurrency1Text.text = text;
        GainGUICurrency1Image.sprite = icon;
    }
    #endregion

    /// <summary>
    /// Reports whether a hero works here and loads its thumbnail. In a usual cycle the hero is
    /// found by the name in Cycle.data, falling back to the hero whose CurrentBuilding is this;
    /// otherwise the last hero found with this building wins.
    /// </summary>
    protected virtual bool CheckStaffGUI()
    {
        bool returnValue = false;
        string heroName = string.Empty;
        if (!heroInBuilding)
        {
            returnValue = false;
        }
        else if (_BuildingData.Cycle.data != null && _BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle)
        {
            CityBuilderHero hero = _PlotManager.CBManager.BuilderHerosManager.Heros.Find(x => x.myHeroSave.name == _BuildingData.Cycle.data);
            if (hero != null)
            {
                heroName = _BuildingData.Cycle.data;
                returnValue = true;
            }
            else
            {
                hero = _PlotManager.CBManager.BuilderHerosManager.Heros.Find(x => x.CurrentBuilding == this);
                if (hero != null)
                {
                    heroName = hero.myHeroSave.name;
                    returnValue = true;
                }
            }
        }
        else
        {
            foreach (CityBuilderHero hero in _PlotManager.CBManager.BuilderHerosManager.Heros)
            {
                if (hero.CurrentBuilding == this)
                {
                    returnValue = true;
                    heroName = hero.myHeroSave.name;
                }
            }
        }
        if (returnValue && heroName != string.Empty && StaffGUIImage.sprite.name != heroName + "_neutral")
        {
			StaffGUIImage.sprite = Resources.Load<Sprite>(string.Format("City Builder/Thumb/Heros/{0}_neutral", heroName));
        }
        return returnValue;
    }

    #region UpdatePlayGamePhase
    /// <summary>
    /// One Play-phase tick: bounce animation, staff bubble decision, polling of the running timer
    /// with the transitions when it ends, the speed-up cancel window, and the gain bubble.
    /// </summary>
    protected virtual void UpdatePlayGamePhase()
    {
        if(BuildingData == null)
        {
            return;
        }

        _ShowStaffGUI = false;
        if(!BuildingData.Emergency && BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None)
        {
            // The building bounces only while its record is Collect and there is no emergency or
            // disaster.
            if(BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect)
            {
                PlayBounce();
            }
            else
            {
                StopBounce();
            }
        }
        else
        {
            StopBounce();
        }

        // An emergency shows its thumbnail and skips all timer polling below.
        if(BuildingData.Emergency)
        {
            StaffGUIImage.sprite = _PlotManager.CBManager.ClassicShop.CBPM.EmergencyBehaviour.Thumbnail;
            _ShowStaffGUI = true;
        }
        else
        { 
            _ShowStaffGUI = CheckStaffGUI();
            if (_UpgradeInProgress) 
            {
                // A running upgrade no longer counts as waiting to be built.
                if (MustBeBuilded)
                {
                    MustBeBuilded = false;
                }
				string currentKey = "timer_text_build_building";
				if (this is HousingManager)
				{
					currentKey = "timer_text_build_house";
				}
				UpdateScroll(currentKey, scrollTime, scrollDuration);
                UpdateBuildGUI();
                _UpgradeInProgress = CBTimer.TimerIsInProgress();
                // When the timer stops, validation is required only for a positive TimeToUp; the
                // record then becomes Collect holding Building@hero or Building, and the context
                // closes.
                _EvolutionMustBeValidated = !_UpgradeInProgress && BuildingSettings.CurrentBuildingSetting.TimeToUp > 0;
                if(_EvolutionMustBeValidated)
                {
                    CityBuilderManager.AudioSFX.Play("construct_end");
                    ShowUI(BuildGUI, 0);
                    ShowUI(ValidGUI, 1);
                    if (BuildingData.Cycle.data != null)
                    {
                        BuildingData.Cycle.data = BuildingData.Cycle.type.ToString() + '@' + BuildingData.Cycle.data;
                    }
                    else
                    {
                        BuildingData.Cycle.data = BuildingData.Cycle.type.ToString();
                    }
                    SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect);
                    scrollTime = 0;

                    CloseContext();
                }
            }
            else if (_CoolDownInProgress) 
            {
                UpdateScroll("timer_text_cooldown", scrollTime, scrollDuration);
                _CoolDownInProgress = CBTimer.TimerIsInProgress();
            }
            else if (_CycleInProgress) 
            {
                UpdateScroll("timer_text_collect", scrollTime, scrollDuration);
                _CycleInProgress = CBTimer.TimerIsInProgress();
                // ManageCycle runs right after the poll, so a cycle that just ended becomes
                // collectable in the same tick.
                ManageCycle();
            }
            else if (ValidGUI != null) 
            {
                if (_EvolutionMustBeValidated) {
                    ShowUI(ValidGUI, 1);
                }
                else {
                    ShowUI(ValidGUI, 0);
                }
            }
            // While the panel is open it is rebuilt whenever the remaining timer seconds are an
            // exact multiple of 900, which is when DetermineCanSpeed's price changes.
            if (_OnContext && CBTimer.TimerIsInProgress() && CBTimer.GetTimerSecond() % 900 == 0)
            {
                ManageContext();
            }
        }
        if (_OnAccelerationChoice)
        {
            float maxCancelTime = 5*(CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1);
            // After scrollCancelDuration seconds without a cancel, the speed-up is confirmed and
            // paid.
            if (scrollCancelTime < scrollCancelDuration)
            {
                UpdateScroll("timer_text_speedup", scrollCancelTime, scrollCancelDuration);
            }
            else
            {
                ConfirmAcceleration();
                scrollCancelTime = 0;
                _OnAccelerationChoice = false;
            }
        }
        if(GainGUI != null)
        {
            // Runs last so the gain bubble reflects any collect state set above.
            UpdateGainGUIStatus();
        }
    }
    #endregion

    #region UpdateRoutine
    /// <summary>
    /// Per-building update loop started by OnEnable; each pass advances time, runs the Play-phase
    /// tick, applies the staff bubble and refreshes the context.
    /// </summary>
    protected virtual IEnumerator UpdateRoutine()
    {
        float refreshRate = 1;

        while (true)
        {
            // Waits while the building has no plot or belongs to a FriendsManager view; nothing
            // advances during that time.
            if (_PlotManager == null)
            {
                yield return new WaitForSeconds(currentRefreshRate);
                currentRefreshRate = refreshRate;
                continue;
            }
            else if(_PlotManager.CBManager is FriendsManager)
            {
                yield return new WaitForSeconds(currentRefreshRate);
                currentRefreshRate = refreshRate;
                continue;
            }

            // Path and Deco end the coroutine for good.
            if (_BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path ||
                _BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco)
            {
                yield break;
            }

            // currentRefreshRate starts at 0, so the first pass adds 0 seconds and waits 0 s;
            // later passes add and wait 1 s.
            UpdateTime(currentRefreshRate);

            if (_PlotManager.CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Play)
            {
                UpdatePlayGamePhase();
                if (_ShowStaffGUI)
                {
                    ShowUI(StaffGUI, 1);
                }
                else
                {
                    ShowUI(StaffGUI, 0);
                }
            }

            UpdateContext();

            yield return new WaitForSeconds(currentRefreshRate);
            currentRefreshRate = refreshRate;
        }
    }

    /// <summary>
    /// Seconds the next wait lasts and that UpdateTime adds; restored to 1 after each wait, so a
    /// value written elsewhere affects only the next pass.
    /// </summary>
    protected float currentRefreshRate;
    #endregion

    #region UpdateContext
    /// <summary>
    /// Keeps the open panel's fill and speed-up availability current; skipped for friend views,
    /// paths and deco.
    /// </summary>
    protected void UpdateContext()
    {
        if (_PlotManager == null)
        {
            return;
        }
        else if (_PlotManager.CBManager is FriendsManager)
        {
            return;
        }

        if (_BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path ||
            _BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco)
        {
            return;
        }

        if (_OnContext)
        {
            UpdateFillOut();
            // The first time fewer than 10 seconds remain, speed-up is disabled once.
            if (!_ScrollUnder10sTest && scrollDuration > 0 && (scrollDuration - scrollTime) < 10)
            {
                _ScrollUnder10sTest = true;
                canSpeed = false;
                _Context.EnableAction(SpeedUpCallBack, canSpeed);
            }
            // scrollTime 0 means idle or just reset, so the latch clears and availability is
            // recomputed.
            if (scrollTime == 0)
            {
                _ScrollUnder10sTest = false;
                DetermineCanSpeed();
                _Context.EnableAction(SpeedUpCallBack, canSpeed);
            }
        }
    }
    #endregion

    #region Update GainGUI status
    /// <summary>
    /// The gain bubble stays while a collect is pending and is hidden only when its currency row is
    /// inactive, so a cost bubble shown by SetGain stays up.
    /// </summary>
    protected virtual void UpdateGainGUIStatus()
    {
		if (_CycleCanBeCollected)
		{
			ShowUI(GainGUI, 1);
		}
		else if(!GainGUICurrency1Parent.activeSelf)
		{
			ShowUI(GainGUI, 0);
		}
    }
    #endregion

    #region UpdateBuildGUI
    /// <summary>
    /// Shows progress as scrollTime / scrollDuration: 45 of 60 gives 0.75 and GetTimer(15.0), shown
    /// as 16s. A hidden bubble is shown and set instantly; a visible one eases toward the value.
    /// </summary>
    protected virtual void UpdateBuildGUI()
    {
        float value = scrollTime / scrollDuration;
        if (!BuildGUI.activeSelf)
        {
            ShowUI(BuildGUI, 1);
            SetBuildGUIValueNow(value);
        }
        else
        {
            SetBuildGUIValue(value);
        }
		BuildGUIText.text = GetTimer(scrollDuration - scrollTime);
    }
    #endregion

    #region SetBuildGUI
    /// <summary>
    /// Empties the bar and shows the builder's thumbnail: the hero named in Cycle.data, or the
    /// camper thumbnail for houses.
    /// </summary>
    protected virtual void SetBuildGUI()
    {
        SetBuildGUIValueNow(0);
		if(this is HousingManager)
		{
			BuildGUIImage.sprite = Resources.Load<Sprite>("City Builder/Thumb/Heros/camper_neutral");
		}
		else
		{
        	BuildGUIImage.sprite = Resources.Load<Sprite>(string.Format("City Builder/Thumb/Heros/{0}_neutral", _BuildingData.Cycle.data));
		}
    }
    #endregion

    #region UpdateTime
    /// <summary>
    /// Advances the cancel window and the current timer by deltaTime; -1 falls back to
    /// Time.deltaTime.
    /// </summary>
    protected virtual void UpdateTime(float deltaTime = -1)
    {
		if(deltaTime == -1)
		{
			deltaTime = Time.deltaTime;
		}
		if (_OnAccelerationChoice && scrollCancelTime <= scrollCancelDuration)
        {
            scrollCancelTime += deltaTime;
        }
		if (_CycleInProgress || _UpgradeInProgress || _CoolDownInProgress)
		{
            // Time is added only while below the duration, so scrollTime can overshoot by at most
            // one step: 59.5 plus 1 gives 60.5.
            if(scrollTime < scrollDuration)
            {
                scrollTime += deltaTime;
            }
		}
        // Once collectable and past the duration, scrollTime returns to 0, which UpdateContext
        // treats as the reset signal.
        if (_CycleCanBeCollected && scrollTime >= scrollDuration)
		{
			scrollTime = 0;
		}
    }
    #endregion

    #region UpdateScroll
    /// <summary>
    /// Updates the panel's scroll bar and text only while the context is open; wait shows an empty
    /// bar with the label alone.
    /// </summary>
    protected virtual void UpdateScroll(string label, float t, float d, bool wait = false)
	{
		if (_OnContext)
		{
			if(!wait)
			{
				// One second is dropped from durations above 1 and added to t: t 4 of d 11 gives
				// fill 0.5 and remaining GetTimer(6.0), shown as 07s.
				if(d > 1)
				{
					d -= 1;
				}
        		_Context.SetScroll((t + 1) / d);
        		_Context.SetScrollText(string.Format("{0}{1}", Localization.Instance.GetLabel(label), GetTimer(d - t)));
			}
			else
			{
				_Context.SetScroll(0);
				_Context.SetScrollText(Localization.Instance.GetLabel(label));
			}
		}
	}
    #endregion

	#region ManageCycle
	/// <summary>
	/// Turns a cycle that stopped running into a pending collect, saves the record as Collect and
	/// shows the gain.
	/// </summary>
	protected virtual void ManageCycle()
	{
		if (!_CycleInProgress)
		{
			_CycleCanBeCollected = true;
			if (!string.IsNullOrEmpty(BuildingData.Cycle.data))
			{
				// Data already containing @ is kept; plain data becomes Type@data and empty data
				// becomes the type name alone.
				if (!BuildingData.Cycle.data.Contains("@"))
				{
					BuildingData.Cycle.data = BuildingData.Cycle.type.ToString() + '@' + BuildingData.Cycle.data;
				}
			}
			else
			{
				BuildingData.Cycle.data = BuildingData.Cycle.type.ToString();
			}
            SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect);
			if (_OnContext)
			{
				CloseContext();
			}
            if(BuildingData.Cycle.gain.Count == 0)
            {
                CycleGain();
                SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
            }
            else
            {
                SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
            }
		}
	}
	#endregion

	#region DetermineCanSpeed
	/// <summary>
	/// Sets canSpeed and the speed-up price. CurrencyGodMode makes it free; nothing running makes
	/// it unavailable.
	/// </summary>
	protected virtual void DetermineCanSpeed()
	{
		if (_PlotManager.CBManager.CurrencyGodMode)
		{
			canSpeed = true;
			accelerationAmount.Amount = 0;
			return;
		}

		if (!_CycleInProgress && !_UpgradeInProgress && !_CoolDownInProgress)
		{
			canSpeed = false;
			accelerationAmount.Amount = 0;
			return;
		}

		int t = CBTimer.GetTimerSecond();

		// Housing measures the time left from the scroll values instead of the timer.
		if(this is HousingManager)
		{
			t = (int)(scrollDuration - scrollTime);
		}

		// One unit per started 900 seconds: 900 costs 1, 901 costs 2, and 2000 costs 3 (2000,
		// 1100, 200, -700).
		accelerationAmount.Amount = 1;
		if (t > 900) // 15 minutes
		{
			t -= 900; // 15 minutes
			while (t > 0)
			{
				accelerationAmount.Amount++;
				t -= 900; // 15 minutes
			}
		}
		canSpeed = true;
	}
	#endregion
    #region DetermineRepair
    /// <summary>
    /// Sets the repair price only during a disaster; otherwise the previous value stays.
    /// </summary>
    protected virtual void DetermineRepair()
    {
		XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings toRepair;
        if(_BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
        {
            toRepair = _BuildingSettings.CurrentBuildingSetting;
        }
        else
        {
            return;
        }
        repairAmount.Id = XMLStructure.Currencies.TypeOfCurrency.Soft;
        // 5 percent of the current step's currency amount, rounded: 1000 gives 50 Soft.
        repairAmount.Amount = Mathf.RoundToInt(toRepair.Currency.Amount * 0.05f);
    }
    #endregion

	#region DetermineCanEvolve
	/// <summary>
	/// A relic still to be built can always evolve; otherwise a next step must exist and its unlock
	/// level be reached, or UnlockGodMode be set. Leisure buildings cannot evolve while a cycle
	/// runs.
	/// </summary>
	protected virtual void DetermineCanEvolve()
	{
        if(isRelic && MustBeBuilded)
        {
            canEvolve = true;
            return;
        }
		else if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
		{
			// The unlock level is read at index CurrentStep + 1, so step numbers must match list
			// positions.
			int lvlUpgrade = _BuildingSettings.BuildingsEvolutionSettings[(int)_BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].UnlockLvl;
			if (this is LeisureManager && _CycleInProgress)
			{
				canEvolve = false;
			}
			else if(_PlotManager.CBManager.UnlockGodMode || CityBuilderProfileManager.PlayerSave.player.levelCamping >= lvlUpgrade)
			{
				canEvolve = true;
			}
			else
			{
				canEvolve = false;
			}
		}
		else
		{
			canEvolve = false;
		}
	}
	#endregion

	#region ManageContext
	/// <summary>
	/// Fills the context panel for the current state, after recomputing the speed-up price, evolve
	/// rights and repair price.
	/// </summary>
	protected virtual void ManageContext()
	{
        _Context.Init(BuildingData.ID, this);
        _Context.Label.LabelName = base.name;
        UpdateContext();

        if (BuildingSettings.BuildingsEvolutionSettings.Count > 1)
        {
            // Multi-step buildings append their 1-based level, CurrentStep + 1, to the title.
            _Context.Label.toConcat = string.Format("({0} {1})", Localization.Instance.GetLabel("runner_level"), (int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1);
        }
        else
        {
            _Context.Label.toConcat = string.Empty;
        }
        _Context.Label.ForceRefresh();

        #region DetermineValueContext
        DetermineCanSpeed();
        DetermineCanEvolve();

		DetermineRepair();
		#endregion

		// Pending validation or collect is settled immediately: opening the context on such a
		// building validates or collects instead of listing actions.
		if (_EvolutionMustBeValidated)
        {
            _ContextOnUsualCycle = false;
            InaugurateContext();
		}
        else if (_CycleCanBeCollected)
        {
            _ContextOnUsualCycle = false;
            GatherContext();
        }
        else
        {
			if (_OnAccelerationChoice)
			{
                _ContextOnUsualCycle = false;
                _Context.Scroll.gameObject.SetActive(true);
                CancelContext();
			}
            else if(UpgradeNeedHero || (BuildingData != null && BuildingData.Cycle != null && BuildingData.Cycle.data != null && BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None && BuildingData.Cycle.data.Contains("hero") && BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None))
            {
                _ContextOnUsualCycle = false;
                ToBuildContext();
            }
            else if (_UpgradeInProgress)
            {
                _ContextOnUsualCycle = false;
                _Context.Scroll.gameObject.SetActive(true);
                AccelerateContext();
            }
            else if (_CoolDownInProgress)
            {
                _ContextOnUsualCycle = false;
                _Context.Scroll.gameObject.SetActive(true);
                CoolDownContext();
            }
			else if (BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
			{
                _ContextOnUsualCycle = false;
                DisasterContext();
			}
			else if (_WaitForHero)
            {
                _ContextOnUsualCycle = false;
                WaitForHeroContext();
            }
			else if (MustBeBuilded)
			{
                if(isRelic)
                {
                    _ContextOnUsualCycle = false;
                    RelicRebuildContext();
                }
                else
                {
                    _ContextOnUsualCycle = false;
				    ToBuildContext();
                }
			}
            else if (_CycleInProgress) 
            {
                _ContextOnUsualCycle = false;
                _Context.Scroll.gameObject.SetActive(true);
                CycleContext();
            }
			else if (_CycleNeedHero)
			{
                _ContextOnUsualCycle = false;
				HeroContext();
			}
            else
            {
                _ContextOnUsualCycle = true;
                _Context.Scroll.gameObject.SetActive(false);
                UsualContext();
            }
            // Activation refresh runs only for the menu states; the settled states above skip it.
            _Context.RefreshActivation();
        }
    }
    #endregion

    #region SpecificContext

    #region WaitForHeroContext
    /// <summary>
    /// A building waiting for its hero shows collect, upgrade and speed-up all disabled, with the
    /// next step's price when there is one, and a standby label in the scroll.
    /// </summary>
    protected virtual void WaitForHeroContext()
    {
        _Context.SetAction(ContextualAction.TypeOfAction.Collect, CollectCallBack, false);
        XMLStructure.Currencies.LocalCurrency priceValidEvolution;
        if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
        {
            priceValidEvolution = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;
        }
        else
        {
            priceValidEvolution = null;
        }
        _Context.SetAction(ContextualAction.TypeOfAction.Upgrade, UpgradeCallBack, false, string.Empty, new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, priceValidEvolution));
        _Context.SetAction(ContextualAction.TypeOfAction.SpeedUp, SpeedUpCallBack, false, string.Empty, new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, accelerationAmount));
        _Context.Scroll.gameObject.SetActive(true);
        UpdateScroll("timer_text_standby", 0, 0, true);
    }
    #endregion

    #region RelicRebuildContext
    /// <summary>
    /// Offers the relic rebuild at the current step's price, in red when unaffordable;
    /// CurrencyGodMode counts as enough.
    /// </summary>
    protected virtual void RelicRebuildContext()
    {
        bool isEnought;
        if (!_PlotManager.CBManager.CurrencyGodMode)
        {
            int? val = ProfileManager.GetCurrencyAmount(_BuildingSettings.CurrentBuildingSetting.Currency.Id);
            isEnought = val.HasValue && !(val.Value < _BuildingSettings.CurrentBuildingSetting.Currency.Amount);
        }
        else
        {
            isEnought = true;
        }

        Color c = isEnought ? Color.white : Color.red;
        _Context.SetAction(ContextualAction.TypeOfAction.Fix, RelicRebuildCallBack, true, 
            string.Empty, new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, _BuildingSettings.CurrentBuildingSetting.Currency, c));
    }
    #endregion

    #region DisasterContext
    /// <summary>
    /// Offers the repair at repairAmount, in red when unaffordable; DetermineRepair must run first,
    /// as ManageContext does.
    /// </summary>
    protected virtual void DisasterContext()
    {
        Color c = CityBuilderProfileManager.CanBuy(repairAmount, true) ? Color.white : Color.red;
        _Context.SetAction(ContextualAction.TypeOfAction.Fix, DisasterCallBack, true, string.Empty, 
            new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, repairAmount, c));
    }
    #endregion

    #region ToBuildContext
    /// <summary>
    /// Offers a build choice: houses get one upgrade action priced at the next step, other
    /// buildings a list of heroes who can do the work.
    /// </summary>
    protected virtual void ToBuildContext()
	{
		// A panel that already holds actions is left alone so the list is not added twice.
		if (_Context.ListOfContext.Count > 0)
		{
			return;
		}
        if(this is HousingManager)
        {
            XMLStructure.Currencies.LocalCurrency price = _BuildingSettings.BuildingsEvolutionSettings[(int)_BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;
            bool enought = CityBuilderProfileManager.CanBuy(price, true);
            Color col = enought? Color.white : Color.red;
            _Context.SetAction(ContextualAction.TypeOfAction.Upgrade, ToBuildCallBack, true, string.Empty, 
                new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, price, col));
        }
        else
        {
			// The price checked before listing heroes is zero Soft for a plain upgrade,
			// repairAmount during a disaster, or the first step's price for a relic.
			XMLStructure.Currencies.LocalCurrency priceBuild = new XMLStructure.Currencies.LocalCurrency(XMLStructure.Currencies.TypeOfCurrency.Soft, 0);
			if (_BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
			{
				priceBuild = repairAmount;
			}
			else if(isRelic)
			{
				priceBuild = _BuildingSettings.BuildingsEvolutionSettings[0].Currency;
			}
            
            if(!CityBuilderProfileManager.CanBuy(priceBuild, false))
            {
                CloseContext();
                return;
            }
            // Iterates GetHeroesCount() + 1 entries of HerosModel.listHero; the first needs no
            // inventory item, the others must be owned. Each gets an action suffixed _1, _2 and so
            // on.
            for (int i = 0; i < CityBuilderProfileManager.GetHeroesCount() + 1; i++)
            {
                string ID = CityBuilderProfileManager.HerosModel.listHero[i].name;
                XMLStructure.HeroSave currentHero = CityBuilderProfileManager.PlayerSave.player.heros.Find(x => x.name == ID);
                // A hero repair already assigned during a disaster leaves every hero action
                // disabled.
                if (_BuildingData != null && _BuildingData.Cycle != null && _BuildingData.Cycle.data != null && _BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None && _BuildingData.Cycle.data.Contains("hero") && BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
                {
                    _Context.SetAction(ContextualAction.TypeOfAction.Hero, ToBuildCallBack, false, string.Format("_{0}", i + 1));
                }
                else
                {
                    if (i == 0 || (CityBuilderProfileManager.CurrentInventory.InventoryItem.Find(x => x.Name == ID) != null))
                    {
                        // Enabled only for a hero that is saved, not busy and not collecting; the
                        // effect shown is BuildTime, or RepairTime during a disaster.
                        if (currentHero != null && !currentHero.busy && !currentHero.Collect)
                        {
                            CityBuilderHero heroBuild = HerosManager.Heros.Find(x => x.Name == ID);
                            XMLStructure.HeroEffects heroValue = heroBuild.GetHeroEffectFromType(XMLStructure.HeroEffects.EffectType.BuildTime);
                            if (MustBeBuilded || _BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
                            {
                                if (_BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None)
                                {
                                    heroValue = heroBuild.GetHeroEffectFromType(XMLStructure.HeroEffects.EffectType.RepairTime);
                                }
                                _Context.SetAction(ContextualAction.TypeOfAction.Hero, ToBuildCallBack, true, 
                                    string.Format("_{0}", i + 1), null, heroValue);
                            }
                            else
                            {
                                // A plain upgrade enables heroes only when canEvolve is set.
                                _Context.SetAction(ContextualAction.TypeOfAction.Hero, ToBuildCallBack, canEvolve, 
                                    string.Format("_{0}", i + 1), null, heroValue);
                            }
                        }
                        else
                        {
                            _Context.SetAction(ContextualAction.TypeOfAction.Hero, ToBuildCallBack, false, 
                                string.Format("_{0}", i + 1));
                        }
                    }
                    else
                    {
                        _Context.SetAction(ContextualAction.TypeOfAction.Hero, ToBuildCallBack, false, 
                            string.Format("_{0}", i + 1));
                    }
                }
            }
        }
		// The level preview shows only for a plain upgrade.
		if (!MustBeBuilded && !isRelic && _BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None)
		{
			LoadUpgradeData();
		}
    }
    #endregion

    #region LoadUpgradeData
    /// <summary>
    /// Fills the sLD preview with the clock, population, level image and text, and complete
    /// information for the shown step; skipped while it is already visible.
    /// </summary>
    protected virtual void LoadUpgradeData()
    {
        if (!_Context.sLD.gameObject.activeSelf)
        {
            _Context.sLD.Clock = _PlotManager.CBManager.ClassicShop.Clock;
            _Context.sLD.Pop = _PlotManager.CBManager.ClassicShop.Pop;
            Transform previewHolder = _Context.sLD.transform.FindChild("previewHolder");
			string spriteHouse = "City Builder/Thumb/";
			// The preview level is 1-based and normally the next one, so CurrentStep 1 shows level
			// 3. Building, repair or the last step show the current level instead, e.g.
			// CurrentStep 2 of 3 shows 3.
			int currentStep = (int)_BuildingSettings.CurrentBuildingSetting.CurrentStep + 2;
			if (MustBeBuilded || _BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None || (int)_BuildingSettings.CurrentBuildingSetting.CurrentStep == _BuildingSettings.BuildingsEvolutionSettings.Count - 1)
            {
				currentStep--;
            }
            switch (_BuildingSettings.CurrentType)
            {
                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House:
                    // Houses load Houses/{Name}_{level}; the listed building types load
                    // Building/{Type}/{Name}_{level}; others keep the base folder path.
                    spriteHouse += string.Format("Houses/{0}_{1}", _BuildingSettings.Name, currentStep);
                    break;
                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic:
                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Special:
                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.MiniGame:
                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Essential:
                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Business:
                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure:
                    spriteHouse += string.Format("Building/{0}/{1}_{2}", _BuildingSettings.CurrentType, _BuildingSettings.Name, currentStep);
                    break;
                default:
                    break;
            }
            previewHolder.FindChild("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>(spriteHouse);
            previewHolder.FindChild("Text").GetComponent<Text>().text = string.Format("{0} {1}", Localization.Instance.GetLabel("runner_level"), currentStep);
            if (MustBeBuilded || _BuildingData.CurrentDisaster != XMLStructure.DisasterFX.TypeOfDisaster.None || (int)_BuildingSettings.CurrentBuildingSetting.CurrentStep == _BuildingSettings.BuildingsEvolutionSettings.Count - 1)
            {
                _Context.sLD.LoadCompleteInformation(_BuildingSettings, (int)_BuildingSettings.CurrentBuildingSetting.CurrentStep);
            }
            else
            {
                _Context.sLD.LoadCompleteInformation(_BuildingSettings, (int)_BuildingSettings.CurrentBuildingSetting.CurrentStep + 1);
            }
            _Context.sLD.gameObject.SetActive(true);
        }
    }
    #endregion

    #region CleanObstacleContext
	/// <summary>
	/// Obstacles on an owned plot offer cleaning at CycleCost once the player reaches the step's
	/// unlock level, otherwise a disabled action showing that level; on other plots a full bar
	/// shows the need-plot label.
	/// </summary>
	protected virtual void CleanObstacleContext()
	{
		if(_PlotManager.IsPossessed)
		{
			int unlockLvl = _BuildingSettings.BuildingsEvolutionSettings[(int)_BuildingSettings.CurrentBuildingSetting.CurrentStep].UnlockLvl;
			if (CityBuilderProfileManager.PlayerSave.player.levelCamping >= unlockLvl)
			{
                Color c = CityBuilderProfileManager.CanBuy(_BuildingSettings.CurrentBuildingSetting.CycleCost, true) ? Color.white : Color.red;
                _Context.SetAction(ContextualAction.TypeOfAction.Clean, CleanCallBack, true, string.Empty, 
                    new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, _BuildingSettings.CurrentBuildingSetting.CycleCost, c));
			}
			else
			{
				_Context.SetAction(ContextualAction.TypeOfAction.Clean, CleanCallBack, false, string.Empty,
				new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Lvl, unlockLvl));
			}
			_Context.Label.ForceRefresh();
			_Context.RefreshActivation();
		}
		else
		{
			_Context.Scroll.gameObject.SetActive(true);
			_Context.SetScrollText(Localization.Instance.GetLabel("info_need_plot"));
			_Context.SetScroll(1);
		}
	}
    #endregion

    #region RoadContext
    /// <summary>
    /// Shows a full bar with the no-road label on an owned plot, or the need-plot label otherwise.
    /// </summary>
    protected virtual void RoadContext()
    {
        _Context.Scroll.gameObject.SetActive(true);
		if(_PlotManager.IsPossessed)
		{
			_Context.SetScrollText(Localization.Instance.GetLabel("info_no_road"));
		}
		else
		{
			_Context.SetScrollText(Localization.Instance.GetLabel("info_need_plot"));
		}
        _Context.SetScroll(1);
        _Context.RefreshActivation();
    }
    #endregion

    #region USUAL CONTEXT
    /// <summary>
    /// Idle menu: start a cycle at CycleCost and, except for relics, upgrade at the next step's
    /// price, plus speed-up.
    /// </summary>
    protected virtual void UsualContext()
	{
        if(isRelic)
        {
            _Context.SetAction(ContextualAction.TypeOfAction.None, null);
            _Context.SetAction(ContextualAction.TypeOfAction.Start, StartCallBack, true, "_building", 
                new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, _BuildingSettings.CurrentBuildingSetting.CycleCost));
        }
        else
        {
            _Context.SetAction(ContextualAction.TypeOfAction.Start, StartCallBack, true, "_building",
                new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, _BuildingSettings.CurrentBuildingSetting.CycleCost));
            XMLStructure.Currencies.LocalCurrency price;
            if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
            {
                price = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;
            }
            else
            {
                // At the last step the upgrade shows an empty currency.
                price = new XMLStructure.Currencies.LocalCurrency();
            }
            SetUpgradeContext(price);
        }
        SetSpeedUpContext();
    }

    /// <summary>
    /// Shows the speed-up price in red when the player holds less than accelerationAmount; a zero
    /// price shows the action without a price.
    /// </summary>
    protected virtual void SetSpeedUpContext()
    {
        bool isEnought;
        int? val = ProfileManager.GetCurrencyAmount(accelerationAmount.Id);
        isEnought = val.HasValue && !(val.Value < accelerationAmount.Amount);
        if(accelerationAmount.Amount != 0)
        {
            _Context.SetAction(ContextualAction.TypeOfAction.SpeedUp, SpeedUpCallBack, canSpeed, 
                string.Empty, new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, accelerationAmount, isEnought ? Color.white : Color.red));
        }
        else
        {
            _Context.SetAction(ContextualAction.TypeOfAction.SpeedUp, SpeedUpCallBack, canSpeed, string.Empty);
        }
    }
    #endregion

    #region CycleContext
    /// <summary>
    /// During a cycle: collect disabled, upgrade at the next step's price or none at the last step,
    /// and speed-up.
    /// </summary>
    protected virtual void CycleContext()
	{
        _Context.SetAction(ContextualAction.TypeOfAction.Collect, CollectCallBack, false);
        XMLStructure.Currencies.LocalCurrency currentPrice;
        if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
        {
            currentPrice = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;
        }
        else
        {
            currentPrice = null;
        }
        SetUpgradeContext(currentPrice);
        SetSpeedUpContext();
    }

	/// <summary>
	/// Sets the upgrade action from canEvolve: enabled with the price, red when unaffordable, or
	/// disabled showing the next unlock level.
	/// </summary>
	protected virtual void SetUpgradeContext(XMLStructure.Currencies.LocalCurrency lC)
    {
        int lvl = -1;
        // lvl stays -1 on the last step, so no level requirement is shown there.
        if (_BuildingSettings.CurrentBuildingSetting.CurrentStep != _BuildingSettings.BuildingsEvolutionSettings[_BuildingSettings.BuildingsEvolutionSettings.Count - 1].CurrentStep)
        {
            lvl = _BuildingSettings.BuildingsEvolutionSettings[(int)_BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].UnlockLvl;
        }
        if (canEvolve)
        {
            Color c = Color.white;
            if(!CityBuilderProfileManager.CanBuy(lC, true))
            {
                c = Color.red;
            }
            _Context.SetAction(ContextualAction.TypeOfAction.Upgrade, UpgradeCallBack, true, string.Empty,
                new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, lC, c));
        }
        else
        {
            _Context.SetAction(ContextualAction.TypeOfAction.Upgrade, UpgradeCallBack, false, string.Empty, (lvl != -1) ? new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Lvl, lvl) : null);
        }
    }
    #endregion

    #region AccelerateContext
    /// <summary>
    /// Offers speed-up during a build at accelerationAmount, red when unaffordable.
    /// </summary>
    protected virtual void AccelerateContext()
	{
		bool speed = canSpeed;
		Color c = Color.white;
        if(!CityBuilderProfileManager.CanBuy(accelerationAmount, true))
        {
            c = Color.red;
        }
		
		// Under 10 timer seconds the speed-up is disabled.
		if(CBTimer.GetTimerSecond() < 10)
		{
			speed = false;
		}

        _Context.SetAction(ContextualAction.TypeOfAction.SpeedUp, SpeedUpCallBack, speed, string.Empty, new ContextualAction.CA_Action(ContextualAction.CA_Action.actionType.Currency, accelerationAmount, c));
    }
    #endregion

    #region CoolDownContext
    /// <summary>
    /// During a cooldown: upgrade, except for relics, and speed-up.
    /// </summary>
    protected virtual void CoolDownContext()
	{
        XMLStructure.Currencies.LocalCurrency currentPrice;
        if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
        {
            currentPrice = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;
        }
        else
        {
            currentPrice = null;
        }
        if (!isRelic)
        {
            _Context.SetAction(ContextualAction.TypeOfAction.None, null);
            SetUpgradeContext(currentPrice);
        }
        SetSpeedUpContext();
    }
    #endregion

    #region InaugurateContext
    /// <summary>
    /// Validation happens as soon as the context is built.
    /// </summary>
    protected virtual void InaugurateContext()
	{
		ValidUpgradeCallBack(0);
	}
    #endregion

    #region GatherContext
    /// <summary>
    /// Collecting happens as soon as the context is built.
    /// </summary>
    protected virtual void GatherContext()
	{
		CollectCallBack(0);
	}
    #endregion

    #region CancelContext
    /// <summary>
    /// During the cancel window the only action offered is the cancel.
    /// </summary>
    protected virtual void CancelContext()
	{
		_Context.SetAction(ContextualAction.TypeOfAction.Cancel, CancelAccelerateCallBack, true);
	}
	#endregion

	#region ConfirmAcceleration
	/// <summary>
	/// Finishes the running build, cycle or cooldown at once, paying accelerationAmount unless
	/// ignoreDebit is set, then closes the context and zeroes the scroll values.
	/// </summary>
	protected virtual void ConfirmAcceleration(bool ignoreDebit = false)
	{
        // Marks the hero's task as sped up before the payment; ValidUpgradeCallBack later releases
        // a hero whose task carries this flag.
        if(CurrentHero != null && CurrentHero.myHeroSave.taskSave != null)
        {
            CurrentHero.myHeroSave.taskSave.hasSpeedUp = true;
        }

		// Without ignoreDebit nothing below runs unless DebitCurrencyCB succeeds.
		if (ignoreDebit || _PlotManager.CBManager.DebitCurrencyCB(accelerationAmount))
		{
			CBTimer.SkipTimer();
            string val;
            if (_UpgradeInProgress)
            {
                // A build becomes a pending validation, saved as Collect with Type@hero or Type.
                _UpgradeInProgress = false;
                _EvolutionMustBeValidated = true;
                if (heroInBuilding)
                {
                    val = string.Format("{0}@{1}", BuildingData.Cycle.type, BuildingData.Cycle.data);
                }
                else
                {
                    val = BuildingData.Cycle.type.ToString();
                }
                BuildingData.Cycle.data = val;
                SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect);
                ShowUI(BuildGUI, 0);

            }
			else if (_CycleInProgress)
			{
				// A cycle becomes collectable with its stored gain shown, saved as Collect with
				// the type put first in the data.
				_CycleInProgress = false;
				_CycleCanBeCollected = true;
				SetGain(BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)BuildingData.Cycle.gain[0].Id));
				if (BuildingData.Cycle.data != null && BuildingData.Cycle.data != string.Empty)
				{
					string[] datas = BuildingData.Cycle.data.Split('@');
					if (datas.Length > 1)
					{
						datas[0] = BuildingData.Cycle.type.ToString();
						val = string.Empty;
						for (int i = 0; i < datas.Length; i++)
						{
							if (i != 0)
							{
								val +='@';
							}
							val += datas[i];
						}					
					}
					else
					{
						val = string.Format("{0}@{1}", BuildingData.Cycle.type, BuildingData.Cycle.data);
					}
				}
				else
				{
					val = BuildingData.Cycle.type.ToString();
				}
				BuildingData.Cycle.data = val;
				SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect);
			}
			else if(_CoolDownInProgress)
			{
				// A cooldown simply ends and the record returns to None.
				_CoolDownInProgress = false;
				BuildingData.Cycle.data = null;
				SetCurrentCycleInGrid();
			}
            CloseContext();

            scrollDuration = 0;
            scrollTime = 0;
        }
    }
	#endregion

    #region SetCurrentCycleInGrid
    /// <summary>
    /// Writes the cycle type and start date into the saved data and persists it: online through a
    /// BuildingInGrid request, offline through autosave. The default type None records an idle
    /// building.
    /// </summary>
    protected virtual void SetCurrentCycleInGrid(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType t = XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None, TimeSpan offset = default(TimeSpan))
	{
		_BuildingData.Cycle.type = t;
        if(offset != default(TimeSpan))
        {
            // offset backdates the start, so 30 seconds makes the cycle appear 30 seconds old.
            _BuildingData.Cycle.Date = DateTime.UtcNow - offset;
        }
        else
        {
		    _BuildingData.Cycle.Date = DateTime.UtcNow;
        }
        if (!ProfileManager.offline)
        {
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid, NetManager.SerializeJSON<XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(_BuildingData));
        }
        else
        {
            GPGSCenter.RequestAutoSave();
        }
    }
    #endregion

    #region CreditGain
    /// <summary>
    /// Credits every stored gain: energy through the capped path, other currencies directly.
    /// Exactly two entries play the gold smileys sound and pass false as CreditCurrencyCB's second
    /// argument.
    /// </summary>
    protected virtual void CreditGain()
    {
        bool goldSmileyValidate = false;
        if (BuildingData.Cycle.gain.Count > 0)
        {
            if (BuildingData.Cycle.gain.Count == 2)
            {
                CityBuilderManager.AudioInput.Play("collect_gold_smileys");
                goldSmileyValidate = true;
            }
            foreach (XMLStructure.Currencies.LocalCurrency lC in _BuildingData.Cycle.gain)
            {
                if (lC.Id == XMLStructure.Currencies.TypeOfCurrency.Energy)
                {
                    CreditSpecialResources(lC);
                }
                else
                {
                    _PlotManager.CBManager.CreditCurrencyCB(lC, !goldSmileyValidate);
                }
            }
        }
    }
	#endregion

	#region PlayBounce
    /// <summary>
    /// Enables the Animator that plays the bounce.
    /// </summary>
    protected virtual void PlayBounce()
	{
        if (_Animator != null)
		{
            _Animator.enabled = true;
        }
	}
	#endregion

	#region StopBounce
    protected virtual void StopBounce()
	{
        if (_Animator != null)
		{
            _Animator.enabled = false;
			// Disabling the Animator leaves the scale where the animation stopped, so y is reset
			// to 1.
			Vector3 s = transform.localScale;
			s.y = 1;
			transform.localScale = s;
        }
	}
	#endregion

    #endregion

    #region HeroContext

    /// <summary>
    /// Subclass hook for the context shown when a cycle needs a hero.
    /// </summary>
    protected virtual void HeroContext()
    {
    }
	#endregion

	#region CALLBACK

	#region RelicRebuildCallBack
    /// <summary>
    /// Switches the panel to the build choice by setting UpgradeNeedHero before rebuilding it.
    /// </summary>
    private void RelicRebuildCallBack(int obj)
    {
        UpgradeNeedHero = true;
        if (_OnContext)
        {
            ManageContext();
        }
    }
	#endregion

	#region DisasterCallBack
    /// <summary>
    /// Switches the panel to the repair choice by setting UpgradeNeedHero before rebuilding it.
    /// </summary>
    private void DisasterCallBack(int obj)
    {
        UpgradeNeedHero = true;
        if (_OnContext)
        {
            ManageContext();
        }
    }
	#endregion

	#region SpeedUpCallBack

	/// <summary>
	/// Opens the cancel window instead of paying at once; UpdatePlayGamePhase confirms after
	/// scrollCancelDuration seconds. An unaffordable price closes the context.
	/// </summary>
	protected virtual void SpeedUpCallBack(int id)
	{
		if (!CityBuilderProfileManager.CanBuy(accelerationAmount, false))
		{
			CloseContext();
			return;
		}
		_OnAccelerationChoice = true;
		scrollCancelTime = 0;
        if (_OnContext)
        {
            ManageContext();
            UpdatePlayGamePhase();
        }
        else
        {
            OpenContext();
        }
	}
	#endregion

	#region CancelAccelerateCallBack
	/// <summary>
	/// Aborts the pending speed-up and redraws the panel.
	/// </summary>
	protected virtual void CancelAccelerateCallBack(int id)
	{
        _OnAccelerationChoice = false;
        scrollCancelTime = 0;
        ManageContext();
        UpdatePlayGamePhase();
        
	}
	#endregion
	
	#region ToBuildCallBack
	/// <summary>
	/// Sends the chosen hero to build, upgrade or repair this building.
	/// </summary>
	protected virtual void ToBuildCallBack(int id)
	{
		// The action id is cast to CityBuilderHerosManager.HeroEnum and its name is matched
		// against saved hero names.
		CityBuilderHero hero = _PlotManager.CBManager.BuilderHerosManager.Heros.Find(x => x.myHeroSave.name == ((CityBuilderHerosManager.HeroEnum)id).ToString());
        if (hero == null)
        {
            return;
        }
        if (hero.myHeroSave.busy)
		{
			return;
        }
        // The panel is not reset during the tutorial.
        if(!_PlotManager.CBManager.TutoManager.startTuto)
        {
            _Context.Reset();
        }

        // Only a StartConstruct result of 1 continues; any running cycle or cooldown is then
        // stopped.
        int canBuild = hero.myTaskManager.StartConstruct(transform.position, BuildingSettings.CurrentBuildingSetting.TimeToUp);
		if (canBuild != 1)
		{
			return;
		}
		if (_CycleInProgress || _CoolDownInProgress)
		{
			StopCycle();
		}

        UpgradeNeedHero = false;
        if (_OnContext)
        {
            ManageContext();
            UpdatePlayGamePhase();
        }

    }
	#endregion

	#region UpgradeCallBack
	/// <summary>
	/// Asking to upgrade switches the panel to the hero or price choice through UpgradeNeedHero.
	/// </summary>
	protected virtual void UpgradeCallBack(int id)
	{
        UpgradeNeedHero = true;
		ManageContext();
    }
	#endregion

	#region StartCallBack
	/// <summary>
	/// Starts a production cycle: checks and debits CycleCost, reports the start to missions, shows
	/// the cost and launches the timer.
	/// </summary>
	protected virtual void StartCallBack(int id)
	{
		if (!CityBuilderProfileManager.CanBuy(_BuildingSettings.CurrentBuildingSetting.CycleCost, false))
		{
			CloseContext();
			return;
		}

		if (_PlotManager.CBManager.DebitCurrencyCB(_BuildingSettings.CurrentBuildingSetting.CycleCost))
		{
            // Relics report their class name with Manager removed instead of the type name Relic.
            string nameMission = BuildingSettings.CurrentType.ToString();
            if(nameMission == "Relic")
            {
                nameMission = GetType().ToString().Replace("Manager",string.Empty);
            }
            MissionManager.StartBuilding(nameMission);
			_WaitForHero = false;
			_CycleInProgress = true;
            // The multiplier is snapshotted before CycleGain, which computes the gain from it.
            _GainMultiplierOnStart = _GainMultiplier;
			SetGain("-" + _BuildingSettings.CurrentBuildingSetting.CycleCost.Amount, ProfileManager.GetCoinSprite((int)_BuildingSettings.CurrentBuildingSetting.CycleCost.Id));
			ShowUI(GainGUI, 1);
			GainGUICurrency1Parent.GetComponent<Animator>().Play("collect_bubble");
            CycleGain();
			LaunchTimer();
			if (_OnContext)
			{
				ManageContext();
				UpdatePlayGamePhase();
			}
			else
			{
                OpenContextHeroTaskInBuilding();
			}
		}
    }
	#endregion

	#region CollectCallBack
	/// <summary>
	/// Collects a finished cycle: plays the bubble, stops the bounce, reports non-Smiley gains to
	/// missions, clears or sends the record, credits the gains and redraws the panel.
	/// </summary>
	protected virtual void CollectCallBack(int id)
    {
        GainGUICurrency1Parent.GetComponent<Animator>().Play("collect_bubble");
		_CycleCanBeCollected = false;
        if (_Animator != null)
		{
			_Animator.enabled = false;
			Vector3 s = transform.localScale;
			s.y = 1;
			transform.localScale = s;
		}

        if (_BuildingData.Cycle.gain.Count > 0)
        {
            foreach(XMLStructure.Currencies.LocalCurrency lC in _BuildingData.Cycle.gain)
            {
                if (lC.Id != XMLStructure.Currencies.TypeOfCurrency.Smiley)
                {
                    string nameMission = BuildingSettings.CurrentType.ToString();
                    if (nameMission == "Relic")
                    {
                        nameMission = GetType().ToString().Replace("Manager", string.Empty);
                    }
					MissionManager.CollectBuilding(nameMission, lC.Amount);
                }
            }
        }

        // The record is cleared only for buildings without AutoCollect, and only when no cycle
        // runs or the record is a usual cycle.
        if (!_BuildingSettings.AutoCollect && (!_CycleInProgress || _BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle))
        {
            if (ProfileManager.offline)
            {
                // The level index is EvolutionLvl - 1, floored at 0.
                int lvl = ((int)_BuildingData.EvolutionLvl - 1);
                if (lvl < 0)
                {
                    lvl = 0;
                }
                if (_BuildingSettings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House && _BuildingData.Cycle.type == XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle)
                {
                    // An offline house still inside its cooldown keeps the count of finished
                    // cycles in the data: 250 s elapsed with CycleDuration 100 stores 2. Otherwise
                    // the data is cleared and the record reset.
                    if (_BuildingSettings.BuildingsEvolutionSettings[lvl].CooldownTime > DateTime.UtcNow.Subtract(_BuildingData.Cycle.Date).TotalSeconds)
                    {
                        int nbCycleCompleted = (int)(DateTime.UtcNow.Subtract(_BuildingData.Cycle.Date).TotalSeconds / _BuildingSettings.BuildingsEvolutionSettings[lvl].CycleDuration);
                        _BuildingData.Cycle.data = nbCycleCompleted.ToString();
                    }
                    else
                    {
                        _BuildingData.Cycle.data = null;
                        if (_BuildingData.Cycle.type != XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown)
                        {
                            SetCurrentCycleInGrid();
                        }
                    }
                }
                else
                {
                    _BuildingData.Cycle.data = null;
                    if (_BuildingData.Cycle.type != XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.CoolDown)
                    {
                        SetCurrentCycleInGrid();
                    }
                }
            }
            else
            {
                // Online the server clears the record from plot@name@x@z.
                string send = string.Format("{0}@{1}@{2}@{3}", 
				                            (int)_PlotManager.CurrentID, 
				                            _BuildingSettings.Name, 
				                            BuildingData.Position.x, 
				                            BuildingData.Position.z);
                NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Collect, send);
            }
        }
		CreditGain();

		if (_OnContext)
		{
			ManageContext();
		}
    }
	#endregion

	#region ValidUpgradeCallBack
	/// <summary>
	/// Confirms a finished build or repair. An upgrade grants XP and raises EvolutionLvl; a repair
	/// clears the disaster and credits any stored gain. Then the hero is released, the record reset
	/// and the first-construction dialogue shown.
	/// </summary>
	protected virtual void ValidUpgradeCallBack(int id)
    {
        // A hero whose task was sped up is reset and freed here.
        if(CurrentHero != null && CurrentHero.myHeroSave.taskSave.hasSpeedUp)
        {
            heroInBuilding = false;
            CurrentHero.ResetHero(false);
            CurrentHero.myTaskManager.ResetTask();
        }
        _EvolutionMustBeValidated = false;
        CityBuilderManager.AudioInput.Play("construct_valid");
        ShowUI(ValidGUI, 0);
        if(_BuildingData.CurrentDisaster == XMLStructure.DisasterFX.TypeOfDisaster.None)
        {
			GainXP();
			_BuildingData.EvolutionLvl++;
			_PlotManager.CBManager.SetXPCampingCB(BuildingSettings.CurrentBuildingSetting.GainXP);
            _PlotManager.CBManager.SetXp.RefreshUI();
        }
        else
        {
			Transform disasterGUItrans = HolderGUI.transform.FindChild(CityBuilderProfileManager.DisastersFX.disasterGUI.Find(x => x.disaster == _BuildingData.CurrentDisaster).NameHolderFX);
            if (disasterGUItrans != null)
            {
                disasterGUItrans.gameObject.SetActive(false);
            }
            _BuildingData.CurrentDisaster = XMLStructure.DisasterFX.TypeOfDisaster.None;
            if (!ProfileManager.offline)
            {
                string send = string.Format("{0}@{1}@{2}@{3}@{4}",
                                            (int)_BuildingData.PlotID,
                                            _BuildingData.ID,
                                            _BuildingData.Position.x,
                                            _BuildingData.Position.z,
                                            (int)_BuildingData.CurrentDisaster);
                NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.SetDisaster, send);
            }
            MissionManager.DisasterMission(BuildingSettings.Name);
            if (_BuildingData.Cycle.gain.Count > 0)
            {
                SetGain(_BuildingData.Cycle.gain[0].Amount.ToString(), ProfileManager.GetCoinSprite((int)_BuildingData.Cycle.gain[0].Id));
                CreditGain();
            }
        }

		if (scaffold != null)
		{
			scaffold.gameObject.SetActive(false);
		}

        if (_BuildingData.Cycle.data != null)
        {
            // The second field of a Type@hero record names the hero to release.
            string[] dataSplit = _BuildingData.Cycle.data.Split('@');
            if (dataSplit.Length > 1)
            {
                CheckHero(dataSplit[1]);
            }
        }

        _BuildingData.Cycle.data = null;
        if (_BuildingData.Cycle.gain != null)
        {
            _BuildingData.Cycle.gain.Clear();
        }
		// The record returns to None after the data and gain are cleared.
		SetCurrentCycleInGrid();
        MissionManager.OwnBulding(BuildingSettings.Name);
        // The first validated building of a category opens its construction dialogue; more than
        // one line chains through multiDial.
        if (FirstConstructType(_BuildingSettings.CurrentType))
        {
            XMLStructure.DialogueEditor.Dialogue dial = CityBuilderProfileManager.Dial.dialoguesData.Find(x => x.startCondition == XMLStructure.DialogueEditor.StartCondition.construction && x.CurrentType == _BuildingSettings.CurrentType);
            if (dial != null)
            {
                _PlotManager.CBManager.dial.SetActive(true);
                _PlotManager.CBManager.dial.SetText(dial.dialogues[0].dialogue, string.Empty, string.Empty);
                _PlotManager.CBManager.dial.SetDialogueCharacter(dial.dialogues[0].character);
                _PlotManager.CBManager.dial.ActiveObjectifCounter(false);
                _PlotManager.CBManager.dial.ActiveReward(false);
                _PlotManager.CBManager.dial.SetDialogue(dial);
                _PlotManager.CBManager.dial.ActiveIcon(false);

                if (!_PlotManager.CBManager.TutoManager.startTuto)
                {
                    _PlotManager.CBManager.dial.ActiveCollect(false);
                    _PlotManager.CBManager.dial.activeBtnOk(true);
                }

                if (dial.dialogues.Count > 1)
                {
                    _PlotManager.CBManager.dial.actionAfterDial = CityBuilderDial.AfterDial.multiDial;
                }
                else
                {
                    _PlotManager.CBManager.dial.actionAfterDial = CityBuilderDial.AfterDial.close;
                }

                _PlotManager.CBManager.dial.objAfterDial = null;
            }
        }
		// An autosave is requested with 2f as argument once validation is done.
		GPGSCenter.RequestAutoSave(2f);

		if (_OnContext)
		{
			ManageContext();
		}
    }
	#endregion

	#region StartTaskCallBack
	/// <summary>
	/// Requests an autosave; the id is not used.
	/// </summary>
	protected virtual void StartTaskCallBack(int id)
    {
		GPGSCenter.RequestAutoSave();
    }
    #endregion

    #region OpenOptionCallBack
    /// <summary>
    /// Opens the options screen through the manager.
    /// </summary>
    protected virtual void OpenOptionCallBack(int id)
    {
		_PlotManager.CBManager.OpenOptions();
    }
	#endregion

	#region OpenArchitectCallBack
	/// <summary>
	/// Switches the manager to architect mode.
	/// </summary>
	protected virtual void OpenArchitectCallBack(int id)
    {
		_PlotManager.CBManager.OpenArchitectMode();
    }
	#endregion

	#region OpenSocialCallBack
	/// <summary>
	/// Shows the friends screen through wS and loads the social hub.
	/// </summary>
	protected virtual void OpenSocialCallBack(int id)
    {
		_PlotManager.CBManager.wS.ShowScreen ("friends");
        _PlotManager.CBManager.LoadSocialHub();
	}
	#endregion

	#region OpenGambleCallBack
	/// <summary>
	/// Plays the gamble opening animation through the manager.
	/// </summary>
	protected virtual void OpenGambleCallBack(int id)
    {
		_PlotManager.CBManager.OpenAnimGamble();
	}
	#endregion

	#region RepairCallBack
	protected virtual void RepairCallBack(int obj)
    {

    }
	#endregion

	#region PlayMiniGameCallBack
	protected virtual void PlayMiniGameCallBack(int id)
	{
	}
	#endregion

	#region CleanCallBack
	protected virtual void CleanCallBack(int id)
	{
	}
	#endregion

	#endregion
}
