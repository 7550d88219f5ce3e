/*
 * Inherits Billboard's camera-facing Update unchanged and adds no members.
 */
using UnityEngine;
using static XMLStructure;

public class CityBuilderBillboard : Billboard
{
}
