/*
 * Asks the server for the clan's war users at Init, rebuilds one row per user when the answer
 * comes, and keeps each user's JSON object in members. GetWarSize counts the inClanWar flags of
 * those objects, CheckWarSize shows that count and grays the start button below the smallest war
 * size, and EventStartWar sends the ids of the same members that were counted.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// Chooses the clan members who go to war (a WarParticipantRow each, in or out) and starts the search for an opponent of that size.
public class UIPopupTribeWarSelectParticipant : Popup
{
	/// <summary>
	/// Ascending war sizes. The first, 5, is the fewest members a war may start with, and a count
	/// that is not in the list is flagged to the server in EventStartWar.
	/// </summary>
	static readonly int[] WAR_SIZES = { 5, 10, 15, 20, 25, 30, 40, 50 };

	public static UIPopupTribeWarSelectParticipant Instance { get; private set; }
	/// <summary>
	/// Set when the search request goes out; while it holds, EventStartWar sends nothing more.
	/// </summary>
	public static bool isStartWar;

	List<JSONObject> members = new List<JSONObject> ();
	UITable table;
	UIScrollView scrollView;
	UIButtonMessage btnStart;

	public override void Init ()
	{
		Instance = this;
		thisTransform = transform;
		Transform t = thisTransform.Find ("ScrollView");
		scrollView = t != null ? t.GetComponent<UIScrollView> () : null;
		t = thisTransform.Find ("ScrollView/Table");
		table = t != null ? t.GetComponent<UITable> () : null;
		foreach (string name in new[] { "BtnStart", "BtnClose" }) {
			t = thisTransform.Find (name);
			UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
			if (btn == null) continue;
			btn.target = gameObject;
			btn.functionName = name == "BtnStart" ? "EventStartWar" : "EventClosePopup";
			if (name == "BtnStart") btnStart = btn;
		}
		SFSConnector.Self.GetTribeWarUsers (AccountManager.clanId, gameObject, "GetTribeWarUsersCallback", "GetTribeWarUsersError");
	}

	void GetTribeWarUsersCallback (ISFSObject data)
	{
		members.Clear ();
		// Old rows are destroyed before the new ones are added, so a second answer does not stack
		// rows.
		if (table != null) foreach (Transform row in table.children) Destroy (row.gameObject);
		// A null parse becomes an empty list, which gives no rows, a count of 0 and a grayed start
		// button.
		JSONArray users = JSONArray.Parse (data.GetUtfString ("users")) ?? new JSONArray ();
		for (int i = 0; i < users.Length; i++) {
			members.Add (users [i].Obj);
			if (table == null) continue;
			GameObject go = NGUITools.AddChild (table.gameObject, Resources.Load (Global.uiPrefabPath + "TribeWar/WarParticipantRow", typeof(GameObject)) as GameObject);
			go.name = Utils.GetSortCharacters3 (i);
			WarParticipantRow row = go.GetComponent<WarParticipantRow> ();
			row.Init (scrollView, gameObject);
			// Rows show a 1-based position, so the first user gets 1.
			row.UpdateRowData (users [i].Obj, i + 1);
		}
		if (table != null) table.Reposition ();
		CheckWarSize (GetWarSize ());
	}

	void GetTribeWarUsersError (ISFSObject error) { HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error.GetInt ("errorCode")), Color.red, 0f, 2f); }

	// The members who are in.
	public int GetWarSize ()
	{
		int size = 0;
		foreach (JSONObject member in members) if (member.GetBoolean ("inClanWar")) size++;
		return size;
	}

	// Shows the count; a war needs at least the smallest war size.
	public void CheckWarSize (int size)
	{
		Transform t = thisTransform.Find ("WarSize");
		if (t != null) t.GetComponent<UILabel> ().text = size.ToString ();
		if (btnStart == null) return;
		// With WAR_SIZES[0] = 5, a count of 4 grays the button and 5 shows it as normal. The gray
		// look alone does not block taps, so EventStartWar checks the count again.
		if (size >= WAR_SIZES [0]) GrayScale.SetNormal (btnStart.gameObject); else GrayScale.SetGrayScale (btnStart.gameObject);
	}

	// The war goes with the members in; a count between war sizes is cut down to the size below by the server.
	void EventStartWar ()
	{
		int size = GetWarSize ();
		if (isStartWar || size < WAR_SIZES [0]) return;
		List<string> ids = new List<string> ();
		foreach (JSONObject member in members) if (member.GetBoolean ("inClanWar")) ids.Add (member.GetString ("userId"));
		isStartWar = true;
		// The flag is true when the count is not itself a war size. With 12 members IndexOf gives
		// -1, so the flag is true; 10 members give false.
		SFSConnector.Self.StartWarSearch (string.Join (",", ids.ToArray ()), System.Array.IndexOf (WAR_SIZES, size) < 0, SFSExtraCallbackHandler.Instance.gameObject, "StartWarSearchCallback", "StartWarSearchErrorCallback");
	}

	public void EventClosePopup () { ClosePopup (); }
}
