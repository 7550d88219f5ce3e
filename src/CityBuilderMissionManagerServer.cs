using UnityEngine;
using System.Xml.Serialization;
using DG.Tweening;
using UnityEngine.EventSystems;


public class CityBuilderMissionManagerServer{
}
