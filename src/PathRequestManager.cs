using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Queues path requests on one plot's A* object and answers them on the next frames. The callback
/// gets the waypoints and true, or an empty array and false when no path exists.
/// </summary>
public class PathRequestManager : MonoBehaviour {
    struct PathRequest {
        public Vector3 start;
        public Vector3 end;
        public Action<Vector3[], bool> callback;
    }

    public PlotManager myPlot;
    public Pathfinding pathfinding;

    Queue<PathRequest> requests = new Queue<PathRequest>();

    public void RequestPath(Vector3 start, Vector3 end, Action<Vector3[], bool> callback) {
        requests.Enqueue(new PathRequest { start = start, end = end, callback = callback });
    }

    void Update() {
        // Requests made by the callbacks wait for the next frame.
        for (int i = requests.Count; i > 0; i--) {
            PathRequest request = requests.Dequeue();
            Vector3[] path = pathfinding.FindPath(request.start, request.end);
            request.callback(path ?? new Vector3[0], path != null);
        }
    }
}
