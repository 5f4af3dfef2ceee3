using UnityEngine;
using System.Collections.Generic;

using TNet; //Network namespace

/// <summary>
/// Per-player hit tracking, blindness and victory; most logic runs only on the owning client.
/// </summary>
public class PlayerLogic : TNBehaviour {

	//Attributes
	private Dictionary<int, bool> hitList = new Dictionary<int, bool>();
	public ParticleSystem ghostParticle;

	public float blindTime;
	private float blindTimeRemaining;

	void Start() {
		//Players already here are targets too.
		foreach(Player p in TNManager.players)
			hitList[p.id] = false;

		//Move my own player to a random spawn point if there's one available.
		GameObject[] spawnobjs = GameObject.FindGameObjectsWithTag("SpawnPoint");
		
		if(spawnobjs.Length > 0 && tno.isMine) {
			int randSpawn= Random.Range(0, spawnobjs.Length);
			GameObject theSpawn = spawnobjs[randSpawn];
			transform.position = theSpawn.transform.position;
			
			// The used spawn point is removed across the network so the next player cannot spawn
			// at it.
			TNManager.Destroy(theSpawn);
		}
	}

	void OnNetworkPlayerJoin (Player p) {

		//Add each new player to the hitlist.
		if(!p.Equals(TNManager.player)) {
			// Duplicate ids make Add throw; the local player is never a target.
			hitList.Add(p.id, false);
		}
	}

	void OnNetworkPlayerLeave (Player p) {

		//Remove players that quit the game.
		hitList.Remove(p.id);
	}

	void Update () {

		//Dont do anything unless it's mine
		if(!tno.isMine)
			return;

		//Blindness
		if(blindTimeRemaining > 0f) {
			//Blind self
			blindTimeRemaining -= Time.deltaTime;
			if(blindTimeRemaining <= 0f) {
				//Get rid of the blindness effect
				setBlind(false);
			}
			Debug.Log("BTR = " + blindTimeRemaining.ToString());
		}

	}

	void OnGUI() {

		//Don't draw unless it is mine
		if(!tno.isMine) 
			return;
	
		//Display number of targets left to hit
		int numTargetsLeft = 0;
		// The label counts only targets still false in hitList.
		foreach (bool hit in hitList.Values) {
			if (!hit)
				numTargetsLeft++;
		}
	
		GUI.Label(new Rect(10,10,100, 20), numTargetsLeft + " targets left.");
	}

	public int GetOwnerID() {
		return tno.ownerID;		
	}

	/// <summary>
	/// Remove then Add sets the entry to true and also adds an id that was missing.
	/// </summary>
	public void CheckOffHitList(int targetID) {
		hitList.Remove(targetID);
		hitList.Add(targetID, true);
		
		CheckForVictory();
		
	}

	private void CheckForVictory() {
		//If all targets have been hit, then this player is victorious!
		bool goalReached = true;
		foreach (bool hit in hitList.Values) {
			if (!hit)
				goalReached = false;
		}
		
		// Without the count check an empty list would count as a win at once.
		if (goalReached && hitList.Count >= 1) {
			// AllSaved sends every client, including later joiners, to the victory level.
			tno.Send("AllLoadLevel", Target.AllSaved, "victory");
		}
	}

	public void HitPlayer(int hitterID, int hitteeID) {
		CheckOffHitList(hitteeID);
		// Hit effects play at once on the hitter's client; the RFC below blinds the target on its
		// own client.
		GetPlayerFromID(hitteeID).HitByLocalPlayer();
		tno.Send("PlayerHitPlayer", Target.AllSaved, hitterID, hitteeID);
	}

	[RFC]
	void PlayerHitPlayer(int hitterID, int hitteeID) {
		//Blind the player if it was you
		Debug.Log(hitterID + " hit " + hitteeID + "; I'm " + TNManager.playerID + "...or tno " + tno.ownerID);
		// Every copy of this object receives the call, but only the client whose player was hit
		// goes blind.
		if(hitteeID == TNManager.playerID) {
			//Blind yourself
			GetPlayerFromID(TNManager.playerID).setBlind(true);
		}

	}

	private void HitByLocalPlayer() {
		audio.Play();

		//Hide the hit model; the ghost particle shows in its place.
		GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;


		Instantiate(ghostParticle, transform.position, transform.rotation);
    }

	public void setBlind(bool beBlind) {

		//First reset the timer
		if(beBlind) {
			// A hit while already blind restarts the full timer.
			blindTimeRemaining = blindTime;
		}
		
		// Expects a child at "Main Camera/Blinder"; without it this throws.
		Transform blinder = transform.Find("Main Camera/Blinder");
		blinder.gameObject.renderer.enabled = beBlind;
	}    

	public static PlayerLogic GetPlayerFromID(int ID) {
		// Scans every PlayerLogic in the scene on each call; returns null when no owner matches.
		PlayerLogic[] players = GameObject.FindObjectsOfType<PlayerLogic>();
		foreach(PlayerLogic player in players) {
			if(player.GetOwnerID() == ID) {
				return player;
			}

		}


		return null;
	}

	[RFC]
	void AllLoadLevel(string level) 
	{
        TNManager.LoadLevel(level);

	}

}
