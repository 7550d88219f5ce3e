using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A* over a plot's Grid, in steps of one cell along x or z, each costing the entered node's
/// movement penalty.
/// </summary>
public class Pathfinding : MonoBehaviour {
    public Grid grid;

    /// <summary>
    /// Returns startPos, the centres of the cells walked through, then targetPos; null when no
    /// walkable cells join them. The start and target cells may be taken, since units leave and
    /// enter buildings.
    /// </summary>
    public Vector3[] FindPath(Vector3 startPos, Vector3 targetPos) {
        Node startNode = grid.NodeFromWorldPoint(startPos);
        Node targetNode = grid.NodeFromWorldPoint(targetPos);

        Dictionary<Node, int> gCost = new Dictionary<Node, int>();
        Dictionary<Node, Node> parent = new Dictionary<Node, Node>();
        HashSet<Node> closedSet = new HashSet<Node>();
        PriorityQueue<Node, int> openSet = new PriorityQueue<Node, int>();
        gCost[startNode] = 0;
        openSet.Enqueue(startNode, 0);

        while (openSet.Count > 0) {
            Node current = openSet.Dequeue();
            if (current == targetNode) {
                return RetracePath(parent, startNode, targetNode, startPos, targetPos);
            }
            if (!closedSet.Add(current)) {
                continue;
            }
            foreach (Node neighbour in grid.GetNeighbours(current)) {
                if ((!neighbour.walkable && neighbour != targetNode) || closedSet.Contains(neighbour)) {
                    continue;
                }
                int cost = gCost[current] + neighbour.movementPenalty;
                if (!gCost.ContainsKey(neighbour) || cost < gCost[neighbour]) {
                    gCost[neighbour] = cost;
                    parent[neighbour] = current;
                    // Every remaining step is counted at road cost, so the estimate never
                    // overestimates and the first path reaching the target is the cheapest.
                    int h = (Mathf.Abs(neighbour.gridX - targetNode.gridX) + Mathf.Abs(neighbour.gridY - targetNode.gridY)) * Grid.roadPenalty;
                    openSet.Enqueue(neighbour, cost + h);
                }
            }
        }
        return null;
    }

    Vector3[] RetracePath(Dictionary<Node, Node> parent, Node startNode, Node targetNode, Vector3 startPos, Vector3 targetPos) {
        List<Vector3> waypoints = new List<Vector3>();
        waypoints.Add(targetPos);
        for (Node current = targetNode; current != startNode; ) {
            current = parent[current];
            if (current != startNode) {
                waypoints.Add(current.worldPosition);
            }
        }
        waypoints.Add(startPos);
        waypoints.Reverse();
        return waypoints.ToArray();
    }
}
