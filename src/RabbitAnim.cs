using UnityEngine;

public class RabbitAnim : MonoBehaviour
{
	public Animator lapanim;
	float timer;
	bool playing;
	
	// Use this for initialization
	void Start ()
	{
		// The first hop comes after a random 0.2 to 2 seconds.
		timer = Random.Range(0.2f, 2f);
		playing = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(timer > 0f)
		{
			timer -= Time.deltaTime;
		}
		
		else if(!playing)
		{
			lapanim.Play("easter_rabbit", -1, 0);
			playing = true;
		}
	}

	/// <summary>
	/// The next hop waits 2 to 5 seconds. Until this runs, playing stays true and the clip is not
	/// started again.
	/// </summary>
	public void AnimEnded() {
		timer = Random.Range(2f, 5f);
		playing = false;
	}
}
