using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Where each named prefab of the pool is in Resources: the "name = path" lines of Datafiles/PrefabReference.
public class PrefabReference
{
	const string DEFAULT_FOLDER = "Prefabs/";

	static Dictionary<string, string> paths = new Dictionary<string, string> ();

	public static void Init ()
	{
		TextAsset table = Resources.Load ("Datafiles/PrefabReference", typeof(TextAsset)) as TextAsset;
		paths = table == null ? new Dictionary<string, string> () : new ByteReader (Encoding.UTF8.GetBytes (table.text)).ReadDictionary ();
	}

	// A name not in the table is looked for under Prefabs/.
	public static string GetPath (string name)
	{
		string path;
		return paths.TryGetValue (name, out path) ? path : DEFAULT_FOLDER + name;
	}
}
