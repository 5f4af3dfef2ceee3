using UnityEngine;

/// <summary>
/// Ball that reports a hit when it strikes another player's object; only the owning client scores
/// the hit.
/// </summary>
public class Ball : TNet.TNBehaviour {

	public bool createdByLocalPlayer;

	// Use this for initialization
	void Start () {
		createdByLocalPlayer = tno.isMine;

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	//When the ball collides, check to see what it hit
	void OnCollisionEnter(Collision other) {

		//Play this always
		audio.Play();

		// Sound plays everywhere, but hit scoring stays with the client that created the ball so
		// it is counted once.
		if (!tno.isMine)
			return;

		//Only if we created this ball...
		if (createdByLocalPlayer && other.gameObject.tag == "Player") {	
			PlayerLogic otherLogic = other.gameObject.GetComponent<PlayerLogic>();
			if(otherLogic != null) {
				//Find other ball's player and see if it's a different team than the player that we own.
				int otherPlayerID = otherLogic.GetOwnerID();
				// A ball hitting its own thrower's player is ignored.
				if(otherLogic.GetOwnerID() != tno.ownerID) {
					PlayerLogic.GetPlayerFromID(tno.ownerID).HitPlayer(tno.ownerID, otherPlayerID);
				}
			}

		}
	}

}
