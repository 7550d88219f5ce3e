/*
 * Static helpers that flip how a mesh faces. ReverseNormals negates each normal and reverses the
 * winding of each triangle in every submesh. ReverseTangentsW flips tangent handedness, and
 * ReverseMeshTriangles reverses the whole index array.
 */
using System;
using UnityEngine;

public class ReverseNormal : MonoBehaviour
{
    public static void ReverseNormals(Mesh mesh)
    {
        if(mesh!=null)
        {
            Vector3[] normals = mesh.normals;
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = -normals[i];
            }
            mesh.normals = normals;

            for (int m = 0; m < mesh.subMeshCount; m++)
            {
                int[] triangles = mesh.GetTriangles(m);
                for (int i = 0; i < triangles.Length; i += 3)
                {
                    // Swapping the first two indices turns (a,b,c) into (b,a,c), which is the same
                    // triangle with opposite winding. Back-face culling then shows the other side.
                    int temp = triangles[i + 0];
                    triangles[i + 0] = triangles[i + 1];
                    triangles[i + 1] = temp;
                }
                // Written back per submesh, so each submesh keeps its own index list.
                mesh.SetTriangles(triangles, m);
            }
        }
    }

    public static void ReverseTangentsW(Mesh mesh)
    {
        Vector4[] tangents = mesh.tangents;
        for (int i = 0; i < tangents.Length; i++)
        {
            // The sign of w sets the bitangent direction. Negating it mirrors the bitangent to
            // match the flipped faces.
            tangents[i].w = tangents[i].w * -1.0f;
        }
        mesh.tangents = tangents;
    }

    public static void ReverseMeshTriangles(Mesh m)
    {
        int[] triangles = m.triangles;
        // Reversing the whole array flips both the winding and the order of the triangles. For
        // example, (0,1,2,3,4,5) becomes the triangles (5,4,3) and (2,1,0).
        Array.Reverse(triangles);
        m.triangles = triangles;
    }
}
