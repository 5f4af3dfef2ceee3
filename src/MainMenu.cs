/*
 * Runs a three-screen immediate-mode menu, choosing the screen from myState: a choice screen, a
 * join form and a host form. The join screen passes the typed IP and then the port, as two
 * separate messages, to the object named Starter. The host screen starts a TNet GameServer on the
 * typed port. Each OnGUI pass draws only the current screen, so a button that changes myState
 * shows its new screen from the next pass on.
 */
using UnityEngine;
using TNet;

public class MainMenu : MonoBehaviour {

    public string joinIP;
    public string joinport;

    public string hostIP;
    public string hostport;

    public enum state {
		choose,
		join,
		host
	}

	/// <summary>
	/// The menu starts on the choice screen, and nothing here sets it back to choose once Join or
	/// Host is pressed.
	/// </summary>
	public state myState = state.choose;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnGUI() {
		switch(myState) {
			case state.choose:
                //The standard stuff
                GUI.Box(new Rect(272,75,210,130), string.Empty);
                
                //Button to go to join screen (testing wedge)
                if( GUI.Button(new Rect(282,170,100,22), "Join")) {
                    myState = state.join;
                }
                //Button to go to host screen (testing wedge)
                if( GUI.Button(new Rect(282,210,190,22), "Host")) {
                    myState = state.host;
                }
                break;
            case state.join:
                //The standard stuff
                GUI.Box(new Rect(272,75,210,130), string.Empty);
                GUI.Label(new Rect(282,85,250,22), "Enter server details...");

                //The IP
                GUI.Label(new Rect(282,110,30,22), "IP:");
                joinIP = GUI.TextField(new Rect(320,110,150,22), joinIP);

                //The Port
                GUI.Label(new Rect(282,137,30,22), "Port:");
                joinport = GUI.TextField(new Rect(320,137,150,22), joinport);

                //Start button
                if( GUI.Button(new Rect(282,170,100,22), "Start")) {
                    // The IP is sent first and the port second, so the receiver sees them in that
                    // order.
                    GameObject.Find("Starter").SendMessage("connectButtonHit1", joinIP);
                    GameObject.Find("Starter").SendMessage("connectButtonHit2", joinport);
                }

                //Wedge: start a game if 127.0.0.1:5127
                if( GUI.Button(new Rect(282,210,190,22), "Join 127.0.0.1")) {
                    GameObject.Find("Starter").SendMessage("connectButtonHit1", "127.0.0.1");
                    GameObject.Find("Starter").SendMessage("connectButtonHit2", "5127");
                }

                break;
            case state.host:
                //The standard stuff
                GameServer newserver = null;
                GUI.Box(new Rect(272,75,210,130), string.Empty);
                GUI.Label(new Rect(282,85,250,22), "Enter hosting details...");
                
                GUI.Label(new Rect(282,100,250,22), "Open another instance of game to join");

                //The Port
                GUI.Label(new Rect(282,137,30,22), "Port (remember to forward it!):");
                hostport = GUI.TextField(new Rect(320,137,150,22), hostport);

                

                //Start button
                if( GUI.Button(new Rect(282,210,190,22), "Host game!")) {
                    newserver = new GameServer();
                    // int.Parse throws a FormatException if the port field is empty or not a whole
                    // number.
                    newserver.Start(int.Parse(hostport));
                }

                if(newserver != null && newserver.isActive) {
                    Debug.Log("ACTIVE!");
                }
                

                break;


		}
	}
	
}
