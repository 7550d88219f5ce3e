/*
 * Holds three six-entry int arrays, one for each world field. Each starts at 0 and rises.
 */
using UnityEngine;
using UnityEngine.UI;

public class RunnerXMLWorldCap : MonoBehaviour {

    public int[] world1 = new int[] { 0, 25, 35, 40, 45, 50 };
    public int[] world2 = new int[] { 0, 50, 60, 65, 70, 75 };
    public int[] world3 = new int[] { 0, 75, 85, 90, 95, 100 };

}
