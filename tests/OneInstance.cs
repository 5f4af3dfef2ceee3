/*
 * Checks the example offline inside the test process. The static constructor builds prefabs and
 * levels once. Each test then loads a level and runs frames through Example.Step, setting the
 * Input and GUI statics beforehand as the host would. The scene, Input, GUI and Example.velocity
 * are statics shared by all tests, so each test starts with Load, which zeroes the velocity and
 * rebuilds a level. Copy adds a second player owned by 7, which is not this instance's playerID,
 * just as a remote instance's player would arrive.
 */
using System.Net;
using System.Net.Sockets;
using TNet;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// What one instance of the example shows, offline.
public class OneInstance {
	static OneInstance() => Example.Build();

	/// <summary>
	/// Binding port 0 lets the system choose a free port, which is read and released for the
	/// caller.
	/// </summary>
	public static int FreePort() {
		TcpListener listener = new(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	static void Frames(int n = 1) {
		for (int i = 0; i < n; i++)
			Example.Step();
	}

	static void Click(string label) {
		GUI.click = label;
		// Two frames: in the first, OnGUI's Button sees the label and returns true; in the second,
		// the panel it switched to is drawn into GUI.drawn.
		Frames(2);
	}

	static void Press() {
		Input.buttonsDown.Add("Fire1");
		Frames();
	}

	static PlayerLogic Load(string level) {
		Example.velocity = new Vector3();
		Application.LoadLevel(level);
		// The first frame builds the level before its behaviours run; the second starts whatever
		// they made during the first.
		Frames(2);
		return Example.Own();
	}

	// Another player's object, as the network makes it.
	static PlayerLogic Copy() {
		// objects[0] is the player prefab, by the order Build gives.
		GameObject copy = (GameObject)Object.Instantiate(Object.FindObjectsOfType<TNManager>()[0].objects[0], new Vector3(), Quaternion.identity);
		copy.GetComponent<TNObject>().ownerID = 7;
		Frames();
		return copy.GetComponent<PlayerLogic>();
	}

	[Fact]
	public void MenuButtonsSwitchPanels() {
		Load("menu");
		Click("Join");
		Assert.Contains("Enter server details...", GUI.drawn);
	}

	[Fact]
	public void HostStartsAServerOnTheTypedPortAndNoneOnAnEmptyOne() {
		StringWriter log = new();
		Console.SetOut(log);
		Load("menu");
		Click("Host");
		Click("Host game!");
		Assert.Contains("FormatException", log.ToString());
		Assert.DoesNotContain("ACTIVE!", log.ToString());
		int port = FreePort();
		GUI.typed[0] = port.ToString();
		Click("Host game!");
		Assert.Contains("ACTIVE!", log.ToString());
	}

	[Fact]
	public void ThePlayerMovesToASpawnPointThatIsThenGone() {
		Transform me = Load(Example.GameLevel).transform;
		Copy();
		// The own player stands on a spawn point 6 from the origin, and that point is gone, which
		// leaves five.
		Assert.Equal(6, me.position.magnitude, 3);
		Assert.Equal(5, GameObject.FindGameObjectsWithTag("SpawnPoint").Length);
	}

	[Fact]
	public void AxesTurnTheOwnPlayerAndTiltItsCameraWithinLimits() {
		Transform me = Load(Example.GameLevel).transform, camera = me.Find("Main Camera"), other = Copy().transform;
		Input.axes["Mouse X"] = 2;
		Input.axes["Mouse Y"] = 1;
		Frames();
		// The asserts fix 15 degrees per axis unit and a tilt limit of 60 degrees either way.
		// Mouse Y 1 gives 345 (-15); Mouse Y 10 would turn 150 more but stops at 300 (-60);
		// JoystickR Y -20 swings to 60. The copy, not being own, does not turn.
		Assert.Equal(30, me.localEulerAngles.y, 2);
		Assert.Equal(345, camera.localEulerAngles.x, 2);
		Assert.Equal(0, other.localEulerAngles.y, 2);
		Input.axes["Mouse Y"] = 10;
		Frames();
		Assert.Equal(300, camera.localEulerAngles.x, 2);
		camera.GetComponent<MouseLook>().axes = MouseLook.RotationAxes.JoystickRY;
		Input.axes["JoystickR Y"] = -20;
		Frames();
		Assert.Equal(60, camera.localEulerAngles.x, 2);
	}

	[Fact]
	public void SpeedReachesTheAnimatorAndAJumpTriggersOncePerTimeAirborne() {
		Animator animator = Load(Example.GameLevel).GetComponentInChildren<Animator>();
		// Of the y values 5, 5, -5, 0, 5, only the first 5 and the 5 after the 0 may add a Jump.
		// The last velocity, (3, 5, -4), must give Speed exactly 7.
		foreach (float y in new[] { 5, 5, -5, 0, 5 }) {
			Example.velocity = new Vector3(3, y, -4);
			Frames();
		}
		Assert.Equal(7, animator.floats["Speed"]);
		Assert.Equal(new[] { "Jump", "Jump" }, animator.triggers);
	}

	[Fact]
	public void TheTriggerThrowsOneBallPerCooldown() {
		Animator animator = Load(Example.GameLevel).GetComponentInChildren<Animator>();
		Press();
		Press();
		Assert.Single(Object.FindObjectsOfType<Ball>());
		Frames(20);
		Press();
		// The 20 frames pass the 1 s cooldown (20 frames of 0.05 s) counted from the first throw,
		// so the third press throws again, while the second press fell inside the cooldown.
		Assert.Equal(2, Object.FindObjectsOfType<Ball>().Length);
		Assert.Equal(new[] { "Throw", "Throw" }, animator.triggers);
	}

	[Fact]
	public void MyBallHittingAnotherPlayerChecksItOffHidesItsModelAndLeavesAGhost() {
		PlayerLogic me = Load(Example.GameLevel), target = Copy();
		me.gameObject.SendMessage("OnNetworkPlayerJoin", new Player { id = 8 });
		target.tno.Send("setModel", Target.AllSaved, 0, 7);
		// Puts the target 3 units ahead and 0.3 to the side, so the ball thrown forward passes
		// within the controller's radius of 1.
		target.transform.position = me.transform.position + new Vector3(0.3f, 0, 3);
		Press();
		Frames(3);
		Assert.Contains("1 targets left.", GUI.drawn);
		Assert.Equal(1, target.audio.plays);
		Assert.False(target.GetComponentInChildren<SkinnedMeshRenderer>().enabled);
		Assert.Single(Object.FindObjectsOfType<ParticleSystem>());
	}

	[Fact]
	public void ABallMeetingItsOwnThrowerScoresNothingAndAnEmptyListIsNoWin() {
		PlayerLogic me = Load(Example.GameLevel);
		Press();
		Frames();
		// The ball is sent straight into its own thrower; with no other player listed,
		// CheckForVictory must not load the victory level.
		Object.FindObjectsOfType<Ball>()[0].gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = me.gameObject });
		me.gameObject.SendMessage("CheckForVictory", null);
		Frames();
		Assert.Equal(Example.GameLevel, Application.loadedLevelName);
	}

	[Fact]
	public void BeingHitBlindsMeForBlindTimeAndANewHitRestartsTheTimer() {
		Renderer blinder = Load(Example.GameLevel).transform.Find("Main Camera/Blinder").gameObject.renderer;
		TNObject hitter = Copy().tno;
		hitter.Send("PlayerHitPlayer", Target.AllSaved, 7, 0);
		Assert.True(blinder.enabled);
		// 40 frames are 2 s of the 3 s; the second hit restarts the count, so the player is still
		// blind 40 frames after it and clear after 61, just past 60.
		Frames(40);
		hitter.Send("PlayerHitPlayer", Target.AllSaved, 7, 0);
		Frames(40);
		Assert.True(blinder.enabled);
		Frames(21);
		Assert.False(blinder.enabled);
	}
}
