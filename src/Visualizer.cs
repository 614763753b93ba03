/*
 * Handles the keyboard and on-screen GUI controls for an agent simulation. Update polls keys each
 * frame to switch cameras, move the overhead view, retarget the follow camera, change the neighbor
 * radius and open the script editor, and OnGUI draws overlays from the flags that Update sets.
 * Several actions read the SpatialComputer component on the same object, and radius and script
 * changes go out as UpdateRadius and UpdateScript messages instead of being written directly.
 * While connections are shown, purgeConnections and createObjectLinks destroy and rebuild the line
 * objects between devices within neighborRadius on every frame. Initialize fills devices and
 * cam_scrpt, which the later key handlers use.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class Visualizer : MonoBehaviour
{
	// Public Member Data
	public CameraController cam_scrpt;
	
	// Private Member Data
	private GameObject[] devices;
	
	private bool hasConnections;
	/// <summary>
	/// Holds the link GameObjects made by createObjectLinks so that purgeConnections can destroy
	/// them; it is emptied after each purge.
	/// </summary>
	private UnityScript.Lang.Array connections = new UnityScript.Lang.Array();
	
	private bool showRadiusGUI;
	private bool showScriptGUI;
	
	private bool showAllGUI;
	private bool showHelpGUI;
	
	/// <summary>
	/// Set while HideRadiusUpdate runs; while it is true, OnGUI shows the current radius box.
	/// </summary>
	private bool radiusChanged;
	
	/// <summary>
	/// True while the follow camera is in use; it starts true because Start leaves only the main
	/// camera active.
	/// </summary>
	private bool isMain = true;
	private bool isMRAPCamera;
	
	private Camera overhead;
	
	private GameObject mainCamera;
	private Camera mrapCamera;
	
	/// <summary>
	/// Created on the first createLink call and shared by every link made after it.
	/// </summary>
	private Material linkMaterial;
	
	// Public Member Data
	public string stringToEdit;
	
	/// <summary>
	/// Must run before the key handlers in Update, since devices and cam_scrpt are assigned only
	/// here. A null devices array would make the V key and createObjectLinks throw. The script
	/// editor text starts from the SpatialComputer program field.
	/// </summary>
	public virtual void Initialize()
	{
		Debug.Log("Initialize Visualizer");
		// grab a ref to CameraController
		var cam = Camera.main;
		cam_scrpt = (CameraController)cam.GetComponent(typeof(CameraController));
		
		stringToEdit = ((SpatialComputer)GetComponent(typeof(SpatialComputer))).program;
		
		// snag the tagged GameObjects
		devices = GameObject.FindGameObjectsWithTag("NPC");
		Debug.Log("devices: " + devices.Length);
		
		// grab Device[0]'s transform ref
		GameObject device0 = GameObject.Find("0");
		
		// The follow camera gets a starting target only if an object is named exactly 0.
		if(device0 != null)
		{
			Debug.Log("Found Device 0");
			cam_scrpt.target = (Transform)device0.GetComponent(typeof(Transform));
		}
		
	}
	
	public virtual void Start()
	{
		// Find the cameras
		mainCamera = GameObject.Find("Main Camera");
		// Disables the overhead and MRAP cameras so only the main camera renders, matching isMain
		// true and isMRAPCamera false.
		overhead = (Camera)GameObject.Find("Overhead Camera").GetComponent(typeof(Camera));
		overhead.active = false;
		mrapCamera = (Camera)GameObject.Find("MRAP Camera").GetComponent(typeof(Camera));
		mrapCamera.active = false;
	}
	
	/// <summary>
	/// Keeps radiusChanged true for aDuration seconds, so the radius box in OnGUI stays up that
	/// long after a change; the plus and minus keys pass 4.
	/// </summary>
	IEnumerator HideRadiusUpdate(float aDuration)
	{
		radiusChanged = true;
		yield return new WaitForSeconds(aDuration);
		radiusChanged = false;
	}
	
	public virtual void Update()
	{
		if(Input.GetKeyDown(KeyCode.M))
			((SpatialComputer)GetComponent(typeof(SpatialComputer))).startSim = !((SpatialComputer)GetComponent(typeof(SpatialComputer))).startSim;
		
		// GetKey repeats on every frame the key is held. For the overhead camera, at 60 frames per
		// second Time.deltaTime * 5 is about 0.083, so the field of view narrows by about 0.42
		// degrees per frame. In follow mode the distance is set from height plus one rather than
		// stepped.
		if(Input.GetKeyDown(KeyCode.LeftBracket) || Input.GetKey(KeyCode.LeftBracket))
			if(isMain)
				cam_scrpt.distance = cam_scrpt.height + 1;
			else
				overhead.fieldOfView = Mathf.Lerp(overhead.fieldOfView, overhead.fieldOfView - 5, Time.deltaTime * 5);
		
		if(Input.GetKeyDown(KeyCode.RightBracket) || Input.GetKey(KeyCode.RightBracket))
			if(isMain)
				cam_scrpt.distance = cam_scrpt.height - 1;
			else
				overhead.fieldOfView = Mathf.Lerp(overhead.fieldOfView, overhead.fieldOfView + 5, Time.deltaTime * 5);
		
		
		if(Input.GetKeyDown(KeyCode.U))
			showScriptGUI = !showScriptGUI;
		
		// Turning connections off destroys the current links at once. Turning them on builds the
		// links, and after that the end of Update rebuilds them each frame.
		if(Input.GetKeyDown(KeyCode.C))
			if(hasConnections)
			{
				hasConnections = false;
				purgeConnections();
			}
			else
			{
				hasConnections = true;
				createObjectLinks();
			}
		
		
		if(Input.GetKey ("escape") || Input.GetKey("q"))
			Application.Quit();
		
		if(Input.GetKeyDown(KeyCode.H))
			showHelpGUI = !showHelpGUI;
		
		if(Input.GetKeyDown(KeyCode.V))
		{
			// Each device needs a TextMesh here. Labels toggle one by one: an empty label gets the
			// object's name and a filled one is cleared.
			foreach(GameObject g in devices)
			{
				TextMesh tm = (TextMesh)g.GetComponent(typeof(TextMesh));
				
				if(tm.text == string.Empty)
					tm.text = g.name;
				else
					tm.text = string.Empty;
			}
		}
		
		//using vertical and horizontal axis is too fast...
		if(Input.GetKeyDown(KeyCode.W) || Input.GetKey(KeyCode.W))
			if(!isMain)
				overhead.transform.position = new Vector3(overhead.transform.position.x, overhead.transform.position.y, overhead.transform.position.z + 1);
		if(Input.GetKeyDown(KeyCode.S) || Input.GetKey(KeyCode.S))
			if(!isMain)
				overhead.transform.position = new Vector3(overhead.transform.position.x, overhead.transform.position.y, overhead.transform.position.z - 1);
		if(Input.GetKeyDown(KeyCode.A) || Input.GetKey(KeyCode.A))
			if(!isMain)
				overhead.transform.position = new Vector3(overhead.transform.position.x - 1, overhead.transform.position.y, overhead.transform.position.z);
		if(Input.GetKeyDown(KeyCode.D) || Input.GetKey(KeyCode.D))
			if(!isMain)
				overhead.transform.position = new Vector3(overhead.transform.position.x + 1, overhead.transform.position.y, overhead.transform.position.z);
		
		if(Input.GetKeyDown(KeyCode.R))
			((SpatialComputer)GetComponent(typeof(SpatialComputer))).RandomDistribution();
		
		// The radius is not written here. The incremented value is sent as an UpdateRadius message
		// to this object and its children, so the value shown changes only if a receiver updates
		// neighborRadius.
		if(Input.GetKeyDown(KeyCode.Plus) || Input.inputString == "+")
		{
			float r = ((SpatialComputer)GetComponent(typeof(SpatialComputer))).neighborRadius;
			r++;
			
			BroadcastMessage("UpdateRadius", r);
			
			StartCoroutine_Auto(HideRadiusUpdate(4));
		}
		
		if(Input.GetKeyDown(KeyCode.Minus))
		{
			float r = ((SpatialComputer)GetComponent(typeof(SpatialComputer))).neighborRadius;
			r--;
			
			// Clamps at zero, so a radius of 0.5 becomes -0.5 and is sent as 0.
			if(r < 0)
				r = 0;
			
			BroadcastMessage("UpdateRadius", r);
			
			StartCoroutine_Auto(HideRadiusUpdate(4));
		}
		
		if(Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Alpha3) ||
		Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Alpha7) ||
		Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Alpha9))
		{
			if(isMain)
			{
				// inputString holds the characters typed this frame, so pressing 3 looks up an
				// object named 3. If several keys land in one frame, the combined string is
				// searched. Only the follow camera is retargeted.
				GameObject g = GameObject.Find(Input.inputString);
				if(g != null)
					cam_scrpt.target = (Transform)g.GetComponent(typeof(Transform));
			}
		}
		
		// Comma always enables the MRAP camera and disables the other two, while flipping
		// isMRAPCamera.
		if(Input.GetKeyDown(KeyCode.Comma))
		{
			mainCamera.active = false;
			overhead.active = false;
			mrapCamera.active = true;
			
			isMRAPCamera = !isMRAPCamera;
		}
		
		if(Input.GetKeyDown(KeyCode.Period))
		{
			// Period first turns the MRAP camera off if it was on, then swaps the main and
			// overhead cameras and flips isMain.
			if(isMRAPCamera)
			{
				isMRAPCamera = false;
				mrapCamera.active = false;
			}
			if(isMain)
			{
				mainCamera.active = false;
				overhead.active = true;
			}
			else
			{
				mainCamera.active = true;
				overhead.active = false;
			}
			isMain = !isMain;
		}
			
		// Links are rebuilt from the current positions every frame, so the lines follow moving
		// agents.
		if(hasConnections)
			updateObjectLinks();
	}
	
	public virtual void OnGUI()
	{
		//if the radio radius was changed
		if(radiusChanged)
		{
			// used to keep box more centered
			GUI.BeginGroup(new Rect(Screen.width / 2 - 50, Screen.height / 2 - 50, 100, 100));
			GUI.Box(new Rect(0, 0, 100, 50), "Radio Radius");
			GUI.Label(new Rect(40, 20, 100, 50), ((SpatialComputer)GetComponent(typeof(SpatialComputer))).neighborRadius.ToString());
			GUI.EndGroup();	
		}
		
		if(showScriptGUI)
		{
			GUI.BeginGroup(new Rect(Screen.width / 2 - 250, Screen.height / 2 - 300, 600, 400));
			GUI.Box(new Rect(0, 0, 600, 400), "Script");
			
			// The text area limits input to 1000 characters. The button broadcasts the edited text
			// as UpdateScript and closes the editor.
			stringToEdit = GUI.TextArea(new Rect(10, 30, 580, 320), stringToEdit, 1000);
			if(GUI.Button(new Rect(250, 360, 100, 30), "Update"))
			{
				BroadcastMessage("UpdateScript", stringToEdit);
				showScriptGUI = !showScriptGUI;
			}
			GUI.EndGroup();	
		}
		
		if(showHelpGUI)
		{
			int guiWidth = 500;
			int guiHeight = 600;
			
			// Everything below is placed relative to this group. The three inner groups stack at y
			// 40, 240 and 360 inside a box 500 high.
			GUI.BeginGroup(new Rect(Screen.width / 2 - 250, Screen.height / 2 - 300, guiWidth, guiHeight));
			int rectWidth = guiWidth - 60;
			GUI.Box(new Rect(0, 0, guiWidth, 500), "Key Command Help");
			
			GUI.BeginGroup(new Rect(30, 40, rectWidth, 190));
			GUI.Box(new Rect(0, 0, rectWidth, 190), "Camera Controls");
            GUI.Label(new Rect(10, 20, rectWidth, 30), "A - Move overhead camera left");
			GUI.Label(new Rect(10, 40, rectWidth, 30), "D - Move overhead camera right.");
			GUI.Label(new Rect(10, 60, rectWidth, 30), "S - Move overhead camera back");
			GUI.Label(new Rect(10, 80, rectWidth, 30), "W - Move overhead camera forward");
			GUI.Label(new Rect(10, 100, rectWidth, 30), ". - Toggle between overhead camera and follow camera");
			GUI.Label(new Rect(10, 120, rectWidth, 30), "[0-9] - Place camera focus on UID [0-9]");
			GUI.Label(new Rect(10, 140, rectWidth, 30), "[ - Increase the camera distance.");
			GUI.Label(new Rect(10, 160, rectWidth, 30), "] - Decrease the camera distance.");
			GUI.EndGroup();
			
			GUI.BeginGroup(new Rect(30, 240, rectWidth, 110));
			GUI.Box(new Rect(0, 0, rectWidth, 110), "Simulator Controls");
			GUI.Label(new Rect(10, 20, rectWidth, 30), "M - Start Agent Movement.");
			GUI.Label(new Rect(10, 40, rectWidth, 30), "R - Redistribute (random) the agents.");
			GUI.Label(new Rect(10, 60, rectWidth, 30), "+ - Increase the communication radius");
			GUI.Label(new Rect(10, 80, rectWidth, 30), "- - Decrease the communication radius");
			GUI.EndGroup();
			
			GUI.BeginGroup(new Rect(30, 360, rectWidth, 120));
			GUI.Box(new Rect(0, 0, rectWidth, 120), "Visualization Controls");
			GUI.Label(new Rect(10, 20, rectWidth, 30), "C - Display network connections.");
			GUI.Label(new Rect(10, 40, rectWidth, 30), "H - Display this help screen.");
			GUI.Label(new Rect(10, 60, rectWidth, 30), "U - Display the script editor.");
			GUI.Label(new Rect(10, 80, rectWidth, 30), "V - Display Unit IDs.");
			GUI.Label(new Rect(10, 100, rectWidth, 30), "Q - Quit.");
			GUI.EndGroup();
			
			GUI.EndGroup();
			
		}
	}
	
	public virtual void updateObjectLinks()
	{
		// Destroys and then recreates every link, so each call rebuilds all link GameObjects from
		// scratch.
		purgeConnections();
		createObjectLinks();
	}
	
	public virtual void purgeConnections()
	{
		// Destroys each stored link object; the shared linkMaterial is left in place.
		foreach(object o in connections)
			UnityEngine.Object.Destroy((UnityEngine.Object)o);
		connections.Clear();
	}
	
	public virtual void createObjectLinks()
	{
		//NOTE: This is to make O(n^2) checks for creation of object links
		foreach(GameObject agentA in devices)
		{
			// Every ordered pair is visited, so two agents in range get two links, one from each
			// side; 10 devices means 100 checks. A zero distance skips the agent itself and also
			// any two agents at the same position.
			foreach(GameObject agentB in devices)
			{
				//find the distance in between the two agents
				float dist = Vector3.Distance(agentA.transform.position, agentB.transform.position);
				//if the distance is 0 (same agent) or the agents are too far away, skip link creation
				if(dist == 0 || dist > ((SpatialComputer)GetComponent(typeof(SpatialComputer))).neighborRadius)
					continue;
				
				GameObject link = createLink(agentA.transform.position, agentB.transform.position);
				if(link != null)
					connections.Add(link);
			}
		}
	}
	
	/// <summary>
	/// Returns a new GameObject holding a two-point line from pos1 to pos2, 0.2 units wide. The
	/// caller keeps it, and createObjectLinks stores it for later destruction.
	/// </summary>
	public virtual GameObject createLink(Vector3 pos1, Vector3 pos2)
	{
		//create a new gameobject
		GameObject link = new GameObject();
		//create a linerenderer for use in making a connection
		LineRenderer lr = (LineRenderer)link.AddComponent(typeof(LineRenderer));
		
		if(lr != null)
		{
			//set the material for the linerenderer
			if(linkMaterial == null)
				linkMaterial = new Material(Shader.Find("Particles/Additive"));
			lr.material = linkMaterial;
			
			//set its width
			lr.SetWidth(0.2f, 0.2f);
			
			//set its number of vertices, this should always be 2
			lr.SetVertexCount(2);
			
			//set its pointA and pointB to the passed in positions
			lr.SetPosition(0, pos1);
			lr.SetPosition(1, pos2);
		}
		
		//return it to the caller
		return link;
	}
	
	public virtual void Main() { }
}
