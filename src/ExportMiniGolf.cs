/*
 * Serialises a mini-golf course hierarchy to XML when the scene starts, but only if Go is
 * assigned. Each direct child of Go becomes a track. Its mesh colliders, optional MiniGolfReward
 * settings and named children (modules, props, targets, endPoint) are read into MiniGolf data
 * objects. Modules are walked recursively, and each non-module object gets a texture name built
 * from the course code of the current track. The finished list is saved as exportTrack under
 * Assets/Resources/Mini Golf/XML.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;
using System.Runtime.InteropServices;

using static XMLStructure;

public class ExportMiniGolf : MonoBehaviour  
{
    public GameObject Go;


    /// <summary>
    /// Course code of the track being exported. ExportObj reads it, so it is set before that
    /// track's children are walked.
    /// </summary>
    private string current_course;

	void Start()
    {
        if(Go != null)
        {
            Export();
        }
    }


    #region Export

    void Export()
    {
        MiniGolf t = new MiniGolf();

        for (int i = 0; i < Go.transform.childCount; i++)
        {
            Transform track = Go.transform.GetChild(i);

            MiniGolf.track tmpTrack = new MiniGolf.track();

            tmpTrack.Id = track.name;

            // Relies on a fixed name layout: characters 6–7 are the course and character 9 is the
            // index. For example, "track_03_2" gives Course "03" and Index "2". Names shorter than
            // 10 characters make Substring throw.
            tmpTrack.Course = track.name.Substring(6, 2);
            tmpTrack.Index = track.name.Substring(9, 1);

            current_course = tmpTrack.Course;

            // A collider whose mesh name contains "edge" becomes the edge collider and every other
            // one the floor collider. If several share a kind, the last one read wins.
            MeshCollider[] meshCollider = track.GetComponents<MeshCollider>();
            foreach (MeshCollider mc in meshCollider)
            {
                if (mc.sharedMesh.name.Contains("edge"))
                {
                    tmpTrack.edgeCollider = mc.sharedMesh.name;
                }
                else
                {
                    tmpTrack.floorCollider = mc.sharedMesh.name;
                }
            }

            MiniGolfReward rewards = track.GetComponent<MiniGolfReward>();
            // Without a MiniGolfReward, the rewards, camera position and magnet offset keep their
            // defaults.
            if (rewards != null)
            {
                tmpTrack.Rewards = rewards.currentRewards;
                tmpTrack.CameraInitPos = rewards.CamPos;
                tmpTrack.magnetOffset = rewards.MagnetOffset;
            }

            for (int j = 0; j < track.transform.childCount; j++)
            {
                Transform currentChild = track.GetChild(j);
                // The checks run in order, so a name containing both "module" and "props" counts
                // as a module. Children matching none of the cases are ignored.
                if (currentChild.name.Contains("module"))
                {
                    tmpTrack.ListOfModule.Add(ExportModule(currentChild));
                }
                else if (currentChild.name.Contains("props"))
                {
                    // Assigned rather than appended, so a second "props" child replaces the first
                    // one's list.
                    tmpTrack.ListOfProps = ExportProps(currentChild);
                }

                else if (currentChild.name.Contains("target"))
                {
                    tmpTrack.ListOfTarget.Add(ExportTarget(currentChild));
                }

                else if (currentChild.name == "endPoint")
                {
                    tmpTrack.EndPoint = ExportEndPoint(currentChild);
                }
            }
            t.Tracks.Add(tmpTrack);
        }

        string dir = System.IO.Path.Combine("Assets", "Resources");
        dir = System.IO.Path.Combine(dir, "Mini Golf");
        dir = System.IO.Path.Combine(dir, "XML");
        XMLManager.SaveXml(dir, "exportTrack", t);
    }


    /// <summary>
    /// Stores only the local X/Z position, the X/Z scale (as MirrorX/MirrorZ) and the local Y
    /// angle. Height and X/Z rotation are not kept.
    /// </summary>
    MiniGolf.module ExportModule(Transform module)
    {
        MiniGolf.module tmp = new MiniGolf.module();
        tmp.Id = module.name;
        tmp.PosX = module.localPosition.x;
        tmp.PosZ = module.localPosition.z;
        tmp.MirrorX = module.localScale.x;
        tmp.MirrorZ = module.localScale.z;
        tmp.EulerAngleY = module.transform.localRotation.eulerAngles.y;

        for (int i = 0; i < module.childCount; i++)
        {
            Transform currentObj = module.GetChild(i);

            // Nested modules recurse. Every other child becomes an obj entry with a texture.
            if (currentObj.name.Contains("module"))
            {
                tmp.ListOfModule.Add(ExportModule(currentObj));
            }
            else
            {
                MiniGolf.obj currentO = ExportObj(currentObj);
                tmp.ListOfObject.Add(currentO);
            }
        }
        return tmp;
    }

    /// <summary>
    /// One entry per direct child, again keeping only the X/Z position and scale.
    /// </summary>
    List<MiniGolf.props> ExportProps(Transform parent)
    {
        List<MiniGolf.props> tmp = new List<MiniGolf.props>();

        for (int i = 0; i < parent.childCount; i++)
        {
            Transform currentObj = parent.GetChild(i);

            MiniGolf.props t = new MiniGolf.props();
            t.Id = currentObj.name;
            t.PosX = currentObj.localPosition.x;
            t.PosZ = currentObj.localPosition.z;
            t.ScaleX = currentObj.localScale.x;
            t.ScaleZ = currentObj.localScale.z;
            tmp.Add(t);
        }

        return tmp;
    }


    /// <summary>
    /// Unlike modules and props, the end point keeps all three position axes.
    /// </summary>
    MiniGolf.endPoint ExportEndPoint(Transform endPoint)
    {
        MiniGolf.endPoint res = new MiniGolf.endPoint();
        res.PosX = endPoint.transform.localPosition.x;
        res.PosY = endPoint.transform.localPosition.y;
        res.PosZ = endPoint.transform.localPosition.z;
        return res;
    }


    MiniGolf.target ExportTarget(Transform target)
    {
        MiniGolf.target res = new MiniGolf.target();
        res.Id = target.name;
        res.PosX = target.localPosition.x;
        res.PosY = target.localPosition.y;
        res.PosZ = target.localPosition.z;
        return res;
    }

    MiniGolf.obj ExportObj(Transform currentObj)
    {
        MiniGolf.obj currentO = new MiniGolf.obj();
        currentO.Id = currentObj.name;

        string type;
        // "floor_start" is tested first so it gets common_deco even though it also contains
        // "floor".
        if (currentObj.name == "floor_start")
        {
            type = "common_deco";
        }
        else if (!currentObj.name.Contains("ledge") && currentObj.name.Contains("edge") || currentObj.name.Contains("floor"))
        {
            type = "common";
        }
        else if (currentObj.name.Contains("spe"))
        {
            type = "spe";
        }
        else
        {
            type = "misc";
        }

        // Result is "theme" + course + "_" + type. For example, course "03" with type "common"
        // gives "theme03_common".
        string tex = "theme";
        tex += current_course;

        tex = tex + "_" + type;

        currentO.Texture = tex;
        return currentO;
    }
    #endregion

}
