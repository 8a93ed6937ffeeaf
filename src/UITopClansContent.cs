using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// The leaderboard tab of the best clans, a TopClanDragRow each (the player's clan marked); a tap shows the clan.
public class UITopClansContent : MonoBehaviour
{
	// How a rank moved since the last ranking.
	public enum RankStatus { UP, DOWN, KEEP }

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
		Order (entries);
		foreach (JSONObject entry in entries) clans.Add (new Clan (entry));
		if (list != null) list.Init (clans.Count, clans, gameObject);
	}

	// The clans as the server ranks them.
	protected virtual void Order (List<JSONObject> entries) { }

	protected virtual UILeaderboard.TabType Tab { get { return UILeaderboard.TabType.TOP_CLANS; } }

	void ListClansError (int error) { HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error), Color.red, 0f, 2f); }

	void EventClickRow (UIButtonMessage button)
	{
		int index = (int)button.inputParams [0];
		if (index >= clans.Count) return;
		Clan.viewClanId = clans [index].id;
		UIPopup.Instance.popupLeaderboard.ChangeContent (UILeaderboard.TabType.VIEW_CLAN, Tab);
	}
}
