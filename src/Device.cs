/*
 * Runs one swarm member. Init links it to its SpatialComputer and that object's ProtoBridge, and
 * CreateDevice gives it a native machine. Once the parent's startSim flag is set, each Update runs
 * the machine, reports nearby same-tagged devices to it and moves the character by the returned
 * velocity. Positions go to the bridge as x, z, y, so height comes last.
 */
using UnityEngine;


[System.Serializable]
public class Device : MonoBehaviour {
	public System.IntPtr machine;
	public SpatialComputer parent;
	public bool isDebug;
	public int uid;

	public ProtoBridge bridge;

	public float speedMultiplier;

	
	public virtual void Init (int id, SpatialComputer p, float speed) {
		uid = id;
		parent = p;
		
		bridge = (ProtoBridge) parent.GetComponent (typeof(ProtoBridge));
		speedMultiplier = speed;

	}

	public virtual void CreateDevice (System.IntPtr controller) {
		machine = bridge.CreateDeviceMachine (uid, controller, transform.position.x, transform.position.z, transform.position.y);
	}

	public virtual void SetMachinePosition () {
		if(bridge != null) bridge.SetPosition (machine, transform.position.x, transform.position.z, transform.position.y);
	}
	
	public virtual void InformNeighbors (float radius, string neighborTag) {
		// The device's own collider is inside the sphere too, so it also reports itself, with a
		// zero vector.
		Collider[] colliders = Physics.OverlapSphere(transform.position, radius);
		foreach (Collider c in colliders) {
			Device d = (Device) c.GetComponent (typeof(Device));
			if (d != null && d.tag == neighborTag) {
				Vector3 sensed = (transform.position - d.transform.position);
				bridge.ReceiveMessage (machine, d.machine, sensed);
			}
		}
		
	}

	public virtual void Start () {
		RaycastHit groundHit;
		// Snaps the device to the first hit straight below, so a device spawned high up lands on
		// the terrain; with no hit the position is kept.
		if(Physics.Raycast(transform.position, - Vector3.up, out groundHit, Mathf.Infinity)){
			transform.position = groundHit.point;
		}
	}

	
	public virtual void Update () {
		if (parent.startSim) {
			Vector3 vel = bridge.ExecMachine (machine);
			InformNeighbors (parent.neighborRadius, tag);
			CharacterController controller = (CharacterController)GetComponent (typeof(CharacterController));
			vel *= speedMultiplier;
			// A zero horizontal vector has no direction to look along, so the rotation is kept
			// while the device stands still.
			if (vel.x != 0 || vel.z != 0) {
				Quaternion q = transform.rotation;
				q.SetLookRotation (new Vector3 (vel.x, 0, vel.z));
				transform.rotation = q;
			}
			// Replaces the program's vertical component. With gravity 10 and a 0.02 s frame, vel.y
			// is -0.2 and the move below drops 0.004.
			vel.y = -parent.gravity * Time.deltaTime;
			controller.Move (vel * Time.deltaTime);
			if (vel.x != 0 || vel.z != 0)
				animation.Play ("run");
			else if (vel.x == 0 && vel.z == 0)
				animation.Stop ("run");
		}
	}

	public virtual void Main () {
	}
}
