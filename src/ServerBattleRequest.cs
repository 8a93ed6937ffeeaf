/*
 * Tallies the troops released in a battle by unit type in one static list, and drains them into a
 * JSON array of unitType/quantity objects. Init must run before Add, GetAll, Clear or ShouldSend,
 * because it creates the list. GetAll empties the list after copying it, so each call returns only
 * what was added since the previous call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class ReleasedTroop
{
	public int unitType;
	public int quantity;
	public ReleasedTroop(int unitType, int quantity)
	{
		this.unitType = unitType;
		this.quantity = quantity;
	}
	
	public JSONObject ToJsonObject()
	{
		var level = new JSONObject();
		level.Add("unitType", unitType);
		level.Add("quantity", quantity);
		return level;
	}
}

public class ServerBattleRequest
{
	private static List<ReleasedTroop> troops;
	private static System.Object aLock = new System.Object();
	private static bool isInitialized = false;
	
	public static void Init()
	{
		if(!isInitialized)
		{
			troops = new List<ReleasedTroop>();
			isInitialized = true;
		}
		
		Clear();
	}
	
	public static void Add(int unitType)
	{
		lock(aLock)
		{
			bool added = false;
			for(int i = 0; i < troops.Count; i++)
			{
				if(troops[i].unitType == unitType)
				{
					// Repeated releases of one type raise its count, e.g. three Add(5) calls give
					// a single entry {unitType:5, quantity:3}.
					troops[i].quantity += 1;
					added = true;
					break;
				}
			}
			
			if(!added)
			{
				troops.Add(new ReleasedTroop(unitType, 1));
			}
		}
	}
	
	public static JSONArray GetAll()
	{
		lock(aLock)
		{
			var result = new JSONArray();
			for(int i = 0; i < troops.Count; i++)
			{
				result.Add(troops[i].ToJsonObject());
			}
			
			Clear();
			
			return result;
		}
	}
	
	public static void Clear()
	{
		troops.Clear();
	}
	
	public static bool ShouldSend()
	{
		return troops.Count > 0;
	}
}
