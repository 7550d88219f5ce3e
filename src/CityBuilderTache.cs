/*
 * Empty serializable class with no fields and no behavior.
 */
using System;

[Serializable]
public class CityBuilderTache
{
}
