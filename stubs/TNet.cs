// Replacement for the TNet library: what the scripts call, over TCP. A message: kept (0 no, 1 yes, 2
// dropping what the object had kept), object id, kind (C, D, R), rest.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace TNet;

// The value is the kept flag.
public enum Target { All, AllSaved }

/// <summary>
/// Marks nothing in this stub: GameObject.Call finds a method by its name alone, unlike TNet, which
/// calls remotely only methods that carry this attribute.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Method)]
public class RFC : System.Attribute { }

public class Player {
	public int id;
}

public class TNBehaviour : MonoBehaviour {
	public TNObject tno => GetComponentInParent<TNObject>();
}

public class TNObject : MonoBehaviour {
	public int uid;
	public int ownerID;

	public bool isMine => ownerID == TNManager.playerID;

	// Runs here and on every other client's copy; the arguments travel as text.
	public void Send(string rfcName, Target target, params object[] objs) {
		gameObject.Call(rfcName, objs);
		TNManager.Send(new object[] { (int)target, uid, "R", rfcName }.Concat(objs).ToArray());
	}
}

// Kept across level loads; handles what arrived in its Update.
public class TNManager : MonoBehaviour {
	// The prefabs it can create, as in the inspector.
	public GameObject[] objects;

	public static int playerID;
	public static Player player;
	// The other players here.
	public static List<Player> players = new();
	static StreamWriter writer;
	static readonly ConcurrentQueue<string> inbox = new();
	static int lastID;

	public static void Connect(string address, int port) {
		try {
			TcpClient client = new(address, port);
			writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
			StreamReader reader = new(client.GetStream());
			Background(() => {
				try { for (string line; (line = reader.ReadLine()) != null;) inbox.Enqueue(line); }
				catch (IOException) { }
			});
		}
		catch (SocketException e) { inbox.Enqueue("fail\t" + e.Message); }
	}

	internal static void Background(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

	public static void LoadLevel(string levelName) => Application.LoadLevel(levelName);

	public static void Create(GameObject go, Vector3 pos, Quaternion rot, Vector3 velocity, Vector3 angularVelocity, bool persistent) {
		int uid = (playerID << 16) + ++lastID;
		Spawn(go, uid, playerID, pos, rot, velocity);
		Send(persistent ? 1 : 0, uid, "C", playerID, System.Array.IndexOf(FindObjectsOfType<TNManager>()[0].objects, go),
			pos.x, pos.y, pos.z, rot.q.X, rot.q.Y, rot.q.Z, rot.q.W, velocity.x, velocity.y, velocity.z);
	}

	// Everywhere, or only here without a TNObject.
	public static void Destroy(GameObject go) {
		if (go.GetComponent<TNObject>() is TNObject tno)
			Send(2, tno.uid, "D");
		Object.Destroy(go);
	}

	internal static void Send(params object[] fields) => writer?.WriteLine(string.Join("\t", fields));

	static void Spawn(GameObject prefab, int uid, int owner, Vector3 pos, Quaternion rot, Vector3 velocity) {
		GameObject go = (GameObject)Instantiate(prefab, pos, rot);
		TNObject tno = go.GetComponent<TNObject>();
		tno.uid = uid;
		tno.ownerID = owner;
		if (go.GetComponent<Rigidbody>() is Rigidbody body)
			body.velocity = velocity;
	}

	static void Broadcast(string method, params object[] args) {
		foreach (Transform t in FindObjectsOfType<Transform>())
			t.gameObject.Call(method, args);
	}

	void Update() {
		while (!Application.isLoadingLevel && inbox.TryDequeue(out string line)) {
			string[] f = line.Split('\t');
			if (f[0] == "fail")
				Broadcast("OnNetworkConnect", false, f[1]);
			else if (f[0] == "id") {
				player = new Player { id = playerID = int.Parse(f[1]) };
				players = f.Skip(2).Select(p => new Player { id = int.Parse(p) }).ToList();
				Broadcast("OnNetworkConnect", true, "");
			}
			else if (f.Length == 2) {
				Player p = new() { id = int.Parse(f[1]) };
				if (f[0] == "OnNetworkPlayerJoin") players.Add(p);
				else players.RemoveAll(o => o.id == p.id);
				Broadcast(f[0], p);
			}
			else if (f[2] == "C") {
				float[] v = f.Skip(5).Select(float.Parse).ToArray();
				Spawn(objects[int.Parse(f[4])], int.Parse(f[1]), int.Parse(f[3]), new Vector3(v[0], v[1], v[2]),
					new Quaternion(new System.Numerics.Quaternion(v[3], v[4], v[5], v[6])), new Vector3(v[7], v[8], v[9]));
			}
			else if (FindObjectsOfType<TNObject>().FirstOrDefault(o => o.uid == int.Parse(f[1])) is TNObject tno) {
				if (f[2] == "D")
					Object.Destroy(tno.gameObject);
				else
					tno.gameObject.Call(f[3], f.Skip(4).ToArray());
			}
		}
	}
}

// Relays each line to the other clients, and replays the kept ones to clients that connect later.
public class GameServer {
	public bool isActive;
	readonly Dictionary<StreamWriter, int> clients = new();
	readonly List<string> saved = new();
	int lastPlayer;

	public bool Start(int port) {
		TcpListener listener = new(IPAddress.Loopback, port);
		try { listener.Start(); }
		catch (SocketException) { return false; }
		isActive = true;
		TNManager.Background(() => { while (true) Serve(listener.AcceptTcpClient()); });
		return true;
	}

	void Serve(TcpClient client) {
		StreamWriter writer = new(client.GetStream()) { AutoFlush = true };
		int id;
		lock (clients) {
			id = ++lastPlayer;
			writer.WriteLine("id\t" + id + string.Concat(clients.Values.Select(p => "\t" + p)));
			saved.ForEach(writer.WriteLine);
			Relay(writer, "OnNetworkPlayerJoin\t" + id);
			clients[writer] = id;
		}
		TNManager.Background(() => {
			StreamReader reader = new(client.GetStream());
			try {
				for (string line; (line = reader.ReadLine()) != null;)
					lock (clients) Keep(writer, line);
			}
			catch (IOException) { }
			lock (clients) {
				clients.Remove(writer);
				Relay(writer, "OnNetworkPlayerLeave\t" + id);
			}
		});
	}

	void Keep(StreamWriter from, string line) {
		string[] f = line.Split('\t');
		if (f[0] == "2")
			saved.RemoveAll(s => s.Split('\t')[1] == f[1]);
		if (f[0] != "0")
			saved.Add(line);
		Relay(from, line);
	}

	void Relay(StreamWriter from, string line) {
		foreach (StreamWriter c in clients.Keys.Where(c => c != from))
			try { c.WriteLine(line); }
			catch (IOException) { }
	}
}
