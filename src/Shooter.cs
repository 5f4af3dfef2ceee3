/*
 * Fires a networked ball from the owned player when the button is pressed, limited by a cooldown.
 * It also starts the throw animation locally and on every other copy.
 */
using UnityEngine;
using TNet;

public class Shooter : TNBehaviour {

    public int shootSpeed;
    public string triggerButton;
	public GameObject bullet;

	public float shotCooldown;

    public float upAdd;

	private float cooldownLeft;
    public Animator throwTrigger;

	void Start () {
        throwTrigger = tno.gameObject.GetComponentInChildren<Animator>();
		cooldownLeft = 0f;
	}
	
	void Update () {
        //Only if I control the owner
        if(!tno.isMine)
            return;

		if(cooldownLeft > 0f) {
			cooldownLeft -= Time.deltaTime;
		}
	
		if (Input.GetButtonDown(triggerButton) && cooldownLeft <= 0f) {
            // The ball spawns one unit ahead and a third of a unit to the right. For example,
            // shootSpeed 20 facing +z with upAdd 3 gives a velocity of (0, 3, 20).
            Vector3 ballPos = transform.position + transform.forward + (transform.right/3);
            Vector3 ballVel = transform.forward * shootSpeed;
            ballVel = new Vector3(ballVel.x, ballVel.y + upAdd, ballVel.z);
			
            TNManager.Create(bullet, ballPos, transform.rotation, ballVel, transform.parent.forward, true);
            tno.Send("TriggerThrow", Target.AllSaved);
            throwTrigger.SetTrigger("Throw");

			cooldownLeft = shotCooldown;
			
		}
	}
}
