using UnityEngine;

/// <summary>
/// Drives the model's animator from the parent's CharacterController; only the owning client
/// detects jumps and broadcasts them.
/// </summary>
public class AvatarControl : TNet.TNBehaviour {

    public float spd; //For debugging
    public bool _isAirborne;
    public static float JUMP_THRESHOLD = 0.5f;
    public static float FALL_THRESHOLD = 0.3f;

    protected Animator animator;
    protected CharacterController character;
    protected CharControlVel speedGetter;

    void Start () {
        animator = GetComponent<Animator>();
        character = transform.parent.GetComponent<CharacterController>();
        speedGetter = transform.parent.GetComponent<CharControlVel>();
        _isAirborne = false;
    }


    void Update () {   
        // Other clients skip jump detection and receive the jump through the TriggerJump call
        // instead.
        if(animator && character && tno.isMine) {
			Vector3 vel = character.velocity;
			
			//Check if the model is airborne
			if (vel.y <= FALL_THRESHOLD) {
				_isAirborne = true;
            }
            //Check if the model is jumping
            else if (vel.y > JUMP_THRESHOLD && !_isAirborne) {
				_isAirborne = true;
                // AllSaved also replays the jump trigger to players who join later.
                tno.Send("TriggerJump", TNet.Target.AllSaved);
			}
			
			//The sign that the character has landed: 0 downward velocity
			if (_isAirborne && vel.y == 0) {
				_isAirborne = false;
			}
		}

		// Runs on every client, so remote models animate from whatever speed CharControlVel holds
		// locally.
		animator.SetFloat("Speed", speedGetter.speed);
    }

}
