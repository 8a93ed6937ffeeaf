using System.Collections.Generic;
using Boomlagoon.JSON;

// The leaderboard tab of the clans by wars won, a TopClanDragRow each; a tap shows the clan.
public class UIWarTournamentContent : UITopClansContent
{
	protected override void Order (List<JSONObject> entries)
	{
		entries.Sort ((a, b) => b.GetInt ("warWon").CompareTo (a.GetInt ("warWon")));
		for (int i = 0; i < entries.Count; i++) entries [i].Add ("rank", i + 1);
	}

	protected override UILeaderboard.TabType Tab { get { return UILeaderboard.TabType.WAR_TOURNAMENT; } }
}
