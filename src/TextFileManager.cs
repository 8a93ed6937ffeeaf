using System.Collections.Generic;
using System.IO;
using System.Text;
using Boomlagoon.JSON;
using UnityEngine;

// Text files kept on the device: the resource files the balancer sends (languages, bundle list) and the game's own files.
public class TextFileManager
{
	const string MUTE_PLAYERS_FILE = "MutePlayers";

	static string PathOf (string name)
	{
		string folder = Path.Combine (Application.persistentDataPath, "TextFiles");
		Directory.CreateDirectory (folder);
		return Path.Combine (folder, name + ".txt");
	}

	public static bool Exist (string name)
	{
		return File.Exists (PathOf (name));
	}

	public static string LoadFromFile (string name)
	{
		return Exist (name) ? File.ReadAllText (PathOf (name), Encoding.UTF8) : string.Empty;
	}

	public static void SaveToFile (string name, string text, bool append)
	{
		if (append) File.AppendAllText (PathOf (name), text, Encoding.UTF8);
		else File.WriteAllText (PathOf (name), text, Encoding.UTF8);
	}

	public static void ClearMutePlayers ()
	{
		if (Exist (MUTE_PLAYERS_FILE)) File.Delete (PathOf (MUTE_PLAYERS_FILE));
	}

	// The MD5 of each stored file by name, so the balancer sends only the files that changed.
	public static JSONObject GetAssetChecksum ()
	{
		JSONObject list = new JSONObject ();
		foreach (string f in Directory.GetFiles (Path.GetDirectoryName (PathOf ("x")), "*.txt")) {
			byte[] hash = System.Security.Cryptography.MD5.HashData (File.ReadAllBytes (f));
			list.Add (Path.GetFileNameWithoutExtension (f), System.Convert.ToHexString (hash).ToLowerInvariant ());
		}
		return list;
	}

	// The balancer's "resources": file name -> text. Every file is stored, or false.
	public static bool UpdateAsset (JSONObject resources)
	{
		if (resources == null) return false;
		try {
			foreach (KeyValuePair<string, JSONValue> file in resources) {
				SaveToFile (file.Key, file.Value.Str, false);
			}
			return true;
		} catch (IOException e) {
			Debug.Log ("UpdateAsset: " + e.Message);
			return false;
		}
	}
}
