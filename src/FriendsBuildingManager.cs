/*
 * Builds a friend's building from the preloaded prefab named in the settings. It places the
 * building at the parent's position offset by dest, where dest.y becomes the z offset and y is
 * zero, parents it under the parent's "Build" child and initializes its Building component; null
 * settings return null.
 */
using UnityEngine;
using static XMLStructure;

public class FriendsBuildingManager : BuildingManager 
{
    #region Public Method

    public override Building Build(Transform t, Vector2 dest, CityBuilderBuildingsSettings.Settings _b, ContextualAction context, bool reloadMap = false)
    {
        if(_b != null)
        {
            GameObject go = GameObject.Instantiate(PreloadAssets.Instance.GetAssets(_b.Name));
            go.name = _b.Name;
            go.transform.position = new Vector3(t.position.x + dest.x, 0f, t.position.z + dest.y);
            // With IsFlip, a negative x scale mirrors the "mesh" child and a -90 degree local turn
            // about y reorients it; prefabs without that child are not mirrored.
            if (IsFlip) {
                var goMesh = go.transform.FindChild("mesh"); 
                if (goMesh != null)
                {
                    var goScale = goMesh.localScale;
                    goScale.x *= -1;
                    goMesh.localScale = goScale;
                    goMesh.Rotate (0f, -90f, 0f, Space.Self);
                }
            }
            go.transform.parent = t.FindChild("Build") ;
            Building b = go.GetComponent<Building>();
            b.Init(t, _b, reloadMap, null, IsFlip);
	
			if (b != null){
                return b;
			}
		}
        return null;
    }

    #endregion
}
