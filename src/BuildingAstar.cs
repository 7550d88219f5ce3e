/*
 * Looks up connections between plots of a city grid and joins per-plot path results. MyNextPlot,
 * MyNewPlot and MyNextFakeHero scan every plot's linkAstars for a link whose enter or exit
 * transform matches a given position. GoTarget asks currentPlotAStar for a path from this object,
 * and OnPathFound appends each successful segment to path, followed by a marker vector that
 * carries a plot id. OnPathFoundBuildingRestartTree reacts to a tree-restart path result, and
 * OnDrawGizmos draws the stored allPair segments.
 */
using System.Collections.Generic;
using UnityEngine;
using static XMLStructure;

public class BuildingAstar : MonoBehaviour
{
	public PathRequestManager currentPlotAStar;
	public PlotManager originalPlot;
	private int currentBuildingReliableIdx = 0;

	private AStarData currentBuildingAStar;

	/// <summary>
	/// Concatenated segments, each followed by a marker (plot id, 99, 0).
	/// </summary>
	private Vector3[] path;
	private int indexPlot = 0;
  
  private Vector3 aStarStartPos;
  private Building myBuilding;
	private bool _findNextBulding;
	private bool _inTree;
  /// <summary>
  /// Decremented by each path callback, whether it succeeded or not.
  /// </summary>
  private int countPlot = 0;
  private CityBuilderBuildingInGrid.PlotBuilding.BuildingData _target;
  private Vector3 aStarEndPos;
  private bool finish = false;

  private List<int> idPlotNavigation = new List<int>();
  /// <summary>
  /// Enter positions listed here are skipped by EntryAvailable.
  /// </summary>
  private List<Vector3> entryFailed = new List<Vector3>();


  struct pairdeVector3
  {
    public Vector3 start;
    public Vector3 end;
  }
  /// <summary>
  /// Only read for gizmo drawing.
  /// </summary>
  List<pairdeVector3> allPair;
  
  public PlotManager MyNextPlot(Vector3 exit)
	{
		PlotManager result = null;
		for(int i =0;i<originalPlot.CBManager.Plots.Count;i++)
		{
			// Vector3 == in Unity is an approximate comparison, so close positions match. The
			// search returns the plot of the first link whose enter sits at the given exit.
			PlotManager.LinkAstars links = originalPlot.CBManager.Plots[i].linkAstars.Find(x => x.enter.transform.position == exit);
			if(links != null)
			{
				return links.plot;
			}
		}
		return result;
	}

  //Trouver le plot de départ
  public PlotManager MyNewPlot(Vector3 enter)
  {
    PlotManager result = null;
    for (int i = 0; i < originalPlot.CBManager.Plots.Count; i++)
    {
      // Mirrors MyNextPlot but matches a link's exit against the given position.
      PlotManager.LinkAstars links = originalPlot.CBManager.Plots[i].linkAstars.Find(x => x.exit.transform.position == enter);
      if (links != null)
      {
        return links.plot;
      }
    }
    return result;
  }

  public Vector3 MyNextFakeHero(Vector3 exit)
  {
    // (−1, −1, −1) is returned when no link's exit matches.
    Vector3 result = Vector3.one *-1;
    for (int i = 0; i < originalPlot.CBManager.Plots.Count; i++)
    {
      PlotManager.LinkAstars links = originalPlot.CBManager.Plots[i].linkAstars.Find(x => x.exit.transform.position == exit);
			if(links != null)
			{
        result = links.enter.transform.position;
				return result;

			}
		}
return result;
  }

  public void SetCurrentBuilding(Building myBuild, bool findNext, bool inTree)
  {
    myBuilding = myBuild;
	_findNextBulding = findNext;
	_inTree = inTree;
  }


  List<Vector3> EntryAvailable(PlotManager pM)
  {
    List<Vector3> listEntry = new List<Vector3>();
    foreach (PlotManager.LinkAstars link in pM.linkAstars)
    {
      // The result keeps the order of pM.linkAstars.
      if (!entryFailed.Contains(link.enter.transform.position))
      {
        listEntry.Add(link.enter.transform.position);
      }
    }
    return listEntry;
  }


  public class DataMultiPartel
  {
    public PlotManager parent;
    public List<Vector3> pathTotal;
    public int deap;
    public Vector3 previousStartPos;
    public Vector3 previousEndPos;
    public int valide = -1;

  }
	public void LaunchAStarExit()
	{
		
	}


	void OnNextPlotFound(Vector3[] path, bool success)
	{
		
	}


	public class AStarData
	{
		public Vector3 StartPos;
		public Vector3 EndPos;

		public AStarData parentAStar;
		public int PlotID = -1;
	}

	List<Building> SearchBuildingInPlotReliable()
	{
		List<Building> tmpSortedBuildings = new List<Building>();

		return tmpSortedBuildings;
	}

	List<Building> BuildingReliable;

	public void FindPath2(CityBuilderBuildingInGrid.PlotBuilding.BuildingData target, bool findNextBulding = false, bool inTree = false)
	{
	}

	public Vector3 GetPositionInWorld(Vector2 pos)
	{
		// x is subtracted and y is added to z, and height is always 0. Example: transform at (10,
		// 0, 10) and pos (2, 3) give (8, 0, 13).
		float positionInWorldX = this.transform.position.x - pos.x;
		float positionInWorldZ = this.transform.position.z + pos.y;
		return new Vector3(positionInWorldX, 0, positionInWorldZ);
	}
  

  #region From Plot To Plot

  public bool PlayerAndTargetInSamePlot(Vector3 _fakeBuildPos, Vector3 target)
  {
    // Coordinates are divided by GridSize and truncated toward zero.
    float _posx = _fakeBuildPos.x / CityBuilderProfileManager.GridSize;
    float _posz = _fakeBuildPos.z / CityBuilderProfileManager.GridSize;
    float _targetx = target.x / CityBuilderProfileManager.GridSize;
    float _targetz = target.z / CityBuilderProfileManager.GridSize;
    bool X = false;
    bool Z = false;
    // The sign check keeps −0.5 and 0.5 apart, because both truncate to cell 0. With GridSize 10,
    // x 5 and −5 are different cells, while 25 and 29 share cell 2.
    if ((_posx >= 0 && _targetx >= 0) || (_posx < 0 && _targetx < 0))
    {
      if ((int)_posx == (int)_targetx)
        X = true;
    }
    if ((_posz >= 0 && _targetz >= 0) || (_posz < 0 && _targetz < 0))
    {
      if ((int)_posz == (int)_targetz)
        Z = true;
    }

    if (X && Z)
    {
      return true;
    }
    return false;
  }

  //Resolution des chemins entre plot

  public void OnPathFound(Vector3[] newPath, bool pathSuccessful)
  {
    // Counted down before the success check, so failures also reduce it.
    countPlot--;
    if (pathSuccessful)
    {
      // The new length is old + new + 1, and the extra slot holds the marker. Example: 3 + 4 gives
      // 8, with the marker at index 7. path must already hold an array.
      Vector3[] newPath2 = new Vector3[path.Length + newPath.Length + 1];
      path.CopyTo(newPath2, 0);
      newPath.CopyTo(newPath2, path.Length);
      path = newPath2;
      // idPlotNavigation needs an entry at indexPlot; indexPlot then moves on to the next
      // segment's id.
      path[newPath2.Length - 1] = new Vector3(idPlotNavigation[indexPlot], 99, 0);
      indexPlot += 1;
    }
  }
	int checkParent(Building build, string s="relic_reception", bool force = false)
	{
		// Returns 1 whatever the arguments.
		return 1;
	}
    public void OnPathFoundBuilding(Vector3[] newPath, bool pathSuccessful)
	{
	}

	public void OnPathFoundBuildingRestartTree(Vector3[] newPath, bool pathSuccessful)
	{
        Building tmpB = null;
    countPlot--;
		if (pathSuccessful)
		{
			// On success, the building at the target position is found through originalPlot and
			// handed to this building's PlotManager.Check.
			finish = true;
			tmpB = originalPlot.CBManager.GetBuildingAtPos(_target.Position);
			if (tmpB != null)
			{
				myBuilding.PlotManager.Check(tmpB);
			}
			else
			{
				Debug.LogError("WHAT?!");
			}
			}
		else
		{
				// On failure, the lookup goes through this building's own plot manager instead,
				// and the found building is passed to ClearTree.
				tmpB = myBuilding.PlotManager.CBManager.GetBuildingAtPos(_target.Position);
			if (tmpB != null)
			{
						List<Building> lb = ClearTree(tmpB);
				foreach (Building b in lb)
				{
				}
			}
		}
	}

	public List<Building> ClearTree(Building build)
	{
		// Logs the request and returns an empty list.
		Debug.LogWarning(myBuilding.name + " -> ClearTree " + build.name + " at : " + build.BuildingData.Position);

		List<Building> result = new List<Building>();

		return result;
	}

  public void GoTarget(Vector3 _target)
  {
    // Starts from this object's current position, and the result arrives through OnPathFound.
    currentPlotAStar.RequestPath(this.transform.position, _target, OnPathFound);
  }
  #endregion

  void Start ()
  {
		
	}

	void FixedUpdate ()
  {
	}

  public void OnDrawGizmos()
  {
    if (allPair != null)
    {
      for (int i = 0; i < allPair.Count; i++)
      {
        Gizmos.color = Color.red;
        // Lines are raised 3 units so they stay visible above the ground.
        Gizmos.DrawLine(allPair[i].start + Vector3.up * 3, allPair[i].end + Vector3.up * 3);
      }
    }
  }
}
