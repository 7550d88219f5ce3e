/*
 * Places buildings on the city map and drives the placement preview shown before them. DisplayMesh
 * copies a preloaded asset's mesh onto the preview, RotatePreview and RestorePreview mirror it,
 * and ChangePreviewColor tints it. The snail searches move the preview to a free grid cell,
 * sharing the last direction kept in pW. Build then instantiates the real building at the chosen
 * spot, carrying over IsFlip and the level in pWLvl, and either charges for it or takes it from
 * the inventory. ResetPreview clears that shared state and the copied mesh components, so the next
 * DisplayMesh starts from an empty mesh object.
 */
using System.Collections.Generic;
using UnityEngine;
using static XMLStructure;
using static XMLStructure.Currencies;
using static XMLStructure.CityBuilderBuildingsSettings;
using UnityEngine.UI;
using static XMLStructure.ShopItems;

/// <summary>
/// Class who will manage the buildings.
/// </summary>
public class BuildingManager : MonoBehaviour {
    /// <summary>
    /// Name of the building that we'll want to have as preview.
    /// </summary>
    public string BuildingToBuild;
    /// <summary>
    /// Price paid in Build outside the Architect phase; ResetPreview sets it to null, so it must be
    /// set again before such a build unless GODMODE is on.
    /// </summary>
    public LocalCurrency Currency;
    public CityBuilderManager CBM;
    public GameObject Preview;
    /// <summary>
    /// Set by RotatePreview and cleared by RestorePreview and ResetPreview; Build reads it to
    /// mirror the new building's mesh the same way.
    /// </summary>
    public bool IsFlip;
    /// <summary>
    /// Chooses which of the two colors below ChangePreviewColor puts on the preview ground.
    /// </summary>
    public bool IsValid;
    /// <summary>
    /// Translucent green (alpha 0.7) for a free spot; the next field is the same in red for a
    /// blocked one.
    /// </summary>
    public Color PreviewValidPosition = new Color(0.0f, 1.0f, 0.0f, 0.7f);
    public Color PreviewInValidPosition = new Color(1.0f, 0.0f, 0.0f, 0.7f);
    public Material PreviewMat;
    public RectTransform PreviewGround;
    public GameObject StockObject;
    public Transform MapNode;
    public GameObject Preview3D;
    public GameObject CanvasImage;

    List<GameObject> PrefabsLibrary = new List<GameObject>();

    /// <summary>
    /// Level chosen by AddComplexMesh for the preview; Build uses it when taking an item from the
    /// inventory in the Architect phase.
    /// </summary>
    public int PwLvl {
        get {
            return pWLvl;
        }
    }

    public void SetActivePreview(bool active) {
        Preview3D.SetActive(active);
        CanvasImage.SetActive(active);
    }

    /// <summary>
    /// Makes the next AutoMovePreview fall back to the fixed-order ShortSnailSearch.
    /// </summary>
    public void ResetPreviewWay() {
        pW = PreviewWay.None;
    }

    /// <summary>
    /// Build a building from a prefab on the map at x, y position.
    /// </summary>
    public virtual Building Build(Transform t, Vector2 dest, CityBuilderBuildingsSettings.Settings _b, ContextualAction context, bool reloadMap = false) {
        // With null settings nothing is created and null is returned.
        if (_b != null) {
            GameObject go = (GameObject) Instantiate(PreloadAssets.Instance.GetAssets(_b.Name));
            go.name = _b.Name;
            // The grid offset is added on the ground plane: dest.x goes to world x and dest.y to
            // world z, with height fixed at 0.
            go.transform.position = new Vector3(t.position.x + dest.x, 0, t.position.z + dest.y);
            // Same mirror that RotatePreview applies to the preview: negate the x scale of the
            // "mesh" child and turn it -90 degrees around world Y, so the built object matches
            // what the player saw.
            if (IsFlip) {
                Transform meshTransform = go.transform.FindChild("mesh"); 
                if (meshTransform != null) {
 
                    Vector3 mscale = meshTransform.localScale;
                    mscale.x *= -1;
                    meshTransform.localScale = mscale;
                    meshTransform.Rotate(0, -90, 0, Space.World);
                }
            }

            go.transform.parent = t.FindChild("Build");
            Building b = go.GetComponent<Building>();

            // Init decides whether the building counts; when it returns false, or the prefab has
            // no Building component, the method returns null and none of the notification or
            // payment below happens.
            if (b != null && b.Init(t, _b, reloadMap, context, IsFlip)) {
                // Outside the Architect phase the AM manager is told about every new building,
                // reloads included.
                if (CBM.CurrentGamePhase != CityBuilderManager.GamePhase.Architect) {
                    CBM.AM.OnBuilding(b, reloadMap);
                }
                // Reloading the map rebuilds saved buildings, so nothing is paid or removed again.
                if (!reloadMap) {
                    if (CBM.CurrentGamePhase == CityBuilderManager.GamePhase.Architect) {
                        CityBuilderProfileManager.RemoveItemFromInventory(_b.Name, pWLvl);
                    }
                    else if (!ProfileManager.GODMODE && CBM.DebitCurrencyCB(Currency.Id, Currency.Amount)) {
                        if (!ProfileManager.offline) {
                            Client tmp = (Client)NetManager.Instance;
                            tmp.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Buy, _b.Name);
                        }

                        // Looks up the shop item whose Id matches the instance name, which was set
                        // to _b.Name above, and records a tracking event only for items priced in
                        // hard currency.
                        if (CBM.ClassicShop.CBPM.CurrentShop.CityBuilderShopItem.Items.Find(x=> x.Id == b.name).Currency.Id == TypeOfCurrency.Hard) {
                            AdjustManager.Instance.RecordHCBuildBuyEvent(AdjustManager.MyAdjustEvents.HCBuildPurchase, _b.CurrentType, b.name);
                        }
                    }
                }
                return b;
            }
        }

        return null;
    }

    /// <summary>
    /// Direction of the last successful preview move, shared by ShortSnailSearch, SmartSnailSearch
    /// and ChangePreviewWay; None means no direction yet.
    /// </summary>
    private PreviewWay pW = PreviewWay.None;
    /// <summary>
    /// Starts at 1, is overwritten by AddComplexMesh, and goes back to 1 in ResetPreview.
    /// </summary>
    private int pWLvl = 1;

    /// <summary>
    /// Tries the four neighbors of posLastObj in the order Left, Top, Right, Bottom and returns the
    /// world position of the first in-grid cell whose value is 0, storing the direction taken in
    /// pW. The bounds checks put the grid at x from -GridSize + 1 to 0 and y from 0 to GridSize -
    /// 1; each check tests only the coordinate that moved. If all four are blocked, the last
    /// object's own position is returned and pW is left as it was.
    /// </summary>
    public Vector3 ShortSnailSearch(Vector2 posLastObj, PlotManager pManager) {
        Vector2 tmpPos = posLastObj;

        // Left
        --tmpPos.x;
        if (tmpPos.x > -CityBuilderProfileManager.GridSize && pManager.GetGridValue(tmpPos) == 0) {
            pW = PreviewWay.Left;
            return pManager.GetPositionInWorld(tmpPos);
        }

        // Top
        tmpPos = posLastObj;
        ++tmpPos.y;
        if (tmpPos.y < CityBuilderProfileManager.GridSize && pManager.GetGridValue(tmpPos) == 0) {
            pW = PreviewWay.Top;
            return pManager.GetPositionInWorld(tmpPos);
        }

        // Right
        tmpPos = posLastObj;
        ++tmpPos.x;
        if (tmpPos.x <= 0 && pManager.GetGridValue(tmpPos) == 0) {
            pW = PreviewWay.Right;
            return pManager.GetPositionInWorld(tmpPos);
        }

        // Bottom
        tmpPos = posLastObj;
        --tmpPos.y;
        if (tmpPos.y >= 0 && pManager.GetGridValue(tmpPos) == 0) {
            pW = PreviewWay.Bottom;
            return pManager.GetPositionInWorld(tmpPos);
        }

        return pManager.GetPositionInWorld(posLastObj);
    }

    /// <summary>
    /// Keeps going in the direction in pW; when that neighbor is blocked or off the grid it turns
    /// to the next one in the cycle Left, Top, Right, Bottom, Left and calls itself with
    /// nbIteration + 1. For example, with pW = Left and the left cell taken, pW becomes Top, and if
    /// the cell above is free its position is returned. After four turns pW has cycled back to
    /// where it started and the last object's position is returned.
    /// </summary>
    public Vector3 SmartSnailSearch(Vector2 posLastObj, PlotManager pManager, int nbIteration) {
        Vector2 tmpPos = posLastObj;

        if (nbIteration == 4) {
            return pManager.GetPositionInWorld(posLastObj);
        }

        switch (pW) {
            // Left
            case PreviewWay.Left:
            { 
                --tmpPos.x;
                if (tmpPos.x > -CityBuilderProfileManager.GridSize && pManager.GetGridValue(tmpPos) == 0) {
                    return pManager.GetPositionInWorld(tmpPos);
                }
                else {
                    pW = PreviewWay.Top;
                    return SmartSnailSearch(posLastObj, pManager, nbIteration + 1);
                }
            }
            // Top
            case PreviewWay.Top:
            {
                ++tmpPos.y;
                if (tmpPos.y < CityBuilderProfileManager.GridSize && pManager.GetGridValue(tmpPos) == 0) {
                    return pManager.GetPositionInWorld(tmpPos);
                }
                else {
                    pW = PreviewWay.Right;
                    return SmartSnailSearch(posLastObj, pManager, nbIteration + 1);
                }
            }
            // Right
            case PreviewWay.Right:
            {
                ++tmpPos.x;
                if (tmpPos.x <= 0 && pManager.GetGridValue(tmpPos) == 0) {
                    return pManager.GetPositionInWorld(tmpPos);
                }
                else {
                    pW = PreviewWay.Bottom;
                    return SmartSnailSearch(posLastObj, pManager, nbIteration + 1);
                }
            }
            // Bottom
            case PreviewWay.Bottom:
            {
                --tmpPos.y;
                if (tmpPos.y >= 0 && pManager.GetGridValue(tmpPos) == 0) {
                    return pManager.GetPositionInWorld(tmpPos);
                }
                else {
                    pW = PreviewWay.Left;
                    return SmartSnailSearch(posLastObj, pManager, nbIteration + 1);
                }
            }
        }
        // Reached only when pW is None, which AutoMovePreview does not pass in.
        return pManager.GetPositionInWorld(posLastObj);
    }

    /// <summary>
    /// The first move after a reset uses the fixed-order search; later moves continue in the stored
    /// direction through SmartSnailSearch. posLastObj is a grid position, and the result is written
    /// straight into the preview's world position.
    /// </summary>
    public void AutoMovePreview(Vector2 posLastObj, PlotManager pManager) {
        Vector3 pos = Preview.transform.position;

        if (pW == PreviewWay.None) {
            pos = ShortSnailSearch(posLastObj, pManager);
        }
        else {
            pos = SmartSnailSearch(posLastObj, pManager, 0);
        }

        Preview.transform.position = pos;
    }

    public void ChangePreviewColor() {
        if (IsValid) {
            PreviewGround.GetComponent<Image>().color = PreviewValidPosition;
        }
        else {
            PreviewGround.GetComponent<Image>().color = PreviewInValidPosition;
        }
    }

    /// <summary>
    /// Works out pW from where the preview sits relative to the last placed object, both in grid
    /// coordinates. A row below or above gives Bottom or Top whatever x is. On the same row, only x
    /// one less or one more gives Left or Right, and any other x leaves pW unchanged. Any other row
    /// sets None, so the next AutoMovePreview uses ShortSnailSearch.
    /// </summary>
    public void ChangePreviewWay(Vector2 posLastObj, Vector2 posPreview) {
        if (posPreview.y == posLastObj.y) {
            // Left
            if (posPreview.x == posLastObj.x - 1) {
                pW = PreviewWay.Left;
            }
            // Right
            else if (posPreview.x == posLastObj.x + 1) {
                pW = PreviewWay.Right;
            }
        }
        else if (posPreview.y == (posLastObj.y - 1)) {
            pW = PreviewWay.Bottom;
        }
        else if (posPreview.y == (posLastObj.y + 1)) {
            pW = PreviewWay.Top;
        }
        else {
            pW = PreviewWay.None;
        }
    }

    /// <summary>
    /// With None at -1, the four directions take the values 0 to 3 in the order listed.
    /// </summary>
    public enum PreviewWay {
        None = -1,
        Top,
        Bottom,
        Right,
        Left
    }

    /// <summary>
    /// Undoes RotatePreview on the first child by negating its x scale again and turning it +90
    /// degrees about world Y, then swaps the ground's width and height back.
    /// </summary>
    public void RestorePreview() {
        IsFlip = false;
        Transform meshTransform = Preview.transform.GetChild(0);

        if (meshTransform != null) {
            Vector3 currentScale = meshTransform.localScale;
            currentScale.x *= -1;
            meshTransform.Rotate(0, 90, 0, Space.World);


            meshTransform.localScale = currentScale;

            PreviewGround.sizeDelta = new Vector2(PreviewGround.sizeDelta.y, PreviewGround.sizeDelta.x);
        }

    }

    /// <summary>
    /// Returns the preview to its idle state: hidden, parented to MapNode and parked 10 units below
    /// the ground, with the first child's scale and rotation reset and the placement fields
    /// cleared.
    /// </summary>
    public void ResetPreview() {
        SetActivePreview(false);
        Preview.transform.parent = MapNode;
        Preview.transform.position = new Vector3(0, -10, 0);
        Transform meshTransform = Preview.transform.GetChild(0);
        meshTransform.localScale = Vector3.one;
        meshTransform.localEulerAngles = Vector3.zero;
        pW = PreviewWay.None;
        pWLvl = 1;
        BuildingToBuild = string.Empty;
        Currency = null;
        IsFlip = false;
        IsValid = false;
        // Removes the mesh components copied in by AddComplexMesh or AddClassicMesh; these calls
        // go to Unity's Object.Destroy, which removes them at the end of the frame, not to the
        // Destroy(Building) overload below.
        Transform mesh = meshTransform.FindChild("mesh");
        MeshFilter mF = mesh.GetComponent<MeshFilter>();
        if (mF != null) {
            Destroy(mF);
        }

        MeshRenderer mR = mesh.GetComponent<MeshRenderer>();
        if (mR != null) {
            Destroy(mR);
        }

        SkinnedMeshRenderer skdMR = mesh.GetComponent<SkinnedMeshRenderer>();
        if (skdMR != null) {
            Destroy(skdMR);
        }
    }

    /// <summary>
    /// Mirrors the preview by negating the first child's x scale and turning it -90 degrees about
    /// world Y, and swaps the ground's width and height, so a 2 by 3 footprint becomes 3 by 2.
    /// </summary>
    public void RotatePreview() {
        IsFlip = true;
        Transform meshTransform = Preview.transform.GetChild(0);

        if (meshTransform != null) {
            Vector3 currentScale = meshTransform.localScale;
            currentScale.x *= -1;
            meshTransform.Rotate(0, -90, 0, Space.World);
            meshTransform.localScale = currentScale;

            PreviewGround.sizeDelta = new Vector2(PreviewGround.sizeDelta.y, PreviewGround.sizeDelta.x);
        }
    }

    /// <summary>
    /// Removes the building's object at once with DestroyImmediate instead of waiting for the end
    /// of the frame.
    /// </summary>
    public void Destroy(Building b) {
        DestroyImmediate(b.gameObject);
    }

    /// <summary>
    /// Looks up the settings for BuildingToBuild and returns without change when none match. Deco
    /// and Path use a plain mesh; every other type uses a skinned mesh whose blend shape shows the
    /// level.
    /// </summary>
    public void DisplayMesh(int lvl = 1) {
        Transform meshTransform = Preview.transform.GetChild(0);
        if (meshTransform == null) {
            return;
        }

        CityBuilderBuildingsSettings.Settings b = null;

        if ((b = CityBuilderProfileManager.Buildings.BuildingsSettings.Find(x => x.Name == BuildingToBuild)) == null) {
            return;
        }

        if (b.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco && b.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path) {
            AddComplexMesh(b, meshTransform, lvl);
        }
        else {
            AddClassicMesh(b, meshTransform);
        }
    }

    /// <summary>
    /// Makes the same choice as the overload above, but takes the settings from an existing
    /// building instead of a name lookup.
    /// </summary>
    public void DisplayMesh(Building _b, int lvl = 1) {
        Transform meshTransform = Preview.transform.GetChild(0);
        if (meshTransform == null) {
            return;
        }

        if (_b.BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco && _b.BuildingSettings.CurrentType != CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path) {
            AddComplexMesh(_b.BuildingSettings, meshTransform, lvl);
        }
        else {
            AddClassicMesh(_b.BuildingSettings, meshTransform);
        }
    }

    /// <summary>
    /// Converts a world position to a grid cell and returns it if its value is 0. Otherwise it
    /// scans growing squares around it, ring i covering x and y offsets from -i to i, so i = 1
    /// checks a 3 by 3 block and i = 2 a 5 by 5 block. Offsets are clamped into the grid, so near
    /// an edge some cells are checked more than once. When nothing within two cells is free, the
    /// original occupied cell is returned.
    /// </summary>
    public Vector2 SnailSearch(Vector3 oPos, PlotManager pManager) {
        Vector2 posInGrid = pManager.GetPositionInGrid(oPos);
        int nGrid = pManager.GetGridValue(posInGrid);
        if (pManager.GetGridValue(posInGrid) == 0) {
            return posInGrid;
        }

        Vector2 posTmp;

        // OuterLoop 
        for (int i = 0; i < 3; ++i) {
            // Left -> Right
            for (int j = -i; j <= i; ++j) {
                // Bottom -> Top
                for (int k = -i; k <= i; ++k) {
                    // Example: at cell (0, 0) with j = 1 and k = -1, x is clamped back to 0 and y
                    // to 0, so the cell itself is tested again.
                    posTmp = posInGrid;
                    posTmp.x += j;
                    if (posTmp.x > 0) {
                        posTmp.x = 0;
                    }
                    else if (posTmp.x < -CityBuilderProfileManager.GridSize) {
                        posTmp.x = -CityBuilderProfileManager.GridSize + 1;
                    }

                    posTmp.y += k;
                    if (posTmp.y < 0) {
                        posTmp.y = 0;
                    }
                    else if (posTmp.y >= CityBuilderProfileManager.GridSize) {
                        posTmp.y = CityBuilderProfileManager.GridSize - 1;
                    }


                    if (pManager.GetGridValue(posTmp) == 0) {
                        return posTmp;
                    }
                }
            }
        }

        return posInGrid;
    }

    /// <summary>
    /// Gives the preview's "mesh" child a SkinnedMeshRenderer that shares the asset's mesh and
    /// materials. AddComponent is called without checking for an existing renderer, so it relies on
    /// ResetPreview having removed the last one.
    /// </summary>
    private void AddComplexMesh(CityBuilderBuildingsSettings.Settings _b, Transform mP, int lvl = 1) {
        GameObject asset = PreloadAssets.Instance.GetAssets(_b.Name);

        Transform m = mP.FindChild("mesh");

        // When no evolution is chosen yet, the one whose Step equals lvl - 1 is stored on the
        // settings, so level 1 picks step 0; the stored value then stays for later calls.
        if (_b.CurrentBuildingSetting == null) {
            _b.CurrentBuildingSetting = _b.BuildingsEvolutionSettings.Find(x=> x.CurrentStep == (CityBuilderBuildingsSettings.Settings.EvolutionSettings.Step) (lvl - 1));
        }

        if (asset != null) {
            Transform assetMesh = asset.transform.FindChild("mesh");
            SkinnedMeshRenderer mesh = m.gameObject.AddComponent<SkinnedMeshRenderer>();
            SkinnedMeshRenderer aMS = assetMesh.GetComponent<SkinnedMeshRenderer>();
            // The mesh is scaled by the inverse of the footprint while the ground image takes the
            // footprint itself; for ScaleX 2 and ScaleZ 3 the mesh gets (0.5, 1, 0.33) and the
            // ground 2 by 3.
            m.localScale = new Vector3(1.0f / _b.ScaleX, 1.0f, 1.0f / _b.ScaleZ);
            mesh.sharedMesh = aMS.sharedMesh;
            mesh.sharedMaterials = aMS.sharedMaterials;
            PreviewGround.sizeDelta = new Vector2(_b.ScaleX, _b.ScaleZ);

            if (_b.CurrentBuildingSetting != null) {
                // The blend shape is named after BuildingToBuild and the level, for example
                // "X.lvl_2" for level 2, and set to full weight; pWLvl follows lvl only on this
                // path.
                int idShape = mesh.sharedMesh.GetBlendShapeIndex(string.Format("{0}.lvl_{1}", BuildingToBuild, lvl));
                pWLvl = lvl;
                mesh.SetBlendShapeWeight(idShape, 100.0f);
            }
            else {
                // Without an evolution setting, the first blend shape is shown at full weight.
                mesh.SetBlendShapeWeight(0, 100.0f);
            }

            // Preview shadows and reflection probes are turned off.
            mesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mesh.receiveShadows = false;
            mesh.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

        }
    }

    /// <summary>
    /// Static version for Deco and Path: it reuses the "mesh" child's MeshFilter and MeshRenderer
    /// if present, adds them if not, and copies the asset's mesh and material with the same
    /// footprint scaling as AddComplexMesh.
    /// </summary>
    private void AddClassicMesh(CityBuilderBuildingsSettings.Settings _b, Transform mP) {
        GameObject asset = PreloadAssets.Instance.GetAssets(_b.Name);

        Transform m = mP.FindChild("mesh");

        if (asset != null) {
            Transform assetMesh = asset.transform.FindChild("mesh");
            MeshFilter mF = m.gameObject.GetComponent<MeshFilter>();
            if (mF == null) {
                mF = m.gameObject.AddComponent<MeshFilter>();
            }

            MeshRenderer mR = m.gameObject.GetComponent<MeshRenderer>();
            if (mR == null) {
                mR = m.gameObject.AddComponent<MeshRenderer>();
            }

            m.localScale = new Vector3(1.0f / _b.ScaleX, 1.0f, 1.0f / _b.ScaleZ);
            mF.sharedMesh = assetMesh.GetComponent<MeshFilter>().sharedMesh;
            mR.sharedMaterial = assetMesh.GetComponent<MeshRenderer>().sharedMaterial;
            PreviewGround.sizeDelta = new Vector2(_b.ScaleX, _b.ScaleZ);

            mR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mR.receiveShadows = false;
            mR.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        }
    }

    /// <summary>
    /// Houses sit under the Housing folder by name; any other type goes under a Building folder
    /// named after its type, then by name.
    /// </summary>
    private string GetPrefabPath(CityBuilderBuildingsSettings.Settings _b) {
        if (_b.CurrentType == CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House) {
            return string.Format("City Builder/Prefabs/Housing/{0}", _b.Name);
        }

        return string.Format("City Builder/Prefabs/Building/{0}/{1}", _b.CurrentType, _b.Name);
    }
}
