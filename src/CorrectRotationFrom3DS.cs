/*
 * Edit-mode tool that runs once per tick of launch. For each direct child of every listed parent
 * whose name lacks "module", it zeroes the world X angle and keeps the Y and Z angles.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CorrectRotationFrom3DS : MonoBehaviour 
{
    public enum axis {Top, Right, Forward};

    public axis Axis = axis.Top;
    public float angle;

    public List<GameObject> Parent;

    public bool launch = false;

	void Update () 
    {
        if (launch)
        {
            Launch();
        }
	}

    void Launch()
    {
        switch(Axis)
        {
            case axis.Top:
                break;

            case axis.Right:
                break;

            case axis.Forward:
                break;
        }

        foreach(GameObject go in Parent) 
        {
            if (go == null)
                break;

            // Only direct children are changed; grandchildren keep their rotation apart from what
            // they inherit.
            for(int i=0;i<go.transform.childCount;i++) 
            {
                Transform child = go.transform.GetChild(i);

                if (!child.name.Contains("module"))
                {
                    // eulerAngles is world-space, so the parent's rotation affects the values read
                    // here.
                    child.eulerAngles = new Vector3(0, child.eulerAngles.y, child.eulerAngles.z);
                }
            }
        }
        // Cleared so that Update does not reapply the correction every frame.
        launch = false;
    }
}
