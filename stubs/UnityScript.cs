/*
 * A stand-in for UnityScript's growable Array, which comes with the engine: a list does the work.
 */
using System.Collections.Generic;

namespace UnityScript.Lang {

	public class Array : List<object> {
		public void Push (object value) {
			Add (value);
		}
	}
}
