/*
 * Drives the whole program through Host and checks what a player would see. Each test builds a
 * fresh scene, runs frames with keys, typed text or button clicks, and then checks scene objects,
 * component fields or the status line that Frame returns. Agents are found by name through
 * GameObject.Find, which only sees active objects.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// One test a job of ../shared/JOBS.md, through the scene as the start builds it and frames as the
// start runs them. The engine's scene is shared, so these stay in one class and run one at a time.
public class JobTests {
	/// <summary>
	/// xUnit makes a new instance for each test, and the Host constructor calls Engine.Clear, so
	/// every test starts from a newly built scene.
	/// </summary>
	Host host = new Host ();

	SpatialComputer Computer { get { return Part<SpatialComputer> (host.swarm); } }

	static T Part<T> (GameObject g) where T : Component {
		return (T) g.GetComponent (typeof(T));
	}

	/// <summary>
	/// Throws if no active object has that name, as for "3" after it is renamed in the camera test.
	/// </summary>
	static Vector3 Pos (string agent) {
		return GameObject.Find (agent).transform.position;
	}

	/// <summary>
	/// A y of 0 is the terrain's surface, since the terrain object stays at the origin.
	/// </summary>
	static void Place (string agent, float x, float z) {
		GameObject.Find (agent).transform.position = new Vector3 (x, 0, z);
	}

	/// <summary>
	/// Each empty line clears the keys, so these frames only let time pass, 0.02 seconds apiece.
	/// </summary>
	void Idle (int frames) {
		for (int i = 0; i < frames; i++)
			host.Frame ("");
	}

	/// <summary>
	/// Three frames are needed because Frame clears GUI.typed and GUI.clicked before each one; text
	/// and click must come in separate frames.
	/// </summary>
	void Edit (string program) {
		host.Frame ("u");
		host.Frame ("type " + program);
		host.Frame ("click Update");
	}

	Vector3 Step () {
		Vector3 before = Pos ("0");
		host.Frame ("");
		return Pos ("0") - before;
	}

	[Fact]
	public void StartSpawnsTheSwarmOnTheGroundAroundTheCentre () {
		// The first frame runs each script's Main and Start, so no devices exist before it.
		string status = host.Frame ("");
		Assert.Equal (30, GameObject.FindGameObjectsWithTag ("NPC").Length);
		for (int i = 0; i < 30; i++) {
			GameObject d = GameObject.Find (i.ToString ());
			Assert.InRange (d.transform.position.x, 165, 335);
			Assert.InRange (d.transform.position.z, 165, 335);
			Assert.Equal (0, d.transform.position.y);
			Assert.NotEqual (IntPtr.Zero, Part<Device> (d).machine);
		}
		Assert.Equal (Computer.program, Part<Visualizer> (host.swarm).stringToEdit);
		Assert.Contains ("follow 0 at 10", status);
	}

	[Fact]
	public void AProgramThatDoesNotCompileMakesNoDevicesButTheVisualizerStarts () {
		// This is set before the first frame so Start compiles it. Parsing runs past the last
		// token inside the unclosed outer list; CompileProgram catches that and returns 0.
		Computer.program = "(mov (tup 1 0 0)";
		host.Frame ("");
		Assert.Empty (GameObject.FindGameObjectsWithTag ("NPC"));
		Assert.Equal ("(mov (tup 1 0 0)", Part<Visualizer> (host.swarm).stringToEdit);
	}

	[Fact]
	public void MMovesTheSwarmSoCloseDevicesPartAndFarOnesCloseIn () {
		host.Frame ("");
		Place ("0", 50, 50);
		Place ("1", 53, 50);
		Place ("2", 450, 450);
		Place ("3", 450, 470);
		Place ("4", 50, 450);
		host.Frame ("m");
		Idle (10);
		Assert.True (Vector3.Distance (Pos ("0"), Pos ("1")) > 4);
		Assert.True (Vector3.Distance (Pos ("2"), Pos ("3")) < 19);
		Assert.Equal (0, Pos ("0").y);
		// SetLookRotation gives y = sin(atan2(x, z) / 2). A result of -0.7071 means atan2 is -90
		// degrees, so agent 0 faces -x, away from agent 1 three units to its +x.
		Assert.Equal (-0.7071, GameObject.Find ("0").transform.rotation.y, 3);
		Assert.Equal ("run", Part<Animation> (GameObject.Find ("0")).playing);
		Assert.Null (Part<Animation> (GameObject.Find ("4")).playing);

		host.Frame ("m");
		Assert.Equal (new Vector3 (0, 0, 0), Step ());
	}

	[Fact]
	public void RScattersTheSwarmAgainAroundTheCentre () {
		host.Frame ("");
		for (int i = 0; i < 30; i++)
			Place (i.ToString (), 10, 10);
		host.Frame ("r");
		foreach (GameObject d in GameObject.FindGameObjectsWithTag ("NPC")) {
			Assert.InRange (d.transform.position.x, 165, 335);
			Assert.InRange (d.transform.position.z, 165, 335);
		}
	}

	[Fact]
	public void PlusAndMinusChangeTheRadiusAndTheBoxShowsItForFourSeconds () {
		host.Frame ("");
		Assert.Contains ("gui: Radio Radius | 36", host.Frame ("+"));
		Assert.Contains ("gui: Radio Radius | 35", host.Frame ("-"));
		Assert.Equal (35, Computer.neighborRadius);
		Computer.neighborRadius = 0;
		Assert.Contains ("gui: Radio Radius | 0", host.Frame ("-"));

		// Frames advance 0.02 seconds each, so 200 frames are 4 seconds. After the "+" frame, the
		// box still shows through 199 more frames and is gone on the 200th.
		Idle (201);
		host.Frame ("+");
		Idle (198);
		Assert.Contains ("Radio Radius | 1", host.Frame (""));
		Idle (1);
		Assert.DoesNotContain ("Radio Radius", host.Frame (""));
	}

	[Fact]
	public void TheEditorRecompilesTheProgramAndKeepsTheOldOneOnFailure () {
		host.Frame ("");
		Assert.Contains (Computer.program, host.Frame ("u"));
		host.Frame ("type (mov (tup 1 0 0))");
		host.Frame ("click Update");
		Assert.DoesNotContain ("Update", host.Frame ("m"));
		Vector3 step = Step ();
		// ExecMachine returns the plug-in's (x, y, z) as Vector3(x, z, y). This is why the later
		// program (tup 0 1 0) moves the agent along z.
		Assert.Equal (0.12, step.x, 3);
		Assert.Equal (0, step.z, 3);

		Edit ("(mov (tup 0 1 0))");
		// Both of these fail to compile: one is unbalanced, and "fly" is neither an operator nor a
		// def. The z step shows the earlier program still runs.
		Edit ("(mov (tup 1 0 0)");
		Edit ("(fly (tup 1 0 0))");
		step = Step ();
		Assert.Equal (0, step.x, 3);
		Assert.Equal (0.12, step.z, 3);
	}

	[Fact]
	public void CShowsALineBetweenEveryTwoAgentsInRangeRebuiltEachFrame () {
		host.Frame ("");
		int made = Material.made;
		for (int i = 0; i < 30; i++)
			Place (i.ToString (), i % 6 * 90, i / 6 * 90);
		Place ("1", 3, 0);
		// Each pair in range counts twice. Agents 0 and 1 at distance 3 give 2 lines. Adding agent
		// 2 at 20 from 0 and about 20.2 from 1 makes three pairs, so 6 lines.
		Assert.EndsWith ("lines 2", host.Frame ("c"));
		Place ("2", 0, 20);
		Assert.EndsWith ("lines 6", host.Frame (""));
		Assert.EndsWith ("lines 0", host.Frame ("c"));
		Assert.Equal (made + 1, Material.made);
	}

	[Fact]
	public void VShowsAndHidesTheUnitIds () {
		host.Frame ("");
		host.Frame ("v");
		foreach (GameObject d in GameObject.FindGameObjectsWithTag ("NPC"))
			Assert.Equal (d.name, Part<TextMesh> (d).text);
		Assert.Contains ("label \"\"", host.Frame ("v"));
	}

	[Fact]
	public void HShowsAndHidesTheHelpScreen () {
		host.Frame ("");
		Assert.Contains ("Key Command Help", host.Frame ("h"));
		Assert.DoesNotContain ("Key Command Help", host.Frame ("h"));
	}

	[Fact]
	public void TheCamerasFollowSwitchAndMove () {
		host.Frame ("");
		CameraController follow = Part<CameraController> (host.mainCamera);
		Assert.Equal (Pos ("0") + new Vector3 (0, 5, -10), host.mainCamera.transform.position);
		host.Frame ("7");
		GameObject.Find ("3").name = "gone";
		host.Frame ("3");
		Assert.Equal ("7", follow.target.gameObject.name);
		host.Frame ("[");
		Assert.Equal (Pos ("7") + new Vector3 (0, 5, -6), host.mainCamera.transform.position);
		host.Frame ("]");
		Assert.Equal (4, follow.distance);

		Assert.Contains ("camera Overhead Camera |", host.Frame ("."));
		host.Frame ("[");
		Assert.Equal (59.5, Part<Camera> (host.overhead).fieldOfView, 3);
		host.Frame ("w");
		host.Frame ("a");
		// The overhead camera starts at (250, 300, 250); "w" and "a" each move it one unit.
		Assert.Equal (new Vector3 (249, 300, 251), host.overhead.transform.position);
		Assert.Contains ("camera Main Camera |", host.Frame ("."));
		Assert.Contains ("camera MRAP Camera |", host.Frame (","));
		Assert.Contains ("camera Overhead Camera |", host.Frame ("."));
	}

	[Theory]
	[InlineData ("q")]
	[InlineData ("escape")]
	public void QOrEscapeEndsTheRunAndReleasesTheController (string key) {
		int controllers = ProtoPlugin.liveControllers;
		StringWriter output = new StringWriter ();
		// The lines are empty, the key, and empty. The key frame sets isQuitting, so the last line
		// is never read, and only two frames print.
		host.Run (new StringReader ("\n" + key + "\n\n"), output);
		Assert.Equal (2, output.ToString ().Split ("frame ").Length - 1);
		Assert.Empty (Engine.objects);
		Assert.Equal (controllers, ProtoPlugin.liveControllers);
	}
}
