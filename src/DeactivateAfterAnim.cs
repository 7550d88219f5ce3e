/*
 * Exposes a public method that deactivates this component's GameObject.
 */
using UnityEngine;

public class DeactivateAfterAnim : MonoBehaviour 
{

    public void DeactivateGameObject()
    {
        gameObject.SetActive(false);
    }
}
