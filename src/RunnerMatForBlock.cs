/*
 * Manages the switchable ground materials for a theme. ChangeMat loads the center, border and
 * pillar textures from Resources for a theme number. GetMyMat hands out the switchable materials
 * in turn, each with its own horizontal tiling, and OnDisable sets that tiling back to one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RunnerMatForBlock : MonoBehaviour
{

    public List<Material> MatForSwitch;
    public Material MatBorder;
    public Material MatPillar;
    public string NameParentBlock;
    Transform ParentBlock;
    int idxMat;

    public void ChangeMat(int idx)
    {
        foreach (Material m in MatForSwitch)
        {
            // The theme number is padded to two digits, so idx 3 gives "theme03_ground_center",
            // and every switchable material gets that same texture.
            var resourcePath = string.Format("Runner/Textures/theme{0:00}_ground_center", idx);
            m.mainTexture = Resources.Load<Texture>(resourcePath);
        }

        var resourceBorder = string.Format("Runner/Textures/theme{0:00}_ground_border", idx);
        MatBorder.mainTexture = Resources.Load<Texture>(resourceBorder);

        var resourcePilar = string.Format("Runner/Textures/theme{0:00}_ground_pillar", idx);
        MatPillar.mainTexture = Resources.Load<Texture>(resourcePilar);
    }

    public Material GetMyMat(float scaleX)
    {
        // Materials are handed out round-robin: with three materials, calls return entries 0, 1,
        // 2, 0 and so on. The list entry itself is changed, so its scale stays until it is picked
        // again or OnDisable runs.
        Material res = MatForSwitch[idxMat % MatForSwitch.Count];
        res.mainTextureScale = new Vector2(scaleX, 1);
        idxMat += 1;
        return res;
    }

    void OnDisable()
    {
        foreach (Material m in MatForSwitch)
        {
            m.mainTextureScale = Vector2.one;
        }
    }
}
