using System.Linq;
using UnityEngine;
using Xunit;

public class PathfindingTests
{
    // A plot at the origin with its "A*" child, joined as PlotManager's scene object holds them.
    static PathRequestManager NewPlot()
    {
        Engine.Quit();
        PlotManager plot = new GameObject("Plot1", typeof(PlotManager)).GetComponent<PlotManager>();
        GameObject astar = new GameObject("A*", typeof(Grid), typeof(Pathfinding), typeof(PathRequestManager));
        astar.transform.SetParent(plot.transform);
        plot.MyGrid = astar.GetComponent<Grid>();
        plot.myPathRequest = astar.GetComponent<PathRequestManager>();
        plot.myPathRequest.myPlot = plot;
        plot.myPathRequest.pathfinding = astar.GetComponent<Pathfinding>();
        plot.myPathRequest.pathfinding.grid = plot.MyGrid;
        plot.MyGrid.CreateGrid(plot);
        return plot.myPathRequest;
    }

    // Cell (row, column) of the plot: rows run toward -x, columns toward +z.
    static Vector3 Cell(int row, int column) => new Vector3(-row - 0.5f, 0, column + 0.5f);

    static (Vector3[] path, bool found) Request(PathRequestManager prm, Vector3 from, Vector3 to)
    {
        (Vector3[], bool) result = (null, false);
        bool called = false;
        prm.RequestPath(from, to, (p, ok) => { result = (p, ok); called = true; });
        Engine.RunUntil(() => called, 5);
        Assert.True(called);
        return result;
    }

    [Fact]
    public void PathGoesAroundBuildingsAndThroughFreedCells()
    {
        PathRequestManager prm = NewPlot();
        Grid grid = prm.myPlot.MyGrid;
        // A wall on row 5, columns 0..18: the only way through is column 19.
        grid.ChangeGrid(new Vector3(-5, 0, 0), new Vector2(1, 19), false, false);
        var (path, found) = Request(prm, Cell(2, 5), Cell(8, 5));
        Assert.True(found);
        Assert.All(path, p => Assert.True(grid.NodeFromWorldPoint(p).walkable));
        Assert.Contains(path, p => grid.NodeFromWorldPoint(p) == grid.NodeFromWorldPoint(Cell(5, 19)));

        // Closing the gap leaves no path.
        grid.ChangeGrid(new Vector3(-5, 0, 19), new Vector2(1, 1), true, false);
        (path, found) = Request(prm, Cell(2, 5), Cell(8, 5));
        Assert.False(found);
        Assert.Empty(path);

        // A destroyed building's cell is walkable again.
        grid.FreeGrid(new Vector3(-5, 0, 5), new Vector2(1, 1));
        (path, found) = Request(prm, Cell(2, 5), Cell(8, 5));
        Assert.True(found);
        Assert.Contains(path, p => grid.NodeFromWorldPoint(p) == grid.NodeFromWorldPoint(Cell(5, 5)));
        Engine.Quit();
    }

    [Fact]
    public void RoadCostsLessThanGround()
    {
        PathRequestManager prm = NewPlot();
        Grid grid = prm.myPlot.MyGrid;
        // A road on row 1, columns 0..10, beside the straight line along row 0.
        grid.ChangeGrid(new Vector3(-1, 0, 0), new Vector2(1, 11), false, true);
        Assert.True(grid.retrunPenalityGridAtThisPos(Cell(1, 3)) < grid.retrunPenalityGridAtThisPos(Cell(0, 3)));
        var (path, found) = Request(prm, Cell(0, 0), Cell(0, 10));
        Assert.True(found);
        Assert.True(path.Count(p => grid.NodeFromWorldPoint(p) == grid.NodeFromWorldPoint(Cell(1, (int)p.z))) >= 9);
        Engine.Quit();
    }

    // The hero is sent as a leisure building's Start sends it (StartActivity); the path it then
    // walks must cross only free cells of the plots it goes through, and it must get there.
    static void Walk(CityBuilderManager cm, CityBuilderHero hero, Building target)
    {
        hero.myHeroSave.busy = false;
        Assert.Equal(1, hero.myTaskManager.StartActivity(target.transform.position, 1));
        System.Reflection.FieldInfo walked = typeof(UnitV2).GetField("path", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Vector3[] path = null;
        Assert.True(Engine.RunUntil(() => (path = (Vector3[])walked.GetValue(hero.myUnit)).Length > 0, 5));
        foreach (Vector3 p in path.Skip(1).SkipLast(1))
            Assert.True(cm.Plots.First(plot => plot.PosIsInThisPlot(p)).MyGrid.NodeFromWorldPoint(p).walkable, p + " is taken");
        Assert.True(Engine.RunUntil(() => hero.myUnit.pathEnd, 30));
        Assert.True(Vector3.Distance(hero.transform.position, target.transform.position) < 1);
    }

    [Fact]
    public void HeroWalksToABuildingOnItsPlotAndOnAnother()
    {
        CityBuilderManager cm = OfflineCamping.Loaded();
        // The first frames of play restore the heroes' saved tasks.
        Engine.RunUntil(() => false, 1);
        CityBuilderHero hero = cm.BuilderHerosManager.Heros[0];
        Building rock = cm.Plots[1].Buildings.Single();

        // The hero spawns on the relic, whose 2x2 cells fill Plot1's corner so that A* can't leave
        // them: it is put on free cells, then sent on its plot (Plot2) and from Plot1 to Plot2.
        hero.transform.parent = cm.Plots[1].transform.Find("Character");
        hero.transform.position = cm.Plots[1].transform.position + Cell(10, 10);
        Walk(cm, hero, rock);

        hero.transform.parent = cm.Plots[0].transform.Find("Character");
        hero.transform.position = Cell(10, 10);
        Walk(cm, hero, rock);
        Assert.Equal(cm.Plots[1].transform, hero.transform.parent.parent);
        Scenes.Offline = false;
        Engine.Quit();
    }
}
