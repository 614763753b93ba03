/*
 * A plain stand-in for the Unity game engine, which can't run here: only the members that src/
 * calls, working on one scene of objects held in memory. Engine.Frame runs one frame of it; the
 * start (example/Host.cs) builds the scene and feeds the input. Nothing is drawn: GUI records the
 * texts of a frame, and cameras, lines and labels are plain values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	// The scene and its frame, the part of the host that the scripts never call.
	public static class Engine {
		public static List<GameObject> objects = new List<GameObject> ();
		public static float time;
		static HashSet<Component> started = new HashSet<Component> ();
		static Dictionary<IEnumerator, float> coroutines = new Dictionary<IEnumerator, float> ();

		static List<Component> Scripts () {
			List<Component> scripts = new List<Component> ();
			foreach (GameObject g in objects.ToArray ())
				if (g.active)
					scripts.AddRange (g.components.FindAll (c => c is MonoBehaviour));
			return scripts;
		}

		// Main once before Start (as the engine does for these scripts), Start before the first
		// Update, also for objects made during a Start; then Update, LateUpdate, due coroutines
		// and OnGUI.
		public static void Frame () {
			List<Component> fresh;
			do {
				fresh = Scripts ().FindAll (s => !started.Contains (s));
				foreach (Component s in fresh)
					Call (s, "Main");
				foreach (Component s in fresh) {
					started.Add (s);
					Call (s, "Start");
				}
			} while (fresh.Count > 0);
			foreach (Component s in Scripts ())
				Call (s, "Update");
			foreach (Component s in Scripts ())
				Call (s, "LateUpdate");
			foreach (KeyValuePair<IEnumerator, float> c in new List<KeyValuePair<IEnumerator, float>> (coroutines))
				if (time >= c.Value) {
					coroutines.Remove (c.Key);
					Resume (c.Key);
				}
			GUI.drawn.Clear ();
			foreach (Component s in Scripts ())
				Call (s, "OnGUI");
			time += Time.deltaTime;
		}

		public static void Resume (IEnumerator routine) {
			if (routine.MoveNext ()) {
				WaitForSeconds w = routine.Current as WaitForSeconds;
				coroutines[routine] = time + (w == null ? 0 : w.seconds);
			}
		}

		// Calls a script's method whose parameters are exactly the arguments' types; an exception is
		// printed and the frame goes on.
		public static void Call (object target, string name, params object[] args) {
			MethodInfo m = target.GetType ().GetMethod (name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.ExactBinding, null, Array.ConvertAll (args, a => a.GetType ()), null);
			try {
				if (m != null)
					m.Invoke (target, args);
			} catch (TargetInvocationException e) {
				Console.WriteLine (e.InnerException);
			}
		}

		// Destroys every object and starts a new scene.
		public static void Clear () {
			foreach (GameObject g in objects.ToArray ())
				Object.Destroy (g);
			started.Clear ();
			coroutines.Clear ();
			time = 0;
			Application.isQuitting = false;
		}
	}

	public class Object {
		public string name;

		// Clones a GameObject, with copies of its components, into the scene.
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			GameObject source = (GameObject) original;
			GameObject copy = new GameObject ();
			copy.name = source.name + "(Clone)";
			copy.tag = source.tag;
			foreach (Component c in source.components)
				if (!(c is Transform)) {
					Component d = (Component) c.MemberwiseClone ();
					d.gameObject = copy;
					copy.components.Add (d);
				}
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		public static void Destroy (Object o) {
			GameObject g = (GameObject) o;
			if (Engine.objects.Remove (g))
				foreach (Component c in g.components)
					Engine.Call (c, "OnDestroy");
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public bool active = true;
		public List<Component> components = new List<Component> ();
		public Transform transform;

		public GameObject () {
			transform = (Transform) AddComponent (typeof(Transform));
			Engine.objects.Add (this);
		}

		public Component AddComponent (Type type) {
			Component c = (Component) Activator.CreateInstance (type);
			c.gameObject = this;
			components.Add (c);
			return c;
		}

		public Component GetComponent (Type type) {
			return components.Find (c => type.IsInstanceOfType (c));
		}

		public static GameObject Find (string name) {
			return Engine.objects.Find (g => g.active && g.name == name);
		}

		public static GameObject[] FindGameObjectsWithTag (string tag) {
			return Engine.objects.FindAll (g => g.active && g.tag == tag).ToArray ();
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }
		public Animation animation { get { return (Animation) GetComponent (typeof(Animation)); } }
		public bool active { get { return gameObject.active; } set { gameObject.active = value; } }

		public Component GetComponent (Type type) {
			return gameObject.GetComponent (type);
		}

		// Calls the method on every script of this object, matched by name and argument type with
		// no conversion.
		public void BroadcastMessage (string methodName, object value) {
			foreach (Component c in gameObject.components.ToArray ())
				Engine.Call (c, methodName, value);
		}
	}

	public class Behaviour : Component {}

	public class MonoBehaviour : Behaviour {
		public void StartCoroutine_Auto (IEnumerator routine) {
			Engine.Resume (routine);
		}
	}

	public class Transform : Component {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
	}

	public class Collider : Component {}

	public class CharacterController : Collider {
		// Moves, never below the active terrain's surface.
		public void Move (Vector3 motion) {
			Vector3 p = transform.position + motion;
			Terrain t = Terrain.activeTerrain;
			if (t != null && p.y < t.transform.position.y)
				p.y = t.transform.position.y;
			transform.position = p;
		}
	}

	public struct RaycastHit {
		public Vector3 point;
	}

	public static class Physics {
		// The colliders of active objects whose position lies within the radius.
		public static Collider[] OverlapSphere (Vector3 position, float radius) {
			List<Collider> found = new List<Collider> ();
			foreach (GameObject g in Engine.objects)
				if (g.active && Vector3.Distance (g.transform.position, position) <= radius)
					foreach (Component c in g.components)
						if (c is Collider)
							found.Add ((Collider) c);
			return found.ToArray ();
		}

		// Hits the plane of the active terrain's flat surface.
		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) {
			hit = new RaycastHit ();
			Terrain t = Terrain.activeTerrain;
			if (t == null || direction.y >= 0 || origin.y < t.transform.position.y)
				return false;
			float k = (t.transform.position.y - origin.y) / direction.y;
			hit.point = origin + direction * k;
			return k <= distance;
		}
	}

	public class TerrainData {
		public Vector3 size;
	}

	public class Terrain : Component {
		public TerrainData terrainData = new TerrainData ();
		public static Terrain activeTerrain {
			get {
				GameObject g = Engine.objects.Find (o => o.active && o.GetComponent (typeof(Terrain)) != null);
				return g == null ? null : (Terrain) g.GetComponent (typeof(Terrain));
			}
		}
	}

	public class Camera : Behaviour {
		public float fieldOfView = 60;
		// The active camera tagged "MainCamera".
		public static Camera main {
			get {
				GameObject[] tagged = GameObject.FindGameObjectsWithTag ("MainCamera");
				return tagged.Length == 0 ? null : (Camera) tagged[0].GetComponent (typeof(Camera));
			}
		}
	}

	public class TextMesh : Component {
		public string text = "";
	}

	public class Shader {
		public static Shader Find (string name) {
			return new Shader ();
		}
	}

	// Counts the materials made.
	public class Material {
		public static int made;
		public Material (Shader shader) {
			made++;
		}
	}

	// Nothing is drawn, and nothing reads a line's points back.
	public class LineRenderer : Component {
		public Material material;
		public void SetWidth (float start, float end) {}
		public void SetVertexCount (int count) {}
		public void SetPosition (int index, Vector3 position) {}
	}

	// Keeps which clip plays.
	public class Animation : Behaviour {
		public string playing;
		public void Play (string clip) {
			playing = clip;
		}
		public void Stop (string clip) {
			if (playing == clip)
				playing = null;
		}
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3 (float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
		public static Vector3 up { get { return new Vector3 (0, 1, 0); } }
		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator - (Vector3 a) { return new Vector3 (-a.x, -a.y, -a.z); }
		public static Vector3 operator * (Vector3 a, float k) { return new Vector3 (a.x * k, a.y * k, a.z * k); }
		public static float Distance (Vector3 a, Vector3 b) {
			Vector3 d = a - b;
			return (float) Math.Sqrt (d.x * d.x + d.y * d.y + d.z * d.z);
		}
		public override string ToString () {
			return FormattableString.Invariant ($"({x:F2}, {y:F2}, {z:F2})");
		}
	}

	public struct Vector2 {
		public float x, y;
		public Vector2 (float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Quaternion {
		public float x, y, z, w;
		public static Quaternion identity { get { Quaternion q = new Quaternion (); q.w = 1; return q; } }
		// Turns about the up axis to face the view's horizontal part, the only kind src/ asks for.
		public void SetLookRotation (Vector3 view) {
			double half = Math.Atan2 (view.x, view.z) / 2;
			x = z = 0;
			y = (float) Math.Sin (half);
			w = (float) Math.Cos (half);
		}
	}

	// Nothing is drawn, so a place on screen is not kept.
	public struct Rect {
		public Rect (float x, float y, float width, float height) {}
	}

	public static class Mathf {
		public const float Infinity = float.PositiveInfinity;
		public static float Lerp (float a, float b, float t) {
			return a + (b - a) * Math.Clamp (t, 0, 1);
		}
	}

	public static class Time {
		public static float deltaTime = 0.02f;
	}

	public static class Random {
		static System.Random random = new System.Random ();
		public static float Range (float min, float max) {
			return min + (float) random.NextDouble () * (max - min);
		}
	}

	public static class Debug {
		public static void Log (object message) {
			Console.WriteLine (message);
		}
	}

	public static class Screen {
		public static int width = 1024, height = 768;
	}

	public static class Application {
		public static bool isQuitting;
		public static void Quit () {
			isQuitting = true;
		}
	}

	public class WaitForSeconds {
		public float seconds;
		public WaitForSeconds (float seconds) {
			this.seconds = seconds;
		}
	}

	// Just the keys src/ names, valued by their characters.
	public enum KeyCode {
		Escape = 27, Plus = '+', Comma = ',', Minus = '-', Period = '.',
		Alpha0 = '0', Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		LeftBracket = '[', RightBracket = ']',
		A = 'a', C = 'c', D = 'd', H = 'h', M = 'm', R = 'r', S = 's', U = 'u', V = 'v', W = 'w'
	}

	// The keys pressed in this frame; a key held counts as pressed in each frame it is given.
	public static class Input {
		public static string inputString = "";
		public static HashSet<KeyCode> keys = new HashSet<KeyCode> ();
		public static bool GetKeyDown (KeyCode key) {
			return keys.Contains (key);
		}
		public static bool GetKey (KeyCode key) {
			return keys.Contains (key);
		}
		public static bool GetKey (string name) {
			return keys.Contains (name.Length == 1 ? (KeyCode) name[0] : (KeyCode) Enum.Parse (typeof(KeyCode), name, true));
		}
	}

	// Records the texts drawn in a frame; typed fills the text area and clicked presses the button
	// of that label.
	public static class GUI {
		public static List<string> drawn = new List<string> ();
		public static string typed, clicked;
		public static void BeginGroup (Rect position) {}
		public static void EndGroup () {}
		public static void Box (Rect position, string text) {
			drawn.Add (text);
		}
		public static void Label (Rect position, string text) {
			drawn.Add (text);
		}
		public static string TextArea (Rect position, string text, int maxLength) {
			text = typed ?? text;
			if (text.Length > maxLength)
				text = text.Substring (0, maxLength);
			drawn.Add (text);
			return text;
		}
		public static bool Button (Rect position, string text) {
			drawn.Add (text);
			return text == clicked;
		}
	}
}
