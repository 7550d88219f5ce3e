/*
 * Holds inspector data only: an end position and a six-entry rank array with preset values.
 */
using UnityEngine;
using UnityEngine.UI;

public class RunnerXMLWinScren : MonoBehaviour {

    public float EndPosition;
    public int[] rank = new int[] { 5, 5, 5, 5, 10, 20 };
}
