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
		
		// Once the timer runs out, the destroy is requested and the pop made once, as this stops.
		if (timeLeft > 0f) {
			timeLeft -= Time.deltaTime;
		}
		
		if (timeLeft <= 0f) {
			TNManager.Destroy(gameObject);
			Instantiate(popParticle, transform.position, transform.rotation);
			enabled = false;
		}
		
		
	}

}
