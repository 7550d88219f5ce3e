/*
 * Reskins a background for a world index. ChangeTextureSky swaps the sky and sun textures, tints
 * Fog's first two children with that world's colour, and gives each mountain and cloud one of two
 * textures chosen at random.
 */
using UnityEngine;

public class setSun : MonoBehaviour {

	public GameObject Fog;

	public GameObject Sky;
	public GameObject Sun;
	public GameObject[] mountain;
	public GameObject[] clouds;

	public Color ColorFogw1;
	public Color ColorFogw2;
	public Color ColorFogw3;


	public Texture[] textureSky;
	public Texture[] textureSun;
	public Texture[] textureMountain1;
	public Texture[] textureMountain2;
	public Texture[] textureCloud1;
	public Texture[] textureCloud2;

	void OnDisable()
	{
	}

	void Enable()
	{
	}

	public void ChangeTextureSky(int world)
	{
		// Renderer.material gives this renderer its own material instance, so other objects
		// sharing the material keep their texture.
		Sky.GetComponent<Renderer> ().material.mainTexture = textureSky [world];
		Sun.GetComponent<Renderer> ().material.mainTexture = textureSun [world];

		// Only worlds 0, 1 and 2 have a fog colour; any other index leaves the tint unchanged,
		// though every texture array must still hold that index.
		if (world == 0)
		{
			Fog.transform.GetChild (0).GetComponent<Renderer>().material.color = ColorFogw1;
			Fog.transform.GetChild (1).GetComponent<Renderer>().material.color = ColorFogw1;
		}
		if (world == 1)
		{
			Fog.transform.GetChild (0).GetComponent<Renderer>().material.color = ColorFogw2;
			Fog.transform.GetChild (1).GetComponent<Renderer>().material.color = ColorFogw2;
		}
		if (world == 2)
		{
			Fog.transform.GetChild (0).GetComponent<Renderer>().material.color = ColorFogw3;
			Fog.transform.GetChild (1).GetComponent<Renderer>().material.color = ColorFogw3;
		}
		for (int i = 0; i < mountain.Length; i++)
		{
			// Integer Random.Range excludes its upper bound, so R is 0 or 1, each about half the
			// time.
			int R = Random.Range (0, 2);
			if (R==0)
				mountain [i].GetComponent<Renderer> ().material.mainTexture = textureMountain1 [world];
			else
				mountain [i].GetComponent<Renderer> ().material.mainTexture = textureMountain2 [world];

		}
		for (int i = 0; i < clouds.Length; i++)
		{
			int R = Random.Range (0, 2);
			if (R==0)
				clouds [i].GetComponent<Renderer> ().material.mainTexture = textureCloud1 [world];
			else
				clouds [i].GetComponent<Renderer> ().material.mainTexture = textureCloud2 [world];

		}
	}

	// Update is called once per frame
	void Update () {
		
	}
}
