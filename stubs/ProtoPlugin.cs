/*
 * A plain stand-in for the native plug-in of the spatial-computing language, which can't be had
 * here: a compiler, and a machine per device that runs one round of the program at a time. It
 * knows the operators of SpatialComputer's default program and no others. Like a native library
 * it takes and returns plain numbers and IntPtr handles; positions and vectors come as x, y, z
 * with height last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

public static class ProtoPlugin {
	static string[] operators = { "all", "def", "rep", "let", "if", "mux", "tup", "+", "*", "<", ">", "normalize", "vdot", "int-hood", "nbr", "nbr-range", "nbr-vec", "mov" };
	static float range = float.PositiveInfinity;
	public static int liveControllers;

	class Controller {
		public object program;
		public Dictionary<string, List<object>> defs;
	}

	class Neighbour {
		public Machine machine;
		public double[] vec;
	}

	class Machine {
		public object program;
		public Dictionary<string, List<object>> defs;
		public float[] position;
		public List<Neighbour> received = new List<Neighbour> (), neighbours;
		public Dictionary<object, double[]> state = new Dictionary<object, double[]> (), exports = new Dictionary<object, double[]> (), next;
		public double[] velocity = new double[3];
	}

	static IntPtr Handle (object o) {
		return GCHandle.ToIntPtr (GCHandle.Alloc (o));
	}

	static Machine GetMachine (IntPtr machine) {
		return (Machine) GCHandle.FromIntPtr (machine).Target;
	}

	// A message from farther than the range is dropped.
	public static void SetRange (int r) {
		range = r;
	}

	// The two arguments are not used.
	public static IntPtr InitController (int id, string options) {
		liveControllers++;
		return Handle (new Controller ());
	}

	public static void DestroyController (IntPtr controller) {
		GCHandle.FromIntPtr (controller).Free ();
		liveControllers--;
	}

	// 1 when the program parses and calls only known or defined operators; else 0, and the
	// controller keeps the program it had.
	public static int CompileProgram (IntPtr controller, string source) {
		List<string> tokens = new List<string> (source.Replace ("(", " ( ").Replace (")", " ) ").Split ((char[]) null, StringSplitOptions.RemoveEmptyEntries));
		Dictionary<string, List<object>> defs = new Dictionary<string, List<object>> ();
		int at = 0;
		try {
			object program = Parse (tokens, ref at, defs);
			if (at != tokens.Count || !Valid (program, defs))
				return 0;
			Controller c = (Controller) GCHandle.FromIntPtr (controller).Target;
			c.program = program;
			c.defs = defs;
			return 1;
		} catch (Exception) {
			return 0;
		}
	}

	// A number, a name, or a list of expressions; each def is noted by its name.
	static object Parse (List<string> tokens, ref int at, Dictionary<string, List<object>> defs) {
		string t = tokens[at++];
		double number;
		if (t == ")")
			throw new FormatException ();
		if (t != "(")
			return double.TryParse (t, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : t;
		List<object> list = new List<object> ();
		while (tokens[at] != ")")
			list.Add (Parse (tokens, ref at, defs));
		at++;
		if (list.Count > 1 && "def".Equals (list[0]))
			defs[(string) list[1]] = list;
		return list;
	}

	static bool Valid (object e, Dictionary<string, List<object>> defs) {
		List<object> list = e as List<object>;
		if (list == null)
			return true;
		string head = list[0] as string;
		if (head == null || (Array.IndexOf (operators, head) < 0 && !defs.ContainsKey (head)))
			return false;
		int from = head == "def" ? 3 : head == "rep" || head == "let" ? 2 : 1;
		if (head == "let")
			foreach (List<object> binding in (List<object>) list[1])
				if (!Valid (binding[1], defs))
					return false;
		for (int i = from; i < list.Count; i++)
			if (!Valid (list[i], defs))
				return false;
		return true;
	}

	// A machine running the controller's current program. The uid is not used.
	public static IntPtr CreateDeviceMachine (int uid, IntPtr controller, float x, float y, float z) {
		Controller c = (Controller) GCHandle.FromIntPtr (controller).Target;
		Machine m = new Machine ();
		m.program = c.program;
		m.defs = c.defs;
		m.position = new float[] { x, y, z };
		return Handle (m);
	}

	// A null machine, one not made yet, has nothing to move.
	public static void SetPosition (IntPtr machine, float x, float y, float z) {
		if (machine != IntPtr.Zero)
			GetMachine (machine).position = new float[] { x, y, z };
	}

	// A neighbour for the next round; the vector is the machine's position less the neighbour's.
	public static void ReceiveMessage (IntPtr machine, IntPtr neighbour, float x, float y, float z) {
		if (Math.Sqrt (x * x + y * y + z * z) > range)
			return;
		Neighbour n = new Neighbour ();
		n.machine = GetMachine (neighbour);
		n.vec = new double[] { -x, -y, -z };
		GetMachine (machine).received.Add (n);
	}

	// One round over the neighbours received since the last; gives the last velocity set by mov.
	public static void ExecMachine (IntPtr machine, out float x, out float y, out float z) {
		Machine m = GetMachine (machine);
		m.neighbours = m.received;
		m.received = new List<Neighbour> ();
		m.next = new Dictionary<object, double[]> ();
		Eval (m.program, new Dictionary<string, double[]> (), m, null);
		m.exports = m.next;
		double[] v = Zip (m.velocity, new double[3], (p, q) => p + q);
		x = (float) v[0];
		y = (float) v[1];
		z = (float) v[2];
	}

	// Tuples of different lengths are padded with zeros.
	static double[] Zip (double[] a, double[] b, Func<double, double, double> f) {
		double[] r = new double[Math.Max (a.Length, b.Length)];
		for (int i = 0; i < r.Length; i++)
			r[i] = f (i < a.Length ? a[i] : 0, i < b.Length ? b[i] : 0);
		return r;
	}

	static double Dot (double[] a, double[] b) {
		double sum = 0;
		foreach (double p in Zip (a, b, (p, q) => p * q))
			sum += p;
		return sum;
	}

	// Numbers are one-element tuples. n is the neighbour that int-hood is visiting, if any.
	static double[] Eval (object e, Dictionary<string, double[]> env, Machine m, Neighbour n) {
		if (e is double)
			return new double[] { (double) e };
		if (e is string)
			return env[(string) e];
		List<object> l = (List<object>) e;
		Func<int, double[]> arg = i => Eval (l[i], env, m, n);
		Dictionary<string, double[]> inner = null;
		double[] a = new double[1], b;
		switch ((string) l[0]) {
		case "all":
			for (int i = 1; i < l.Count; i++)
				a = arg (i);
			return a;
		case "def":
			return a;
		case "rep":
			if (!m.state.TryGetValue (l, out a))
				a = arg (2);
			inner = new Dictionary<string, double[]> (env);
			inner[(string) l[1]] = a;
			return m.state[l] = Eval (l[3], inner, m, n);
		case "let":
			inner = new Dictionary<string, double[]> (env);
			foreach (List<object> binding in (List<object>) l[1])
				inner[(string) binding[0]] = Eval (binding[1], inner, m, n);
			return Eval (l[2], inner, m, n);
		case "if":
			return arg (1)[0] != 0 ? arg (2) : arg (3);
		case "mux":
			a = arg (2);
			b = arg (3);
			return arg (1)[0] != 0 ? a : b;
		case "tup":
			a = new double[l.Count - 1];
			for (int i = 1; i < l.Count; i++)
				a[i - 1] = arg (i)[0];
			return a;
		case "+":
			return Zip (arg (1), arg (2), (p, q) => p + q);
		case "*":
			a = arg (1);
			b = arg (2);
			if (a.Length == 1 || b.Length == 1)
				return Array.ConvertAll (a.Length == 1 ? b : a, p => p * (a.Length == 1 ? a[0] : b[0]));
			return Zip (a, b, (p, q) => p * q);
		case "<":
			return new double[] { arg (1)[0] < arg (2)[0] ? 1 : 0 };
		case ">":
			return new double[] { arg (1)[0] > arg (2)[0] ? 1 : 0 };
		case "normalize":
			a = arg (1);
			double length = Math.Sqrt (Dot (a, a));
			return length == 0 ? a : Array.ConvertAll (a, p => p / length);
		case "vdot":
			return new double[] { Dot (arg (1), arg (2)) };
		case "int-hood":
			foreach (Neighbour nb in m.neighbours)
				a = Zip (a, Eval (l[1], env, m, nb), (p, q) => p + q);
			return a;
		case "nbr-range":
			return new double[] { Math.Sqrt (Dot (n.vec, n.vec)) };
		case "nbr-vec":
			return n.vec;
		case "nbr":
			// The neighbour's value from its last round, else this machine's own.
			a = m.next[l] = arg (1);
			return n != null && n.machine.exports.TryGetValue (l, out b) ? b : a;
		case "mov":
			return m.velocity = arg (1);
		default:
			List<object> def = m.defs[(string) l[0]], names = (List<object>) def[2];
			inner = new Dictionary<string, double[]> ();
			for (int i = 0; i < names.Count; i++)
				inner[(string) names[i]] = arg (i + 1);
			return Eval (def[3], inner, m, n);
		}
	}
}
