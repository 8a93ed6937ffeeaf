using Boomlagoon.JSON;
using Sfs2X.Entities.Data;

// One member of a clan as LOAD_CLAN sends it in the clan's "users" list.
public class ClanUserInfo
{
	public string userId, name;
	public int role, level, league, trophies, troopsDonated, troopsReceived, rankChanged;

	public ClanUserInfo (JSONObject data)
	{
		userId = data.GetString ("userId");
		name = data.GetString ("name");
		role = data.GetInt ("clanRole");
		level = data.GetInt ("level");
		league = data.GetInt ("leagueLevel");
		trophies = data.GetInt ("trophies");
		troopsDonated = data.GetInt ("troopsDonated");
		troopsReceived = data.GetInt ("troopsReceived");
		rankChanged = data.GetInt ("rankChanged");
	}

	public string GetUserId () { return userId; }

	// The localization key of the member's role.
	public string GetRole () { return ClanRole.ToLocalizeString (role); }

	public bool IsOwner () { return role == (int)JSONClanRole.Leader; }

	public bool IsCoLeader () { return role == (int)JSONClanRole.CoLeader; }

	// The member as the clan confirm popups read it.
	public ISFSObject ToSFSObject ()
	{
		ISFSObject obj = new SFSObject ();
		obj.PutUtfString ("userId", userId);
		obj.PutUtfString ("name", name);
		obj.PutInt ("clanRole", role);
		obj.PutInt ("leagueLevel", league);
		return obj;
	}
}
