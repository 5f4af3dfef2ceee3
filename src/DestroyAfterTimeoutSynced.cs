using UnityEngine;
using TNet;

public class DestroyAfterTimeoutSynced : TNBehaviour 
{
    public float lifetimeSecs;
	private float timeLeft;
	public ParticleSystem popParticle;

	void Start()
	{
		timeLeft = lifetimeSecs;
	}
	
	void Update()
	{
		
		// The timer is never refilled, so once it runs out the destroy request repeats every frame
		// until the object goes.
		if (timeLeft > 0f) {
			timeLeft -= Time.deltaTime;
		}
		
		if (timeLeft <= 0f) {
			TNManager.Destroy(gameObject);
			Instantiate(popParticle, transform.position, transform.rotation);
		}
		
		
	}

}
