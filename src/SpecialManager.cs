/*
 * Sets up special buildings that play the selection sound when clicked and show a scaffold only
 * while they must still be constructed. While gathering, their context offers collect, upgrade and
 * speed-up. At rest, the building with ID "relic_reception" offers architect, options and social
 * actions, and any other building offers start, with upgrade and speed-up given no callback.
 */
using static XMLStructure.CityBuilderBuildingInGrid.PlotBuilding;
using static XMLStructure;
using static XMLStructure.CityBuilderBuildingsSettings;

public class SpecialManager : ComplexBuilding {

    public override bool Init(UnityEngine.Transform t, Settings _b, bool reloadMap, ContextualAction context, bool isFlip = false)
    {
        bool bInit = base.Init(t, _b, reloadMap, context, isFlip);

        // A building placed fresh outside the Architect phase must be constructed; relics get no
        // scaffold.
        if (!reloadMap && _PlotManager.CBManager.CurrentGamePhase != CityBuilderManager.GamePhase.Architect)
        {
            MustBeBuilded = true;
        }

        if (!isRelic)
        {
            CreateScaffold();

            if (!MustBeBuilded)
            {
                scaffold.gameObject.SetActive(false);
            }
        }
        return bInit;
    }

    public override bool ClickUp(bool isArchitect = false)
    {
        CityBuilderManager.AudioSFX.Play("select_building");
        return base.ClickUp(isArchitect);
    }

    protected override void RestoreCollect(string[] dataSplit)
    {
        base.RestoreCollect(dataSplit);

        // A pending evolution keeps a hero in the building.
        if (_EvolutionMustBeValidated)
            heroInBuilding = true;
    }

    protected override void GatherContext()
    {
        _Context.SetAction(ContextualAction.TypeOfAction.None, CollectCallBack);

        XMLStructure.Currencies.LocalCurrency upgradeCurrency;

        // The upgrade cost is that of the next evolution step, so step 1 of 3 settings reads index
        // 2. At the last step there is none, and null is passed.
        if ((int)BuildingSettings.CurrentBuildingSetting.CurrentStep < BuildingSettings.BuildingsEvolutionSettings.Count - 1)
        {
            upgradeCurrency = BuildingSettings.BuildingsEvolutionSettings[(int)BuildingSettings.CurrentBuildingSetting.CurrentStep + 1].Currency;
        }
        else
        {
            upgradeCurrency = null;
        }

        SetUpgradeContext(upgradeCurrency);
        SetSpeedUpContext();

        _Context.gameObject.SetActive(true);
    }

    protected override void UsualContext()
    {
        if (BuildingData.ID == "relic_reception")
        {
            _Context.SetAction(ContextualAction.TypeOfAction.Architect, OpenArchitectCallBack);
            _Context.SetAction(ContextualAction.TypeOfAction.Options, OpenOptionCallBack);
            _Context.SetAction(ContextualAction.TypeOfAction.Social, OpenSocialCallBack);
        }
        else
        {
            _Context.SetAction(ContextualAction.TypeOfAction.Start, StartCallBack, true, "_building");
            _Context.SetAction(ContextualAction.TypeOfAction.Upgrade, null, false);
            _Context.SetAction(ContextualAction.TypeOfAction.SpeedUp, null, false);
        }
    }
}
