using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// The leaderboard tab of the player's league: the players of the league, a LeagueDragRow each; leagueSpriteNames gives the badge of each league type (HUDUser.GetLeagueType).
public class UIMyLeagueContent : MonoBehaviour
{
	public static string[] leagueSpriteNames = { "LeagueBadge_Blank", "LeagueBadge_Bronze", "LeagueBadge_Silver", "LeagueBadge_Gold", "LeagueBadge_Crystal", "LeagueBadge_Master", "LeagueBadge_Champion", "LeagueBadge_Titan", "LeagueBadge_Legend" };

	DraggableCameraExtend list;
	List<JSONObject> players = new List<JSONObject> ();

	public void Init ()
	{
		list = GetComponentInChildren<DraggableCameraExtend> ();
	}

	public void Open ()
	{
		SFSConnector.Self.ListLeague (HUDUser.Instance.currentLeague, gameObject, "ListLeagueCallback", "ListLeagueError");
	}

	void ListLeagueCallback (ISFSObject data)
	{
		players.Clear ();
		JSONArray array = data.ContainsKey ("players") ? JSONArray.Parse (Utils.FromByteArray (data.GetByteArray ("players"))) : null;
		for (int i = 0; array != null && i < array.Length; i++) players.Add (array [i].Obj);
		if (list != null) list.Init (players.Count, players, gameObject);
	}

	void ListLeagueError (int error) { HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error), Color.red, 0f, 2f); }

	// A tap on a row: inputParams is the player's id, name and clan id (LeagueDragRow).
	void EventClickRow (UIButtonMessage button)
	{
		UIManager.Instance.EvenViewProfile ((string)button.inputParams [0], UIManager.Instance.gameObject);
	}
}
