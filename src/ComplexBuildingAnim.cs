/*
 * Drives a per-level blend-shape animation on a skinned mesh. Play or PlayInSocial selects the
 * shape named after the parent object plus ".lvl_" and Lvl, then Update animates it every frame
 * while playing. Stop sets that shape back to full weight and clears the animation shapes. The
 * shapes that follow the level shape act as animation frames: a simple animation holds the next
 * one at full weight, and a non-simple one cross-fades the next two in a loop. Obstacles instead
 * grow their level shape once from 0 to 100, and the special animation also drives a projector
 * Animator found under the building's HolderGUI.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using static XMLStructure;
using static XMLStructure.Currencies;
using static XMLStructure.CityBuilderBuildingInGrid;
using static NetworkLowAPI;


[RequireComponent(typeof(SkinnedMeshRenderer))]
public class ComplexBuildingAnim : MonoBehaviour
{
    public SkinnedMeshRenderer sMR;
    public int Lvl { get; set; }
    bool play;
    int idx;
    float value;
    /// <summary>
    /// Seconds for value to travel from 0 to 100.
    /// </summary>
    public float time = 1.5f;
    public bool simpleAnim {get; set;}
    public bool specialAnim {get; set;}
    public bool IsFlip { get; set; }
    Animator projector;

    public void Play()
    {
        play = true;
        if (specialAnim)
        {
            projector = transform.parent.GetComponent<Building>().HolderGUI.FindChild("projectorHolder").GetComponent<Animator>();
            // A flipped building turns the projector by -90 degrees around z.
            if (IsFlip)
                projector.transform.localRotation = Quaternion.Euler(0, 0, -90);
            else
                projector.transform.localRotation = Quaternion.Euler(0, 0, 0);
        }
        idx = sMR.sharedMesh.GetBlendShapeIndex(transform.parent.name + ".lvl_" + Lvl);
        value = 0.0f;

        IsObstacle = sMR.transform.parent.GetComponent<Building>() is CityBuilderObstacle;
    }

        public void PlayInSocial()
        {
            play = true;
            if (specialAnim)
            {
                projector = transform.parent.GetComponent<Building>().HolderGUI.FindChild("projectorHolder").GetComponent<Animator>();
                if (IsFlip)
                    projector.transform.localRotation = Quaternion.Euler(0, 0, -90);
                else
                    projector.transform.localRotation = Quaternion.Euler(0, 0, 0);
            }
            // At level 0 the level is recovered from the mesh. The first shape at full weight
            // supplies it from the last character of its name: a name ending "lvl_3" sets Lvl to
            // 3. Only that one character is read.
            if (Lvl == 0)
            {
                for (int i = 0; i < sMR.sharedMesh.blendShapeCount; ++i)
                {
                    if (sMR.GetBlendShapeWeight(i) == 100.0f)
                    {
                        Lvl = int.Parse(sMR.sharedMesh.GetBlendShapeName(i).Substring(sMR.sharedMesh.GetBlendShapeName(i).Length - 1));
                        break;
                    }
                }
            }
            idx = sMR.sharedMesh.GetBlendShapeIndex(transform.parent.name + ".lvl_" + Lvl);
            value = 0.0f;

            IsObstacle = sMR.transform.parent.GetComponent<Building>() is CityBuilderObstacle;
        }

    public bool IsPlaying()
    {
        return play;
    }

    /// <summary>
    /// Returns without touching weights when no shape matches the level. The level shape goes back
    /// to 100 and obstacles stop there. Other buildings zero the frame at idx + 1, hide the
    /// projector and, for non-simple animations, zero idx + 2.
    /// </summary>
    public void Stop()
    {
        play = false;
        idx = sMR.sharedMesh.GetBlendShapeIndex(transform.parent.name + ".lvl_" + Lvl);

        if (idx == -1)
            return;

        sMR.SetBlendShapeWeight(idx ,100);

        if (IsObstacle)
            return;

        if (sMR.sharedMesh.blendShapeCount > 1)
            sMR.SetBlendShapeWeight(idx + 1, 0);
        if (specialAnim && projector != null)
            projector.gameObject.SetActive(false);
        if (!simpleAnim)
            sMR.SetBlendShapeWeight(idx + 2, 0);

    }

        bool IsObstacle;
    public void Update()
    {
            if (play)
            {
                // Obstacles fade their level shape in once. With time 1.5, value rises about 66.7
                // per second and is then held at 100.
                if (IsObstacle)
                {
                    sMR.SetBlendShapeWeight(idx, value);
                    value += 100.0f / time * Time.deltaTime;
                    if (value > 100.0f)
                    {
                        value = 100.0f;
                    }
                    return;
                }
            if (specialAnim && !projector.gameObject.activeSelf)
            {
                projector.gameObject.SetActive(true);
                projector.Play("fx_nightclub_" + Lvl);

            }

                // The level shape is hidden while animating; Math.Max uses index 0 when the lookup
                // returned -1.
                sMR.SetBlendShapeWeight(Math.Max(idx,0), 0);

            if (simpleAnim)
            {
                if (sMR.sharedMesh.blendShapeCount > 1)
                    sMR.SetBlendShapeWeight(idx + 1, 100);
                else
                    sMR.SetBlendShapeWeight(idx, 100);
                
            }
            else
            {
                // The two frame shapes cross-fade. Value wraps from above 100 back to 0, so the
                // fade restarts every time seconds.
                sMR.SetBlendShapeWeight(idx + 1, 100 - value);
                sMR.SetBlendShapeWeight(idx + 2, value);

                value += 100.0f / time * Time.deltaTime;

                if (value > 100.0f)
                {
                    value = 0.0f;
                }
            }
        }
	}
}
