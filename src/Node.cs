/*
 * Holds one grid cell for the A* search: whether it can be crossed, its centre used as a waypoint,
 * its grid indices for the distance estimate, and its entry cost.
 */
using UnityEngine;

/// <summary>
/// One cell of a plot's pathfinding Grid.
/// </summary>
public class Node {
    public bool walkable;
    public Vector3 worldPosition;
    public int gridX;
    public int gridY;
    public int movementPenalty;

    public Node(Vector3 _worldPosition, int _gridX, int _gridY, int _movementPenalty) {
        // Cells start walkable; FindPath skips unwalkable neighbours unless one is the target
        // cell.
        walkable = true;
        worldPosition = _worldPosition;
        gridX = _gridX;
        gridY = _gridY;
        movementPenalty = _movementPenalty;
    }
}
