/*
 * Edit-mode tool that merges the meshes of this object's descendants into one mesh on its own
 * MeshFilter and writes that mesh to an OBJ file. Ticking export makes the next Update run Combine
 * once and then clear the flag. Combine collects filters depth-first through recGetMeshFilter,
 * bakes each one's world matrix into the merge, and then hands the result to ObjExporter.
 */
using UnityEngine;
using System.Collections.Generic;


[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class CombineMesh : MonoBehaviour 
{
    /// <summary>
    /// Inspector trigger. Update clears it after one Combine, so each tick gives one export.
    /// </summary>
    public bool export = false;

	void Update () 
	{

        if(export)
        {
            Combine();
            export = false;
        }
	}

    void Combine()
    {
        List<MeshFilter> meshFilters = recGetMeshFilter(transform);
        CombineInstance[] combine = new CombineInstance[meshFilters.Count];

        for (int i = 0; i < meshFilters.Count; i++)
        {
            combine[i].mesh = meshFilters[i].sharedMesh;
            // Vertices are baked in world space, not relative to this object.
            combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
        }
        MeshFilter thisMeshFilter = GetComponent<MeshFilter>();
        // A fresh Mesh is assigned before combining, so the mesh previously shared by this filter
        // is not altered.
        thisMeshFilter.sharedMesh = new Mesh();
        thisMeshFilter.sharedMesh.CombineMeshes(combine);
        thisMeshFilter.sharedMesh.RecalculateBounds();

        // The file is named after the parent object, so this object needs a parent. For example, a
        // parent named "Hole1" gives ".../Track Props/Hole1.obj".
        ObjExporter.MeshToFile(thisMeshFilter, "Assets/FBX/Mini Golf/Track Props/" + transform.parent.name + ".obj");
    }

    List<MeshFilter> recGetMeshFilter(Transform t)
    {
        List<MeshFilter> m = new List<MeshFilter>();
        for (int i = 0; i < t.childCount; i++)
        {
            List<MeshFilter> ml = recGetMeshFilter(t.GetChild(i));
            foreach (MeshFilter t2 in ml)
            {
                if (t2 != null)
                {
                    m.Add(t2);
                }
            }
        }

        // Children come first and the node itself last; this object's own filter is left out, as
        // it holds the combined result.
        MeshFilter current = GetMeshFilter(t);
        if(current != null && t != transform)
                m.Add(current);
        return m;
        
    }

    MeshFilter GetMeshFilter(Transform t)
    {
        // Only this node is skipped when its name contains "water" (case-sensitive). Its children
        // are still visited by the recursion.
        if (t.name.Contains("water"))
            return null;
        return t.GetComponent<MeshFilter>();
    }
}
