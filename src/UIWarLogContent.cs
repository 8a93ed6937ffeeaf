/*
 * Lists the wars of the clan on show, or of the player's own clan when no clan is on show. Init
 * wires the table and camera and asks the server for all war logs. GetAllWarLogsCallback builds
 * one row per war, newest first. Each row's button carries the war's id, which EventOpenWar uses
 * to open that war's map. ShowNoWarLog does nothing here; a subclass overrides it to show or hide
 * an empty-state label.
 */
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// The wars of the clan on show (Clan.current), the latest first: the enemy clan, the stars of both and the result; a tap opens that war's map.
public class UIWarLogContent : MonoBehaviour
{
	UITable table;
	UIDraggableCamera dragCamera;

	public void Init ()
	{
		Transform t = transform.Find ("DragContent");
		table = t != null ? t.GetComponent<UITable> () : null;
		t = transform.Find ("Camera");
		dragCamera = t != null ? t.GetComponent<UIDraggableCamera> () : null;
		ShowNoWarLog (false);
		string clanId = Clan.current != null ? Clan.current.id : AccountManager.clanId;
		// The fallback to AccountManager.clanId covers the case where no other clan's page is
		// open.
		SFSConnector.Self.GetAllWarLogs (clanId, gameObject, "GetAllWarLogsCallback", "GetAllWarLogsError");
	}

	protected virtual void ShowNoWarLog (bool show) { }

	void GetAllWarLogsCallback (ISFSObject data)
	{
		if (table != null) foreach (Transform row in table.children) Destroy (row.gameObject);
		// A missing or unparsable "warLogs" becomes an empty array, so the no-war label still
		// shows.
		JSONArray logs = JSONArray.Parse (data.GetUtfString ("warLogs")) ?? new JSONArray ();
		ShowNoWarLog (logs.Length == 0);
		for (int i = 0; table != null && i < logs.Length; i++) {
			// Reads the log from its end, so the newest war takes row "000".
			JSONObject log = logs [logs.Length - 1 - i].Obj;
			GameObject row = NGUITools.AddChild (table.gameObject, Resources.Load (Global.uiPrefabPath + "Leaderboard/WarLogRow", typeof(GameObject)) as GameObject);
			row.name = Utils.GetSortCharacters3 (i);
			SetLabel (row, "EnemyName", Utils.ChatUnescape (log.GetString ("enemyClanName")));
			SetLabel (row, "HomeStars", log.GetInt ("homeStars").ToString ());
			SetLabel (row, "EnemyStars", log.GetInt ("enemyStars").ToString ());
			// A tie in stars counts as lost, because only strictly more home stars is a win.
			SetLabel (row, "Result", Localization.instance.Get (log.GetInt ("homeStars") > log.GetInt ("enemyStars") ? "War_Won" : "War_Lost"));
			UIButtonMessage btn = row.GetComponent<UIButtonMessage> ();
			if (btn == null) continue;
			btn.target = gameObject;
			btn.functionName = "EventOpenWar";
			btn.inputParams = new object[] { log.GetInt ("warId") };
		}
		if (table != null) table.Reposition ();
	}

	static void SetLabel (GameObject row, string path, string text)
	{
		Transform t = row.transform.Find (path);
		if (t != null) t.GetComponent<UILabel> ().text = text;
	}

	/// <summary>
	/// On a server error the list is treated as empty.
	/// </summary>
	void GetAllWarLogsError (ISFSObject error) { ShowNoWarLog (true); }

	void EventOpenWar (UIButtonMessage button)
	{
		// All popups close without animation before the old war's map opens.
		UIPopup.Instance.CloseAllNoAnimation ();
		UIManager.Instance.OpenOldClanWar ((int)button.inputParams [0]);
	}

	public void ResetPositionWarLog ()
	{
		if (dragCamera != null) dragCamera.Reset ();
	}
}
