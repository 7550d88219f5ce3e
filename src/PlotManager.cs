using UnityEngine;
using System;
using System.Collections.Generic;
using static XMLStructure;
using static XMLStructure.ShopItems;


public class PlotManager : MonoBehaviour {
    [Serializable]
    public enum Plot {
        None = -1,
        Plot1 = 0,
        Plot2,
        Plot3,
        Plot4,
        Plot5,
        Plot6,
    };

    public BuildingManager BManager;
    public CityBuilderManager CBManager;
    public CityBuilderPeonManager CBPManager;
    public GameObject ValidPosition;
    public GameObject Relic;
    [Serializable]
    public enum Direction {
        up,
        down,
        right,
        left
    }

    [Serializable]
    public class LinkAstars {
        public Direction direction;
        public PlotManager plot;
        public GameObject enter;
        public GameObject exit;
        public PathRequestManager nextRequest;
    }
    public List<LinkAstars> linkAstars;
    [Serializable]
    public struct ObstacleInfo {
        public string ID;
        public Vector2 position;
    }

    public GameObject obstaclePrefab;
    public bool GenerateObstacleRandom;
    public PathRequestManager myPathRequest;
    public Grid MyGrid;

    #region properties
    public Plot CurrentID {
        get;
        set;
    }

    List<UnitV2> _Units = new List<UnitV2>();
    protected List<Building> _Buildings = new List<Building>();
    private Vector3? currentBuildingPosition;
    bool reloadMap;

    public Vector3? CurrentBuildingPosition {
        get {
            return currentBuildingPosition;
        }
        set {
            currentBuildingPosition = value;
        }
    }

    protected CityBuilderGrid.PlotGrid localGrid;
    protected int caseLoaded;
    protected bool isPossessed;

    public CityBuilderGrid.PlotGrid LocalGrid { get { return localGrid; } }
    public List<Building> Buildings { get { return _Buildings; } }
    public List<UnitV2> Units { get { return _Units; } }
    public int CaseLoaded { get { return caseLoaded; } }
    public bool IsPossessed { get { return isPossessed; } }
	public Building CurrentBuildingToMove { get; set; }
	public bool AlreadyLoad {
		get;
		private set;
	}

    #endregion

    private void FixedUpdate() {
#if UNITY_EDITOR
        if (Input.GetKeyUp(KeyCode.A)) {
            CreateObstacleWithPos();
            CreateObstacleWithRandom();
        }
#endif
    }

    private void OnEnable() {
        CurrentID = EnumParse.ParseEnum<Plot>(name);

        string _spriteRoot = "City Builder/Prefabs/Characters";
        string _url = string.Format("{0}/{1}",_spriteRoot, "Male_1");
        GameObject personnage = Resources.Load<GameObject>(_url);

        Resources.UnloadUnusedAssets();
    }

    public void CreateObstacleWithRandom()
    {
        ElementsCity.Plot P = CityBuilderProfileManager.Elements.plots.Find(x => x.name == name);
        if (P == null) return;

        for (int i = 0; i < P.randomElement.Count; i++)
        {
            for (int j = 0 ; j < P.randomElement[i].count; j++)
            {
                // Retries random spots until one fits, giving up after one try per grid cell. The
                // range spans x in (-17, 0] and y in [0, 17).
                int attempts = 0;
                while (BuildElement(P.randomElement[i].name, new Vector2(UnityEngine.Random.Range(0, -17), UnityEngine.Random.Range(0, 17))) == false
                    && ++attempts < CityBuilderProfileManager.GridSize * CityBuilderProfileManager.GridSize) { }
            }
        }

    }

    public void CreateObstacleWithPos()
    {
        ElementsCity.Plot P = CityBuilderProfileManager.Elements.plots.Find(x => x.name == name);
        if (P == null) return;

        for (int i = 0; i < P.ElementFixe.Count; i++)
        {
            BuildElement(P.ElementFixe[i].ID, P.ElementFixe[i].position);
        }
    }

    public void Check(Building myBuild)
    {
    }

    public void CheckPathInTree()
    {
        Building B = _Buildings.Find(x => x.BuildingData != null && x.BuildingData.ID == "relic_reception");
        Check(B);
    }

    public virtual void LoadMap() {
        reloadMap = true;
		if (MyGrid) {
			MyGrid.CreateGrid(this);
		}
        // Plot1 is always owned; other plots are owned only when the inventory holds "plot_N",
        // where N is the enum value + 1.
        if (CurrentID == Plot.Plot1) {
            isPossessed = true;
		} else if (CityBuilderProfileManager.CurrentInventory.InventoryItem.Find(x => x.Name == "plot_" + ((int)CurrentID + 1)) != null) {
            UnlockPlot();
        } else {
            isPossessed = false;
        }
        caseLoaded = 0;
        // The saved grid is read into this local, which shadows the field; the field is rebuilt
        // below.
        var localGrid = CityBuilderProfileManager.GlobalMap.globalGrid[(int)CurrentID];

        // New grid
        this.localGrid = new CityBuilderGrid.PlotGrid();
        this.localGrid.grid = new short[localGrid.grid.Length];

        for (int i = 0; i < localGrid.grid.Length; i++) {
            this.localGrid.grid[i] = 0;
        }
        List<CityBuilderBuildingInGrid.PlotBuilding.BuildingData> usedBuildingData = new List<CityBuilderBuildingInGrid.PlotBuilding.BuildingData>();

        for (int i = 0; i < CityBuilderProfileManager.GridSize; i++) {
            for (int j = 0; j < CityBuilderProfileManager.GridSize; j++) {
                // First pass places only relics from FakeMap, so they claim their cells before any
                // saved building can overlap them.
                CityBuilderBuildingsSettings.Settings fakeSettings = GridGetData(CityBuilderProfileManager.FakeMap.globalGrid[(int)CurrentID].grid[(i * CityBuilderProfileManager.GridSize) + j]);
                if (fakeSettings != null) {
                    Vector2 pos = new Vector2(-i, j);
                    if (fakeSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic) {
                        // The local check reads only the fresh localGrid, which starts all zero,
                        // so cells already filled this pass block later overlaps.
                        if (!PositionIsUsed(pos, new Vector2(fakeSettings.ScaleX, fakeSettings.ScaleZ), true)) {
                            LoadBuild(fakeSettings, pos);
                            var wPos = GetPositionInWorld(pos);
                            var buildingData = CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding.Find(x => x.Position == wPos && x.ID == fakeSettings.Name);
                            if (buildingData != null) {
                                usedBuildingData.Add(buildingData);
                            }
                            continue;
                        }
                    }
                }
            }
        }

        #region normal
        for (int i = 0; i < CityBuilderProfileManager.GridSize; i++) {
            for (int j = 0; j < CityBuilderProfileManager.GridSize; j++) {
                // 32767 and 0 are skipped as non-building cells; every other value is decoded.
                if (localGrid.grid[(i * CityBuilderProfileManager.GridSize) + j] != 32767 && localGrid.grid[(i * CityBuilderProfileManager.GridSize) + j] != 0) {
                    CityBuilderBuildingsSettings.Settings setting = GridGetData(localGrid.grid[(i * CityBuilderProfileManager.GridSize) + j]);

                    if (setting != null) {
                        Vector2 pos = new Vector2(-i, j);
                        // Relics were placed in the first pass, so they are skipped here to avoid
                        // placing them twice.
                        if (setting.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic) {
                            if (!PositionIsUsed(pos, new Vector2(setting.ScaleX, setting.ScaleZ), true)) {
                                LoadBuild(setting, pos);
                                var wPos = GetPositionInWorld(pos);
                                var buildingData = CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding.Find(x => x.Position == wPos && x.ID == setting.Name);
                                if (buildingData != null) {
                                    usedBuildingData.Add(buildingData);
                                }
                            }
                        }
                    }
                }

                // Progress counter: number of cells scanned so far, reaching GridSize * GridSize
                // when done.
                caseLoaded = (i * CityBuilderProfileManager.GridSize) + j + 1;
            }
        }
        // The rebuilt local grid replaces the saved global grid, so cells whose buildings could
        // not be placed are dropped.
        CityBuilderProfileManager.GlobalMap.globalGrid[(int)CurrentID] = this.localGrid;
        foreach (CityBuilderBuildingInGrid.PlotBuilding.BuildingData b in CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding) {
            var tmpBuildingData = b;
            // Saved entries that were not placed (except relics) are returned to inventory as
            // ghost items instead of being lost.
            if (usedBuildingData.Find(x => x == tmpBuildingData) == null && !tmpBuildingData.ID.Contains("relic")) {
                CityBuilderProfileManager.AddInventoryItem(tmpBuildingData.ID, (int)tmpBuildingData.EvolutionLvl, false);
                CityBuilderInventory.Item foundItem = CityBuilderProfileManager.currentInventory.InventoryItem.Find(x => x.Name == tmpBuildingData.ID && x.Lvl == tmpBuildingData.EvolutionLvl);
                if (foundItem != null) {
                    foundItem.FromGhostData = true;
                } else {
                    Debug.LogError("INVENTORY ITEM NULL > " + tmpBuildingData.ID);
                }
            }
        }
        CityBuilderProfileManager.RepairInventory();
        // Only placed buildings stay in the plot's saved list, so the save matches the grid.
        CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding = usedBuildingData;
        #endregion

        // GridGetData leaves IsFlip set from the last cell read, so it is cleared after loading.
        BManager.IsFlip = false;
        reloadMap = false;
		AlreadyLoad = true;
    }

    public void LaunchEmergency() {
        var houseInPlot = Buildings.FindAll(x => x.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House && !x.MustBeBuilded && !x.UpgradeInProgress && !x.EvolutionMustBeValidated && x.BuildingData.CurrentDisaster == DisasterFX.TypeOfDisaster.None);
        if (houseInPlot.Count == 0) return;
        // max total check
        if (houseInPlot.FindAll(x => x.BuildingData.Emergency).Count > CBManager.ClassicShop.CBPM.EmergencyBehaviour.MaxTotalEmergencies) return;

        int index = UnityEngine.Random.Range(0, houseInPlot.Count);
        houseInPlot[index].LaunchEmergency();
    }

    public void HideAllObjectNotIn(string p, List<CityBuilderShop.Item> lItem) {
        List<Building> BToHide = Buildings.FindAll(x => lItem.Find(y => y.Id == x.BuildingSettings.Name) == null);
        foreach (Building b in BToHide) {
            b.DisableCollider();
        }
    }

    public void ShowAllObjectIn(string p, List<CityBuilderShop.Item> lItem) {
        List<Building> BToHide = Buildings.FindAll(x => lItem.Find(y => y.Id == x.BuildingSettings.Name) != null);
        foreach (Building b in BToHide) {
            b.EnableCollider();
        }
    }

    public void ShowAllObjectIn() {
        EnableBoxCollider();
    }

    public void DisableBoxCollider() {
        foreach (Building b in _Buildings) {
            b.DisableCollider();
        }
    }

    public void EnableBoxCollider() {
        foreach (Building b in _Buildings) {
            b.EnableCollider();
        }
    }

    public bool BuildElement(string element, Vector2 pos) {
        int val = 0;

        CityBuilderBuildingsSettings.Settings setting = CityBuilderProfileManager.Buildings.BuildingsSettings.Find(x => x.Name == element);
        currentBuildingPosition = GetPositionInWorld(pos);
        if (setting != null && !PositionIsUsed(pos, new Vector2(setting.ScaleX, setting.ScaleZ))) {
            Building building = BManager.Build(transform, pos, setting, CBManager.Context);
            if (building == null)
                return false;

            // A rotated footprint swaps ScaleX and ScaleZ, so a 2x3 building covers 3x2 cells.
            for (int i = 0; i < (BManager.IsFlip ? setting.ScaleZ : setting.ScaleX); i++) {
                for (int j = 0; j < (BManager.IsFlip ? setting.ScaleX : setting.ScaleZ); j++) {
                    // Cell code: type plus Value, negated when rotated. It must fit in a short, or
                    // Convert.ToInt16 throws.
                    val = (int)setting.CurrentType + setting.Value;
                    if (BManager.IsFlip) {
                        val *= -1;

                        building.IsFlip = true;
                        building.BuildingData.IsFlipped = true;
                    }
                    // Grid index is row * GridSize + column, using the absolute grid position
                    // because plot x runs negative. Example: with GridSize 18, position (-3, 5)
                    // and offsets (1, 2) give index 4 * 18 + 7 = 79.
                    CityBuilderProfileManager.GlobalMap.globalGrid[(int)CurrentID].grid[((int)Mathf.Abs(pos.x) + i) * CityBuilderProfileManager.GridSize + ((int)Mathf.Abs(pos.y) + j)] = Convert.ToInt16(val);
                    localGrid.grid[((int)Mathf.Abs(pos.x) + i) * CityBuilderProfileManager.GridSize + ((int)Mathf.Abs(pos.y) + j)] = Convert.ToInt16(val);
                }
            }
            building.BuildingData.CurrentDisaster = DisasterFX.TypeOfDisaster.None;
            _Buildings.Add(building);

            if (building.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.MiniGame) {
                CBManager.DetermineMaxEnergy();
                CBManager.SetEnergy.RefreshLabel();
            }
            return true;
        }
        return false;

    }

    public void UnlockPlot() {
        transform.FindChild("fog").gameObject.SetActive(false);
        isPossessed = true;
    }

    public void Build() {
        if (BManager.BuildingToBuild.Length > 0) {
            Vector2 pos = GetPositionInGrid(currentBuildingPosition.Value);
            CityBuilderBuildingsSettings.Settings setting = CityBuilderProfileManager.Buildings.BuildingsSettings.Find(x => x.Name == BManager.BuildingToBuild);
            if (setting != null && BManager.IsValid) {
                Building building = BManager.Build(transform, pos, setting, CBManager.Context);
                if (building == null)
                    return;

                SetGridPos(setting, building, pos);
                if (building.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.MiniGame) {
                    CBManager.DetermineMaxEnergy();
                    CBManager.SetEnergy.RefreshLabel();
                    if (CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect) {
                        (building as MiniGameManager).SilentStartCallBack(0);
                    }
                } else if (building.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Essential && CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect) {
                    (building as EssentialManager).SilentStartCallBack(0);
                }

                ManageMultipleCreation(setting, building, pos);

                if (CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect) {
                    building.UpdateMesh(100);
                }
            } else if (setting.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House && CurrentID == Plot.Plot2) {
                ProfileManager.SetWarningText("warning_house_plot");
            } else {
                ProfileManager.SetWarningText("warning_cant_build");
            }
        }

    }

    public Direction GetPlotFromDirection(Vector3 directionCible, List<LinkAstars> directionsDispo) {

        Direction retour = Direction.down;

        Vector3 origPos = transform.position;

        // A coordinate of -1 is treated as 0 for both positions before the sides are compared.
        if ((int)directionCible.x == -1) directionCible.x = 0;
        if ((int)origPos.x == -1) origPos.x = 0;



        // Checks run in order x then z, so an available up/down link overrides left/right; Plot5
        // ignores z.
        if ((origPos.x - directionCible.x) < 0)
        {
            if (directionsDispo.FindAll(x => x.direction == Direction.right).Count > 0)
                retour = Direction.right;
        }
        if ((origPos.x - directionCible.x) > 0)
        {
            if (directionsDispo.FindAll(x => x.direction == Direction.left).Count > 0)
                retour = Direction.left;
        }


        if (name != "Plot5")
        {
            if ((origPos.z - directionCible.z) < 0)
            {
                if (directionsDispo.FindAll(x => x.direction == Direction.up).Count > 0)
                    retour = Direction.up;
            }
            if ((origPos.z - directionCible.z) > 0)
            {
                if (directionsDispo.FindAll(x => x.direction == Direction.down).Count > 0)
                    retour = Direction.down;
            }
        }

        return retour;
    }

    public void ResetBuildingToMove() {
        CurrentBuildingToMove = null;
        CBManager.HintArchi.SetActive(true);
    }

    public void Relink()
    {
    }
    public void MoveBuild(PlotManager p) {
        if (!BManager.IsValid) {
            if (p.CurrentBuildingToMove.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House && CurrentID == Plot.Plot2) {
                // house out of reach
                ProfileManager.SetWarningText("warning_house_plot");
            } else {
                // item cant go here
                ProfileManager.SetWarningText("warning_cant_build");
            }


            return;
        }
            

        Vector2 pos = GetPositionInGrid(currentBuildingPosition.Value);

        // The old plot's cells and list entry are cleared before the building is written here, so
        // a move within one plot does not collide with itself.
        p.FreeGridPos(p.CurrentBuildingToMove);
        p._Buildings.Remove(p.CurrentBuildingToMove);
        SetGridPos(p.CurrentBuildingToMove.BuildingSettings, p.CurrentBuildingToMove, pos);
        p.CurrentBuildingToMove.SetPlotManager(this);

        // The scaffold and mesh are mirrored only when the rotation changed, and the UI rect
        // widths and heights are swapped to match.
        bool needFlipScaffold = p.CurrentBuildingToMove.IsFlip != BManager.IsFlip;
        p.CurrentBuildingToMove.IsFlip = BManager.IsFlip;
        if (p.CurrentBuildingToMove.BuildingData != null) {
            p.CurrentBuildingToMove.BuildingData.IsFlipped = BManager.IsFlip;
        }

        p.CurrentBuildingToMove.transform.position = new Vector3(transform.position.x + pos.x, 0,
            transform.position.z + pos.y);
        p.CurrentBuildingToMove.transform.parent = transform.FindChild("Build");
        var mesh = p.CurrentBuildingToMove.transform.FindChild("mesh");

        if (p.CurrentBuildingToMove.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House) {
            p.CurrentBuildingToMove.FlipLight();
        }

        if (needFlipScaffold) {
            p.CurrentBuildingToMove.FlipScaffold();
            if (mesh != null) {
                var meshScale = mesh.localScale;
                meshScale.x *= -1;
                mesh.localScale = meshScale;
                mesh.Rotate(0, meshScale.x < 0 ? -90 : 90, 0, Space.World);

                if (p.CurrentBuildingToMove.HolderGUI != null) {
                    p.CurrentBuildingToMove.HolderGUI.sizeDelta = new Vector2(p.CurrentBuildingToMove.HolderGUI.sizeDelta.y,
                        p.CurrentBuildingToMove.HolderGUI.sizeDelta.x);
                }
                if (p.CurrentBuildingToMove.AoEGUI != null) {
                    p.CurrentBuildingToMove.AoEGUI.sizeDelta = new Vector2(p.CurrentBuildingToMove.AoEGUI.sizeDelta.y,
                        p.CurrentBuildingToMove.AoEGUI.sizeDelta.x);
                }
                if (p.CurrentBuildingToMove.ArrowGUI != null) {
                    p.CurrentBuildingToMove.ArrowGUI.sizeDelta = new Vector2(p.CurrentBuildingToMove.BuildingSettings.ScaleZ,
                        p.CurrentBuildingToMove.BuildingSettings.ScaleX);
                }
                if (p.CurrentBuildingToMove.GroundGUI != null) {
                    p.CurrentBuildingToMove.GroundGUI.sizeDelta = new Vector2(p.CurrentBuildingToMove.GroundGUI.sizeDelta.y,
                        p.CurrentBuildingToMove.GroundGUI.sizeDelta.x);
                }
            }
        }

        if (p.CurrentBuildingToMove.GroundGUI != null) {
            p.CurrentBuildingToMove.ResetPathTentative();
            p.CurrentBuildingToMove.GroundGUI.transform.FindChild("Image").GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>(string.Format("{0}_{1:00}", 
                                                                                                                                                                 "City Builder/Sprites/Other/buildingground",
                                                                                                                                                                 (int)CurrentID + 1));
        }

        if (p.CurrentBuildingToMove.heroInBuilding) {
            // The hero is found by the building's position. Its own position is read before
            // CurrentBuilding is reassigned, so it snaps to the building's new place.
            CityBuilderHero Hero = CBManager.BuilderHerosManager.Heros.Find(x => x.CurrentBuilding != null && x.CurrentBuilding.transform.position == p.CurrentBuildingToMove.transform.position);
            if (Hero != null) {
                Hero.transform.position = Hero.CurrentBuilding.transform.position;
                Hero.CurrentBuilding = p.CurrentBuildingToMove;
                Hero.myHeroSave.taskSave.destination = p.CurrentBuildingToMove.transform.position;
                if (!ProfileManager.offline) {
                    NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.NewPositionTask,
                        Hero.myHeroSave.name + "@" + Hero.CurrentBuilding.transform.position.x + "@"
                        + Hero.CurrentBuilding.transform.position.y + "@" + Hero.CurrentBuilding.transform.position.z);
                }
            }

        }

        p.CurrentBuildingToMove = null;
        CBManager.HintArchi.SetActive(true);
        CBManager.CancelPlacement();
    }


    public Vector3? FindPathPos(Building b, PlotManager p) {
        return null;
    }

    public virtual void LoadBuild(CityBuilderBuildingsSettings.Settings _b,
        Vector2 positionInGrid) {
        int val = 0;

        // A grid with MaxSize 0 has not been set up yet, so it is initialised before placing.
        if (MyGrid && MyGrid.MaxSize == 0) {
            Debug.Log("INIT");
            MyGrid.Awake();
            MyGrid.CreateGrid(this);
        }

        Vector3 wPos = GetPositionInWorld(positionInGrid);

        Building b = BManager.Build(transform, positionInGrid,
                                    _b, CBManager.Context, true);
        if (b == null)
            return;
        _Buildings.Add(b);

        if (BManager.IsFlip) {
            b.IsFlip = true;
        }

        if (_b.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path) {

            if (b.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco) {
                b.BuildingSettings.CurrentBuildingSetting = _b.BuildingsEvolutionSettings[0];
                b.FactoBuildingData();
                b.BuildingData.ID = b.BuildingSettings.Name;
                b.BuildingData.CurrentDisaster = DisasterFX.TypeOfDisaster.None;
            }


            CityBuilderBuildingInGrid.PlotBuilding.BuildingData buildingData =
                CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding.Find(x => x.Position == wPos && x.ID == _b.Name);

            // patch old save where all plot id are 5
            if (buildingData != null) {
                buildingData.PlotID = CurrentID;
            }

            // The entrance gate never gets a save entry created for it.
            if (buildingData == null && _b != null && _b.Name != "deco_entrance_gate") {
                b.FactoBuildingData();
                buildingData = b.BuildingData;
                buildingData.ID = _b.Name;
                buildingData.CurrentDisaster = DisasterFX.TypeOfDisaster.None;
                buildingData.EvolutionLvl = 0;

                int camping = CityBuilderProfileManager.GetLevelCamping();
                // A building missing from the save gets the highest evolution unlocked below the
                // camping level. The loop stops at index 1, so level 1 comes only from the
                // fallback below.
                for (int i = _b.BuildingsEvolutionSettings.Count - 1; i > 0; i--) {
                    if (_b.BuildingsEvolutionSettings[i].UnlockLvl < camping) {
                        buildingData.EvolutionLvl = (byte)(i + 1);
                        Debug.LogErrorFormat("Buiding {0} on {1} has his lvl highter {2} than evolutions {3}", _b.Name, 
                            CurrentID,
                            buildingData.EvolutionLvl, _b.BuildingsEvolutionSettings.Count);
                        break;
                    }
                }

                buildingData.Position = wPos;
                buildingData.Cycle.data = null;
                buildingData.Cycle.type = CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None;
                buildingData.PlotID = CurrentID;
                if (b is EssentialManager || b is MiniGameManager) {
                    buildingData.Cycle.gain = new List<Currencies.LocalCurrency>();
                    Currencies.LocalCurrency r = new Currencies.LocalCurrency();
                    // EvolutionLvl is 1-based, so the index is level - 1, clamped to the list
                    // range.
                    var ES = _b.BuildingsEvolutionSettings[Mathf.Clamp(buildingData.EvolutionLvl - 1, 0, _b.BuildingsEvolutionSettings.Count - 1)];
                    Currencies.LocalCurrency s = ES.CycleGain[0]; ;
                    r.Id = s.Id;
                    r.Amount = 0;
                    buildingData.Cycle.type = CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.UsualCycle;
                    buildingData.Cycle.gain.Add(r);
                    buildingData.Cycle.data = "0";
                    buildingData.Cycle.Date = DateTime.UtcNow;
                }

                if (buildingData.EvolutionLvl == 0) {
                    buildingData.EvolutionLvl = 1;
                }
                CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding.Add(buildingData);
            }

            if (buildingData != null) {
                int curLvl = buildingData.EvolutionLvl;

                // hack para que le cycle gain pour le HQ/mairie soit correct par rapport a son evolution
                if (buildingData.CurrentDisaster == DisasterFX.TypeOfDisaster.None
                    && buildingData.Cycle.type == CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect
                    && buildingData.Cycle.data != null
                    && buildingData.Cycle.data.Contains("Building")
                    && buildingData.EvolutionLvl > 0) {
                    // A collect cycle whose data names a building shows the next evolution's gain,
                    // so one extra level is used.
                    curLvl++;
                }
                // fin du hack


                if (curLvl <= 1) curLvl = 1;

                // The evolution index is capped at the last entry, so a save level above the
                // settings count cannot go out of range.
                b.BuildingSettings.CurrentBuildingSetting = _b.BuildingsEvolutionSettings[curLvl - 1 < _b.BuildingsEvolutionSettings.Count ? curLvl - 1 : _b.BuildingsEvolutionSettings.Count - 1];
                b.SetBuildingInGrids(buildingData);
                // Only a levelled building with a running cycle counts as built; other
                // non-obstacles show scaffolding.
                if (buildingData.EvolutionLvl > 0 && buildingData.Cycle.type != CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.None) {
                    b.MustBeBuilded = false;
                    b.UpdateMesh(100);
                } else if (b.BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles) {
                    b.MustBeBuilded = true;
                    b.DrawScaffold(true);
                }

                b.RestoreCycle();
                b.EnableCollider();

                if (b.BuildingData.ID == "relic_reception")
                {
                    CBManager.relic_reception = b;
                }
            }
        }


        // Loop bounds follow b.IsFlip but the sign follows BManager.IsFlip; both come from the
        // cell just decoded.
        for (int i = 0; i < (b.IsFlip ? _b.ScaleZ : _b.ScaleX); i++) {
            for (int j = 0; j < (b.IsFlip ? _b.ScaleX : _b.ScaleZ); j++) {
                val = (int)_b.CurrentType + _b.Value;
                if (BManager.IsFlip) {
                    val *= -1;
                }
                localGrid.grid[((int)Mathf.Abs(positionInGrid.x) + i) * CityBuilderProfileManager.GridSize + ((int)Mathf.Abs(positionInGrid.y) + j)] = Convert.ToInt16(val);

            }
        }

        Vector2 dim;
        // A negative val means rotated, so the pathfinding footprint swaps its dimensions.
        if (val < 0) {
            dim = new Vector2(_b.ScaleZ, _b.ScaleX);
        } else {
            dim = new Vector2(_b.ScaleX, _b.ScaleZ);
        }

        MyGrid.ChangeGrid(wPos, dim, _b.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles, _b.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path);

    }


    public int GetGridValue(Vector2 pos) {
        // Out-of-range positions return -1, which no placed cell code produces.
        if (Mathf.Abs(pos.x) >= CityBuilderProfileManager.GridSize || Mathf.Abs(pos.y) >= CityBuilderProfileManager.GridSize){
            return -1;
        }
        return localGrid.grid[(int)Mathf.Abs(pos.x) * CityBuilderProfileManager.GridSize + (int)Mathf.Abs(pos.y)];
    }

    public void Rotate() {
        BManager.IsFlip = !BManager.IsFlip;

        if (BManager.IsFlip) {
            BManager.RotatePreview();
        } else {
            BManager.RestorePreview();
        }
        Move(BManager.Preview.transform.position);
    }

    public void ResetBuildingPosition() {
        currentBuildingPosition = null;
    }

    public void Cancel() {
        if (CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect) {
            // Zero cost means the item came from inventory, so cancelling returns one.
            if (!String.IsNullOrEmpty(BManager.BuildingToBuild) && BManager.Currency != null && BManager.Currency.Amount == 0) {
                // refund item
                CityBuilderBuildingsSettings.Settings settings = CityBuilderProfileManager.Buildings.BuildingsSettings.Find(x => x.Name == BManager.BuildingToBuild);
                if (settings != null) {
                    CityBuilderProfileManager.AddInventoryItem(settings.Name, 1, false);
                }
            }
        } else {
            BManager.StockObject.SetActive(false);
            CBManager.HintArchi.SetActive(true);
        }

        currentBuildingPosition = null;
        BManager.ResetPreview();
    }

    public void StockObject() {
        if (CurrentBuildingToMove != null) {
            if (CurrentBuildingToMove.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure && CurrentBuildingToMove.CoolDownInProgress) {
                ProfileManager.SetWarningText("warning_cant_store_leisure");
            } else if (CurrentBuildingToMove.MustBeBuilded && CurrentBuildingToMove.BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco) {
                ProfileManager.SetWarningText("warning_cant_store_building");
            } else if (CurrentBuildingToMove.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House && CurrentBuildingToMove.CycleInProgress) {
                ProfileManager.SetWarningText("warning_cant_store_house");
            } else if ((CurrentBuildingToMove.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure || CurrentBuildingToMove.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Business) &&
                     CurrentBuildingToMove.CycleInProgress) {
                ProfileManager.SetWarningText("warning_cant_store_building_pop");
            } else if (CurrentBuildingToMove.heroInBuilding) {
                ProfileManager.SetWarningText("warning_hero_inside");
            } else {
                int categorie = CBManager.Archi.GetArchiCategoryFromBuildingType(CurrentBuildingToMove.BuildingSettings);
                string ID = CurrentBuildingToMove.BuildingSettings.Name;
                // CurrentStep is 0-based, and shop and inventory levels are 1-based.
                int stepLvl = (int)CurrentBuildingToMove.BuildingSettings.CurrentBuildingSetting.CurrentStep + 1;

                CurrentBuildingToMove.GoToInventory(true);
                Cancel();
                CBManager.Archi.currentCategory = categorie;
                CBManager.Archi.OpenShop(false);
                GetComponent<CityBuilderPeonManager>().UpdateBuildingInMyPlotPeon();

                ShopItem it = CBManager.Archi.FindArchiShopItem(ID, stepLvl);
                if (it != null) {
                    it.ActivateNewItemNotif(true);
                }
            }
        }
    }

    public void ClickOn(RaycastHit obj) {
        foreach (Building b in Buildings) {
            b.ClickOn();
        }
    }

    public bool ClickUp(RaycastHit obj, out GameObject focus) {
        focus = null;

        if (CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Build) {
            if (!currentBuildingPosition.HasValue)
                return false;
            currentBuildingPosition = BManager.Preview.transform.position;
            return false;
        } else if (CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Play) {
            Building b = GetBuildingAtPos(obj.point);

            CBManager.QuestObject.transform.FindChild("quest_list").gameObject.SetActive(false);
            CBManager.QuestObject.transform.FindChild("btn_quest").Find("btn_unfold").gameObject.SetActive(false);
            CBManager.QuestObject.transform.FindChild("btn_quest").Find("btn_fold").gameObject.SetActive(true);


            bool hero = CBManager.ClickOnHero(CurrentID, obj.point, out focus);
            if (hero)
                return hero;

			if (b != null && isPossessed) {
				focus = b.gameObject;
				return b.ClickUp();
			}
        } else if (CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect) {
            if (CurrentBuildingToMove != null) {
                return false;
            }
            if (BManager.BuildingToBuild != null && BManager.BuildingToBuild != String.Empty) {
                return false;
            }
            Building Build = GetBuildingAtPos(obj.point);
            if (Build != null) {
                if (!CanSelectBuildingInArchi(Build)) {
                    return false;
                }
                if (Build.BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic &&
                    Build.BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles &&
                    !Build.UpgradeInProgress && !Build.EvolutionMustBeValidated && !Build.GetWaitForHero()) {
                    CurrentBuildingToMove = Build;
                    CBManager.HintArchi.SetActive(false);
                    focus = Build.gameObject;
                    BManager.StockObject.SetActive(true);
                    BManager.BuildingToBuild = Build.BuildingSettings.Name;
                    BManager.DisplayMesh(Build,
                        (int)Build.BuildingSettings.CurrentBuildingSetting.CurrentStep + 1);
                    if (Build.IsFlip) {
                        BManager.RotatePreview();
                    }
                    currentBuildingPosition = Build.transform.position;
                    Move(Build.transform.position);
                    foreach (PlotManager p in CBManager.Plots) {
                        p.DisableBoxCollider();
                    }
                    return Build.ClickUp(true);
                }
            }
        }
        return false;
    }

    public bool CanSelectBuildingInArchi(Building b) {
        if (b.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco) {
            if (b.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco) {
                return true;
            }
        } else {
            if (b.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path && b.BuildingSettings.Name == "road_99") {
                ProfileManager.SetWarningText("warning_cant_select_item");
                return false;
            }
            if (b.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic
                || b.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles) {
                ProfileManager.SetWarningText("warning_cant_select_item");
                return false;
            }
        }

        if (b.UpgradeInProgress || b.EvolutionMustBeValidated) {
            ProfileManager.SetWarningText("warning_cant_select_building");
            return false;
        }
        if (b.BuildingData != null) {
            if (b.BuildingData.Emergency || b.BuildingData.CurrentDisaster != DisasterFX.TypeOfDisaster.None) {
                ProfileManager.SetWarningText("warning_cant_select_item");
                return false;
            }
        }
        return true;
    }

    public void StockStatus(Building b) {
        if ((b.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure && b.CoolDownInProgress) ||
            b.MustBeBuilded ||
            b.heroInBuilding) {
            BManager.StockObject.transform.FindChild("btn").GetComponent<UnityEngine.UI.Button>().interactable = false;
        } else {
            BManager.StockObject.transform.FindChild("btn").GetComponent<UnityEngine.UI.Button>().interactable = true;
        }
    }

    public void Move(Vector3 dest) {
        Move(GetPositionInGrid(dest));
    }

    public void Move(Vector2 dest) {
        Vector2 scale = Vector2.zero;
        CityBuilderBuildingsSettings.Settings settings = CityBuilderProfileManager.Buildings.BuildingsSettings
                                .Find(x => x.Name == BManager.BuildingToBuild);
        if (settings != null) {
            Transform child = BManager.Preview.transform.GetChild(0).transform;

            int fl = 1;
            if (BManager.IsFlip) fl = -1;

            Vector3 localScale = new Vector3(fl * settings.ScaleX, 1, settings.ScaleZ);
            scale = new Vector2(settings.ScaleX, settings.ScaleZ);
            child.localScale = localScale;

            BManager.Preview.transform.localPosition = Vector3.zero;
            BManager.Preview.transform.parent = transform;
            BManager.SetActivePreview(true);
        }
        BManager.ResetPreviewWay();
        ManagePreview(false, dest, settings);
    }

    public void Move(RaycastHit obj) {
        Vector2 scale = Vector2.zero;
        CityBuilderBuildingsSettings.Settings settings = CityBuilderProfileManager.Buildings.BuildingsSettings
                                .Find(x => x.Name == BManager.BuildingToBuild);
        if (settings != null) {
            Vector3 localScale;
            int fl = 1;
            if (BManager.IsFlip) fl = -1;

            localScale = new Vector3(fl * settings.ScaleX, 1, settings.ScaleZ);

            scale = new Vector2(settings.ScaleX, settings.ScaleZ);
            BManager.Preview.transform.GetChild(0).transform.localScale = localScale;

            BManager.Preview.transform.localPosition = Vector3.zero;
            BManager.Preview.transform.parent = transform;
            BManager.SetActivePreview(true);
        }

        Vector2 dest = GetPositionInGrid(obj.point);


        ManagePreview(false, dest, settings);
    }

    public Vector3 GetPositionInWorld(Vector2 pos) {
        float dX = transform.position.x + pos.x;
        float dZ = transform.position.z + pos.y;

        return new Vector3(dX, 0, dZ);
    }

    public Vector2 GetPositionInGrid(Vector3 pos, Vector3? parentPos = null) {
        int dX, dZ;
        if (parentPos != null) {
            // Remainder by the plot's local scale; the result is truncated toward zero, so
            // negative offsets stay negative.
            dX = (int)((pos.x - parentPos.Value.x) % transform.localScale.x);
            dZ = (int)((pos.z - parentPos.Value.z) % transform.localScale.z);
        } else {
            dX = (int)((pos.x - transform.position.x) % this.transform.localScale.x);
            dZ = (int)((pos.z - transform.position.z) % this.transform.localScale.z);
        }
        return new Vector2((float)dX, (float)dZ);
    }

    public bool PosIsInThisPlot(Vector3 pos) {
        // The plot spans GridSize units toward -x and toward +z from its origin, edges included.
        if (pos.x <= transform.position.x)
            if (pos.x >= transform.position.x - CityBuilderProfileManager.GridSize)
                if (pos.z >= transform.position.z)
                    if (pos.z <= transform.position.z + CityBuilderProfileManager.GridSize)
                        return true;
        return false;
    }

    public void HidePNJ() {
        CBPManager.StopAllPeon();
    }

    public void ShowPNJ() {
        foreach(GameObject p in CBPManager.listPeon) {
            p.SetActive(true);
        }
    }

    public Building GetBuildingAtPos(Vector3 pos, bool tuto = false, bool checkHero = false) {

        if (!tuto) {
            foreach (Building building in _Buildings) {
				if (building.BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path ||
                    CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect || checkHero) {
					
                    float scaleX;
                    float scaleZ;

                    if (building.IsFlip) {
                        scaleX = building.BuildingSettings.ScaleZ;
                        scaleZ = building.BuildingSettings.ScaleX;
                    } else {
                        scaleX = building.BuildingSettings.ScaleX;
                        scaleZ = building.BuildingSettings.ScaleZ;
                    }
					// The footprint runs from the building origin toward -x and toward +z, with
					// the edges excluded.
					if (pos.x < building.transform.position.x &&
						pos.x > building.transform.position.x - scaleX &&
						pos.z > building.transform.position.z &&
						pos.z < building.transform.position.z + scaleZ) {
						return building;
					}
				}
            }
        } else {
            foreach (Building building in _Buildings) {
				if (building.BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House ||
                    CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect) {
					
                    float scaleX;
                    float scaleZ;
                    if (building.IsFlip) {
                        scaleX = building.BuildingSettings.ScaleZ;
                        scaleZ = building.BuildingSettings.ScaleX;
                    } else {
                        scaleX = building.BuildingSettings.ScaleX;
                        scaleZ = building.BuildingSettings.ScaleZ;
                    }
					if (pos.x < building.transform.position.x &&
						pos.x > building.transform.position.x - scaleX &&
						pos.z > building.transform.position.z &&
						pos.z < building.transform.position.z + scaleZ) {
						return building;
					}
                }
            }
        }
        return null;
    }

    public void DestroyBuilding(Building _b, bool isObstacle = false) {
        FreeGridPos(_b);
        if (!isObstacle) {
            _Buildings.Remove(_b);
            BManager.Destroy(_b);
        }
    }


    public void RestoreGridFromBuildingData(List<CityBuilderBuildingInGrid.PlotBuilding.BuildingData> buildingData) {
        foreach (CityBuilderBuildingInGrid.PlotBuilding.BuildingData data in buildingData) {
            CityBuilderBuildingsSettings.Settings setting = CityBuilderProfileManager.Buildings.BuildingsSettings.Find(x => x.Name == data.ID);

            if (setting == null) {
                Debug.Log("RestoreGridFromBuildingData Error: building does not exist");
            } else {
                int val = (int)setting.CurrentType + setting.Value;
                if (data.IsFlipped) {
                    val *= -1;
                }

                Vector2 pos = GetPositionInGrid(data.Position);

                // The flag is written per cell but only needs setting once; the grid is refilled
                // from saved rotation, not BManager.IsFlip.
                for (int i = 0; i < (data.IsFlipped ? setting.ScaleZ : setting.ScaleX); i++) {
                    for (int j = 0; j < (data.IsFlipped ? setting.ScaleX : setting.ScaleZ); j++) {
                        CityBuilderProfileManager.GlobalMap.globalGrid[(int)CurrentID].grid[((int)Mathf.Abs(pos.x) + i) * CityBuilderProfileManager.GridSize + ((int)Mathf.Abs(pos.y) + j)] = Convert.ToInt16(val);
                        data.PlotID = CurrentID;
                    }
                }
            }
        }
    }
    
    // Position is used
    public bool PIS(Vector2 dest, Vector2 scale) {
        return PositionIsUsed(dest, scale);
    }

    void ManageMultipleCreation(CityBuilderBuildingsSettings.Settings _b, Building b, Vector2 pos) {
        if (_b.AllowMultipleCreation && !CBManager.TutoManager.startTuto) {
            if (CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect) {
                // Repeat placement continues while stock remains, in Architect mode, or while the
                // item is affordable elsewhere.
                if (CityBuilderProfileManager.GetQuantityItem(_b.Name, (int)b.BuildingSettings.CurrentBuildingSetting.CurrentStep + 1) > 0) {
                    BManager.AutoMovePreview(pos, this);
                    b.DisableCollider();
                    ManagePreview(true, GetPositionInGrid(BManager.Preview.transform.position), _b);
                } else {
                    CBManager.CancelPlacement();
                }
            } else if (CBManager.CurrencyGodMode ||
                CityBuilderProfileManager.CanBuy(CBManager.ClassicShop.CBPM.CurrentShop.CityBuilderShopItem.Items.Find(x => x.Id == _b.Name).Currency, true)) {

                BManager.AutoMovePreview(pos, this);
                b.DisableCollider();
                ManagePreview(true, GetPositionInGrid(BManager.Preview.transform.position), _b);
            } else {
                BManager.BuildingToBuild = null;
                CBManager.CancelPlacement();
            }
        } else {
            BManager.BuildingToBuild = null;
            CBManager.CancelPlacement();
        }
    }

    Vector3? SetBuildingInGrid(Building b, Vector2 pos) {
        b.BuildingData.ID = b.BuildingSettings.Name;
        if (b.BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path
         && b.BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco) {

            CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding.Add(b.BuildingData);

            // Scans a one-cell ring around the footprint, corners excluded, for a neighbouring
            // cell coded 2001-2999.
            for (int i = -1; i < (BManager.IsFlip ? b.BuildingSettings.ScaleZ : b.BuildingSettings.ScaleX) + 1; i++) {
                for (int j = -1; j < (BManager.IsFlip ? b.BuildingSettings.ScaleX : b.BuildingSettings.ScaleZ) + 1; j++) {
                    // The corner test uses unrotated ScaleX/ScaleZ even when the loop bounds are
                    // rotated.
                    if ((j == -1 && i == -1) || (j == b.BuildingSettings.ScaleZ && i == b.BuildingSettings.ScaleX)
                        || (j == -1 && i == b.BuildingSettings.ScaleX) || (j == b.BuildingSettings.ScaleZ && i == -1)) {
                        continue;
                    }

                    int g = ((int)Mathf.Abs(pos.x) + i) * CityBuilderProfileManager.GridSize + (int)Mathf.Abs(pos.y) + j;
                    b.BuildingData.Position = currentBuildingPosition.Value;
                    b.BuildingData.PlotID = CurrentID;

                    if (g >= localGrid.grid.Length || g < 0) {
                        continue;
                    }
                    // Only the first matching neighbour sends the request and returns the
                    // position; without one the method returns null.
                    if (localGrid.grid[g] > 2000 && localGrid.grid[g] < 3000) {
                        if (!ProfileManager.offline) {
                            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.BuildingInGrid,
                                NetManager.SerializeJSON<CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(b.BuildingData));
                        }
                        return b.BuildingData.Position;
                    }
                }
            }
        }
        return null;
    }
    void DetermineGainMultiplier(Building b) {
        Vector2 pos_1 = GetPositionInGrid(b.transform.position);
        foreach (Building build in Buildings) {
            if (build.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco) {
                Vector2 pos_2 = GetPositionInGrid(build.transform.position);
                float diffX = pos_2.x - pos_1.x;
                float diffY = pos_2.y - pos_1.y;
                if (Mathf.Abs(diffX) < (int)b.BuildingSettings.CurrentBuildingSetting.CurrentStep && Mathf.Abs(diffY) < (int)b.BuildingSettings.CurrentBuildingSetting.CurrentStep) {
                }
            }
        }
    }

    Building GetPathAtPos(Vector3 pos) {
        foreach (Building t in _Buildings) {
            if (t.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path) {
                if (pos.x == t.transform.position.x && pos.z == t.transform.position.z)
                    return t;
            }
        }
        return null;
    }

    void FreeGridPos(Building _b) {
        float scaleX, scaleY;

        Vector2 pos = GetPositionInGrid(_b.transform.position);

        int val = (int)_b.BuildingSettings.CurrentType + _b.BuildingSettings.Value;

        if (_b.IsFlip) {
            val *= -1;
            scaleX = _b.BuildingSettings.ScaleZ;
            scaleY = _b.BuildingSettings.ScaleX;
        } else {
            scaleX = _b.BuildingSettings.ScaleX;
            scaleY = _b.BuildingSettings.ScaleZ;
        }
        // Clears the rotated footprint in both the global and local grid before the pathfinding
        // grid is freed.
        for (int i = 0; i < scaleX; i++) {
            for (int j = 0; j < scaleY; j++) {
                CityBuilderProfileManager.GlobalMap.globalGrid[(int)CurrentID].grid[((int)Mathf.Abs(pos.x) + i) * CityBuilderProfileManager.GridSize + (int)Mathf.Abs(pos.y) + j] = 0;
                localGrid.grid[((int)Mathf.Abs(pos.x) + i) * CityBuilderProfileManager.GridSize + (int)Mathf.Abs(pos.y) + j] = 0;
            }
        }
        if (_b.BuildingData != null) {
            // The save entry is matched by position only, so the first entry at that position is
            // removed.
            CityBuilderBuildingInGrid.PlotBuilding.BuildingData BBB = CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding.Find(x => x.Position == _b.BuildingData.Position);
            if (BBB != null) {
                CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding.Remove(BBB);
            }
        }

        MyGrid.FreeGrid(_b.transform.position, new Vector2(scaleX, scaleY));

        if (!ProfileManager.offline) {
            string serializeBuildingData = string.Empty;
            if (_b.BuildingData != null) {
                serializeBuildingData = NetManager.SerializeJSON(_b.BuildingData);
            }
            // The destroy message uses the same "@" layout without the previous position; the JSON
            // is empty when there is no building data.
            string dataToSend = string.Format("{0}@{1}@{2}@{3}@{4}@{5}@{6}",
                                val,
                                _b.BuildingSettings.ScaleX,
                                _b.BuildingSettings.ScaleZ,
                                (int)CurrentID, pos.x, pos.y, serializeBuildingData);
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Destroy,
            dataToSend);
        }
    }

    bool PathCheck() {
		if (CurrentBuildingPosition == null)
			return true;
        return CheckCornerBottomLeft(CurrentBuildingPosition.Value) && CheckCornerBottomRight(CurrentBuildingPosition.Value) && CheckCornerTopLeft(CurrentBuildingPosition.Value) && CheckCornerTopRight(CurrentBuildingPosition.Value);
    }

    bool CheckCornerTopLeft(Vector3 pos) {
        pos.x -= 1;
        Building bottom = GetPathAtPos(pos);
        pos.z += 1;
        Building middle = GetPathAtPos(pos);
        pos.x += 1;
        Building right = GetPathAtPos(pos);

        int count = 0;
        if (bottom != null) {
            if (bottom.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        if (middle != null) {
            if (middle.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        if (right != null) {
            if (right.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        // A corner fails when all three neighbouring cells hold paths, which would make a 2x2
        // block of path.
        return (count < 3);
    }

    bool CheckCornerTopRight(Vector3 pos) {
        pos.x += 1;
        Building bottom = GetPathAtPos(pos);
        pos.z += 1;
        Building middle = GetPathAtPos(pos);
        pos.x -= 1;
        Building right = GetPathAtPos(pos);

        int count = 0;
        if (bottom != null) {
            if (bottom.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        if (middle != null) {
            if (middle.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        if (right != null) {
            if (right.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        return (count < 3);
    }

    bool CheckCornerBottomLeft(Vector3 pos) {
        pos.z -= 1;
        Building bottom = GetPathAtPos(pos);
        pos.x -= 1;
        Building middle = GetPathAtPos(pos);
        pos.z += 1;
        Building right = GetPathAtPos(pos);

        int count = 0;
        if (bottom != null) {
            if (bottom.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        if (middle != null) {
            if (middle.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        if (right != null) {
            if (right.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        return (count < 3);
    }

    bool CheckCornerBottomRight(Vector3 pos) {
        pos.z -= 1;
        Building bottom = GetPathAtPos(pos);
        pos.x += 1;
        Building middle = GetPathAtPos(pos);
        pos.z += 1;
        Building right = GetPathAtPos(pos);

        int count = 0;
        if (bottom != null) {
            if (bottom.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        if (middle != null) {
            if (middle.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        if (right != null) {
            if (right.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)
                count++;
        }
        return (count < 3);
    }

    void SetGridPos(CityBuilderBuildingsSettings.Settings _b, Building b, Vector2 pos) {
        int val = (int)_b.CurrentType + _b.Value;
        if (BManager.IsFlip) {
            val *= -1;
            b.BuildingData.IsFlipped = true;
        } else if (b.BuildingData != null) {
            b.BuildingData.IsFlipped = false;
        }

        for (int i = 0; i < (BManager.IsFlip ? _b.ScaleZ : _b.ScaleX); i++) {
            for (int j = 0; j < (BManager.IsFlip ? _b.ScaleX : _b.ScaleZ); j++) {
                CityBuilderProfileManager.GlobalMap.globalGrid[(int)CurrentID].grid[((int)Mathf.Abs(pos.x) + i) * CityBuilderProfileManager.GridSize + ((int)Mathf.Abs(pos.y) + j)] = Convert.ToInt16(val);

                if (b.BuildingData != null) {
                    b.BuildingData.PlotID = CurrentID;
                }
                localGrid.grid[((int)Mathf.Abs(pos.x) + i) * CityBuilderProfileManager.GridSize + ((int)Mathf.Abs(pos.y)) + j] = Convert.ToInt16(val);
            }
        }
        Vector3 previousPos = new Vector3(-1, -1, -1);
        

            // Only types at or above Path (what the player builds) get a save entry; previousPos stays (-1,-1,-1)
            // for the others, which is the value sent to the server.
            if (b.BuildingSettings.CurrentType >= CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path) {
                previousPos = b.BuildingData.Position;
                b.BuildingData.Position = currentBuildingPosition.Value;
                b.BuildingData.PlotID = CurrentID;
                b.BuildingData.ID = b.BuildingSettings.Name;
                CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding.Add(b.BuildingData);
            }

            // Moved buildings may already be in the list, so duplicates are guarded here.
            if (_Buildings.Find(x => x.gameObject == b.gameObject) == null) {
                _Buildings.Add(b);
            }
            CBManager.GetComponent<CityBuilderMissionManager>().OwnBulding(b.BuildingSettings.Name);

        Vector2 dim;
        if (val < 0) {
            dim = new Vector2(_b.ScaleZ, _b.ScaleX);
        } else {
            dim = new Vector2(_b.ScaleX, _b.ScaleZ);
        }
        MyGrid.ChangeGrid(currentBuildingPosition.Value, dim,  b.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles, b.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path);
       
        if (ProfileManager.offline) {
            if (b.BuildingData != null) {
                b.BuildingData.PlotID = CurrentID;
            }
        } else {
            // Server message fields are joined with "@" in this order: code, scaleX, scaleZ, plot,
            // grid x, grid y, previous x, previous z, JSON.
            string dataToSend = string.Format("{0}@{1}@{2}@{3}@{4}@{5}@{6}@{7}@{8}",
                val,
                _b.ScaleX,
                _b.ScaleZ,
                (int)CurrentID,
                pos.x,
                pos.y,
                (int)previousPos.x,
                (int)previousPos.z,
                NetManager.SerializeJSON<CityBuilderBuildingInGrid.PlotBuilding.BuildingData>(b.BuildingData));
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Construct,
                dataToSend);
        }
        // ON REFRESH PNJ
        GetComponent<CityBuilderPeonManager>().UpdateBuildingInMyPlotPeon();
    }

    void ManagePreview(bool isAuto, Vector2 dest, CityBuilderBuildingsSettings.Settings _b) {
        if (_b == null)
            return;

        BManager.Preview.transform.position = new Vector3(transform.position.x + dest.x, 0,
            transform.position.z + dest.y);
        currentBuildingPosition = BManager.Preview.transform.position;

        Vector2 scale = new Vector2(_b.ScaleX, _b.ScaleZ);
        // The preview is valid only on an owned plot with a free footprint; houses are also
        // refused on Plot2.
        BManager.IsValid = IsPossessed && !PositionIsUsed(dest, scale);
        if (_b != null && _b.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House) {
            BManager.IsValid = BManager.IsValid && CurrentID != Plot.Plot2;
        }
        BManager.ChangePreviewColor();
        if (!isAuto) {
            if (currentBuildingPosition != null) {
                // The path preview stretches from the last building placed when it matches the
                // current item.
                if (_Buildings.Count > 0 && _Buildings[_Buildings.Count - 1].BuildingSettings.Name == BManager.BuildingToBuild) {
                    BManager.ChangePreviewWay(GetPositionInGrid(_Buildings[_Buildings.Count - 1].transform.position), GetPositionInGrid(BManager.Preview.transform.position));
                }
            }
        }
        currentBuildingPosition = BManager.Preview.transform.position;
    }

    protected bool PositionIsUsed(Vector2 dest, Vector2 scale, bool local = false) {
        float scaleX, scaleY;
        if (BManager.IsFlip) {
            scaleX = scale.y;
            scaleY = scale.x;
        } else {
            scaleX = scale.x;
            scaleY = scale.y;
        }
        for (int i = 0; i < scaleX; i++) {
            for (int j = 0; j < scaleY; j++) {
                // A footprint that crosses the grid edge counts as used.
                if (Mathf.Abs(dest.x) + i >= CityBuilderProfileManager.GridSize || Mathf.Abs(dest.y) + j >= CityBuilderProfileManager.GridSize) {
                    return true;
                }
                if (local) {
                    if (localGrid.grid[((int)Mathf.Abs(dest.x) + i) * CityBuilderProfileManager.GridSize + ((int)Mathf.Abs(dest.y) + j)] != 0) {
                        return true;
                    }
                } else {
                    if (CityBuilderProfileManager.GlobalMap.globalGrid[(int)CurrentID].grid[((int)Mathf.Abs(dest.x) + i) * CityBuilderProfileManager.GridSize + ((int)Mathf.Abs(dest.y) + j)] != 0) {
                        if (CBManager.CurrentGamePhase == CityBuilderManager.GamePhase.Architect) {
                            if (CurrentBuildingToMove == null) {
                                return true;
                            }
                            // Cells are probed at their centre with a half-cell offset, so the
                            // lookup does not land on a footprint edge, which GetBuildingAtPos
                            // excludes.
                            Building b = GetBuildingAtPos(GetPositionInWorld(new Vector2(dest.x - i - 0.5f, dest.y + j + 0.5f)));
                            if (b == null) return true;
                            // While moving a building, cells held by that same building count as
                            // free, so it can shift onto its own footprint.
                            if (CurrentBuildingToMove.gameObject != b.gameObject) {
                                return true;
                            }
                        } else {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }


    protected CityBuilderBuildingsSettings.Settings GridGetData(short p) {
        // Side effect: decoding a cell sets BManager.IsFlip from the sign, so each later placement
        // in the same loop uses the rotation of the cell just read.
        if (p < 0) {
            BManager.IsFlip = true;
        } else {
            BManager.IsFlip = false;
        }

        // Zero marks an empty cell and returns null, but IsFlip has already been reset to false by
        // then.
        if (p == 0) {
            return null;
        }

        // Negative cells are flipped footprints, so the magnitude is taken before splitting type
        // and index.
        p = (short)Mathf.Abs(p);

        CityBuilderBuildingsSettings.Settings.TypeOfBuilding type = CityBuilderBuildingsSettings.Settings.TypeOfBuilding.None;

        short subgridPos = 0;

        // A grid cell stores type + value as one short: thousands give the building type, the
        // remainder gives the settings index. Example: 2015 → type 2000, index 15; -2015 decodes
        // the same but marks the building as rotated.
        type = (CityBuilderBuildingsSettings.Settings.TypeOfBuilding)(Mathf.FloorToInt(p * 0.001f) * 1000);
        subgridPos = Convert.ToInt16(p  % 1000);

        return CityBuilderProfileManager.GetBuildingSettings(type, subgridPos);
    }
}
