using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pathfinding nodes over one plot, one per cell of its GridSize x GridSize grid. Row x runs from
/// the plot's origin toward -x and column y toward +z, one world unit each, as in PlotManager.
/// </summary>
public class Grid : MonoBehaviour {
    // UnitV2 reads a penalty of 1 or less as road, where heroes walk factorSpeedOnRoad (2) times
    // faster, so a road cell costs half a ground cell.
    public const int roadPenalty = 1;
    public const int groundPenalty = 2;

    Node[,] grid;
    int gridSize;
    Vector3 origin;

    public int MaxSize {
        get { return grid == null ? 0 : grid.Length; }
    }

    public void Awake() {
        gridSize = CityBuilderProfileManager.GridSize;
    }

    public void CreateGrid(PlotManager plot) {
        origin = plot.transform.position;
        grid = new Node[gridSize, gridSize];
        for (int x = 0; x < gridSize; x++) {
            for (int y = 0; y < gridSize; y++) {
                grid[x, y] = new Node(origin + new Vector3(-x - 0.5f, 0, y + 0.5f), x, y, groundPenalty);
            }
        }
    }

    // worldPos is a building's origin: it covers size.x cells toward -x and size.y cells toward +z.
    public void ChangeGrid(Vector3 worldPos, Vector2 size, bool obstacle, bool path) {
        SetArea(worldPos, size, path, path ? roadPenalty : groundPenalty);
    }

    public void FreeGrid(Vector3 worldPos, Vector2 size) {
        SetArea(worldPos, size, true, groundPenalty);
    }

    void SetArea(Vector3 worldPos, Vector2 size, bool walkable, int penalty) {
        // The first cell is found from its centre, so a corner lying on a cell edge is not rounded
        // into the neighbour.
        Node first = NodeFromWorldPoint(worldPos + new Vector3(-0.5f, 0, 0.5f));
        for (int x = first.gridX; x < first.gridX + size.x; x++) {
            for (int y = first.gridY; y < first.gridY + size.y; y++) {
                grid[x, y].walkable = walkable;
                grid[x, y].movementPenalty = penalty;
            }
        }
    }

    // Points off the plot fall on its nearest edge cell.
    public Node NodeFromWorldPoint(Vector3 worldPos) {
        int x = Mathf.Clamp(Mathf.FloorToInt(origin.x - worldPos.x), 0, gridSize - 1);
        int y = Mathf.Clamp(Mathf.FloorToInt(worldPos.z - origin.z), 0, gridSize - 1);
        return grid[x, y];
    }

    public float retrunPenalityGridAtThisPos(Vector3 worldPos) {
        return NodeFromWorldPoint(worldPos).movementPenalty;
    }

    public List<Node> GetNeighbours(Node node) {
        List<Node> neighbours = new List<Node>();
        if (node.gridX > 0) neighbours.Add(grid[node.gridX - 1, node.gridY]);
        if (node.gridX < gridSize - 1) neighbours.Add(grid[node.gridX + 1, node.gridY]);
        if (node.gridY > 0) neighbours.Add(grid[node.gridX, node.gridY - 1]);
        if (node.gridY < gridSize - 1) neighbours.Add(grid[node.gridX, node.gridY + 1]);
        return neighbours;
    }
}
