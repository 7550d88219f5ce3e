/*
 * Controls a drone enemy's appearance, animation and death. Start loads the explosion prefab if
 * none is set, finds the manager's LoadRunner and picks texture names from its world. Update then
 * applies the armoured or normal material a single time, once world is no longer -1. Dead disables
 * the collider and navigation, spawns the explosion after 0.05 s and destroys the object after
 * 0.35 s.
 */
using UnityEngine;

public class EnemyInfo : MonoBehaviour {

	public bool superEnemy;
	public bool currentTransformation;
	public Renderer toSwitch;
	public Material coinEnemy;
	public Material normalEnnemy;
	public Material goldEnnemy;
	public Material blindeEnnemy;
	public int jeton;
	public LoadRunner manager;
	bool ok;
	private Animator animator;
	public bool dead;
	public GameObject FXExplosion;
	public string textureBase = "drone_texture_v2";
	public string textureSuper = "drone_blinde_texture_v2";
    public Texture feedbackCoin;

	public void SetAnimation(string name)
	{
		// The animator is fetched in Start only when toSwitch is assigned; without it, animation
		// calls do nothing.
		if (animator == null)
			return ;
		// Clearing every listed flag before setting name leaves only that state bool true among
		// these.
		animator.SetBool ("up", false);
		animator.SetBool ("hitted", false);
		animator.SetBool ("death",false);
		animator.SetBool ("down", false);
		animator.SetBool ("right", false);
		animator.SetBool ("left", false);
		animator.SetBool ("sleep", false);
		animator.SetBool ("idle", false);
		animator.SetBool ("leftUp", false);
		animator.SetBool ("leftDown", false);
		
		animator.SetBool (name, true);
	}
	
	void Start () {
		if (FXExplosion == null)
			FXExplosion = Resources.Load("Runner/Prefabs/explosion") as GameObject;
		if (toSwitch == null)
			return;
		animator = transform.GetChild (0).GetComponent<Animator>();
		manager = GameObject.Find ("manager").GetComponent<LoadRunner> ();
		if (superEnemy)
			currentTransformation = true;
		// World values other than 0, 1 and 2 keep the texture names already in the fields.
		if (manager.world == 0) {
			textureSuper = "drone_blinde_texture_v2";
			textureBase = "drone_texture_v2";
		} else if (manager.world == 1) {
			textureSuper = "drone_blinde_texture_v3";
			textureBase = "drone_texture_v3";
		} else if (manager.world == 2) {
			textureSuper = "drone_blinde_texture_v4";
			textureBase = "drone_texture_v4";
		}	

	}
	
	public void Hit_Drone ()
	{
		SetAnimation ("hitted");
	}
	
	public void Dead()
	{
		GetComponent<BoxCollider>().enabled = false;
		SetAnimation ("death");
		dead = false;
		if (GetComponent<Navigation>() != null)
			GetComponent<Navigation>().enabled = false;

		Invoke ("Explosion", 0.05f);
		Invoke ("destroyme", 0.35f);
	}

	public void Dead(float delay)
	{
		GetComponent<BoxCollider>().enabled = false;
		SetAnimation ("death");
		dead = false;
		if (GetComponent<Navigation>() != null)
			GetComponent<Navigation>().enabled = false;

		// The explosion fires before destruction, so it can still read this object's child
		// transforms.
		Invoke ("Explosion", 0.05f);
		Invoke ("destroyme", 0.35f);
	}

	void Explosion ()
	{ 
		GameObject fx = Instantiate (FXExplosion);
		fx.SetActive (true);
		// The effect is placed at the first child's first child, shifted by 0.4 on x, -0.4 on y
		// and -10 on z.
		fx.transform.position = transform.GetChild (0).GetChild (0).position + new Vector3 (0.4F, -0.4f, -10);
	}

	void destroyme()
	{
		Destroy (gameObject);
	}
	
	void Update () {
		if (toSwitch == null)
			return ;
		
		// ok latches, so the material is chosen a single time, on the first frame where
		// manager.world is not -1.
		if (!ok && manager.world != -1) {
			ok = true;
			// An enemy holding jeton that is not transformed keeps its current material.
			if (jeton > 0 && currentTransformation == false)
				return ;
			if (superEnemy && currentTransformation == true)
			{
				// Setting mainTexture changes the assigned Material object itself, so every
				// renderer using that material sees the new texture.
				blindeEnnemy.mainTexture = Resources.Load<Texture> ("Runner/Textures/"+textureSuper);
				toSwitch.material = blindeEnnemy;
			}
			else
			{
                normalEnnemy.mainTexture = Resources.Load<Texture>("Runner/Textures/" + textureBase);
				toSwitch.material = normalEnnemy;
			}
		}
	}
}
