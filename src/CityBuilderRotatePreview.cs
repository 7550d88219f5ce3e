/*
 * Spins the object around its local Y axis at speed degrees per second, independent of frame rate.
 */
using UnityEngine;

public class CityBuilderRotatePreview : MonoBehaviour
{
    public float speed = 10;

    void Update()
    {
        transform.localEulerAngles += Vector3.up * speed * Time.deltaTime;
    }
}
