/*
 * Holds a static list of league bonus rows parsed from the "Leagues" sheet. Init clears and
 * refills the list, and Get scans it for the row whose league type and level both match.
 */
using System.Collections.Generic;

// Loot bonus of a league tier, from the "Leagues" sheet: 1 league, 2 tier, 3 gold, 4 elixir,
// 5 dark elixir.
public class LeagueReference {
	public int leagueType;
	public int leagueLevel;
	public int goldBonus;
	public int waterBonus;
	public int oilBonus;

	private static List<LeagueReference> listLeagues = new List<LeagueReference>();

	public static void Init(string data) {
		listLeagues.Clear();
		int rows;
		// rows comes back as the row count, and column 0 of each row is never read.
		string[,] a = CSVReader.GetDataReference("Leagues", data, out rows);
		for (int i = 0; i < rows; i++) {
			LeagueReference r = new LeagueReference();
			r.leagueType = BuildingReference.Num(a[i, 1]);
			r.leagueLevel = BuildingReference.Num(a[i, 2]);
			r.goldBonus = BuildingReference.Num(a[i, 3]);
			r.waterBonus = BuildingReference.Num(a[i, 4]);
			r.oilBonus = BuildingReference.Num(a[i, 5]);
			listLeagues.Add(r);
		}
	}

	public static LeagueReference Get(int leagueType, int leagueLevel) {
		for (int i = 0; i < listLeagues.Count; i++) {
			if (listLeagues[i].leagueType == leagueType && listLeagues[i].leagueLevel == leagueLevel) {
				return listLeagues[i];
			}
		}
		// With no match, or a call before Init, the result is null, so callers must check for it.
		return null;
	}
}
