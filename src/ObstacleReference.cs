using System.Collections.Generic;

// Row of the "Obstacles" sheet: the common building columns, then removal costs (20 gold, 21
// elixir), what removal gives back (22 elixir, 23 dark elixir) and the respawn weight (24).
public class ObstacleReference : BuildingReference {
	public int removalCostGold;
	public int removalCostElixir;
	public int removalBenefitElixir;
	public int removalBenefitDarkElixir;
	public float respawnWeight;

	private static List<ObstacleReference> listObstacles = new List<ObstacleReference>();
	// Obstacles that may grow back on their own, picked by respawnWeight.
	public static List<ObstacleReference> spawnTrees = new List<ObstacleReference>();

	public static new void Init(string data) {
		listObstacles.Clear();
		spawnTrees.Clear();
		int rows;
		string[,] a = CSVReader.GetDataReference("Obstacles", data, out rows);
		for (int i = 0; i < rows; i++) {
			ObstacleReference r = new ObstacleReference();
			r.ReadRow(a, i, ListType.OBSTACLES);
			r.removalCostGold = Num(a[i, 20]);
			r.removalCostElixir = Num(a[i, 21]);
			r.removalBenefitElixir = Num(a[i, 22]);
			r.removalBenefitDarkElixir = Num(a[i, 23]);
			r.respawnWeight = NumF(a[i, 24]);
			listObstacles.Add(r);
			if (r.respawnWeight > 0) {
				spawnTrees.Add(r);
			}
		}
	}

	public static ObstacleReference Get(int type, int level) {
		for (int i = 0; i < listObstacles.Count; i++) {
			if ((int)listObstacles[i].type == type && listObstacles[i].level == level) {
				return listObstacles[i];
			}
		}
		return null;
	}
}
