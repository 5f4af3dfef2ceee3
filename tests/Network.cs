/*
 * Runs the example as separate dotnet processes that talk through a GameServer, which the test
 * process hosts on a free loopback port, and checks what each one prints. Game drives one process:
 * it writes lines to its input and reads the output up to each "--" that ends a frame. Until keeps
 * sending empty lines, each a frame, until the output matches. Start clicks through the join
 * panel, typing the IP into field 0 and the port into field 1, and Join then waits for the game
 * level's targets line.
 */
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using TNet;
using Xunit;

// An instance of the example in its own process.
sealed class Game : IDisposable {
	readonly Process process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll")) {
		RedirectStandardInput = true, RedirectStandardOutput = true });

	/// <summary>
	/// Takes the output of the frame printed before any input, so each later Read gets the output
	/// of its own line.
	/// </summary>
	public Game() => Read();

	string Read() {
		StringBuilder output = new();
		for (string line; (line = process.StandardOutput.ReadLine()) != "--" && line != null;)
			output.AppendLine(line);
		return output.ToString();
	}

	// Types the lines; what the last one printed.
	public string Do(params string[] lines) {
		string output = "";
		foreach (string line in lines) {
			process.StandardInput.WriteLine(line);
			output = Read();
		}
		return output;
	}

	// Runs frames until the output matches, as messages take their time.
	public string Until(string pattern) {
		// Up to 300 frames, each followed by a 10 ms pause, so at least 3 s pass before the test
		// fails.
		for (int i = 0; i < 300; i++, Thread.Sleep(10))
			if (Do("") is string output && Regex.IsMatch(output, pattern))
				return output;
		throw new Exception(pattern + " never came");
	}

	public void Dispose() => process.Kill();
}

// What needs several instances; the test hosts the server.
public class Network {
	static int Serve() {
		int port = OneInstance.FreePort();
		new GameServer().Start(port);
		return port;
	}

	static Game Start(int port) {
		Game game = new();
		game.Do("click Join", "type 0 127.0.0.1", "type 1 " + port, "click Start");
		return game;
	}

	static Game Join(int port) {
		Game game = Start(port);
		game.Until("targets left.");
		return game;
	}

	// x and z of player 1's camera.
	static float[] At(string view) =>
		Regex.Match(view, @"Camera #1 at \((.*?), .*?, (.*?)\)").Groups.Values.Skip(1).Select(g => float.Parse(g.Value)).ToArray();

	[Fact]
	public void JoinLoadsTheGameLevelWithTheOwnPlayerAndANoServerPortStaysOnTheMenu() {
		using Game joined = Join(Serve());
		using Game refused = Start(OneInstance.FreePort());
		Assert.Matches("refused(.|\n)*\\[Start\\]", refused.Until("refused"));
	}

	[Fact]
	public void TheOthersShowTheModelThatTheOwnerPickedAndItsJumps() {
		int port = Serve();
		using Game a = Join(port), b = Join(port);
		b.Until(@"(Robot|Blob)\(Clone\) #1");
		Assert.DoesNotMatch(@"(Robot|Blob)\(Clone\) #1", a.Until(@"Player\(Clone\) #2"));
		a.Do("vel 3 5 -4");
		b.Until("Model #1 at .* Speed=7.0 Jump");
	}

	[Fact]
	public void AThrownBallIsSeenEverywhereThenGoneAfterItsLifetimeWithAPop() {
		int port = Serve();
		using Game a = Join(port), b = Join(port);
		b.Until("Model #1 at");
		a.Do("axis Mouse Y 4", "press Fire1");
		b.Until(@"Model #1 at .* Throw(.|\n)*Ball\(Clone\) #1");
		// After 45 frames (2.25 s), a's ball is past its 2 s lifetime and only its Pop particle is
		// printed.
		Assert.Matches(@"^(?!(.|\n)*Ball)(.|\n)*Pop\(Clone\)", a.Do("wait 45"));
		Thread.Sleep(500);
		Assert.DoesNotContain("Ball", b.Do(""));
	}

	[Fact]
	public void TheTargetsLeftCountFollowsPlayersJoiningAndLeaving() {
		int port = Serve();
		using Game a = Join(port);
		a.Until("0 targets left.");
		Game b = Join(port);
		a.Until("1 targets left.");
		b.Until("1 targets left.");
		b.Dispose();
		a.Until("0 targets left.");
	}

	[Fact]
	public void HittingEveryTargetSendsEveryInstanceToVictoryWhoseReplayStartsAgain() {
		int port = Serve();
		using Game a = Join(port), b = Join(port);
		// Others' players stand where they were made: player 2 at x 4.
		float[] me = At(a.Until(@"Player\(Clone\) #2"));
		// The velocity covers the distance to (3.7, -3) in one 0.05 s frame: from x 2, vx = (3.7 -
		// 2) / 0.05 = 34. The next line stops the player, and the third throws.
		a.Do($"vel {(3.7f - me[0]) / 0.05f} 0 {(-3 - me[1]) / 0.05f}", "vel 0 0 0", "press Fire1");
		a.Until(@"\[Replay\]");
		b.Until(@"\[Replay\]");
		a.Do("click Replay");
		a.Until("targets left.");
	}
}
