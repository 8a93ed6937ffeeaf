/*
 * Shows the leaderboard of top players, either worldwide or for the player's country. Open asks
 * the server for the chosen list, and ListPlayersCallback rebuilds one row per player from the
 * JSON it gets back. The players list and the rows share the same index, and EventClickRow uses
 * that index to find whose profile to open. The local and global buttons flip isGlobal and call
 * Open again, so the same path reloads the table.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

// The leaderboard tab of the best players, of the player's country or of the world, a TopPlayerRowScript each; a tap shows the player's profile.
public class UITopPlayersContent : MonoBehaviour
{
	UITable table;
	bool isGlobal = true;
	List<JSONObject> players = new List<JSONObject> ();

	public void Init ()
	{
		Transform t = transform.Find ("DragContent");
		table = t != null ? t.GetComponent<UITable> () : null;
		// Each button carries a single bool: true for BtnGlobal and false for BtnLocal, which
		// EventChangeList reads back as isGlobal.
		foreach (string name in new[] { "BtnLocal", "BtnGlobal" }) {
			t = transform.Find (name);
			UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
			if (btn == null) continue;
			btn.target = gameObject;
			btn.functionName = "EventChangeList";
			btn.inputParams = new object[] { name == "BtnGlobal" };
		}
	}

	public void Open ()
	{
		NGUITools.SetActive (gameObject, true);
		SFSConnector.Self.ListPlayers (isGlobal, gameObject, "ListPlayersCallback", "ListPlayersError");
	}

	void EventChangeList (UIButtonMessage button)
	{
		isGlobal = (bool)button.inputParams [0];
		Open ();
	}

	void ListPlayersCallback (string data)
	{
		// Clearing first means switching between local and global replaces the rows instead of
		// adding to them.
		ResetAll ();
		JSONArray array = JSONArray.Parse (data);
		for (int i = 0; array != null && i < array.Length; i++) {
			// The player is stored even when there is no table, so a row's index always matches
			// its place in players.
			players.Add (array [i].Obj);
			if (table == null) continue;
			GameObject row = NGUITools.AddChild (table.gameObject, Resources.Load (Global.uiPrefabPath + "Leaderboard/TopPlayerRow", typeof(GameObject)) as GameObject);
			// Zero-padded names ("000", "001", ...) keep the rows sorting in rank order; a plain
			// "10" would sort before "2".
			row.name = Utils.GetSortCharacters3 (i);
			row.GetComponent<TopPlayerRowScript> ().UpdateRowData (i, gameObject, array [i].Obj, gameObject);
		}
		if (table != null) table.Reposition ();
	}

	void ListPlayersError (int error) { HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error), Color.red, 0f, 2f); }

	void EventClickRow (UIButtonMessage button)
	{
		// An index past the end of the list, for example after ResetAll has run, opens nothing.
		int index = (int)button.inputParams [0];
		if (index < players.Count) UIManager.Instance.EvenViewProfile (players [index].GetString ("userId"), UIManager.Instance.gameObject);
	}

	// Empties the list, as the leaderboard closes.
	public void ResetAll ()
	{
		players.Clear ();
		if (table != null) foreach (Transform row in table.children) Destroy (row.gameObject);
	}
}
