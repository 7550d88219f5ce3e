/*
 * Pulses the material color: every third frame each RGB channel moves by one 255th, starting
 * downward, and the direction reverses once all three channels have left the 0 to 1 range
 * together.
 */
using UnityEngine;

public class Test : MonoBehaviour {

    private Material mat;
    private int cpt;
    private float factor = -1;

	// Use this for initialization
	void Start () {
        mat = GetComponent<MeshRenderer>().material;
	}
	
    // Update is called once per frame
    void Update()
    {
        if (mat.color.r < 0 && mat.color.g < 0 && mat.color.b < 0)
        {
            factor *= -1;
        }
        else if (mat.color.r > 1 && mat.color.g > 1 && mat.color.b > 1)
        {
            factor *= -1;
        }

        if (cpt == 2)
        {
            cpt = 0;
            Color c = mat.color;
            c.r += factor / 255.0f;
            c.g += factor / 255.0f;
            c.b += factor / 255.0f;
            mat.color = c;
        }
        else
        {
            cpt++;
        }

    }
}
