/*
 * Plain data classes that mirror the in-game event records, using MyVector3 in place of Unity's
 * Vector3 so the serializer needs no engine types. BattleEvent.Save fills them from the live
 * lists, and LoadData copies them back.
 */
using System.Collections.Generic;

// The replay records that BattleDataSerializer writes and reads (field numbers live in the serializer).
namespace BattleData
{
	public class BattleEventData
	{
		public float battleTime;
		public string version;
		public List<TroopData> troopEvents;
		public List<BuildingData> buildingEvents;
		public List<SpellData> spellEvents;
	}

	public class TroopData
	{
		public int unitIndex;
		public int targetUnitIndex;
		public int soldierType;
		public int soliderLevel;
		public float startTime;
		public float endTime;
		/// <summary>
		/// Some fields carry other values for some actions: spriteDirection holds a speed boost for
		/// actions 8 and 12, and hitDamage holds the skill time for 12.
		/// </summary>
		public int action;
		public int spriteDirection;
		public float hitDamage;
		public int getHitType;
		public bool isAttackMode;
		public MyVector3 targetPos;
		public MyVector3 startLocation;
		public MyVector3 snapOffset;
		public List<MyVector3> movePath;
		public List<MyVector3> wallPath;
		public bool isFinishProcess;
	}

	public class BuildingData
	{
		public int objectIndex;
		/// <summary>
		/// For a hit (actionType 2) this holds the freeze or jump effect time instead, or -1.
		/// </summary>
		public int unitIndex;
		public int actionType;
		public int getHitType;
		public float startTime;
		public float hitDamage;
		public MyVector3 targetPos;
	}

	public class SpellData
	{
		public int spellIndex;
		public float startTime;
		public int duration;
		public MyVector3 addPos;
	}

	public class MyVector3
	{
		public float x;
		public float y;
		public float z;
	}
}
