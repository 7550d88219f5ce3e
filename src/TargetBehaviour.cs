/*
 * Hides its object when "Ball" touches it while the material alpha exceeds 0.5, or whenever
 * "player" touches it.
 */
using UnityEngine;

public class TargetBehaviour : MonoBehaviour
{
	private Renderer myRenderer;

	void OnEnable ()
	{
		myRenderer = GetComponent<Renderer>();
	}

	void OnTriggerEnter(Collider other)
	{
		if ((other.gameObject.name=="Ball" && myRenderer.material.color.a > 0.5f) || other.gameObject.name == "player")
		{
			gameObject.SetActive(false);
		}
	}

	public void SetAlpha(float a)
	{
		Color c = myRenderer.material.color;
		c.a = a;
		myRenderer.material.color = c;
	}
}
