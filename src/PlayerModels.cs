/*
 * Gives each player a random model from the Player Models resources and passes jump and throw
 * animation triggers to that player's other copies.
 */
using UnityEngine;
using TNet;

public class PlayerModels : TNBehaviour {

	void Start () {
		//Only setting one's own model
		if(tno.isMine) {
			//Grab model meshes
			Object[] models = Resources.LoadAll("Player Models");
			int modelNum = Random.Range(0, models.Length);
			// Saved on the server, so players who join later also get this choice.
			tno.Send("setModel", Target.AllSaved, modelNum, TNManager.playerID);

		}

	}

	void Update () {

	}

    [RFC]
	void setModel(int modelNum, int sender) {
		if(sender != TNManager.playerID) {
			Object[] models = Resources.LoadAll("Player Models");
			if(modelNum < 0 || modelNum >= models.Length)
				return;
			GameObject meshObj = Instantiate(models[modelNum], transform.position, transform.rotation) as GameObject;
			meshObj.transform.parent = transform;
		}
	}

	[RFC]
	void TriggerJump() {
		gameObject.GetComponentInChildren<Animator>().SetTrigger("Jump");
	}

	[RFC]
	void TriggerThrow() {
		// The owner skips this because Shooter already fires its own Throw trigger.
		if(!tno.isMine) {
			gameObject.GetComponentInChildren<Animator>().SetTrigger("Throw");
		}
	}
}
