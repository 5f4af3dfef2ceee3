using UnityEngine;

public class CharControlVel : TNet.TNBehaviour {

    public float speed;
    private CharacterController character;

	void Start()
	{
		character = transform.GetComponent<CharacterController>();
	}


    void Update()
    {
		if(tno.isMine) {
			Vector3 vel = character.velocity;
			// Manhattan horizontal speed, e.g. velocity (3, 0, -4) gives 7 rather than 5; vertical
			// motion is ignored.
			float newSpeed = Mathf.Abs(vel.x) + Mathf.Abs(vel.z);
			// Sent on change, so remote copies animate at the owner's speed.
			if(newSpeed != speed)
				tno.Send("SetSpeed", TNet.Target.All, newSpeed);
		}
	}

	[TNet.RFC]
	void SetSpeed(float newSpeed) {
		speed = newSpeed;
	}


}
