/*
 * Keeps a fixed pool of Number particle instances, built by Create under ParticleParent.
 * LaunchCollision starts NumberOfParticlePerCollision of them at a point, cycling round the pool,
 * so it restarts the oldest ones even if they are still running. Create must run before
 * LaunchCollision, since the pool array is allocated there. OnEnable restarts the cycle at slot 0,
 * and FullDestroy destroys the pool and clears Initialised.
 */
using UnityEngine;

public class ParticleManager : MonoBehaviour
{
	public bool					Initialised{ get; set;}
	public GameObject			Particle;
	public Transform			ParticleParent;
	public int					Number;
	public float				LifeTimeMin;
	public float				LifeTimeMax;
	public int					RotationMin;
	public int					RotationMax;
	public float				ScaleMin;
	public float				ScaleMax;
    public int                  NumberOfParticlePerCollision;

    private GameObject[]		ParticleCreated;
    private int lastIndex;

    void OnEnable()
    {
        lastIndex = 0;
    }
    /// <summary>
    /// Create this instance.
    /// </summary>
	public void					Create()
	{
		CreateParticle();
		Initialised = true;
	}

	/// <summary>
	/// Fulls the destroy.
	/// </summary>
	public void					FullDestroy()
	{
		DestroyParticle();
	}

	/// <summary>
	/// Launchs the collision.
	/// </summary>
	/// <param name="pos">Position.</param>
	public void                 LaunchCollision(Vector3 pos)
	{
        // With Number 10 and 4 per collision, successive calls use slots 0-3, 4-7, then 8, 9, 0,
        // 1.
        for (int i = lastIndex; i < (lastIndex + NumberOfParticlePerCollision); ++i)
        {
            // Lifetime is drawn as a float in its range; rotation uses the int overload, whose
            // maximum is exclusive.
            ParticleCreated[i % Number].GetComponent<ParticleBehavior>().LaunchAnim(pos, Random.Range(LifeTimeMin, LifeTimeMax), Random.Range(RotationMin, RotationMax), ScaleMin, ScaleMax);
        }
        lastIndex += NumberOfParticlePerCollision;
	}

	/// <summary>
	/// Creates the particle.
	/// </summary>
	protected virtual void				CreateParticle()
	{
		ParticleCreated = new GameObject[Number];

		for(int i = 0; i < Number; ++i)
		{
			GameObject go;

			go = Instantiate(Particle);
			if(go != null)
			{
				go.transform.parent = ParticleParent;
				ParticleCreated[i] = go;
			}
		}
	}

	/// <summary>
	/// Destroies the particle.
	/// </summary>
	protected virtual void 				DestroyParticle()
	{
		for(int i = 0; i < Number; ++i)
		{
			Destroy(ParticleCreated[i]);
		}
		ParticleCreated = null;
		Initialised = false;
	}
}
