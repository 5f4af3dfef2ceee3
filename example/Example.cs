// Plays the engine's part: builds the prefabs (blank art) and levels, runs frames from the lines
// typed, and prints what the GUI drew and the screen would show.
using System;
using System.Linq;
using TNet;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Example {
	public const string GameLevel = "game";

	// The own character's velocity; the host stands in for its motor.
	public static Vector3 velocity;

	/// <summary>
	/// Makes a child placed y above its parent's origin; the parent is set before localPosition
	/// because the parent setter reworks localPosition to keep the world spot.
	/// </summary>
	static GameObject Child(GameObject parent, string name, float y) {
		GameObject child = new(name);
		child.transform.parent = parent.transform;
		child.transform.localPosition = new Vector3(0, y, 0);
		return child;
	}

	/// <summary>
	/// A model to pick, listed under "Player Models"; besides the Animator and AvatarControl that
	/// the player's own Model child also has, it carries the SkinnedMeshRenderer that the tests
	/// expect hidden after a hit.
	/// </summary>
	static GameObject Model(string name) {
		GameObject model = new(name);
		model.AddComponent<Animator>();
		model.AddComponent<AvatarControl>();
		model.AddComponent<SkinnedMeshRenderer>();
		return model;
	}

	static ParticleSystem Particle(string name) => new GameObject(name).AddComponent<ParticleSystem>();

	/// <summary>
	/// Every object made here joins the scene at once, but the first level load drops all objects
	/// not kept. From then on, the prefabs and particles live only through the references held by
	/// Resources, TNManager.objects and the component fields set here.
	/// </summary>
	public static void Build() {
		Resources.folders["Player Models"] = new Object[] { Model("Robot"), Model("Blob") };

		GameObject ball = new("Ball");
		ball.AddComponent<Ball>();
		// With 0.05 s frames, a lifetime of 2 s is 40 frames, so the network test's wait of 45
		// frames outlasts it.
		DestroyAfterTimeoutSynced timeout = ball.AddComponent<DestroyAfterTimeoutSynced>();
		timeout.lifetimeSecs = 2;
		timeout.popParticle = Particle("Pop");
		ball.AddComponent<Rigidbody>();
		ball.AddComponent<AudioSource>();
		ball.AddComponent<TNObject>();

		GameObject player = new("Player") { tag = "Player" };
		PlayerLogic logic = player.AddComponent<PlayerLogic>();
		logic.ghostParticle = Particle("Ghost");
		// At 0.05 s a frame, 3 s of blindness is 60 frames.
		logic.blindTime = 3;
		player.AddComponent<CharControlVel>();
		player.AddComponent<PlayerModels>();
		player.AddComponent<MouseLook>().axes = MouseLook.RotationAxes.MouseX;
		// The sphere in which a ball counts as touching the player.
		player.AddComponent<CharacterController>().radius = 1;
		player.AddComponent<AudioSource>();
		player.AddComponent<TNObject>();
		GameObject model = Child(player, "Model", 0);
		model.AddComponent<Animator>();
		model.AddComponent<AvatarControl>();
		GameObject camera = Child(player, "Main Camera", 0.5f);
		camera.AddComponent<MouseLook>().axes = MouseLook.RotationAxes.MouseY;
		Shooter shooter = camera.AddComponent<Shooter>();
		shooter.shootSpeed = 20;
		shooter.triggerButton = "Fire1";
		shooter.bullet = ball;
		// A cooldown of 1 s is 20 frames between throws.
		shooter.shotCooldown = 1;
		shooter.upAdd = 1;
		Child(camera, "Blinder", 0).AddComponent<Renderer>().enabled = false;

		Application.levels["menu"] = () => {
			MainMenu menu = new GameObject("Main Menu").AddComponent<MainMenu>();
			// Blank fields, so hosting with no port typed fails int.Parse, which a test expects as
			// a logged FormatException.
			menu.joinIP = menu.joinport = menu.hostport = "";
			new GameObject("Starter").AddComponent<Starter>().level = GameLevel;
		};
		Application.levels[GameLevel] = () => {
			for (int i = 0; i < 6; i++) {
				GameObject spawn = new("Spawn Point") { tag = "SpawnPoint" };
				// Six points 6 units from the origin, 60 degrees apart about y: i = 0 gives (0, 0,
				// 6), and i = 1 gives about (5.2, 0, 3.0). Their uids 1 to 6 are the same on every
				// instance.
				spawn.transform.position = Quaternion.Euler(0, i * 60, 0) * new Vector3(0, 0, 6);
				spawn.AddComponent<TNObject>().uid = i + 1;
			}
			// Each player starts at x = 2 × playerID, so player 2 starts at x 4; persistent makes
			// the server replay the creation to later joiners.
			TNManager.Create(player, new Vector3(2 * TNManager.playerID, 0, 0), Quaternion.identity, new Vector3(), new Vector3(), true);
		};
		Application.levels["victory"] = () => new GameObject("Game Over").AddComponent<GameOverMenu>().level = GameLevel;

		GameObject network = new("Network");
		// Create sends an index into this array, and other instances look it up in their own copy,
		// so the order (player 0, ball 1) must match on all of them.
		network.AddComponent<TNManager>().objects = new[] { player, ball };
		Object.DontDestroyOnLoad(network);
		// Only queued; the menu is built at the start of the first frame.
		Application.LoadLevel("menu");
	}

	/// <summary>
	/// The player whose TNObject owner is this instance's playerID, or null outside the game level.
	/// </summary>
	public static PlayerLogic Own() => Object.FindObjectsOfType<PlayerLogic>().FirstOrDefault(p => p.tno.isMine);

	// A frame; the own character moves by its velocity.
	public static void Step() {
		// The velocity goes to the controller and the position before the frame, so that frame's
		// Update already sees the move.
		if (Own() is PlayerLogic me) {
			me.GetComponent<CharacterController>().velocity = velocity;
			me.transform.position += velocity * Time.deltaTime;
		}
		Application.RunFrame();
	}

	static void Print() {
		// What the previous frame's OnGUI drew.
		GUI.drawn.ForEach(Console.WriteLine);
		if (Own() is PlayerLogic me)
			Console.WriteLine("looking " + me.transform.Find("Main Camera").forward);
		foreach (GameObject g in Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)) {
			Renderer shown = g.GetComponent<Renderer>();
			Animator animator = g.GetComponent<Animator>();
			TNObject owner = g.transform.GetComponentInParent<TNObject>();
			// Prints objects under a TNObject (players, balls and their children) and particles,
			// but not spawn points, which also carry a TNObject. A line reads like "  Model #1 at
			// (2.0, 0.0, 0.0) Speed=7.0 Jump shown".
			if ((owner || g.GetComponent<ParticleSystem>()) && g.tag != "SpawnPoint")
				Console.WriteLine("  " + g.name + (owner ? " #" + owner.ownerID : "") + " at " + g.transform.position
					+ (animator ? " " + animator : "") + (shown ? shown.enabled ? " shown" : " hidden" : ""));
		}
		// Ends one frame's output; the tests read up to this line.
		Console.WriteLine("--");
	}

	// Each line runs a frame, or N for wait N, and prints what came of it.
	public static void Main() {
		Build();
		// The first pass uses an empty line, so a frame runs and the menu prints before any input
		// is read. The loop ends when input ends.
		for (string line = ""; line != null; line = Console.ReadLine()) {
			// "axis Mouse Y 4" gives the words "axis" and "Mouse Y 4", and the args "Mouse", "Y"
			// and "4".
			string[] words = line.Split(' ', 2);
			string rest = words.ElementAtOrDefault(1) ?? "";
			string[] args = rest.Split(' ');
			int frames = 1;
			try {
				if (words[0] == "click") GUI.click = rest;
				// "type 1 5000" puts "5000" into text field 1.
				if (words[0] == "type") GUI.typed[int.Parse(args[0])] = rest[args[0].Length..].TrimStart();
				// The axis name is everything before the last space: "Mouse Y 4" sets "Mouse Y" to
				// 4.
				if (words[0] == "axis") Input.axes[rest[..rest.LastIndexOf(' ')]] = float.Parse(args.Last());
				if (words[0] == "press") Input.buttonsDown.Add(rest);
				if (words[0] == "vel") velocity = new Vector3(float.Parse(args[0]), float.Parse(args[1]), float.Parse(args[2]));
				if (words[0] == "wait") frames = int.Parse(rest);
			}
			catch (Exception e) {
				// Bad input is reported and still runs one frame; an unknown word or an empty line
				// just runs a frame.
				Console.WriteLine("? " + e.Message);
			}
			for (int i = 0; i < frames; i++)
				Step();
			Print();
		}
	}
}
