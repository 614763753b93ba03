/*
 * The start, doing the host's part in place of the engine's scene file: builds the scene that the
 * scripts look up, runs one frame per line of standard input until Quit or the end of input, and
 * destroys the scene. A line's characters are the keys pressed in that frame ("escape" is the
 * Escape key, an empty line no key); "type TEXT" puts TEXT into the text area and "click LABEL"
 * presses that button. After each frame it prints what a screen would show.
 */
using System;
using System.IO;
using UnityEngine;

public class Host {
	public GameObject mainCamera, overhead, mrap, swarm;
	int frame;

	public Host () {
		Engine.Clear ();
		GameObject terrain = Make ("Terrain", typeof(Terrain));
		((Terrain) terrain.GetComponent (typeof(Terrain))).terrainData.size = new Vector3 (500, 600, 500);
		mainCamera = Make ("Main Camera", typeof(Camera), typeof(CameraController));
		mainCamera.tag = "MainCamera";
		overhead = Make ("Overhead Camera", typeof(Camera));
		overhead.transform.position = new Vector3 (250, 300, 250);
		mrap = Make ("MRAP Camera", typeof(Camera));
		// The device prefab is kept out of the scene.
		GameObject prefab = Make ("Device", typeof(Device), typeof(CharacterController), typeof(TextMesh), typeof(Animation));
		prefab.tag = "NPC";
		Engine.objects.Remove (prefab);
		swarm = Make ("Swarm", typeof(ProtoBridge), typeof(SpatialComputer), typeof(Visualizer));
		((SpatialComputer) swarm.GetComponent (typeof(SpatialComputer))).prefab = prefab;
	}

	static GameObject Make (string name, params Type[] types) {
		GameObject g = new GameObject ();
		g.name = name;
		foreach (Type t in types)
			g.AddComponent (t);
		return g;
	}

	public string Frame (string line) {
		Input.keys.Clear ();
		Input.inputString = "";
		GUI.typed = GUI.clicked = null;
		if (line.StartsWith ("type "))
			GUI.typed = line.Substring (5);
		else if (line.StartsWith ("click "))
			GUI.clicked = line.Substring (6);
		else if (line == "escape")
			Input.keys.Add (KeyCode.Escape);
		else {
			Input.inputString = line;
			foreach (char c in line.ToLowerInvariant ())
				Input.keys.Add ((KeyCode) c);
		}
		Engine.Frame ();

		SpatialComputer sc = (SpatialComputer) swarm.GetComponent (typeof(SpatialComputer));
		CameraController follow = (CameraController) mainCamera.GetComponent (typeof(CameraController));
		string cameras = "";
		foreach (GameObject c in new GameObject[] { mainCamera, overhead, mrap })
			if (c.active)
				cameras += (cameras == "" ? "" : "+") + c.name;
		string status = FormattableString.Invariant ($"frame {++frame} | sim {(sc.startSim ? "on" : "off")} | radius {sc.neighborRadius} | camera {cameras} | follow {(follow.target == null ? "none" : follow.target.gameObject.name)} at {follow.distance} | overhead {overhead.transform.position} fov {((Camera) overhead.GetComponent (typeof(Camera))).fieldOfView:F2} | agent 0 ");
		GameObject agent = GameObject.Find ("0");
		if (agent == null)
			status += "none";
		else
			status += agent.transform.position + " label \"" + ((TextMesh) agent.GetComponent (typeof(TextMesh))).text + "\" " + (((Animation) agent.GetComponent (typeof(Animation))).playing == "run" ? "running" : "still");
		status += " | lines " + Engine.objects.FindAll (g => g.GetComponent (typeof(LineRenderer)) != null).Count;
		if (GUI.drawn.Count > 0)
			status += Environment.NewLine + "  gui: " + string.Join (" | ", GUI.drawn);
		return status;
	}

	public void Run (TextReader input, TextWriter output) {
		string line;
		while (!Application.isQuitting && (line = input.ReadLine ()) != null)
			output.WriteLine (Frame (line));
		Engine.Clear ();
	}

	public static void Main () {
		new Host ().Run (Console.In, Console.Out);
	}
}
