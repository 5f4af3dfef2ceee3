using UnityEngine;
using TNet;

/// <summary>
/// Joins the server that MainMenu names, IP first, then port; the game level is set in the inspector.
/// </summary>
public class Starter : MonoBehaviour {

	public string level;
	private string address;

	void connectButtonHit1(string ip) {
		address = ip;
	}

	void connectButtonHit2(string port) {
		TNManager.Connect(address, int.Parse(port));
	}

	void OnNetworkConnect(bool success, string message) {
		if (success) {
			TNManager.LoadLevel(level);
		}
		else {
			Debug.Log(message);
		}
	}

}
