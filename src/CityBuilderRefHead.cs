/*
 * Exposes head, chest, tool and mirrored-tool object references that can be assigned in the Unity
 * inspector.
 */
using UnityEngine;

public class CityBuilderRefHead : MonoBehaviour 
{

  public GameObject myHead;
  public GameObject myChest;
  public GameObject myTool;
  public GameObject mirroredTool;


}
