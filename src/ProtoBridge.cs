/*
 * Hands the scripts' calls to the native plug-in of the spatial-computing language: a controller
 * compiles the program and each device gets a machine that runs it. The plug-in takes positions
 * and vectors as x, z, y, so height comes last; the velocity it returns is mapped back so that
 * its height is the engine's y.
 */
using UnityEngine;

[System.Serializable]
public class ProtoBridge : MonoBehaviour {

	public virtual void SetRange (int range) {
		ProtoPlugin.SetRange (range);
	}

	public virtual System.IntPtr InitController (int id, string options) {
		return ProtoPlugin.InitController (id, options);
	}

	public virtual int CompileProgram (System.IntPtr controller, string program) {
		return ProtoPlugin.CompileProgram (controller, program);
	}

	public virtual void DestroyController (System.IntPtr controller) {
		ProtoPlugin.DestroyController (controller);
	}

	public virtual System.IntPtr CreateDeviceMachine (int uid, System.IntPtr controller, float x, float y, float z) {
		return ProtoPlugin.CreateDeviceMachine (uid, controller, x, y, z);
	}

	public virtual void SetPosition (System.IntPtr machine, float x, float y, float z) {
		ProtoPlugin.SetPosition (machine, x, y, z);
	}

	public virtual void ReceiveMessage (System.IntPtr machine, System.IntPtr neighbour, Vector3 sensed) {
		ProtoPlugin.ReceiveMessage (machine, neighbour, sensed.x, sensed.z, sensed.y);
	}

	public virtual Vector3 ExecMachine (System.IntPtr machine) {
		float x, y, z;
		ProtoPlugin.ExecMachine (machine, out x, out y, out z);
		return new Vector3 (x, z, y);
	}
}
