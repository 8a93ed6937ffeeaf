using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

// A single-player campaign level, from the "Campaigns" sheet: 1 type, 2 name, 3 level needed to
// unlock, 4 gold, 5 elixir and 6 dark elixir to loot, 7 town hall kind, 8 and 9 villagers of
// each kind walking the camp, 10 the map file under Resources/Campaigns.
public class CampaignReference {
	public enum TownHallType {
		NORMAL,
		CAMP
	}

	public int type;
	public string displayName;
	public int requireToUnlock;
	public int lootableGold;
	public int lootableWater;
	public int lootableDarkWater;
	public TownHallType townHallType;
	private int[] unitInfor;
	private string mapName;

	public static List<CampaignReference> listCampaigns = new List<CampaignReference>();

	public static void Init(string data) {
		listCampaigns.Clear();
		int rows;
		string[,] a = CSVReader.GetDataReference("Campaigns", data, out rows);
		for (int i = 0; i < rows; i++) {
			CampaignReference r = new CampaignReference();
			r.type = BuildingReference.Num(a[i, 1]);
			r.displayName = a[i, 2].Trim();
			r.requireToUnlock = BuildingReference.Num(a[i, 3]);
			r.lootableGold = BuildingReference.Num(a[i, 4]);
			r.lootableWater = BuildingReference.Num(a[i, 5]);
			r.lootableDarkWater = BuildingReference.Num(a[i, 6]);
			r.townHallType = (TownHallType)BuildingReference.Num(a[i, 7]);
			r.unitInfor = new int[] { BuildingReference.Num(a[i, 8]), BuildingReference.Num(a[i, 9]) };
			r.mapName = a[i, 10].Trim();
			listCampaigns.Add(r);
		}
	}

	public static CampaignReference Get(int type) {
		for (int i = 0; i < listCampaigns.Count; i++) {
			if (listCampaigns[i].type == type) {
				return listCampaigns[i];
			}
		}
		return null;
	}

	// The counts of the two villager kinds in the camp, or null for an unknown level.
	public static int[] GetUnitInfor(int type) {
		CampaignReference r = Get(type);
		return r != null ? r.unitInfor : null;
	}

	// The level's village, in the saved "Objects" form, or null when it has none.
	public static JSONObject GetMap(int type) {
		CampaignReference r = Get(type);
		if (r == null || r.mapName.Length == 0) {
			return null;
		}
		TextAsset map = Resources.Load("Campaigns/" + r.mapName) as TextAsset;
		return map == null || map.text.Length == 0 ? null : JSONObject.Parse(map.text);
	}
}
