/*
 * Init replaces the list with the rows of the "Achievements" sheet, and Get finds a tier by type
 * and level with a linear scan, returning the first match or null.
 */
using System.Collections.Generic;

// One tier of an achievement, from the "Achievements" sheet: 1 type, 2 tier, 3 name, 4 needed
// quantity, 5 experience and 6 gems rewarded, 7 description key.
public class AchievementReference {
	public int type;
	public int level;
	public string name;
	public string description;
	public long reqQuantity;
	public int expReward;
	public int gemReward;

	private static List<AchievementReference> listAchievements = new List<AchievementReference>();

	public static void Init(string data) {
		listAchievements.Clear();
		int rows;
		string[,] a = CSVReader.GetDataReference("Achievements", data, out rows);
		for (int i = 0; i < rows; i++) {
			AchievementReference r = new AchievementReference();
			r.type = BuildingReference.Num(a[i, 1]);
			r.level = BuildingReference.Num(a[i, 2]);
			r.name = a[i, 3].Trim();
			// An empty cell gives 0; any other text must parse as a long, or long.Parse throws and
			// the load stops.
			r.reqQuantity = a[i, 4].Trim().Length == 0 ? 0 : long.Parse(a[i, 4].Trim());
			r.expReward = BuildingReference.Num(a[i, 5]);
			r.gemReward = BuildingReference.Num(a[i, 6]);
			r.description = a[i, 7].Trim();
			listAchievements.Add(r);
		}
	}

	/// <summary>
	/// With duplicate type and level rows, the earliest row wins.
	/// </summary>
	public static AchievementReference Get(int type, int level) {
		for (int i = 0; i < listAchievements.Count; i++) {
			if (listAchievements[i].type == type && listAchievements[i].level == level) {
				return listAchievements[i];
			}
		}
		return null;
	}
}
