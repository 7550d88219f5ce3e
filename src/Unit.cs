/*
 * Moves a character across a city grid made of plots, each plot with its own A* request manager.
 * FindPath is the entry point. When the target is in the unit's current plot, it asks that plot's
 * PathRequestManager for a single path. Otherwise LanchAllAstars sends requests toward the link
 * entrances of the plot, and OnPathFoundNextPlot adds each returned leg to a DataMultiPartel
 * record and recurses from the linked plot until a plot holding the target is reached. The final
 * leg goes either to OnPathFoundAndGo, which starts the FollowPath coroutine, or to
 * OnPathFoundDistance, which reports the path length to CityBuilderTaskInGame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Unit : MonoBehaviour
{
    public PathRequestManager myPartelAStars;
    public PlotManager fakePlotManager;
    public float speed = 20;
    public bool pathEnd;
    public float speedPeon = 2f;
    public float speedHero = 5f;
    public bool IAmHero = false;
    /// <summary>
    /// Waypoints walked by FollowPath, with targetIndex as the one being approached. Entries whose
    /// y is 10 or more are plot markers rather than positions.
    /// </summary>
    private Vector3[] path;
    private int targetIndex;
    List<int> idPlotNavigation = new List<int>();
    private XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData _target;
    private int indexPlot;
    private Vector3 fakeHero;
    private GameObject myMesh;
    /// <summary>
    /// One record per pending cross-plot branch. OnPathFoundNextPlot finds its branch by matching
    /// the returned path's first and last points against previousStartPos and previousEndPos.
    /// </summary>
    private List<DataMultiPartel> allDataMultiPlot;
    private bool _calculDistance;
    private Vector3 tPos;
    /// <summary>
    /// Set once a final path has been delivered, so LanchAllAstars stops the remaining branches
    /// from going further.
    /// </summary>
    private bool finish;
    private CityBuilderHero myHero;

    /// <summary>
    /// deap counts the plots a branch has crossed, and pathTotal holds the waypoints and markers
    /// gathered so far.
    /// </summary>
    public class DataMultiPartel
    {
        public PlotManager parent;
        public Vector3[] pathTotal;
        public int deap;
        public int valide;
        public Vector3 previousStartPos;
        public Vector3 previousEndPos;
    }

    public void LanchAllAstars(Vector3 _fakeHero, PlotManager _fakePlotManager, PathRequestManager _myPartelAStars, DataMultiPartel myParent)
    {
        // Several branches can be in flight at once; after one reaches the target, later ones
        // return here.
        if (finish)
            return;
        if (PlayerAndTargetInSamePlot(_fakeHero, tPos))
        {
            if (!_calculDistance)
            {
                // Read now into a local, so the lambda sets path to this branch's route even if
                // another branch writes the shared field first.
                var routeSoFar = myParent.pathTotal;
                _myPartelAStars.RequestPath(_fakeHero, tPos, (newPath, pathSuccessful) => { path = routeSoFar; OnPathFoundAndGo(newPath, pathSuccessful); });
            }
            else
            {
                // In distance mode path is set before the request returns; OnPathFoundDistance
                // then clears it without reading it.
                path = myParent.pathTotal;
                _myPartelAStars.RequestPath(_fakeHero, tPos, OnPathFoundDistance);
            }
        }
        else
        {
            // Not yet in the target's plot: start one branch per link. A link is skipped when its
            // plot equals myParent.parent; nothing runs when myParent is null.
            for (int i = 0; i < _fakePlotManager.linkAstars.Count; i++)
            {
                if (myParent != null && _fakePlotManager.linkAstars[i].plot != myParent.parent)
                {
                    DataMultiPartel data = new DataMultiPartel();
                    // Children of the starting record keep a null parent, so no link is skipped
                    // one level down; deeper children store the plot they are leaving.
                    if (myParent.deap == 0)
                    {
                        data.parent = null;
                    }
                    else
                    {
                        data.parent = _fakePlotManager;
                    }
                    data.deap = myParent.deap + 1;
                    data.pathTotal = new Vector3[0];
                    
                                                
                    // The child shares the parent's array; OnPathFoundNextPlot replaces it with a
                    // new, longer array, so siblings sharing it are not altered.
                    if (myParent.pathTotal != null && myParent.pathTotal.Length > 0)
                    {
                        data.pathTotal = myParent.pathTotal;
                    }
                    

                    // The start is stored with y 0, and the callback matches records by exact
                    // equality against the returned path's first point.
                    _fakeHero.y = 0;
                    data.previousStartPos = _fakeHero;

                    data.previousEndPos = _fakePlotManager.linkAstars[i].enter.transform.position;


                    allDataMultiPlot.Add(data);
                    _myPartelAStars.RequestPath(_fakeHero, _fakePlotManager.linkAstars[i].enter.transform.position, OnPathFoundNextPlot);
                }
            }
        }
    }
    /// <summary>
    /// Scans every plot of CBManager and returns the plot of the first link whose entrance lies
    /// exactly at the given point, or null if none does.
    /// </summary>
    public PlotManager MyNextPlot(Vector3 exit)
    {
        PlotManager p = null;
        for (int i = 0; i < fakePlotManager.CBManager.Plots.Count; i++)
        {
            var link = fakePlotManager.CBManager.Plots[i].linkAstars.Find(x => x.enter.transform.position == exit);
            if (link != null)
            {
                return link.plot;
            }
        }
        return p;
    }
    /// <summary>
    /// Finds the link whose exit lies exactly at the given point and returns that link's entrance;
    /// the search for the next plot starts there. Returns (-1,-1,-1) when no link matches.
    /// </summary>
    public Vector3 MyNextFakeHero(Vector3 exit)
    {
        Vector3 v = Vector3.one * -1;
        for (int i = 0; i < fakePlotManager.CBManager.Plots.Count; i++)
        {
            var link = fakePlotManager.CBManager.Plots[i].linkAstars.Find(x => x.exit.transform.position == exit);
            if (link != null)
            {
                v = link.enter.transform.position;
                
                return v;
            }
        }
        return v;
    }
    public void OnPathFoundNextPlot(Vector3[] newPath, bool pathSuccessful)
    {

        
        if (pathSuccessful)
        {
            // The branch is found by exact start and end points; if two records share both, the
            // first one added is used.
            var myparetnt = allDataMultiPlot.Find(x => x.previousStartPos == newPath[0] && x.previousEndPos == newPath[newPath.Length - 1]);
            var p = MyNextPlot(newPath[newPath.Length - 1]);
            
            // One extra slot holds a plot marker. Example: 5 stored points and a 3-point leg give
            // 9 slots, with the leg at 5–7 and the marker at 8.
            Vector3[] nextPath = new Vector3[myparetnt.pathTotal.Length + newPath.Length + 1];
            myparetnt.pathTotal.CopyTo(nextPath, 0);
            newPath.CopyTo(nextPath, myparetnt.pathTotal.Length);
            myparetnt.pathTotal = nextPath;

            // The marker's x is the last character of the next plot's name read as a number (a
            // plot named "Plot3" gives 3), y is 99 so FollowPath's y >= 10 test sees it, and z
            // copies the leg's final z.
            nextPath[nextPath.Length - 1] = new Vector3(int.Parse(p.name.Substring(p.name.Length - 1)), 99, myparetnt.pathTotal[nextPath.Length - 2].z);


            // Recurses from the paired entrance in the next plot, using that plot's own request
            // manager.
            LanchAllAstars(MyNextFakeHero(newPath[newPath.Length - 1]), MyNextPlot(newPath[newPath.Length - 1]), MyNextPlot(newPath[newPath.Length - 1]).myPathRequest, myparetnt);

        }
       
    }
    /// <summary>
    /// Divides x and z by the grid size and compares the truncated quotients. The sign check is
    /// needed because the int cast truncates toward zero: with size 10, x values 5 and -5 give 0.5
    /// and -0.5, both truncating to 0, but their signs differ, so the result is false.
    /// </summary>
    public bool PlayerAndTargetInSamePlot(Vector3 fakeHero, Vector3 target)
    {
        float xheroPlot = 0;
        float zheroPlot = 0;

        
        xheroPlot = fakeHero.x / CityBuilderProfileManager.GridSize;
        zheroPlot = fakeHero.z / CityBuilderProfileManager.GridSize;

        float xtargetPlot = 0;
        float ztargetPlot = 0;

        xtargetPlot = target.x / CityBuilderProfileManager.GridSize;
        ztargetPlot = target.z / CityBuilderProfileManager.GridSize;

        bool xBool = false;
        bool zBool = false;
        if ((xheroPlot >= 0 && xtargetPlot >= 0) || (xheroPlot < 0 && xtargetPlot < 0))
        {
            
            if ((int)xheroPlot == (int)xtargetPlot)
            {
                xBool = true;
            }

        }

        if ((zheroPlot >= 0 && ztargetPlot >= 0) || (zheroPlot < 0 && ztargetPlot < 0))
        {
            
            if ((int)zheroPlot == (int)ztargetPlot)
            {
                zBool = true;
            }

        }

        if (xBool && zBool)
            return true;
        else
            return false;

    }
    /// <summary>
    /// Returns true only for a hero already standing on the target. In every other case the result
    /// arrives through a callback and the method returns false.
    /// </summary>
    public bool FindPath(XMLStructure.CityBuilderBuildingInGrid.PlotBuilding.BuildingData target, bool calculDistance = false)
    {
        if (IAmHero)
        {
            myHero = GetComponent<CityBuilderHero>();
        }
        else
        {
            // A peon's speed is drawn again on every call, between 2 and 3.5.
            speedPeon = UnityEngine.Random.Range(2, 3.5f);
        }
        targetIndex = 0;
        _target = target;
        tPos = target.Position;

        indexPlot = 0;
        

        // Created lazily, then cleared so that callbacks for the new search cannot match records
        // from an earlier search.
        if (allDataMultiPlot == null)
            allDataMultiPlot = new List<DataMultiPartel>();

        path = new Vector3[0];


        fakeHero = new Vector3(transform.position.x, 0, transform.position.z);
        _calculDistance = calculDistance;
        finish = false;
        // Both managers are read from the grandparent transform, so the unit must sit two levels
        // below its plot object.
        myPartelAStars = transform.parent.parent.FindChild("A*").GetComponent<PathRequestManager>();
        fakePlotManager = transform.parent.parent.GetComponent<PlotManager>();

        allDataMultiPlot.Clear();
        // Compares the numbers that follow the first four characters of the target's plot ID and
        // of the plot's name.
        if (int.Parse(target.PlotID.ToString().Substring(4)) == int.Parse(fakePlotManager.name.Substring(4)))//on est deja dans le même plot
        {
            // Exact equality with the flattened position. A hero returns here; a non-hero
            // continues and still issues a request.
            if (fakeHero == tPos)
            {
                pathEnd = true;
                targetIndex = 0;
                path = new Vector3[0];
                if (!calculDistance && IAmHero)
                    myHero.myTaskManager.LaunchTaskAfterAstar();
                if (IAmHero)
                    return true;

            }
            if (!calculDistance)
                myPartelAStars.RequestPath(fakeHero, tPos, OnPathFoundAndGo);
            else
                myPartelAStars.RequestPath(fakeHero, tPos, OnPathFoundDistance);
            return false;
        }

        // The cross-plot search starts from the unflattened position; LanchAllAstars zeroes y for
        // the records it creates.
        fakeHero = transform.position;
        DataMultiPartel myData = new DataMultiPartel();
        myData.deap = 0;
        myData.parent = null;
        myData.pathTotal = new Vector3[0];
        myData.valide = -1;
        myData.previousStartPos = fakeHero;

        allDataMultiPlot.Add(myData);

        
        LanchAllAstars(fakeHero, fakePlotManager, myPartelAStars, allDataMultiPlot[0]);
        return false;
    }
    

    /// <summary>
    /// Subtracts pos.x from the unit's x and adds pos.y to its z. Example: a unit at x 10, z 4 with
    /// pos (2,3) gives (8,0,7).
    /// </summary>
    public Vector3 GetPositionInWorld(Vector2 pos)
    {
        var x = transform.position.x - pos.x;
        var z = transform.position.z + pos.y;
        return new Vector3(x, 0, z);
    }

    /// <summary>
    /// Adds at most one direction per axis; a zero component adds nothing, so a zero vector leaves
    /// the list unchanged.
    /// </summary>
    public void TargetDirection(List<PlotManager.Direction> directions, Vector3 directionCible)
    {
        if (directionCible.x > 0)
        {
            PlotManager.Direction d1 = PlotManager.Direction.right;
            directions.Add(d1);
        }
        if (directionCible.x < 0)
        {
            PlotManager.Direction d1 = PlotManager.Direction.left;
            directions.Add(d1);
        }
        if (directionCible.z > 0)
        {
            PlotManager.Direction d1 = PlotManager.Direction.up;
            directions.Add(d1);
        }
        if (directionCible.z < 0)
        {
            PlotManager.Direction d1 = PlotManager.Direction.down;
            directions.Add(d1);
        }
    }
    /// <summary>
    /// The same sign-aware grid test as the Vector3 overload, using the target object's position.
    /// </summary>
    public bool PlayerAndTargetInSamePlot(Vector3 fakeHero, GameObject target)
    {

        float xheroPlot = 0;
        float zheroPlot = 0;

        
        xheroPlot = fakeHero.x / CityBuilderProfileManager.GridSize;
        zheroPlot = fakeHero.z / CityBuilderProfileManager.GridSize;

        float xtargetPlot = 0;
        float ztargetPlot = 0;

        xtargetPlot = target.transform.position.x / CityBuilderProfileManager.GridSize;
        ztargetPlot = target.transform.position.z / CityBuilderProfileManager.GridSize;
        bool xBool = false;
        bool zBool = false;
        if ((xheroPlot >= 0 && xtargetPlot >= 0) || (xheroPlot < 0 && xtargetPlot < 0))
        {
            if ((int)xheroPlot == (int)xtargetPlot)
            {
                xBool = true;
            }

        }

        if ((zheroPlot >= 0 && ztargetPlot >= 0) || (zheroPlot < 0 && ztargetPlot < 0))
        {
            if ((int)zheroPlot == (int)ztargetPlot)
            {
                zBool = true;
            }

        }

        if (xBool && zBool)
            return true;
        else
            return false;

    }
    /// <summary>
    /// Appends the leg plus a marker whose x is idPlotNavigation[indexPlot], then advances
    /// indexPlot, so the ids are used in the order the legs arrive.
    /// </summary>
    public void OnPathFound(Vector3[] newPath, bool pathSuccessful)
    {
        if (pathSuccessful)
        {


            Vector3[] nextPath = new Vector3[path.Length + newPath.Length + 1];
            path.CopyTo(nextPath, 0);
            newPath.CopyTo(nextPath, path.Length);
            path = nextPath;

            path[nextPath.Length - 1] = new Vector3(idPlotNavigation[indexPlot], 99, 0);
            indexPlot++;

        }

    }

    /// <summary>
    /// Reports instead of moving. An empty path sends length 0, a zero position and true; otherwise
    /// it sends the length and the last point with false.
    /// </summary>
    public void OnPathFoundDistance(Vector3[] newPath, bool pathSuccessful)
    {
        if (pathSuccessful)
        {
            pathEnd = false;
            finish = true;
            if (newPath.Length == 0)
            {
                GetComponent<CityBuilderTaskInGame>().CompareDistBuilding(newPath.Length, Vector3.zero, true);
            }
            else
            {
                GetComponent<CityBuilderTaskInGame>().CompareDistBuilding(newPath.Length, newPath[newPath.Length - 1], false);
            }

            path = new Vector3[0];
        }

    }

    public void OnPathFoundAndGo(Vector3[] newPath, bool pathSuccessful)
    {

        // Unity's overloaded == treats a destroyed object as null, so a callback that arrives
        // after destruction stops here.
        if (this == null || gameObject == null)
            return;
        if (pathSuccessful && gameObject.activeSelf)
        {

            finish = true;



            var x = path;
            var y = newPath;

            // The accumulated cross-plot route comes first, followed by the final leg, with no
            // marker after it.
            Vector3[] nextPath = new Vector3[x.Length + y.Length];
            x.CopyTo(nextPath, 0);
            y.CopyTo(nextPath, x.Length);
            path = nextPath;


            pathEnd = false;
            if (IAmHero)
                myHero.myTaskManager.LaunchTaskAfterAstar();
            // Stopping the coroutine before starting it keeps a single FollowPath walking the
            // path.
            StopCoroutine("FollowPath");
            StartCoroutine("FollowPath");


        }
    }

    public void GoTarget(Vector3 _target)
    {

        // Requests a path from the current position; OnPathFound appends it with a marker.
        myPartelAStars.RequestPath(transform.position, _target, OnPathFound);
    }

    /// <summary>
    /// Draws the remaining waypoints from targetIndex on, with a line from the unit to the waypoint
    /// it is heading for.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (path != null)
        {
            for (int i = targetIndex; i < path.Length; i++)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawCube(path[i], Vector3.one);
                if (i == targetIndex)
                {
                    Gizmos.DrawLine(transform.position, path[i]);
                }
                else
                {
                    Gizmos.DrawLine(path[i - 1], path[i]);
                }
            }
        }
    }
    /// <summary>
    /// Issues the request before changing the fields, so it uses the current plot's start and
    /// manager. It then moves the search state to the link's exit, request manager and plot, and
    /// records the new plot's number for OnPathFound.
    /// </summary>
    private void CalculateNextPLotPath(int i)
    {
        myPartelAStars.RequestPath(fakeHero, fakePlotManager.linkAstars[i].enter.transform.position, OnPathFound);
        fakeHero = fakePlotManager.linkAstars[i].exit.transform.position;
        myPartelAStars = fakePlotManager.linkAstars[i].nextRequest;
        fakePlotManager = fakePlotManager.linkAstars[i].plot;

        idPlotNavigation.Add(int.Parse(fakePlotManager.name.Substring(4)));
    }
    IEnumerator FollowPath()
    {

        // With two or more waypoints, the walk starts at index 1 and skips the first point.
        if (path.Length > 0)
        {
            Vector3 currentWaypoint;
            if (path.Length > 1)
            {
                currentWaypoint = path[1];
                targetIndex = 1;
            }
            else
            {
                currentWaypoint = path[0];
            }
            myMesh.transform.LookAt(currentWaypoint);
            myMesh.transform.Rotate(0, 180, 0);
            myMesh.transform.eulerAngles = new Vector3(0, myMesh.transform.eulerAngles.y, 0);
            while (true)
            {
                // Ends when the position offset by half a cell exactly equals the final waypoint,
                // or when path has been set to null.
                if (path == null || transform.position + new Vector3(0.5f, 0, 0.5f) == path[path.Length - 1])
                {
                    pathEnd = true;
                    targetIndex = 0;
                    path = new Vector3[0];
                    yield break;
                }
                

                // Marker waypoint: the unit is re-parented under Character of the plot named by x,
                // then moves on to the next entry without walking toward the marker.
                if (currentWaypoint.y >= 10)
                {
                    transform.parent = transform.parent.parent.parent.FindChild("Plot" + currentWaypoint.x).FindChild("Character");
                    targetIndex++;
                    currentWaypoint = path[targetIndex];
                }
                if (transform.position == currentWaypoint)
                {
                    targetIndex++;
                    
                    if (targetIndex >= path.Length)
                    {
                        pathEnd = true;
                        targetIndex = 0;
                        path = new Vector3[0];

                        yield break;
                    }
                    currentWaypoint = path[targetIndex];
                    // Turns only toward points with y of 50 or below, so the mesh does not face a
                    // marker.
                    if (currentWaypoint.y <= 50)
                    {
                        myMesh.transform.LookAt(currentWaypoint);
                        myMesh.transform.eulerAngles = new Vector3(0, myMesh.transform.eulerAngles.y, 0);
                        myMesh.transform.Rotate(0, 180, 0);
                    }


                }
                // Moves one step per frame at the hero or peon speed, scaled by frame time.
                transform.position = Vector3.MoveTowards(transform.position, currentWaypoint, IAmHero ? speedHero * Time.deltaTime : speedPeon * Time.deltaTime);

                yield return null;
            }
        }

    }

    void Update()
    {
        // The mesh child is looked up on first use and lifted slightly above the ground.
        if (myMesh == null)
        {
            myMesh = transform.FindChild("mesh").gameObject;
            myMesh.transform.localPosition = new Vector3(0, 0.1f, 0);
        }
    }
}
