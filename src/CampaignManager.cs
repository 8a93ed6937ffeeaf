/*
 * Keeps campaign progress in the static listCampaigns. LoadData parses saved lines into
 * userCampaigns, then builds one entry per campaign reference, merging the reference's name and
 * unlock requirement with saved progress or taking reference defaults. UpdateCampaignData records
 * a fight, keeps the best stars, opens the following map and reports the star total. Save writes
 * only unlocked maps.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

//==========================
//CampaignManager
//==========================
public class CampaignManager : MonoBehaviour
{	
	public static List<CampaignData> userCampaigns = new List<CampaignData>();
	public static List<CampaignData> listCampaigns = new List<CampaignData>();

	public static void UpdateCampaignData(int campType, int aLootableGold, int aLootableWater, int aLootableDarkWater, int aGainedStar)
	{
		int stars = 0;
		foreach (CampaignData data in listCampaigns)
		{
			if (data.type == campType)
			{
				data.lootableGold 		= aLootableGold;
				data.lootableWater 		= aLootableWater;
				data.lootableDarkWater 	= aLootableDarkWater;
				
				// Stars only rise: a replay with fewer stars keeps the earlier best, while loot
				// amounts are always overwritten.
				if (aGainedStar > data.gainedStar)
					data.gainedStar = aGainedStar;
				
				//unlock next map
				if (data.gainedStar > 0)
				{
					CampaignData nextMap = Get(data.type + 1);
					
					//exception for over-jump reference
					if (data.type == 10 ||
					    data.type == 19)
					{
						nextMap = Get(data.type + 2);
					}
					
					// Clearing 10 opens 12 and clearing 19 opens 21; clearing 11 or 20 opens
					// nothing. Get returns null for a missing type, which this test guards.
					if (data.type != 11 &&
						data.type != 20 &&
					    nextMap != null &&
					    !nextMap.isUnlock)
					{
						nextMap.isUnlock = true;
						nextMap.gainedStar = 0;
					}
				}
			}
			
			// Summed over every map in the list, not just the updated one, and sent as the trophy
			// total.
			stars += data.gainedStar;
		}
		
		UIAchievements.UpdateTrophyBuildingAchievement(1, stars);
	}
	
	//set campaign from static data and userdata
	private static CampaignData SetCampaign(int uType)
	{
		// A saved record wins over reference defaults. Only usable inside LoadData, since
		// userCampaigns is null afterwards.
		for(int i = 0; i < userCampaigns.Count; i++)
		{
			if(userCampaigns[i].type == uType)
			{
				CampaignReference aReference = CampaignReference.Get(uType);
				return new CampaignData(userCampaigns[i].type, 
				                        aReference.displayName,
				                        aReference.requireToUnlock,
				                        userCampaigns[i].lootableGold,
				                        userCampaigns[i].lootableWater,
				                        userCampaigns[i].lootableDarkWater,
				                        userCampaigns[i].isUnlock,
				                        userCampaigns[i].gainedStar);
			}
		}
		
		// Without a saved record, loot comes from the reference, stars are zero and only maps 1
		// and 2 are open.
		CampaignReference anotherReference = CampaignReference.Get(uType);
		return new CampaignData(anotherReference.type, 
		                        anotherReference.displayName,
		                        anotherReference.requireToUnlock,
		                        anotherReference.lootableGold,
		                        anotherReference.lootableWater,
		                        anotherReference.lootableDarkWater,
		                        anotherReference.type == 1 ||
		                        anotherReference.type == 2,
		                        0);
	}
	
	public static void UnlockMap(int campType)
	{
		foreach (CampaignData data in listCampaigns)
		{
			if (data.type == campType)
			{
				data.isUnlock = true;
			}
		}
	}
	
	#region SAVE LOAD NEW JSON DATA FORMAT
	public static void LoadData(JSONObject j)
	{
		listCampaigns.Clear();
		userCampaigns = new List<CampaignData>();
	
		if(j != null)
		{	
			JSONArray campaignJSON = j.GetArray("campaignData");
			string[] stringData;
			for(int i = 0; i < campaignJSON.Length; i ++)
			{
				// Each entry is a CampaignData.Save line; int.Parse and bool.Parse throw on a
				// malformed field.
				stringData 	= campaignJSON[i].Str.Split(',');
				userCampaigns.Add(new CampaignData((int.Parse(stringData[0])),
					int.Parse(stringData[1]),
					int.Parse(stringData[2]),
					int.Parse(stringData[3]),
					bool.Parse(stringData[4]),
					int.Parse(stringData[5])));
			}
			campaignJSON = null;
			stringData = null;
		}
		
		// Assumes reference types run 1 to Count, so index i maps to type i + 1; 25 references
		// give types 1 through 25.
		for(int i = 0; i < CampaignReference.listCampaigns.Count; i ++)
		{
			listCampaigns.Add(SetCampaign(i + 1));
		}
		
		userCampaigns = null;
	}
	
	/// <summary>
	/// Logs and returns null when no map has the type, so callers must check the result.
	/// </summary>
	public static CampaignData Get(int aType)
	{
		for (int i = 0; i < listCampaigns.Count; i++)
		{
			if (listCampaigns[i].type == aType)
			{
				return listCampaigns[i];
			}
		}
		Utils.Log("CANT FIND CampaignData");
		return null;
	}

	public static JSONObject Save()
	{
		JSONArray info = new JSONArray();
		
		for(int i = 0; i < listCampaigns.Count; i ++)
		{
			// Locked maps are skipped; on load they fall back to reference defaults, which open
			// only maps 1 and 2.
			if (listCampaigns[i].isUnlock)
			{
				info.Add(listCampaigns[i].Save());
			}
		}
		
		JSONObject j = new JSONObject();
		j.Add("campaignData", info);
		info = null;		
		return j;
	}
	#endregion
}
