/*
 * Holds one campaign map's name, unlock requirement, lootable gold, water and dark water, earned
 * stars and unlock flag, and writes the saved fields as a comma-separated line. The four numeric
 * amounts are stored XORed with UnitTrainingManager.random and decoded on every read, so that
 * shared value must stay the same between a write and the read that follows it.
 */
using UnityEngine;

//==========================
//CampaignData
//==========================
public class CampaignData
{
	public int type;
	public string displayName;
	public int requireToUnlock;
	private int mLootableGold;
	private int mLootableWater;
	private int mLootableDarkWater;
	private int mGainedStar;
	public bool isUnlock;

	public CampaignData(int aType, string aDisplayName, int aRequireToUnlock, int aLootableGold, int aLootableWater, int aLootableDarkWater, bool aIsUnlock, int aGainedStar)
	{
		type				= aType;
		displayName			= aDisplayName;
		requireToUnlock 	= aRequireToUnlock;
		lootableGold		= aLootableGold;
		lootableWater		= aLootableWater;
		lootableDarkWater	= aLootableDarkWater;
		isUnlock			= aIsUnlock;
		gainedStar			= aGainedStar;
	}
	
	/// <summary>
	/// Used when parsing a saved line, which carries no name, so the name stays empty and the
	/// unlock requirement is 1.
	/// </summary>
	public CampaignData(int aType, int aLootableGold, int aLootableWater, int aLootableDarkWater, bool aIsUnlock, int aGainedStar)
	{
		type				= aType;
		displayName			= string.Empty;
		requireToUnlock 	= 1;
		lootableGold		= aLootableGold;
		lootableWater		= aLootableWater;
		lootableDarkWater	= aLootableDarkWater;
		isUnlock			= aIsUnlock;
		gainedStar			= aGainedStar;
	}
	
	public int lootableGold
	{
		get { return mLootableGold ^ UnitTrainingManager.random; }
		set { mLootableGold = value ^ UnitTrainingManager.random; }
	}
	
	public int lootableWater
	{
		get { return mLootableWater ^ UnitTrainingManager.random; }
		set { mLootableWater = value ^ UnitTrainingManager.random; }
	}
	
	public int lootableDarkWater
	{
		get { return mLootableDarkWater ^ UnitTrainingManager.random; }
		set { mLootableDarkWater = value ^ UnitTrainingManager.random; }
	}
	
	public int gainedStar
	{
		get { return mGainedStar ^ UnitTrainingManager.random; }
		set { mGainedStar = value ^ UnitTrainingManager.random; }
	}
	
	/// <summary>
	/// The field order here is the order CampaignManager.LoadData parses back; the name and unlock
	/// requirement are not written.
	/// </summary>
	public string Save()
	{
		return (type + "," + 
			lootableGold + "," + 
			lootableWater + "," +
			lootableDarkWater + "," + 
			isUnlock + "," +
			gainedStar);
	}
}
