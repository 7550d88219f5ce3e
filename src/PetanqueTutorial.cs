/*
 * Tutorial that holds a reference to the petanque game manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class PetanqueTutorial : Tutorial
{
    public PetanqueManager PM;
}
