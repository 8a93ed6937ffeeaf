// Clan castle row of the "Buildings" sheet: columns 20 to 22 cap the war bonus it can hold.
public class OtherBuildingReference : BuildingReference {
	public int maxWarGoldBonus;
	public int maxWarWaterBonus;
	public int maxWarOilBonus;

	public OtherBuildingReference(string[,] a, int i) {
		maxWarGoldBonus = Num(a[i, 20]);
		maxWarWaterBonus = Num(a[i, 21]);
		maxWarOilBonus = Num(a[i, 22]);
	}
}
