using UnityEngine;

public class Billboard : MonoBehaviour
{
    public bool Inverse = false;

    /// <summary>
    /// LookAt toward the camera turns the object's forward axis toward the viewer. Inverse only
    /// flips the up hint: the sprite shows upright, or upside down with Inverse.
    /// </summary>
    protected virtual void Update()
    {
        if (Inverse)
            transform.LookAt(Camera.main.transform.position, -Vector3.up);
        else
            transform.LookAt(Camera.main.transform.position, Vector3.up);
    }
}
