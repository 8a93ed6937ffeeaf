/*
 * Keeps lists of village nodes for the home and enemy sides of the war map, plus one visible flag,
 * in a lazily created single instance. Hiding or showing sets the flag and every listed node; a
 * node added later takes the flag's current state, so one added while hidden stays hidden.
 */
using System.Collections.Generic;
using UnityEngine;

// The village nodes drawn on the two sides of the clan war map; the map shows or hides them together.
public class MeshNodeManager
{
	public enum Type { Home, Enemy }

	static MeshNodeManager instance;

	public static MeshNodeManager Instance {
		get {
			if (instance == null) instance = new MeshNodeManager ();
			return instance;
		}
	}

	/// <summary>
	/// Both keys exist from the start, so Add and ClearMap index without a check. ClearMap only
	/// forgets nodes and leaves them as shown.
	/// </summary>
	Dictionary<Type, List<MeshNodeClient>> maps = new Dictionary<Type, List<MeshNodeClient>> { { Type.Home, new List<MeshNodeClient> () }, { Type.Enemy, new List<MeshNodeClient> () } };
	bool visible = true;

	public void Add (Type type, MeshNodeClient client)
	{
		maps [type].Add (client);
		if (client.node != null) NGUITools.SetActive (client.node, visible);
	}

	public void ClearMap (Type type) { maps [type].Clear (); }

	void SetVisible (bool show)
	{
		visible = show;
		foreach (List<MeshNodeClient> map in maps.Values)
			foreach (MeshNodeClient client in map)
				if (client.node != null) NGUITools.SetActive (client.node, show);
	}

	public void HideMap () { SetVisible (false); }

	public void ShowMap () { SetVisible (true); }
}
