/*
 * Moves a unit, hero or peon, across a city made of several plots toward a target building.
 * FindPath2 resets the search state. It then either asks the current plot's A* for a direct path
 * or calls LaunchAStarExit, which requests a path to the link entry facing the target's plot.
 * OnNextPlotFound stores each such segment in pathTotal and pushes a new AStarData hop until the
 * target's plot is reached. OnPathFoundBuilding then stitches the connected segments with the
 * final one through CleanPath, reparents the unit under the destination plot's Character node and
 * starts the FollowPath coroutine, which walks the waypoints frame by frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static XMLStructure;
using Random = UnityEngine.Random;

public class UnitV2 : MonoBehaviour {
	private struct pairdeVector3 {
		public Vector3 start;
		public Vector3 end;
	}

	public class DataMultiPartel {
		public PlotManager parent;
		public List<Vector3> pathTotal;
		public int deap;
		public Vector3 previousStartPos;
		public Vector3 previousEndPos;
		public int valide = -1;
	}

	[Serializable]
	public class PathStock {
		public Vector3[] path;
	}
	/// <summary>
	/// One hop of a multi-plot search: where the search starts on plot PlotID, with parentAStar
	/// pointing to the previous hop so LaunchAStarExit can back up or collapse loops.
	/// </summary>
	public class AStarData {
		public Vector3 StartPos;
		public Vector3 EndPos;
		public AStarData parentAStar;
		public int PlotID = -1;
	}

	public PathRequestManager currentPlotAStar;
	public PlotManager originalPlot;
	public FriendsPlotManager originalPlotF;
	GameObject myMesh;
	public bool pathEnd = false;
	public bool IAmHero;
	public float speedPeon = 2f;
	public float speedHero = 5f;
	public float mySpeed = 0;
	public float factorSpeedOnRoad = 2;
	public bool OnUsed = false;
	int currentChildIdx;
	int currentBuildingReliableIdx;
	AStarData currentBuildingAStar;
	Vector3[] path;
	int indexPlot;
	Vector3 aStarStartPos;
	CityBuilderHero myHero;
	int countPlot;
	CityBuilderBuildingInGrid.PlotBuilding.BuildingData _target;
	Vector3	aStarEndPos;
	/// <summary>
	/// Set by the first successful final path so later callbacks of the same search are ignored;
	/// cleared by FindPath2.
	/// </summary>
	bool finish = false;
	int targetIndex;
	List<int> idPlotNavigation = new List<int>();
	List<Vector3> entryFailed = new List<Vector3>();
	/// <summary>
	/// Per-plot path segments in the order they were found; CleanPath walks them backwards to
	/// rebuild the route.
	/// </summary>
	public List<PathStock> pathTotal;

	void Start () {
	}

	/// <summary>
	/// Returns the plot of the first link, over all plots, whose enter object sits at the given
	/// position, or null when none matches.
	/// </summary>
	public PlotManager MyNextPlot(Vector3 exit){
		PlotManager temp =null;
		for (int i=0;i<originalPlot.CBManager.Plots.Count;i++){
			PlotManager.LinkAstars link = originalPlot.CBManager.Plots[i].linkAstars.Find(x=>x.enter.transform.position == exit);
			if (link!=null){
				
				return link.plot;
			}
		}
		return temp;
	}
	/// <summary>
	/// Returns the enter position of the first link whose exit object sits at the given position,
	/// or (-1,-1,-1) when none does.
	/// </summary>
	public Vector3 MyNextFakeHero(Vector3 exit){
		Vector3 res = Vector3.one*-1;
		for (int i=0;i<originalPlot.CBManager.Plots.Count;i++){
			PlotManager.LinkAstars link = originalPlot.CBManager.Plots[i].linkAstars.Find(x=>x.exit.transform.position == exit);
			if (link!=null){
				res = link.enter.transform.position;
				return res;
			}
		}
		return res;
	}
	/// <summary>
	/// Rebuilds the route backwards from last. A segment is kept only when its final point lies
	/// within squared distance 1 of the enter position MyNextFakeHero pairs with the current point,
	/// and its first point becomes the next point to match. Inserting at indices 0..n-1 puts each
	/// kept segment ahead of those already collected, so the result runs from the unit toward last,
	/// and segments that do not chain are dropped.
	/// </summary>
	public Vector3[] CleanPath(Vector3 last){
		Vector3 vectorTemp;
		List<Vector3> tempPath = new List<Vector3>();
		vectorTemp = last;
		for (int i=(pathTotal.Count-1);i>=0;i--){
			Vector3 fakeHero = MyNextFakeHero(vectorTemp);
			float dist = (fakeHero-pathTotal[i].path[pathTotal[i].path.Length-1]).sqrMagnitude;
			if (dist<1){
				vectorTemp = pathTotal[i].path[0];
				for (int j=0;j<pathTotal[i].path.Length;j++){
					tempPath.Insert(j ,pathTotal[i].path[j]);
				}
			}
		}

		return tempPath.ToArray();
	}
	/// <summary>
	/// Probes the four cells around the target; for each holding the target building, z's last
	/// point becomes newPath's last point moved one unit toward it, and later probes (+z, -z, +x,
	/// -x) overwrite earlier ones.
	/// </summary>
	Vector3[] EnterBuilding(Vector3[] z,Vector3[] newPath){
		Building a = originalPlot.CBManager.GetBuildingAtPos(_target.Position + new Vector3(0.5f,0,0.5f));
		if (a != null && a.BuildingData == _target) {
			z [z.Length - 1] = newPath [newPath.Length - 1] + new Vector3 (0, 0, 1);
		}
		a = originalPlot.CBManager.GetBuildingAtPos(_target.Position + new Vector3(0.5f,0,-1.5f));
		if (a != null && a.BuildingData == _target) {
			z [z.Length - 1] = newPath [newPath.Length - 1] + new Vector3 (0, 0, -1);
		}
		a = originalPlot.CBManager.GetBuildingAtPos(_target.Position + new Vector3(1.5f,0,-0.5f));
		if (a != null && a.BuildingData == _target) {
			z [z.Length - 1] = newPath [newPath.Length - 1] + new Vector3 (1, 0, 0);
		}
		a = originalPlot.CBManager.GetBuildingAtPos(_target.Position + new Vector3(-0.5f,0,-0.5f));
		if (a != null && a.BuildingData == _target) {
			z [z.Length - 1] = newPath [newPath.Length - 1] + new Vector3 (-1, 0, 0);
		}
		return z;
	}

	/// <summary>
	/// The first successful final path wins through the finish flag; a failure resumes the search
	/// from the current hop via LaunchAStarExit.
	/// </summary>
	public void OnPathFoundBuilding(Vector3[] newPath,bool pathSuccessful){
		if (finish) {
			return;
		}
		if (pathSuccessful) {
			finish = true;
			PathStock temp = new PathStock();
			temp.path = newPath;
			if (IAmHero) {

				myHero.myTaskManager.LaunchTaskAfterAstar();
			}

			path = CleanPath(newPath[0]);
			// Heroes get the connected plot segments followed by the final segment; peons follow
			// only the final segment.
			if (IAmHero) {
				Vector3[] merged = new Vector3 [path.Length + newPath.Length];
				path.CopyTo (merged, 0);
				newPath.CopyTo (merged, path.Length);
				path = merged;
			}else{
				Vector3[] merged = new Vector3 [path.Length + newPath.Length +1 ];
				path.CopyTo (merged, 0);
				newPath.CopyTo (merged, path.Length);
				path = newPath;
			}

			// Stops without moving when the hierarchy three levels up lacks
			// Plot{PlotID+1}/Character; for example PlotID 2 looks for Plot3.
			if (this != null && transform!=null && transform.parent!=null && transform.parent.parent!=null && transform.parent.parent.parent!=null&& transform.parent.parent.parent.FindChild("Plot"+(currentBuildingAStar.PlotID+1))!=null && transform.parent.parent.parent.FindChild ("Plot"+(currentBuildingAStar.PlotID+1)).FindChild("Character")!=null) {
				
			} else {
				return;
			}
			transform.parent = transform.parent.parent.parent.FindChild ("Plot"+(currentBuildingAStar.PlotID+1)).FindChild ("Character");
			// Restarting by name stops any walk still running, so only one FollowPath is active.
			StopCoroutine ("FollowPath");
			StartCoroutine ("FollowPath");
			OnUsed = false;
		}else{

			LaunchAStarExit();
			}
}
	bool checkPositionExit(Vector3 pos){
		return false;
	}
	/// <summary>
	/// On success the segment is appended to path and pathTotal, a new hop is pushed, and the
	/// search continues to the building or to another exit; on failure the target building is
	/// released and heroes get a warning.
	/// </summary>
	void OnNextPlotFound(Vector3[] _path,bool success){
		if (success) {
			PlotManager nextPlot = MyNextPlot(_path[_path.Length-1]);
			Vector3[] temp = new Vector3 [path.Length + _path.Length +1 ];
			path.CopyTo (temp, 0);
			_path.CopyTo (temp, path.Length);
			PathStock segment = new PathStock();
			segment.path = _path;
			// After the first segment, single-point segments are not stored.
			if (pathTotal.Count == 0|| (pathTotal.Count > 0 && _path.Length > 1)) {
				pathTotal.Add (segment);
			}

			path = temp;
			// The extra slot is a plot marker: x is the last character of the next plot's name as
			// a number and y is 99, so Plot3 after a point with z 4 gives (3, 99, 4). Only one
			// trailing digit is read.
			path [temp.Length - 1] = new Vector3 ((float)int.Parse(nextPlot.name.Substring(nextPlot.name.Length-1)),99,path [temp.Length - 2].z);
			// The current hop is copied into ancien as the parent, while currentBuildingAStar
			// itself is updated to start on the next plot.
			AStarData ancien = new AStarData ();
			ancien.EndPos = currentBuildingAStar.EndPos;
			ancien.StartPos = currentBuildingAStar.StartPos;
			ancien.parentAStar = currentBuildingAStar.parentAStar;
			ancien.PlotID = currentBuildingAStar.PlotID;
			currentBuildingAStar.StartPos = MyNextFakeHero (_path [_path.Length - 1]);
			currentBuildingAStar.parentAStar = ancien;
			currentBuildingAStar.PlotID = (int)nextPlot.CurrentID;
			entryFailed.Add (currentBuildingAStar.StartPos);
			if((int)_target.PlotID == currentBuildingAStar.PlotID){
				nextPlot.myPathRequest.RequestPath(currentBuildingAStar.StartPos , _target.Position, OnPathFoundBuilding);
			}else{
				LaunchAStarExit();
			}
		}else{
			path.Initialize();
			originalPlot.CBManager.GetBuildingAtPos(_target.Position).DontWaitForHero();
			originalPlot.CBManager.GetBuildingAtPos(_target.Position).CloseContext();
			if (IAmHero) {
				ProfileManager.SetWarningText ("warning_building_unreachable");
			}
		}
	}
	/// <summary>
	/// Finds pM's link in the direction GetPlotFromDirection gives for the target's plot; returns
	/// null when no link has that direction, otherwise a one-item list with its enter position.
	/// </summary>
	List<Vector3> EntryAvailableGoodDirection(PlotManager pM){
		List<Vector3> res = new List<Vector3> ();
		Vector3 TargetPlot = pM.CBManager.Plots.Find (y => y.CurrentID == _target.PlotID).transform.position;
		PlotManager.LinkAstars link = pM.linkAstars.Find (x=>x.direction == pM.GetPlotFromDirection (TargetPlot, pM.linkAstars));
		if (link == null) {
			return null;
		}
		res.Add (link.enter.transform.position);
		return res;
	}
	List<Vector3> EntryAvailable(PlotManager pM){
		List<Vector3> res = new List<Vector3> ();
		foreach (PlotManager.LinkAstars a in pM.linkAstars) {
			if (!entryFailed.Contains (a.enter.transform.position)) {
				res.Add (a.enter.transform.position);
			}
		}
		return res;
	}
	/// <summary>
	/// Requests a path from the current hop's start to the entry facing the target plot, answered
	/// by OnNextPlotFound; a null hop ends the search by clearing OnUsed.
	/// </summary>
	public void LaunchAStarExit(){
		if (currentBuildingAStar == null) {
			OnUsed = false;
			return;
		}
		// When the hop two back is on the same plot, the chain is cut back to it; a visit order of
		// plots 1, 2, 1 resumes from the first plot-1 hop.
		if (currentBuildingAStar.parentAStar != null && currentBuildingAStar.parentAStar.parentAStar != null && currentBuildingAStar.PlotID == currentBuildingAStar.parentAStar.parentAStar.PlotID) {
			currentBuildingAStar = currentBuildingAStar.parentAStar.parentAStar;
		}
		// Plots is indexed by PlotID here, so list order must match plot IDs.
		PlotManager temp = originalPlot.CBManager.Plots [currentBuildingAStar.PlotID];
		List<Vector3> prevue = EntryAvailableGoodDirection (temp);

		// With no link facing the target the search stops without clearing OnUsed.
		if (prevue == null) {
			return;
		}
		if (prevue.Count==0){
			currentBuildingAStar = currentBuildingAStar.parentAStar;
			if (currentBuildingAStar == null) {
				OnUsed = false;
				return;
			}
			LaunchAStarExit ();
		}else{
			entryFailed.Add (prevue[0]);
			if (temp.myPathRequest != null) {
				temp.myPathRequest.RequestPath (currentBuildingAStar.StartPos, prevue [0], OnNextPlotFound);
			}
		}
	}

	/// <summary>
	/// Starts a new search and always returns false; results come through the callbacks. The
	/// parent's parent must hold an A* child with a PathRequestManager and a PlotManager or
	/// FriendsPlotManager.
	/// </summary>
	public bool FindPath2(CityBuilderBuildingInGrid.PlotBuilding.BuildingData target,bool calculDistance = false,Vector3 _startPos = default(Vector3)){
		myHero = this.GetComponent<CityBuilderHero>();
		_target = target;
		pathEnd = false;
		finish = false;
		StopCoroutine ("FollowPath");
		path = new Vector3 [0];
		pathTotal.Clear ();
		aStarStartPos = new Vector3 (this.transform.position.x,0,this.transform.position.z);
		entryFailed.Clear ();
		aStarEndPos = target.Position;
		aStarEndPos.x -=0.5f;
		aStarEndPos.z += 0.5f;
		currentPlotAStar = transform.parent.parent.FindChild ("A*").GetComponent<PathRequestManager>();
		originalPlot = this.transform.parent.parent.GetComponent<PlotManager>();
		if (originalPlot == null) {
			originalPlotF = this.transform.parent.parent.GetComponent<FriendsPlotManager>();
		}
		currentBuildingAStar = new AStarData ();
		currentBuildingAStar.parentAStar = null;
		if(originalPlot!=null){
			currentBuildingAStar.PlotID = (int)originalPlot.CurrentID;
		}else{
			currentBuildingAStar.PlotID = (int)originalPlotF.CurrentID;
		}
		currentBuildingAStar.StartPos =  transform.position;
		currentBuildingAStar.EndPos = _target.Position;
		if((originalPlot!=null && target.PlotID == originalPlot.CurrentID) || (originalPlotF!=null && target.PlotID == originalPlotF.CurrentID)){
			countPlot = 0;
			// A zero vector means no start was given, so a start exactly at the origin falls back
			// to the unit's position.
			if(_startPos == default(Vector3)){
				currentPlotAStar.RequestPath (transform.position, aStarEndPos, this.OnPathFoundBuilding);
			}else{
				currentPlotAStar.RequestPath (_startPos, aStarEndPos, this.OnPathFoundBuilding);
			}
			return false;
		}
		LaunchAStarExit();
		return false;
		}

	void FixedUpdate () {
	}

	void Update(){
		if (myMesh == null) {
			myMesh = transform.FindChild ("mesh").gameObject;
			myMesh.transform.localPosition = new Vector3 (0, 0.1f, 0);
		}
	}

	/// <summary>
	/// Walks path waypoint by waypoint with MoveTowards, yielding each frame; every exit sets
	/// pathEnd, resets targetIndex and empties path.
	/// </summary>
	IEnumerator FollowPath(){ 
		// Peons get a random offset, so with the default 2 their speed lies between 1.7 and 2.5.
		mySpeed = IAmHero ? speedHero : speedPeon + Random.Range (-0.3f, 0.5f);
		float mySpeedPeon = mySpeed;
		if (path.Length > 0) {
			Vector3 currentWaypoint;
			// Index 0 is the start point, so walking begins at index 1 when there is more than one
			// point.
			if (path.Length > 1) {
				currentWaypoint = path [1];
				targetIndex = 1;
			} else {
				currentWaypoint = path [0];
			}
			if (myMesh != null) {
				myMesh.transform.LookAt (currentWaypoint);
				myMesh.transform.Rotate (0, 180, 0);
				myMesh.transform.eulerAngles = new Vector3 (0, myMesh.transform.eulerAngles.y, 0);
			}

			while (true) {
				// Also ends when the unit, offset by (0.5, 0, 0.5), equals the last waypoint.
				if (path == null || transform.position + new Vector3 (0.5f, 0, 0.5f) == path [path.Length - (path.Length == 0 ? 0 : 1)]) {
					pathEnd = true;
					targetIndex = 0;
					path = new Vector3[0];
					yield break;
				}
				// A plot marker switches to Plot{x}'s A* and skips to the next waypoint.
				if (currentWaypoint.y >= 10) {
					currentPlotAStar = this.transform.parent.parent.parent.FindChild ("Plot" + currentWaypoint.x).FindChild ("A*").GetComponent<PathRequestManager> ();
					targetIndex++;
					currentWaypoint = path [targetIndex];
				}
				// A waypoint counts as reached within squared distance 0.1, about 0.32 units; if
				// the unit has left the current A* plot, the first plot containing it supplies the
				// grid.
				if (Vector3.SqrMagnitude (transform.position - currentWaypoint) < 0.1f) {
					if (!currentPlotAStar.myPlot.PosIsInThisPlot (transform.position)) {
						foreach(PlotManager p in originalPlot.CBManager.Plots){
							if (p.PosIsInThisPlot (transform.position)) {
								currentPlotAStar = p.myPathRequest;
								break;
							}
						}
					}
					targetIndex++;
					// A grid penalty of 1 or less counts as road: a hero then moves at speedHero ×
					// factorSpeedOnRoad, 5 × 2 = 10 by default, while peons keep their speed.
					float penality = currentPlotAStar.pathfinding.grid.retrunPenalityGridAtThisPos (currentWaypoint);
					if (penality <= 1) {
						mySpeed = IAmHero ? speedHero * factorSpeedOnRoad : mySpeedPeon;
					} else {
						mySpeed = IAmHero ? speedHero : mySpeedPeon;
					}
					if (targetIndex >= path.Length) {
						pathEnd = true;
						targetIndex = 0;
						path = new Vector3[0];
						yield break;
					}
					currentWaypoint = path [targetIndex];
					// The mesh turns only when the new heading differs by 15 degrees or more.
					if (Mathf.Abs (Vector2.Angle (new Vector2 (myMesh.transform.forward.x, myMesh.transform.forward.z), new Vector2 (currentWaypoint.x - transform.position.x, currentWaypoint.z - transform.position.z))) >= 15 && myMesh != null) {
						myMesh.transform.LookAt (currentWaypoint);
						myMesh.transform.eulerAngles = new Vector3 (0, myMesh.transform.eulerAngles.y, 0);
						myMesh.transform.Rotate (0, 180, 0);
					}
				}
				if ((transform.position - currentWaypoint).sqrMagnitude > 0.0001f) {
					transform.position = Vector3.MoveTowards (transform.position, currentWaypoint, mySpeed * Time.smoothDeltaTime);
				} else {
					transform.position = currentWaypoint;
				}
				yield return null;
			}
		}
	}

	/// <summary>
	/// Draws the waypoints still ahead as red cubes joined by lines starting from the unit.
	/// </summary>
	public void OnDrawGizmos() {
		if (path != null) {
			
			for (int i = targetIndex; i < path.Length; i++) {
				Gizmos.color = Color.red;
				Gizmos.DrawCube (path [i], Vector3.one);

				if (i == targetIndex) {
					Gizmos.DrawLine (transform.position, path [i]);
				} else {
					Gizmos.DrawLine (path [i - 1], path [i]);
				}
			}
		}
	}
}
