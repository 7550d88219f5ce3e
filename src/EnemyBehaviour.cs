/*
 * Walks the enemy around its waypoints in a loop, pausing at each one. The Navigation component's
 * OnDestination event only raises a flag. Update then waits timeStayWP seconds, sends the next
 * waypoint and advances the index modulo the list length.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyBehaviour : MonoBehaviour {

	private int index;
	public float timeStayWP = 0.2f;
	private float timeRemaining;
	private bool OnDestination;

	public List<Transform> wayPoints;
    public Navigation nav;

	// Use this for initialization
	void Start () {
		index = 0;
		OnDestination = false;
		// Starting above timeStayWP makes the first arrival dispatch a waypoint at once, without a
		// pause.
		timeRemaining = timeStayWP + 1f;
        nav = GetComponent<Navigation>();
        nav.OnDestination += HandleOnDestination;
	}

    void HandleOnDestination()
    {
        OnDestination = true;
    }

    void OnDisable()
    {
        nav.OnDestination -= HandleOnDestination;
    }
	
	// Update is called once per frame
	void Update () {
		if (wayPoints.Count == 0 || !OnDestination)
			return;
		if (timeRemaining > timeStayWP){
            // The modulo wraps the index, so with 3 waypoints, index 4 targets wayPoints[1].
            nav.SetDestination(wayPoints[index % wayPoints.Count]);
			timeRemaining = 0;
			OnDestination = false;
			index++;
		}
		else
			timeRemaining += Time.deltaTime;
	}
}
