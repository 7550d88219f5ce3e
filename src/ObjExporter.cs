/*
 * Serialises a MeshFilter's shared mesh into Wavefront OBJ text under a group named after the
 * filter. It writes the vertices, normals, UVs and then faces for every submesh, and can save that
 * text to a file.
 */
using UnityEngine;
using System.Text;
using System.IO;
using System.Globalization;

public class ObjExporter
{

    public static string MeshToString(MeshFilter mf)
    {
        Mesh m = mf.sharedMesh;
        StringBuilder sb = new StringBuilder();

        sb.Append("g ").Append(mf.name).Append("\n");
        foreach (Vector3 v in m.vertices)
        {
            // Invariant culture is used, since a comma decimal separator from the current culture
            // would produce invalid OBJ numbers.
            sb.Append(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}\n", v.x, v.y, v.z));
        }
        sb.Append("\n");
        foreach (Vector3 v in m.normals)
        {
            sb.Append(string.Format(CultureInfo.InvariantCulture, "vn {0} {1} {2}\n", v.x, v.y, v.z));
        }
        sb.Append("\n");
        // Unity's uv array holds Vector2 values, which convert implicitly to Vector3 with z = 0;
        // only x and y are written.
        foreach (Vector3 v in m.uv)
        {
            sb.Append(string.Format(CultureInfo.InvariantCulture, "vt {0} {1}\n", v.x, v.y));
        }
        for (int j = 0; j < m.subMeshCount; j++)
        {
            int[] tris = m.GetTriangles(j);
            for (int i = 0; i < tris.Length; i += 3)
            {
                // OBJ indices are 1-based, hence the +1. One index serves position, UV and normal
                // alike, because Unity stores all attributes per vertex.
                sb.Append(string.Format("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}\n", tris[i] + 1, tris[i + 1] + 1, tris[i + 2] + 1));
            }
        }
        return sb.ToString();
    }

    public static void MeshToFile(MeshFilter mf, string filename)
    {
        // StreamWriter creates or overwrites the file, and the using block flushes and closes it
        // even if writing throws.
        using (StreamWriter sw = new StreamWriter(filename))
        {
            sw.Write(MeshToString(mf));
        }

    }
}//end class
