/*
 * Holds one shield offer: a display name, a duration type, a list type, and three integers (gem
 * price, cooldown seconds, effect seconds). The integers are stored XOR-masked with
 * BuildingReference.random and unmasked by their properties.
 */
using UnityEngine;

public class Shield
{
	private int mPriceGem;
	private int mCooldownSeconds;
	private int mEffectTimeSeconds;
	public Shield(string aDisplayName, Shield.Type aType, int aPriceGem, int aCooldownSeconds, int aEffectTimeSeconds, BuildingReference.ListType aListType)
	{
		displayName = aDisplayName;
		priceGem = aPriceGem;
		type = aType;
		cooldownSeconds = aCooldownSeconds;
		effectTimeSeconds = aEffectTimeSeconds;
		listType = aListType;
	}

	public int priceGem
	{
		// XOR undoes itself, so a read returns what was written as long as
		// BuildingReference.random has not changed in between; with a key of 5, setting 100 stores
		// 97, and reading gives 97 ^ 5 = 100.
		get { return mPriceGem ^ BuildingReference.random; }
		set { mPriceGem = value ^ BuildingReference.random; }
	}

	public int cooldownSeconds
	{
		get { return mCooldownSeconds ^ BuildingReference.random; }
		set { mCooldownSeconds = value ^ BuildingReference.random; }
	}

	public int effectTimeSeconds
	{
		get { return mEffectTimeSeconds ^ BuildingReference.random; }
		set { mEffectTimeSeconds = value ^ BuildingReference.random; }
	}

	public enum Type
	{
		ONEDAY,
		TWODAY,
		ONEWEEK,
	}

	public string displayName;
	public Shield.Type type;
	public BuildingReference.ListType listType;
}
