/*
 * Fades an object out by swapping its renderer to a per-instance copy of newMat, which takes the
 * original texture, and lowering alpha by DeltaAlpha each frame. After RestoreAlpha, alpha rises
 * by the same step, and at full opacity the original material is put back. AlphaLerp is null when
 * idle, true while fading out and false while fading in.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class ChangeAlphaObject : MonoBehaviour
{
	bool? AlphaLerp;
	Renderer currentRender;
	public Material newMat;
	Material baseMat;
	public float DeltaAlpha = 0.1f;
	
	public void ChangeAlpha()
	{
		currentRender.material = newMat;
		AlphaLerp = true;
	}
	
	public void RestoreAlpha()
	{	
			AlphaLerp = false;
	}

	void Awake()
	{
		// Each object fades its own copy so texture and alpha are not shared.
		newMat = Instantiate(newMat);
	}

	void OnDestroy()
	{
		Destroy(newMat);
	}

	void OnEnable()
	{
		currentRender = GetComponent<Renderer>();
		baseMat = currentRender.material;
		
		newMat.mainTexture = baseMat.mainTexture;
		newMat.color = Color.white;
	}
	
	void Update()
	{
		if(newMat.mainTexture == null)
			newMat.mainTexture = baseMat.mainTexture;

		if(!AlphaLerp.HasValue)
			return;

		if(AlphaLerp.Value)
		{
			Color c = newMat.color;
			c.a = Mathf.Clamp01(c.a - DeltaAlpha);

			newMat.color = c;;
		}
		
		// ON ECLAIRCI L'OBJET
		else
		{
			Color c = newMat.color;
			c.a = Mathf.Clamp01(c.a + DeltaAlpha);

			// Clamp01 stops the rise at exactly 1, so this equality is reached; for example, 0.95
			// + 0.1 clamps to 1.
			if(c.a == 1)
			{
				AlphaLerp = null;
				currentRender.material = baseMat;
				newMat.color = new Color(newMat.color.r, newMat.color.g, newMat.color.b, 1);
			}

			else
				newMat.color = c;
		}

	}
}
