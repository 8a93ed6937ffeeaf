using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;

// A clan as the server sends it, with the clan on show (current), the player's own entry in it (you), the last search results and the clan chosen to view.
public class Clan
{
	public const int MAX_USERS = 50;

	public static Clan current;
	public static ClanUserInfo you;
	public static List<Clan> searchedClans = new List<Clan> ();
	public static string viewClanId = string.Empty;

	public string id, name, description;
	public int symbol, policy, requiredTrophies, trophies, membersCount, rank, rankChanged;
	public bool isYourClan;
	public List<ClanUserInfo> users = new List<ClanUserInfo> ();

	public Clan (JSONObject data)
	{
		id = data.GetString ("clanId");
		name = data.GetString ("name");
		description = data.GetString ("description");
		symbol = data.GetInt ("symbol");
		policy = data.GetInt ("joinPolicy");
		requiredTrophies = data.GetInt ("requiredTrophies");
		trophies = data.GetInt ("trophies");
		rank = data.GetInt ("rank");
		rankChanged = data.GetInt ("rankChanged");
		JSONArray list = data.GetArray ("users");
		if (list != null)
			for (int i = 0; i < list.Length; i++) users.Add (new ClanUserInfo (list [i].Obj));
		membersCount = list != null ? users.Count : data.GetInt ("membersCount");
		isYourClan = id == AccountManager.clanId;
	}

	public string GetMembersStat () { return membersCount + "/" + MAX_USERS; }

	public bool IsFull () { return membersCount >= MAX_USERS; }

	// The clan's points: its members' trophies, or the total the server sent when the members are not listed.
	public int GetPoints ()
	{
		if (users.Count == 0) return trophies;
		int points = 0;
		foreach (ClanUserInfo user in users) points += user.trophies;
		return points;
	}

	// The localization key of the join policy; it hides object.GetType, as the callers read it as text.
	public new string GetType () { return ClanPolicy.ToLocalizeString (policy); }

	// The clan as the join request confirm popup reads it.
	public ISFSObject ToSFSObject ()
	{
		ISFSObject obj = new SFSObject ();
		obj.PutUtfString ("clanId", id);
		obj.PutUtfString ("name", name);
		obj.PutInt ("symbol", symbol);
		obj.PutInt ("joinPolicy", policy);
		return obj;
	}

	public static void InitSearchResults (JSONArray results)
	{
		searchedClans.Clear ();
		if (results == null) return;
		for (int i = 0; i < results.Length; i++) searchedClans.Add (new Clan (results [i].Obj));
	}

	public static void FindViewClanId (int index)
	{
		if (index >= 0 && index < searchedClans.Count) viewClanId = searchedClans [index].id;
	}

	// An elder or higher of a clan may invite a player who is in no clan.
	public static bool CanInvite (string targetClanId)
	{
		return AccountManager.IsClanElder () && string.IsNullOrEmpty (targetClanId);
	}

	public static void KickOutClanMember (string memberId)
	{
		if (current == null) return;
		int index = current.users.FindIndex (u => u.userId == memberId);
		if (index < 0) return;
		current.users.RemoveAt (index);
		current.membersCount = current.users.Count;
	}

	public static void Reset ()
	{
		current = null;
		you = null;
		searchedClans.Clear ();
		viewClanId = string.Empty;
	}
}
