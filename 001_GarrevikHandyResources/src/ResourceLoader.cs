/*
 * Static helpers over the executing assembly's embedded resources: open one by exact name as a
 * stream, list every name, or test for a name by scanning that list.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Garrevik.Handy.Resources {

	public class ResourceLoader {

		private ResourceLoader() {
		}

		public static System.IO.Stream load(String name) {			
			return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
		}

		public static ArrayList GetResNames() {
			return new ArrayList(Assembly.GetExecutingAssembly().GetManifestResourceNames());
		}

		public static bool ContainsResource(String name) {
			bool res = false;
			// Each pass compares one name case-sensitively; the loop stops once a match sets res
			// or the names run out.
			for (IEnumerator enumer = GetResNames().GetEnumerator();
				(enumer.MoveNext() && !res);
				res = name.Equals(enumer.Current));

			return res;
		}
	}
}
