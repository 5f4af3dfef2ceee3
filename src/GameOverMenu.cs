/*
 * Draws a game-over box with a Replay button that reloads the scene named by level.
 */
using UnityEngine;
using TNet;

public class GameOverMenu : MonoBehaviour {

    public string level;

	void OnGUI() {


		
		//The standard stuff
		GUI.Box(new Rect(272,75,210,130), string.Empty);
		
		//My stuff
		if( GUI.Button(new Rect(282,170,100,22), "Replay")) {
			TNManager.LoadLevel(level);
		}


    }

}
