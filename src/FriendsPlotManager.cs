/*
 * Rebuilds a plot's buildings from the saved global grid and the saved per-plot building data.
 * LoadMap starts from an all-zero local grid of the same length and walks every cell. It skips
 * cells holding short.MaxValue, decodes each nonzero cell into building settings for LoadBuild,
 * and records each zero cell's index in FriendsManager.ValidCase for this plot. LoadBuild creates
 * the building, restores its evolution and construction state, then stamps its footprint into the
 * local grid and MyGrid. Coroutine_LoadMap does the same cell walk but yields after each cell.
 */
using System.Collections.Generic;
using static XMLStructure;
using UnityEngine;
using System;
using System.Collections;


public class FriendsPlotManager : PlotManager
{
    /// <summary>
    /// Loads the building in this specific place
    /// </summary>
    public override void LoadBuild(CityBuilderBuildingsSettings.Settings _b, Vector2 positionInGrid)
    {
        int value = 0;

        // A null result ends the call before the building is listed or any cell is marked, so its
        // footprint stays zero in the local grid.
        Building building = BManager.Build(this.transform, positionInGrid, _b, CBManager.Context, true);

        if (building == null)
        {
            return;
        }

        _Buildings.Add(building);

        if (BManager.IsFlip)
        {
            building.IsFlip = true;
        }

        if (_b.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path)//path should not change the icon for now
        {
            // Deco buildings get the first evolution setting and fresh building data keyed by the
            // settings name, with no disaster, before the saved entry below is looked up.
            if (building.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco)
            {
                building.BuildingSettings.CurrentBuildingSetting = _b.BuildingsEvolutionSettings[0];
                building.FactoBuildingData();
                building.BuildingData.ID = building.BuildingSettings.Name;
                building.BuildingData.CurrentDisaster = DisasterFX.TypeOfDisaster.None;
            }

            Vector3 pos = GetPositionInWorld(positionInGrid);

            // The saved entry must match both world position and building name in this plot's
            // list; with no match Find returns null and no saved state is applied.
            CityBuilderBuildingInGrid.PlotBuilding.BuildingData bd = CityBuilderProfileManager.GlobalBuildingInGrid.ListPlotBuilding[(int)CurrentID].ListBuilding.Find(x => x.Position == pos && x.ID == _b.Name);

            if (bd != null)
            {
                // Fetching Evolution
                int idxEvo = bd.EvolutionLvl;
                if (idxEvo <= 1) // Level zero and one are the same thing these days
                {
                    idxEvo = 1;
                }

                // The saved level becomes a zero-based setting index: levels 0 and 1 both give
                // index 0, level 3 gives index 2.
                building.BuildingSettings.CurrentBuildingSetting = _b.BuildingsEvolutionSettings[idxEvo-1];
                building.SetBuildingInGrids(bd);

                // Any saved level above zero means construction is done; at level zero a scaffold
                // is drawn unless the cycle is a collect cycle or its data is "Building", and
                // otherwise the flag keeps its current value.
                if (bd.EvolutionLvl > 0)
                {
                    building.MustBeBuilded = false;
                }
                else if (building.BuildingData.Cycle.type != CityBuilderBuildingInGrid.PlotBuilding.BuildingData.CycleType.Collect && building.BuildingData.Cycle.data != "Building")
                {
                    building.MustBeBuilded = true;
                    building.DrawScaffold(true);
                }

                if (!building.MustBeBuilded)
                {
                    building.UpdateMesh(100);
                }
            }
        }
        


        // Flipped buildings swap their X and Z extents, so a 2x3 building covers 3x2 cells.
        for (int i = 0; i < (building.IsFlip ? _b.ScaleZ : _b.ScaleX); i++)
        {
            for (int j = 0; j < (building.IsFlip ? _b.ScaleX : _b.ScaleZ); j++)
            {
                // Each covered cell holds the type value plus Value, negated when flipped; the
                // sign is what the size choice below reads as rotation.
                value = (int)_b.CurrentType + _b.Value;

                if (BManager.IsFlip)
                {
                    value = -value;
                }

                // Row is |x| + i and column |y| + j in a row-major grid; LoadMap passes x as a
                // negated row, so with a grid size of 10 a building at (-3, 5) writes its first
                // cell at index 35.
                localGrid.grid[((int)Mathf.Abs(positionInGrid.x) + i) * CityBuilderProfileManager.GridSize + (int)Mathf.Abs(positionInGrid.y) + j] = System.Convert.ToInt16(value);
            }
        }

        Vector2 _temp;

        // value is the last one written in the loop; if the footprint had no cells it stays 0 and
        // the unflipped size is used.
        if (value < 0)
        {
            _temp = new Vector2(_b.ScaleZ, _b.ScaleX);
        }
        else
        {
            _temp = new Vector2(_b.ScaleX, _b.ScaleZ);
        }

        Vector3 posGrid = GetPositionInWorld(positionInGrid);
        MyGrid.ChangeGrid(posGrid, _temp, building.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Obstacles, building.BuildingSettings.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path);
    }

    public override void LoadMap()
    {
        if (CurrentID == 0) //first grid is the profil grid, always unlocked
        {
            isPossessed = true;
		}
		else
		{
			UnlockPlot();
		}

		// caseLoaded is the index just past the last processed cell; cells skipped as
		// short.MaxValue do not advance it.
		caseLoaded = 0;

        XMLStructure.CityBuilderGrid.PlotGrid _plotGrid;

        // pour le moment, pas de different grille
        _plotGrid = CityBuilderProfileManager.GlobalMap.globalGrid[(int)CurrentID];

        localGrid = new XMLStructure.CityBuilderGrid.PlotGrid();
        localGrid.grid = new Int16[_plotGrid.grid.Length];

        for (int i = 0; i < _plotGrid.grid.Length; ++i)
        {
            localGrid.grid[i] = 0;
        }

        // MyGrid is created before any building is placed, since LoadBuild calls
        // MyGrid.ChangeGrid.
        MyGrid.CreateGrid(this);

        for (int i = 0; i < CityBuilderProfileManager.GridSize; i++)
        {
            for (int j = 0; j < CityBuilderProfileManager.GridSize; j++)
            {
                if (_plotGrid.grid[i * CityBuilderProfileManager.GridSize + j] == short.MaxValue)
                {
                    continue;
                }
                else if (_plotGrid.grid[i * CityBuilderProfileManager.GridSize + j] != 0)
                {
                    XMLStructure.CityBuilderBuildingsSettings.Settings settings = GridGetData(_plotGrid.grid[i * CityBuilderProfileManager.GridSize + j]);

                    if (settings != null)
                    {
                        // Rows are stored as negative x; LoadBuild takes the absolute value to get
                        // the row back.
                        Vector2 pos = new Vector2(-i, j);
                        if (!PositionIsUsed(pos, new Vector2(settings.ScaleX, settings.ScaleZ), true))
                        {
                            LoadBuild(settings, pos);
                        }
                    }
                }
                else
                {
                    // Empty cells go into a per-plot list of free cell indices, with the
                    // dictionary and the plot's list created on first use; cell (2, 3) with a grid
                    // size of 10 adds 23.
                    FriendsManager fManager = (FriendsManager)CBManager;
                    if (fManager.ValidCase == null)
                    {
                        fManager.ValidCase = new Dictionary<int, List<int>>();
                    }
                    if (!fManager.ValidCase.ContainsKey((int)CurrentID))
                    {
                        fManager.ValidCase[(int)CurrentID] = new List<int>();
                    }
                    fManager.ValidCase[(int)CurrentID].Add(i * CityBuilderProfileManager.GridSize + j);
                }
                caseLoaded = i * CityBuilderProfileManager.GridSize + j + 1;
            }
        }
    }

    /// <summary>
    /// Same cell walk as LoadMap, but it sets no possession, unlocks nothing and creates no MyGrid,
    /// so MyGrid must already exist when a building is placed.
    /// </summary>
    private IEnumerator Coroutine_LoadMap(XMLStructure.CityBuilderGrid.PlotGrid pG)
    {
        localGrid = new XMLStructure.CityBuilderGrid.PlotGrid();
        localGrid.grid = new Int16[pG.grid.Length];

        for (int i = 0; i < pG.grid.Length; ++i)
        {
            localGrid.grid[i] = 0;
        }

        for (int i = 0; i < CityBuilderProfileManager.GridSize; i++)
        {
            for (int j = 0; j < CityBuilderProfileManager.GridSize; j++)
            {
                if (pG.grid[i * CityBuilderProfileManager.GridSize + j] == short.MaxValue)
                {
                    continue;
                }
                else if (pG.grid[i * CityBuilderProfileManager.GridSize + j] != 0)
                {
                    XMLStructure.CityBuilderBuildingsSettings.Settings settings = GridGetData(pG.grid[i * CityBuilderProfileManager.GridSize + j]);

                    if (settings != null)
                    {
                        Vector2 pos = new Vector2(-i, j);
                        if (!PositionIsUsed(pos, new Vector2(settings.ScaleX, settings.ScaleZ), true))
                        {
                            LoadBuild(settings, pos);
                        }
                    }
                }
                else
                {
                    FriendsManager fManager = (FriendsManager)CBManager;
                    if (fManager.ValidCase == null)
                    {
                        fManager.ValidCase = new Dictionary<int, List<int>>();
                    }
                    if (!fManager.ValidCase.ContainsKey((int)CurrentID))
                    {
                        fManager.ValidCase[(int)CurrentID] = new List<int>();
                    }
                    fManager.ValidCase[(int)CurrentID].Add(i * CityBuilderProfileManager.GridSize + j);
                }
                caseLoaded = i * CityBuilderProfileManager.GridSize + j + 1;
                // Each yield hands back the progress count, so one cell is processed per
                // resumption.
                yield return caseLoaded;
            }
        }
    }
}
