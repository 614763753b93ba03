/*
 * Builds and steers the swarm. Start sets the bridge range, creates a controller and compiles the
 * program; only if that succeeds does it spawn deviceCount prefabs high up, scatter them and give
 * each a machine. The bridge field is set only in Main, so Main must run before Start,
 * UpdateRadius, UpdateScript or OnDestroy. UpdateScript recompiles on the same controller and, on
 * success, gives every device a new machine. StartSimulation gates all device movement.
 */
using UnityEngine;

[System.Serializable]
public class SpatialComputer: MonoBehaviour {
	public object spatialComputer;
	public int deviceCount = 30;
	public System.IntPtr machine;
	public float distribRange = 85.0f;
	public float neighborRadius = 35.0f;
	public GameObject prefab;

	public string program = "(all (def flock (dir) (rep v (tup 0 0 0) (let ((d (normalize (int-hood (if (< (nbr-range) 5) (* -1 (normalize (nbr-vec))) (if (> (nbr-range) 10) (* 0.2 (normalize (nbr-vec))) (normalize (nbr v)))))))) (normalize (+ dir (mux (> (vdot d d) 0) d v)))))) (mov (flock (tup 0 0))))";
	
	public bool startSim=false;
	public float defaultSpeed = 6.0f;


	public float gravity = 10.0f;
	private bool isShowVal;
	private int version;
	private UnityScript.Lang.Array devices = new UnityScript.Lang.Array();
	private System.IntPtr compiledScript;
	/// <summary>
	/// Spawn height; Device.Start drops each device from here to the ground.
	/// </summary>
	private float initialY = 200.09f;
	private System.IntPtr controller;
	private ProtoBridge bridge;



	public virtual void InitializePlugins () {}

	public virtual void  StartSimulation(bool start) {
		startSim = start;
	}

	public virtual void UpdateRadius (float radius) {
		neighborRadius = radius;
		// The same radius also sizes the overlap sphere each device searches every frame.
		bridge.SetRange ((int)neighborRadius);
	}

	public virtual void UpdateScript (string script) {
		Debug.Log("Update the script to: " + script);
		int success = bridge.CompileProgram (controller, script);
		// On failure the existing device machines are left as they are.
		if (success == 1) {
			Debug.Log ("Script Compile Success!");
			LoadScript ();
		
		}
	}

	public virtual void CreateDevice (int deviceId) {
		GameObject deviceObj = Instantiate(prefab, new Vector3(0.0f, initialY, 0.0f), Quaternion.identity) as GameObject;
		deviceObj.name=System.Convert.ToString(deviceId);
		Device d = (Device)deviceObj.GetComponent (typeof(Device));
		d.Init (deviceId, this, defaultSpeed);
		devices.Push (deviceObj);		
	}

	public virtual void LoadScript () {
		foreach (GameObject device in devices) {
			((Device)device.GetComponent (typeof(Device))).CreateDevice (controller);
		}
	}

	public virtual void Start () {
		Debug.Log ("Awake Spatial Computer");
		bridge.SetRange ((int)neighborRadius);
		controller = bridge.InitController (0,string.Empty);
		int success = bridge.CompileProgram (controller, program);
		if (success == 1) {
			for (int i = 0;i<deviceCount;i++) {
				CreateDevice (i);
			}
			// Scattering comes before LoadScript because each machine is created at its device's
			// position at that moment.
			RandomDistribution ();
			LoadScript ();
		}

		// This runs even when compilation fails and no devices exist.
		Visualizer viz = (Visualizer)GetComponent (typeof(Visualizer));
		viz.Initialize ();
	}
	
	
	public virtual void Update () {

		}
	
	public virtual void OnDestroy () {
		bridge.DestroyController (controller);
	}

	public virtual void RandomDistribution () {
		float worldSizex = Terrain.activeTerrain.terrainData.size.x;
		float worldSizez = Terrain.activeTerrain.terrainData.size.z;
		// This is the centre of a terrain placed at the world origin. With a 500 by 500 terrain
		// and distribRange 85, x and z fall between 165 and 335.
		Vector2 origin = new Vector2(worldSizex/2,worldSizez/2);
    	foreach(GameObject d in devices) {
			
			Vector2 randLoc = new Vector2(Random.Range(origin.x - distribRange, origin.x + distribRange ), Random.Range(origin.y - distribRange, origin.y + distribRange));
			Vector3 pos = d.transform.position;
			pos.x = randLoc.x;
			pos.z = randLoc.y;
			d.transform.position = pos;
			((Device)d.GetComponent(typeof(Device))).SetMachinePosition();
		}
	}


	public virtual void Main () {
		bridge = (ProtoBridge) GetComponent (typeof(ProtoBridge));
	}

	
}
