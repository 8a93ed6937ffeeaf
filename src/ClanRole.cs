using System.Collections.Generic;

// What one clan member may do to another, by their roles (JSONClanRole values); the tip box shows a button per action.
public static class ClanRole
{
	public enum Action { VIEW_PROFILE, VISIT, PROMOTE_LEADER, PROMOTE_CO_LEADER, PROMOTE_ELDER, DEMOTE_MEMBER, DEMOTE_ELDER, KICK_OUT }

	// Same order as the tip box buttons in ACTION_BUTTONS.
	public static readonly List<Action> FULL_ACTIONS = new List<Action> { Action.VIEW_PROFILE, Action.VISIT, Action.PROMOTE_LEADER, Action.PROMOTE_CO_LEADER, Action.PROMOTE_ELDER, Action.DEMOTE_MEMBER, Action.DEMOTE_ELDER, Action.KICK_OUT };
	public static readonly string[] ACTION_BUTTONS = { "00_BtnViewProfile", "01_BtnVisit", "02_BtnPromoteLeader", "03_BtnPromoteCoLeader", "04_BtnPromoteElder", "05_BtnDemote", "06_BtnDemoteElder", "07_BtnKickOut" };

	// Rank of a role: member 0, elder 1, co-leader 2, leader 3.
	static int Rank (int role)
	{
		switch ((JSONClanRole)role) {
		case JSONClanRole.Leader: return 3;
		case JSONClanRole.CoLeader: return 2;
		case JSONClanRole.Elder: return 1;
		default: return 0;
		}
	}

	public static List<Action> GetActions (int myRole, int theirRole)
	{
		List<Action> actions = new List<Action> { Action.VIEW_PROFILE, Action.VISIT };
		int me = Rank (myRole), them = Rank (theirRole);
		if (me < 1 || me <= them) return actions;
		if (me == 3) actions.Add (Action.PROMOTE_LEADER);
		if (me >= 3 && them < 2) actions.Add (Action.PROMOTE_CO_LEADER);
		if (me >= 2 && them < 1) actions.Add (Action.PROMOTE_ELDER);
		if (me >= 2 && them == 1) actions.Add (Action.DEMOTE_MEMBER);
		if (me >= 3 && them == 2) actions.Add (Action.DEMOTE_ELDER);
		actions.Add (Action.KICK_OUT);
		return actions;
	}

	public static string ToLocalizeString (int role)
	{
		switch ((JSONClanRole)role) {
		case JSONClanRole.Leader: return "PopupClan_ClanContent_MemberType_Leader";
		case JSONClanRole.Elder: return "PopupClan_ClanContent_MemberType_Elder";
		case JSONClanRole.Member: return "PopupClan_ClanContent_MemberType_Member";
		default: return "PopupClan_ClanContent_MemberType_CoLeader";
		}
	}
}
