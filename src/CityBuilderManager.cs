using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static XMLStructure;

/// <summary>
/// Controller of the "city" scene: loads the plots, routes the input by game phase, holds the HUD
/// and opens the shops, the architect mode and the other screens.
/// </summary>
public class CityBuilderManager : GameManager
{
    public enum GamePhase
    {
        None = -1,
        Wait,
        Welcome,
        Playing,
        Play,
        Architect,
        Build,
        Shop,
        Social,
        Logs,
        MicroGame
    }

    // The audio managers outlive the scene (DontDestroyOnLoad), so they are looked up by object name.
    public static CityBuilderAudioManager AudioInput { get { return CityBuilderAudioManager.GetInstance("AudioInput"); } }
    public static CityBuilderAudioManager AudioSFX { get { return CityBuilderAudioManager.GetInstance("AudioSFX"); } }
    public static CityBuilderAudioManager AudioMusic { get { return CityBuilderAudioManager.GetInstance("AudioMusic"); } }

    public static bool CGodMode, TGodMode;
    public static float MTimer = 1f;

    public GamePhase CurrentGamePhase = GamePhase.None;
    public bool CurrencyGodMode, UnlockGodMode, PreviewSelected, loadingMapInProgress;
    public int currentPlotLoaded, MaxEnergy, lastConsecutiveDays;

    public Shader PreviewShader, StandardShader;
    public List<PlotManager> Plots;
    public AchievementManager AM;
    public ShopManager Archi;
    public ShopManagerV2 ClassicShop;
    public CityBuilderHerosManager BuilderHerosManager;
    public CityBuilderCalendar CBC;
    public ContextualAction Context;
    public CityBuilderCamera CurrentCameraHolder;
    public CityBuilderDial dial;
    public CityBuilderTutoManager TutoManager;
    public CityBuilderHandler Handler;
    public CityBuilderMicroGame MicroGame;
    public GamblingManager Gambling;
    public SetCurrencyScrollBar SetEnergy;
    public SetExpLabel SetXp;
    public Scrollbar loadingToFill;
    public Text UserLvl, PopText;
    public GameObject Shop, Options, AssociateScreen, CurrencyObject, GotStar, HardCurrencyButton, SoftCurrencyButton, HintArchi,
        QuestObject, ReceptionObject, SmileyObject, StaffObject, StarsObject, archiBubble;
    public Building relic_reception;

    public virtual void Update()
    {
        if (loadingMapInProgress)
            ManageLoading();
        else
            ManageDisasters();
    }

    #region Map
    public void GetCityData()
    {
        // Only the offline save processing asks for it; online, Client calls LoadMap once the data arrived.
        LoadMap();
    }

    public virtual void LoadMap()
    {
        if (loadingMapInProgress)
            return;

        // Plots load one after the other, from the first; ManageLoading starts the next one.
        loadingMapInProgress = true;
        currentPlotLoaded = 0;
        if (!Plots[currentPlotLoaded].AlreadyLoad)
            Plots[currentPlotLoaded].LoadMap();
    }

    protected virtual void ManageLoading()
    {
        if (Plots[currentPlotLoaded].CaseLoaded < CityBuilderProfileManager.GridSize * CityBuilderProfileManager.GridSize)
            return;

        currentPlotLoaded++;
        loadingToFill.size = currentPlotLoaded / (float)Plots.Count;
        if (currentPlotLoaded < Plots.Count)
        {
            if (!Plots[currentPlotLoaded].AlreadyLoad)
                Plots[currentPlotLoaded].LoadMap();
            return;
        }

        loadingMapInProgress = false;
        loadingToFill.transform.parent.gameObject.SetActive(false);
        DetermineMaxEnergy();
        SetEnergy.RefreshLabel();
        RefreshPopText();
        ClassicShop.CBPM.EmergencyBehaviour.LaunchTimer();
        CurrentGamePhase = GamePhase.Play;
    }

    protected virtual void ManageDisasters()
    {
        Disasters disasters = CityBuilderProfileManager.disasters;
        // Kept until the map is played outside the tutorial, then applied once.
        if (CurrentGamePhase != GamePhase.Play || TutoManager.startTuto || disasters == null || disasters.DisastersInProgress.Count == 0)
            return;

        // Each disaster rolled since the last connection strikes one working building not already struck.
        foreach (DisasterFX.TypeOfDisaster disaster in disasters.DisastersInProgress)
        {
            List<Building> targets = Plots.SelectMany(p => p.Buildings).Where(b => b.BuildingSettings.CurrentType >= CityBuilderBuildingsSettings.Settings.TypeOfBuilding.MiniGame
                && !b.MustBeBuilded && b.BuildingData != null && !b.BuildingData.Emergency && b.BuildingData.CurrentDisaster == DisasterFX.TypeOfDisaster.None).ToList();
            if (targets.Count == 0)
                break;
            Building target = targets[UnityEngine.Random.Range(0, targets.Count)];
            target.BuildingData.CurrentDisaster = disaster;
            target.LaunchDisaster();
            if (!ProfileManager.offline)
                NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.SetDisaster, string.Format("{0}@{1}@{2}@{3}@{4}",
                    (int)target.BuildingData.PlotID, target.BuildingData.ID, target.BuildingData.Position.x, target.BuildingData.Position.z, (int)disaster));
        }
        disasters.DisastersInProgress.Clear();
    }

    public void RestoreGridFromBuildingData(int plot, List<CityBuilderBuildingInGrid.PlotBuilding.BuildingData> buildingData)
    {
        Plots[plot].RestoreGridFromBuildingData(buildingData);
    }

    /// <summary>
    /// Index in Plots of the plot holding the position, or -1 outside every plot.
    /// </summary>
    public int Vector3InPlot(Vector3 pos)
    {
        return Plots.FindIndex(p => p.PosIsInThisPlot(pos));
    }

    public Building GetBuildingAtPos(Vector3 pos)
    {
        foreach (PlotManager p in Plots)
        {
            Building b = p.GetBuildingAtPos(pos);
            if (b != null)
                return b;
        }
        return null;
    }

    public List<Building> ListBuldingToBuild()
    {
        return Plots.Where(p => p.IsPossessed).SelectMany(p => p.Buildings).Where(b => b.MustBeBuilded).ToList();
    }

    public bool IsBuildingPresentOnMap(ShopItems.CityBuilderShop.Item item)
    {
        return Plots.Exists(p => p.Buildings.Exists(b => b.BuildingSettings.Name == item.Id));
    }
    #endregion

    #region Input
    public virtual bool ClickUp(RaycastHit obj, out GameObject focus)
    {
        focus = null;
        // The plot under the point handles the click as the phase wants it (build, play or architect).
        int plot = Vector3InPlot(obj.point);
        if (plot == -1)
            return false;
        return Plots[plot].ClickUp(obj, out focus);
    }

    public void ClickOn(RaycastHit obj)
    {
        if (CurrentGamePhase == GamePhase.Build || CurrentGamePhase == GamePhase.Architect)
        {
            // A press on the footprint of the building being placed picks it up, so a drag moves it
            // instead of the camera.
            BuildingManager bm = Plots[0].BManager;
            CityBuilderBuildingsSettings.Settings s = CityBuilderProfileManager.Buildings.BuildingsSettings.Find(x => x.Name == bm.BuildingToBuild);
            Vector3 p = bm.Preview.transform.position;
            PreviewSelected = s != null && obj.point.x <= p.x && obj.point.x >= p.x - (bm.IsFlip ? s.ScaleZ : s.ScaleX)
                && obj.point.z >= p.z && obj.point.z <= p.z + (bm.IsFlip ? s.ScaleX : s.ScaleZ);
        }
        else
        {
            foreach (PlotManager p in Plots)
                p.ClickOn(obj);
        }
    }

    public void Move(RaycastHit obj)
    {
        int plot = Vector3InPlot(obj.point);
        if (plot != -1)
            Plots[plot].Move(obj);
    }

    public bool ClickOnHero(PlotManager.Plot plot, Vector3 point, out GameObject focus)
    {
        // A visible hero of this plot standing within a cell of the point takes the click.
        CityBuilderHero hero = BuilderHerosManager.Heros.Find(h => h.myPlot != null && h.myPlot.CurrentID == plot && h.body.activeSelf
            && Vector2.Distance(new Vector2(h.transform.position.x, h.transform.position.z), new Vector2(point.x, point.z)) < 1f);
        focus = hero != null ? hero.gameObject : null;
        return hero != null && hero.ClickUp();
    }

    public void CancelPlacement()
    {
        BuildingManager bm = Plots[0].BManager;
        bm.ResetPreview();
        bm.StockObject.SetActive(false);
        PreviewSelected = false;
        foreach (PlotManager p in Plots)
        {
            p.ResetBuildingPosition();
            p.EnableBoxCollider();
        }
        if (CurrentGamePhase == GamePhase.Build)
            ExitShop();
    }

    /// <summary>
    /// Shows the preview of BuildingManager.BuildingToBuild on the first free cells of the first
    /// owned plot; the player then drags it and validates on the plot.
    /// </summary>
    void ShowPreview(int lvl)
    {
        PlotManager plot = Plots.Find(p => p.IsPossessed);
        plot.BManager.DisplayMesh(lvl);
        plot.Move(plot.BManager.SnailSearch(plot.transform.position, plot));
        PreviewSelected = false;
    }
    #endregion

    #region Currencies
    public bool DebitCurrencyCB(Currencies.LocalCurrency lC)
    {
        return DebitCurrencyCB(lC.Id, lC.Amount);
    }

    public bool DebitCurrencyCB(Currencies.TypeOfCurrency id, int amount)
    {
        // ProfileManager refuses what the player cannot pay (with its warning), else debits and tells the server.
        if (!CurrencyGodMode && !ProfileManager.DebitCurrency(id, amount))
            return false;
        CityBuilderProfileManager.PlayCurrencySFX(id, amount, false);
        SetEnergy.RefreshLabel();
        return true;
    }

    public void CreditCurrencyCB(Currencies.LocalCurrency lC, bool feedback = false)
    {
        CreditCurrencyCB(lC.Id, lC.Amount, feedback);
    }

    public void CreditCurrencyCB(Currencies.TypeOfCurrency id, int amount, bool feedback = false)
    {
        ProfileManager.CreditCurrency(id, amount);
        if (feedback)
            CityBuilderProfileManager.PlayCurrencySFX(id, amount, true);
        SetEnergy.RefreshLabel();
    }

    public void SetXPCampingCB(int xp)
    {
        CityBuilderProfileManager.SetXPCamping(xp);
    }

    /// <summary>
    /// The energy cap is what the mini-game buildings on the map yield in energy per cycle, together.
    /// </summary>
    public void DetermineMaxEnergy()
    {
        MaxEnergy = Plots.SelectMany(p => p.Buildings).Where(b => b.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.MiniGame)
            .SelectMany(b => b.BuildingSettings.CurrentBuildingSetting.CycleGain).Where(c => c.Id == Currencies.TypeOfCurrency.Energy).Sum(c => c.Amount);
    }

    public void RefreshPopText()
    {
        PopText.text = string.Format("{0}/{1}", CityBuilderProfileManager.PlayerSave.player.freePopulation, CityBuilderProfileManager.PlayerSave.player.maxPopulation);
    }
    #endregion

    #region Shop and modes
    void ShowHud(bool show)
    {
        ReceptionObject.SetActive(show);
        Shop.transform.parent.gameObject.SetActive(show);
    }

    public void OpenShop()
    {
        ShowHud(false);
        ClassicShop.gameObject.SetActive(true);
        CurrentGamePhase = GamePhase.Shop;
    }

    public void ExitShop()
    {
        ClassicShop.gameObject.SetActive(false);
        Archi.gameObject.SetActive(false);
        HintArchi.SetActive(false);
        ShowHud(true);
        CurrentGamePhase = GamePhase.Play;
    }

    public void ExitShopToBuild()
    {
        ClassicShop.gameObject.SetActive(false);
        CurrentGamePhase = GamePhase.Build;
        ShowPreview(1);
    }

    public void ExitShopToNewPlot(string id)
    {
        ExitShop();
        // Plot items are named after the plot's number, "plot_3" for Plot3.
        PlotManager plot = Plots.Find(p => "plot_" + ((int)p.CurrentID + 1) == id);
        plot.UnlockPlot();
        CurrentCameraHolder.Focus(plot.gameObject);
    }

    public void OpenArchitectMode()
    {
        ShowHud(false);
        Archi.gameObject.SetActive(true);
        Archi.OpenShop(false);
        HintArchi.SetActive(true);
        CurrentGamePhase = GamePhase.Architect;
    }

    public void ArchiToBuild(int lvl)
    {
        ShowPreview(lvl);
    }

    public void OpenOptions()
    {
        Options.SetActive(true);
    }
    #endregion

    #region Screens
    public void LaunchMicroGame(Building b)
    {
        MicroGame.launchMicroGame(b);
    }

    public void LaunchEmergency()
    {
        List<PlotManager> owned = Plots.FindAll(p => p.IsPossessed);
        owned[UnityEngine.Random.Range(0, owned.Count)].LaunchEmergency();
    }

    public void OpenAnimGamble()
    {
        Gambling.gameObject.SetActive(true);
        Gambling.Init(ClassicShop.CBPM);
        Gambling.PlayGambling(Gambling.IsTutoDone(), ClassicShop.CBPM);
    }

    public void LoadSocialHub()
    {
        // Leaves the city as a mini game does: offline the save is written, online the tutorial step is sent.
        if (ProfileManager.offline)
            ClassicShop.CBPM.ExportData();
        else if (TutoManager.startTuto)
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.TutoStep, TutoManager.currentStep.ToString());
        SceneManager.LoadScene("friends");
    }

    /// <summary>
    /// Offline daily calendar, on Server.CheckDailyCombo's rules: none before the end of the tutorial
    /// or once today's reward is taken; a missed day, or yesterday's reward left, restarts the streak,
    /// and lastConsecutiveDays keeps where it stopped so it can be bought back. Online the server's
    /// DailyCombo sets the calendar.
    /// </summary>
    public void CheckDailyCombo()
    {
        if (!ProfileManager.offline)
            return;
        DailyCombo.Combo combo = CityBuilderProfileManager.timers.dailyComboStatus;
        DateTime last = CityBuilderProfileManager.timers.DisconnectionDate.Date;
        if (CityBuilderProfileManager.PlayerSave.player.currentStepTuto < 69 || (last == DateTime.Today && combo.status))
        {
            CBC.Hide();
            return;
        }
        if (last != DateTime.Today)
        {
            if (DateTime.Today - last <= TimeSpan.FromDays(1) && combo.status)
                combo.consecutiveDays++;
            else
            {
                lastConsecutiveDays = combo.consecutiveDays + (combo.status ? 1 : 0);
                combo.consecutiveDays = 0;
            }
            combo.status = false;
        }

        List<DailyCombo.Set> sets = CityBuilderProfileManager.DailyRewards;
        int perSet = sets[0].Reward.rewards.Count;
        int set = Mathf.Min(combo.consecutiveDays / perSet, sets.Count - 1);
        int day = combo.consecutiveDays % perSet;
        DailyCombo.RandomGift.Gift gift = null;
        if (sets[set].Reward.rewards[day].reward.id == DailyCombo.DayReward.TypeOfReward.RandomGift)
        {
            gift = sets[set].DrawGift();
        }
        CBC.Show();
        CBC.SetDailyCombo(set, day, combo.consecutiveDays, lastConsecutiveDays, sets, gift);
    }
    #endregion

    #region Hero inventory
    public List<CityBuilderInventory.Item> ListHeadInventory()
    {
        return ListInventory(HeroAccessories.AccessoryType.Hat);
    }

    public List<CityBuilderInventory.Item> ListChestInventory()
    {
        return ListInventory(HeroAccessories.AccessoryType.Chest);
    }

    public List<CityBuilderInventory.Item> ListToolInventory()
    {
        return ListInventory(HeroAccessories.AccessoryType.Tool);
    }

    List<CityBuilderInventory.Item> ListInventory(HeroAccessories.AccessoryType type)
    {
        return CityBuilderProfileManager.CurrentInventory.InventoryItem.FindAll(i =>
            CityBuilderProfileManager.HeroAccessories.AccessoriesList.Exists(a => a.Id == i.Name && a.Type == type));
    }
    #endregion
}
