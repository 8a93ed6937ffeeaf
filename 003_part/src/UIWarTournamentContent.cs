using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// The leaderboard tab of the clans by wars won, a TopClanDragRow each; a tap shows the clan.
public class UIWarTournamentContent : MonoBehaviour
{
	DraggableCameraExtend list;
	List<Clan> clans = new List<Clan> ();

	public void Init ()
	{
		list = GetComponentInChildren<DraggableCameraExtend> ();
	}

	public void Open ()
	{
		SFSConnector.Self.ListClans (AccountManager.clanId, gameObject, "ListClansCallback", "ListClansError");
	}

	void ListClansCallback (ISFSObject data)
	{
		clans.Clear ();
		JSONArray array = data.ContainsKey ("clans") ? JSONArray.Parse (Utils.FromByteArray (data.GetByteArray ("clans"))) : null;
		List<JSONObject> entries = new List<JSONObject> ();
		for (int i = 0; array != null && i < array.Length; i++) entries.Add (array [i].Obj);
		entries.Sort ((a, b) => b.GetInt ("warWon").CompareTo (a.GetInt ("warWon")));
		foreach (JSONObject entry in entries) clans.Add (new Clan (entry));
		for (int i = 0; i < clans.Count; i++) clans [i].rank = i + 1;
		if (list != null) list.Init (clans.Count, clans, gameObject);
	}

	void ListClansError (int error) { HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error), Color.red, 0f, 2f); }

	void EventClickRow (UIButtonMessage button)
	{
		int index = (int)button.inputParams [0];
		if (index >= clans.Count) return;
		Clan.viewClanId = clans [index].id;
		UIPopup.Instance.popupLeaderboard.ChangeContent (UILeaderboard.TabType.VIEW_CLAN, UILeaderboard.TabType.WAR_TOURNAMENT);
	}
}
