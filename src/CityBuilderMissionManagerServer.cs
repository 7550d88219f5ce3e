/*
 * Declares a class that holds no fields or methods.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.EventSystems;


public class CityBuilderMissionManagerServer{
}
