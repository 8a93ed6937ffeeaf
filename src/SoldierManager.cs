/*
 * Deploys the attacker's troops, castle reinforcements and spells onto the battle floor, and
 * applies spell and hero-skill effects to the deployed soldiers. SetSoldier picks the type and
 * slot, then AddCombatUnit checks stock, counts the unit and chooses a path: type 13 spawns a
 * castle building and staggers its clan units through coroutines, types 16 and up go to
 * StartSpell, and any other type goes to AddSoldier, which spawns a pooled prefab and attaches a
 * behaviour component. Every deployment except types 14 and 15 is queued for the server, and
 * SendBattleRequest flushes that queue at most once per interval while no answer is pending. The
 * spell effect methods read the per-spell parameters that StartSpell stored in listSpell, and
 * SubUpdate drops SpellEffect components once they expire.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoldierManager : UnitManager
{
	/// <summary>
	/// Parameters for one cast, filled by SpellReference.SetProperties in StartSpell; attackTile is
	/// the floor tile under the drop point.
	/// </summary>
	public struct SpellData
	{
		public int numStrike;
		public float damageRadius;
		public int hitDamage;
		public int damageBoost;
		public int speedBoost;
		public int sizeLimit;
		
		public int strikeArea;
		public int effectTime;
		public Tile attackTile;
	}

	private SoldierBaseObject s;

	private int soldierIndex;
	private int spellIndex;
	/// <summary>
	/// One slot per spell, indexed by soldierType - 16, so types 16 to 20 map to slots 0 to 4 in
	/// the same order as spellType.
	/// </summary>
	private SpellData[] listSpell = new SpellData[5];
	/// <summary>
	/// Fallback durations per spell slot, used by AddOtherSpell when the level table gives 1 or
	/// less; slot 0 also sets the lightning and freeze window in StartSpell.
	/// </summary>
	private int[] spellTime = new int[5]{5,14,20,10,15};

	private EffectReference.Type[] spellType = new EffectReference.Type[5];
	
	private List<SpellEffect> spellEffects = new List<SpellEffect>();

	/// <summary>
	/// Static and indexed by soldierIndex, so every instance shares these counts; SubStart zeroes
	/// them at the start of each battle.
	/// </summary>
	public static int[] usedUnits = new int[24];
	/// <summary>
	/// Makes sure the castle slot is counted only once per battle.
	/// </summary>
	private bool isRemoveCastleClan = false;
	/// <summary>
	/// Stays true from the first queued clan coroutine until FinishAddingCastleUnit runs, which
	/// keeps IsOutOfUnit false.
	/// </summary>
	private bool isAddingCastleClanUnit = false;

	/// <summary>
	/// Network.time deadline; IsOutOfUnit stays false until this time has passed.
	/// </summary>
	private float lightSpellTime = 0;

	private Tile majilisTile;
	/// <summary>
	/// Null until the first send, so the first send is never held back by the interval.
	/// </summary>
	private System.DateTime? lastSendTroopTime;
	/// <summary>
	/// Added, truncated to whole seconds, to the freeze spell's duration in AddOtherSpell.
	/// </summary>
	private float Freeze_Spell_OffsetTime = 2f;
	
	#region object_initilzation // contains methods: SubStart, OnDisable
	private DefendUnitManager defendUnitManager;

	protected GameCamera gameCamera;

	/// <summary>
	/// Resets the per-battle state. It must run while the current screen is a FightScreen, because
	/// the cast on the last line throws otherwise.
	/// </summary>
	public override void SubStart()
	{
		majilisTile = null;
		isRemoveCastleClan = false; 
		lightSpellTime = 0;
		canSendBattleRequest = true;
		System.Array.Clear(usedUnits, 0, usedUnits.Length);
		// This order must match the listSpell slot order (soldierType - 16), since both arrays are
		// indexed by spellIndex.
		spellType[0] = EffectReference.Type.SpellLighting;
		spellType[1] = EffectReference.Type.SpellHealing;
		spellType[2] = EffectReference.Type.SpellRage;
		spellType[3] = EffectReference.Type.SpellJump;
		spellType[4] = EffectReference.Type.SpellFreeze;
		// Fetched again in StartSpell on the first lightning or freeze cast.
		defendUnitManager = null;
		gameCamera = ((FightScreen)Director.Instance.currentScreen).gameCamera;
	}
	
	void OnDisable()
	{
	}
	#endregion // contains methods: SubStart, OnDisable

	#region soldier_generation // contains methods: AddCombatUnit
	/// <summary>
	/// Uses the soldierType and soldierIndex set by SetSoldier. When the slot is empty it spawns
	/// nothing and returns false; the warning text appears only when unitInStock is true, and its
	/// wording depends on whether any other unit remains.
	/// </summary>
	public bool AddCombatUnit(Vector3 addPos, bool unitInStock = true)
	{
		if(UnitTrainingManager.GetNumUnitByIndex(soldierIndex) <= 0)
		{
			if(unitInStock)
			{
				if(UnitTrainingManager.IsRemainUnit())
				{
					HUDRoot.Instance.AddFlyText(Vector3.zero,Localization.instance.Get("FlyText_SelectOtherUnit"),Color.red ,0.0f, 2.0f, false, 1.0f, 0.0f, 0.5f, 0.0f, true);
				}
				else
				{
					HUDRoot.Instance.AddFlyText(Vector3.zero,Localization.instance.Get("FlyText_NoMoreTroop"),Color.red ,0.0f, 2.0f, false, 1.0f, 0.0f, 0.5f, 0.0f, true);
				}
			}
			return false;
		}
		
		// update soldier count when add into the combat field
		UpdateUnitUI();
		
		// adding proc
		if(!SoldierReference.IsSoldier(soldierType)) // not soldier
		{
			// special soldier
			if(soldierType == 13)
			{
				// The castle is a Majlis building at level 10 with its shadows hidden, parented
				// under this manager.
				combatUnit = MyPoolManager.Spawn("Majlis", false, true);
				Utils.SetLayerRecursively(combatUnit.gameObject, "Default");
				BuildingPrefab buildingPrefab = combatUnit.GetComponent<BuildingPrefab>();
				buildingPrefab.Init("Majlis");
				buildingPrefab.SetLevel(10, false, TileObject.Type.NULL, false);
				buildingPrefab.HideAllShadow();
				
				int actionIndex = 1;
				BattleEvent.StartTroopEvent(soldierType, UnitTrainingManager.GetUnitLevel(13), 0, false, addPos, Vector3.zero, out actionIndex);
				
				combatUnit.position = addPos;
				combatUnit.parent = thisTransform;
				// Recorded so IsMajilisTile can recognise the castle's tile.
				majilisTile = floor.WorldToTile(addPos.x, addPos.z);
				
				int clanCount = 0;
				// Nonzero entries of existClanUnits are 1-based indexes into clanUnits. Each unit
				// in a group gets its own delayed coroutine; for the second group (clanCount 2),
				// the third unit (subIndex 3) waits 0.2*2 + 0.04*3 = 0.52 s.
				for(int i = 0 ; i < UnitTrainingManager.existClanUnits.Length ; i++)
				{
					if(UnitTrainingManager.existClanUnits[i] > 0)
					{
						int sType = UnitTrainingManager.clanUnits[UnitTrainingManager.existClanUnits[i] - 1].unitType;
						int sLevel = UnitTrainingManager.clanUnits[UnitTrainingManager.existClanUnits[i] - 1].unitLevel;
						clanCount++;
						for (int j = 0; j < UnitTrainingManager.clanUnits[UnitTrainingManager.existClanUnits[i] - 1].quantity; j++)
						{
							isAddingCastleClanUnit = true;
							StartCoroutine(CastleClanUnit(addPos, clanCount, j + 1, sType, sLevel));
						}
					}
				}
				// Clears isAddingCastleClanUnit after 3 s.
				Invoke("FinishAddingCastleUnit", 3f);
				UnitTrainingManager.ReleaseCastle();
			}
			else if(soldierType >= 16) // is spell
			{
				StartSpell(addPos);
			}
			else // common soldiers
			{
				AddSoldier(addPos, soldierType, UnitTrainingManager.GetUnitLevel(soldierType));
			}
			QueueBattleRequest(soldierType);
			return true;
		}
		
		AddSoldier(addPos, soldierType, UnitTrainingManager.GetUnitLevel(soldierType));
		QueueBattleRequest(soldierType);
		return true;
	}
	
	private void FinishAddingCastleUnit()
	{
		isAddingCastleClanUnit = false;
	}

	public override bool IsMajilisTile(Tile compareTile)
	{
		return compareTile != null && majilisTile != null && majilisTile.IsEqual(compareTile);
	}


	#endregion // contains methods: AddCombatUnit

	#region server_sample

	bool canSendBattleRequest = true;

	/// <summary>
	/// Spells and the castle are queued as well; only the hero types are left out.
	/// </summary>
	private void QueueBattleRequest(int unitType)
	{
		if(unitType != 14 && unitType != 15) // heroes are not queued
		{
			ServerBattleRequest.Add(unitType);
		}
	}

	/// <summary>
	/// Forwards with force false, so the interval check applies.
	/// </summary>
	private void SendBattleRequest()
	{
		SendBattleRequest(false);
	}

	/// <summary>
	/// Sends only when no answer is pending and ShouldSend agrees. Unless force is set, it also
	/// waits until strictly more than SEND_TROOP_SECONDS of server time have passed since the last
	/// send; exactly equal still returns.
	/// </summary>
	public void SendBattleRequest(bool force = false)
	{
		Utils.Log("SendBattleRequest");
		if(canSendBattleRequest && ServerBattleRequest.ShouldSend())
		{
			System.DateTime currentTime = SFSConnector.GetCurrentServerTime();
			if(!force && lastSendTroopTime != null && !(currentTime.Subtract((System.DateTime)lastSendTroopTime).TotalSeconds > GameConstants.SEND_TROOP_SECONDS))
			{
				return;
			}
			
			// Blocks further sends until the server answers; the success and error callbacks
			// both clear it.
			canSendBattleRequest = false;
			lastSendTroopTime = currentTime;
			
			// The whole queue goes out as one string.
			string troopData = ServerBattleRequest.GetAll().ToString();
			
			// The server answer comes back through the two methods named here on this gameObject.
			SFSConnector.Self.SendBattleTroops(troopData , gameObject, "SendBattleRequestSuccess", "SendBattleRequestError");
		}
	}

	private void SendBattleRequestSuccess()
	{
		canSendBattleRequest = true;
	}

	private void SendBattleRequestError(int errorCode)
	{
		Utils.Log(ServerError.ToString(errorCode));
		canSendBattleRequest = true;
	}

	private void StartAttackOpponentCallBack()
	{

	}

	#endregion

	/// <summary>
	/// Spawns one clan unit after a delay that grows with its group number and its position in the
	/// group, so the units do not all appear in the same frame.
	/// </summary>
	private IEnumerator CastleClanUnit(Vector3 addPos, int index, int subIndex, int sType, int sLevel) 
	{
		yield return new WaitForSeconds(0.2f * index + 0.04f * subIndex);
		AddSoldier(addPos, sType, sLevel);
	}
	
	/// <summary>
	/// Relies on unitType mapping to case 24 in AddSoldier; for any other type the cast to
	/// SoldierScorpion throws. It returns s, which holds the component just added.
	/// </summary>
	public override SoldierBaseObject AddSkeleton(int unitType, int unitLevel, Vector3 spawnPos, Vector3 jumpPos, int parentId)
	{
		AddSoldier(spawnPos, unitType, unitLevel, jumpPos, parentId);
		((SoldierScorpion)s).SetJumpProperties(jumpPos); // this is for scorpion only
		return s;
	}

	#region soldier_types // contains methods: AddSoldier, AddSoldier, UpdateHeroBlood
	public void AddSoldier(Vector3 addPos, int sType, int sLevel)
	{
		AddSoldier(addPos, sType, sLevel, Vector3.zero, -1);
	}
	
	/// <summary>
	/// Spawns the prefab named for sType and attaches one behaviour component chosen by type. The
	/// field s is overwritten on every call, so it only refers to this unit until the next spawn.
	/// </summary>
	private void AddSoldier(Vector3 addPos, int sType, int sLevel, Vector3 jumpPos, int parentId)
	{
		bool isFly = false;
		
		combatUnit = MyPoolManager.Spawn(SoldierReference.prefabNames[sType], false, true);
		dortefenCharacter = combatUnit.GetComponent<DortefenCharacter>();
		dortefenCharacter.Init(sType, sLevel);
		
		
		switch(sType)
		{
			case 4 : // wall breaker
				s = combatUnit.gameObject.AddComponent<SoldierWallBreaker>();
				break;
				
			case 7 : // healer
				s = combatUnit.gameObject.AddComponent<SoldierHealer>();
				break;
				
			case 1 : // shooting units
			case 6 :
			case 15 :
				s = combatUnit.gameObject.AddComponent<SoldierShooting>();
				break;
				
			case 5 : // falconer
				s = combatUnit.gameObject.AddComponent<SoldierFalconer>();
				break;
				
			case 23 : // witch
				s = combatUnit.gameObject.AddComponent<SoldierWitch>();
				((SoldierWitch)s).SetSoldierManager(this);
				break;				
				
			case 8 : // fly units
			case 10 :
				s = combatUnit.gameObject.AddComponent<SoldierFly>();
				isFly = true;
				break;
				
			case 24 : // skeleton
				s = combatUnit.gameObject.AddComponent<SoldierScorpion>();
				s.SetSkeletonJumpPos(jumpPos, addPos, parentId);
				break;
				// all other soldiers are ground
			default:
				s = combatUnit.gameObject.AddComponent<SoldierGround>();
				break;
		}

		// set manager which will process the soldiers attack association
		if(sType == 7 || sType == 5)
		{
			// Target lookups for types 7 and 5 go through this manager; every other type uses the
			// defenders' manager.
			s.SetManager(this);
		}
		else
		{
			s.SetManager(Director.Instance.CurrentScreen.GetDefendUnitManager());
		}
		
		if(sType == 14 || sType == 15) // heroes
		{
			// Heroes get an extra SoldierHero component that wraps their behaviour component; type
			// 15 also gets SoldierShooting from the switch above.
			SoldierHero hero = combatUnit.gameObject.AddComponent<SoldierHero>();
			hero.SetManager(this, s, dortefenCharacter);
		}
		
		AddSoldierToList(s, addPos, sType, sLevel, isFly);
	}

	/// <summary>
	/// Type 14 takes hero hit-point slot 0 and type 15 takes slot 1; any other type is left
	/// unchanged.
	/// </summary>
	public override void UpdateHeroBlood(SoldierBaseObject s, int sType)
	{
		if(sType == 14)
		{
			s.SetHitPoint(UnitTrainingManager.GetHeroHitPoint(0));
		}
		if(sType == 15)
		{
			s.SetHitPoint(UnitTrainingManager.GetHeroHitPoint(1));
		}
	}

	#endregion // soldier_types // contains methods: AddSoldier, AddSoldier, UpdateHeroBlood

#region unit_handling // contains methods : UpdateUnitUI
	/// <summary>
	/// The castle slot is set to 1 only the first time in a battle, while every other slot is
	/// incremented on each deployment. UpdateTroopText receives the slot as a 1-based number.
	/// </summary>
	public void UpdateUnitUI()
	{
		if(soldierType == 13)
		{
			if(!isRemoveCastleClan)
			{
				isRemoveCastleClan = true;
				usedUnits[soldierIndex] = 1;
				Director.Instance.currentScreen.UpdateTroopText(soldierIndex + 1);
			}
		}
		else 
		{
			usedUnits[soldierIndex]++;
			Director.Instance.currentScreen.UpdateTroopText(soldierIndex + 1);
		}
	}
#endregion // unit_handling

#region spell_handling // contains methods: StartSpell, AddOtherSpell, elimination of enemy and healing allies by setting damage, 
	/// <summary>
	/// For example, soldierType 20 (freeze) gives spellIndex 4. The out parameters fill that
	/// listSpell slot, and spellDelay becomes the strike interval passed to AddOtherSpell.
	/// </summary>
	public void StartSpell(Vector3 addPos)
	{
		spellIndex = soldierType - 16;
		float spellDelay = 0;
		SpellReference.SetProperties(soldierType, UnitTrainingManager.GetUnitLevel(soldierType), out listSpell[spellIndex].strikeArea, out spellDelay, out listSpell[spellIndex].numStrike, out listSpell[spellIndex].effectTime, 
									out listSpell[spellIndex].damageRadius, out listSpell[spellIndex].hitDamage, out listSpell[spellIndex].damageBoost, out listSpell[spellIndex].speedBoost, out listSpell[spellIndex].sizeLimit);

		listSpell[spellIndex].attackTile = floor.WorldToTile(addPos.x, addPos.z);

		if(soldierType == 16 || soldierType == 20) // lightning or freeze
		{
			if(defendUnitManager == null)
				defendUnitManager = Director.Instance.CurrentScreen.GetDefendUnitManager();

			// Both lightning and freeze use spellTime[0], so IsOutOfUnit stays false until 5 s of
			// Network.time have passed after the cast.
			lightSpellTime = (float)Network.time + spellTime[0];
		}

		AddOtherSpell(spellIndex, spellDelay);

		AudioManager.Instance.PlaySound(SoldierReference.spellNames[spellIndex] + "_Deploy");
	}

	/// <summary>
	/// Shakes the camera 3 s after it starts.
	/// </summary>
	private IEnumerator ScreenShake()
	{
		yield return new WaitForSeconds(3);
		gameCamera.Shake(0.5f, new Vector3(3.0f, 3.0f, 3.0f), ShakeType.ObstructedSearch);
	}
	
	/// <summary>
	/// Reads soldierType for the duration lookup, so soldierType must still hold the spell type
	/// when this is called. The effect spawns at this transform and is then moved to the centre of
	/// the attack tile, raised by the floor's maximum Z depth.
	/// </summary>
	public void AddOtherSpell(int sIndex, float strikeInterval)
	{
		combatUnit = EffectManager.Instance.AddAndReturn(spellType[sIndex], thisTransform.position);
		spellEffects.Add(combatUnit.gameObject.AddComponent<SpellEffect>());

		int spellDuration = SpellLevelReference.GetSpellDuration(soldierType, UnitTrainingManager.GetUnitLevel(soldierType));
		if(soldierType == 20) spellDuration += (int)Freeze_Spell_OffsetTime;
		// A duration of 1 or less falls back to spellTime; for example, rage with a level duration
		// of 0 gets 20. SpellStrike and SpellEvent still receive the raw spellDuration.
		spellEffects[spellEffects.Count - 1].Init(spellDuration > 1 ? spellDuration : spellTime[sIndex]);
		
		Vector3 newSpellPos = floor.TileToWorld(listSpell[sIndex].attackTile.xPos, listSpell[sIndex].attackTile.yPos, 0f);
		
		newSpellPos.y = combatUnit.transform.position.y + Floor.Instance.GetMaxZDepth();
		combatUnit.transform.position = newSpellPos;
		
		if(spellType[sIndex] == EffectReference.Type.SpellLighting)
		{
			StartCoroutine(ScreenShake());
		}
		
		// Each cast adds its own SpellStrike component to this manager's gameObject.
		SpellStrike spellStrike = gameObject.AddComponent<SpellStrike>();
		spellStrike.Init(soldierType, listSpell[sIndex].numStrike, listSpell[sIndex].strikeArea, strikeInterval, listSpell[sIndex].attackTile, combatUnit.transform.position, this, spellDuration);

		BattleEvent.SpellEvent(sIndex, combatUnit.transform.position, spellDuration);
	}

	/// <summary>
	/// Buildings are hit at the tile minus the floor offsets, while defenders are hit at the raw
	/// tile over a 2 by 2 area. This needs the defendUnitManager that StartSpell fetched.
	/// </summary>
	public void LightingSpellEffect(int tileX, int tileY)
	{
		spellIndex = 0;
		TileMap.AreaDamageBuilding(tileX - floor.GetXTileOffset(), tileY - floor.GetYTileOffset(), listSpell[spellIndex].hitDamage, -1, 0.0f );

		// damage defending units
		defendUnitManager.AreaDamageByTile(listSpell[spellIndex].hitDamage, new Tile(tileX, tileY), 2, 2, true);
	}

	/// <summary>
	/// Distance is measured in tiles; a unit 3 tiles across and 4 tiles along is 5 away and is
	/// healed if damageRadius is at least 5. The last GetHeal argument is true only for the first
	/// ten units healed.
	/// </summary>
	public void HealSpellEffect(Vector3 spellPos)
	{
		spellIndex = 1;
		int hitCount = 0;
		float distance = 0f;
		Tile spellTile = floor.WorldToTile(spellPos.x, spellPos.z);

		for(int i = 0 ; i < numSoldierInList ; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDie())
				continue;

			unitPos = listSoldiers[i].GetCurrentPos();
			Tile unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			distance = (new Vector2(spellTile.xPos - unitTile.xPos, spellTile.yPos - unitTile.yPos)).magnitude;
			if(distance <= listSpell[spellIndex].damageRadius)
			{
				listSoldiers[i].GetHeal(listSpell[spellIndex].hitDamage, true, false, hitCount < 10);
				hitCount++;
			}
		}
	}
	
	/// <summary>
	/// Flying units are skipped, and each call uses up one strike of the jump slot.
	/// </summary>
	public void JumpSpellEffect(Vector3 spellPos)
	{
		spellIndex = 3;
		float distance = 0f;
		Tile spellTile = floor.WorldToTile(spellPos.x, spellPos.z);
		
		for(int i = 0 ; i < numSoldierInList ; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDie() || listSoldiers[i].IsFlyUnit())
				continue;
			
			unitPos = listSoldiers[i].GetCurrentPos();
			Tile unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			distance = (new Vector2(spellTile.xPos - unitTile.xPos, spellTile.yPos - unitTile.yPos)).magnitude;
			if(distance <= listSpell[spellIndex].damageRadius)
			{
				listSoldiers[i].ApplyJumpEffect();
			}
		}
		
		listSpell[spellIndex].numStrike --;
	}

	/// <summary>
	/// Buildings get the jump area with radius damageRadius - 2 (truncated) for the level duration
	/// minus 1. Every living ground soldier gets JumpAreaEffect, whatever its distance from the
	/// spell.
	/// </summary>
	public void JumpSpellEffectToBuilding(int tileX, int tileY, Vector3 spellPos)
	{
		int spellDuration = SpellLevelReference.GetSpellDuration(19, UnitTrainingManager.GetUnitLevel(19));
		spellIndex = 3;

		TileMap.AreaJumpBuilding(tileX - floor.GetXTileOffset(), tileY - floor.GetYTileOffset(), spellDuration - 1, (int)listSpell[spellIndex].damageRadius - 2);

		for(int i = 0 ; i < numSoldierInList ; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDie() || listSoldiers[i].IsFlyUnit())
				continue;
			
			listSoldiers[i].JumpAreaEffect(spellPos);
		}
	}
	
	/// <summary>
	/// Uses the same radius, damageRadius - 2, as the building jump area in
	/// JumpSpellEffectToBuilding.
	/// </summary>
	public void EndJumpSpellEffect(Vector3 spellPos)
	{
		spellIndex = 3;

		for(int i = 0 ; i < numSoldierInList ; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDie() || listSoldiers[i].IsFlyUnit())
				continue;
			
			listSoldiers[i].JumpAreaEffectEnd(spellPos, (int)listSpell[spellIndex].damageRadius - 2); // recall to end of jump position
		}
	}

	/// <summary>
	/// The spell passes its damage boost in the second BoostEffect slot with mode 0, while
	/// HeroSkillEffect passes its boost in the first slot with mode 1.
	/// </summary>
	public void RageSpellEffect(Vector3 spellPos)
	{
		spellIndex = 2;
		float distance = 0f;
		Tile spellTile = floor.WorldToTile(spellPos.x, spellPos.z);
		
		for(int i = 0 ; i < numSoldierInList ; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDie())
				continue;
			
			unitPos = listSoldiers[i].GetCurrentPos();
			Tile unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			distance = (new Vector2(spellTile.xPos - unitTile.xPos, spellTile.yPos - unitTile.yPos)).magnitude;
			if(distance <= listSpell[spellIndex].damageRadius)
			{
				listSoldiers[i].BoostEffect(0, listSpell[spellIndex].damageBoost, listSpell[spellIndex].speedBoost, listSpell[spellIndex].effectTime, 0);
			}
		}
	}

	/// <summary>
	/// The duration comes straight from the level table, without the extra freeze time added in
	/// AddOtherSpell. Buildings use offset tiles, while defenders use the raw tile and the float
	/// radius.
	/// </summary>
	public void FreezeSpellEffect(int tileX, int tileY)
	{
		// this is for freeze spell
		int spellDuration = SpellLevelReference.GetSpellDuration(20, UnitTrainingManager.GetUnitLevel(20));
		spellIndex = 4;

		// this is for building stop calc
		TileMap.AreaFreezeBuilding( tileX - floor.GetXTileOffset(), tileY - floor.GetYTileOffset(), spellDuration, (int)listSpell[spellIndex].damageRadius);

		// this is for deffense attack
		defendUnitManager.AreaDamageByFreeSpell(new Tile(tileX, tileY), listSpell[spellIndex].damageRadius, spellDuration);
	}

	/// <summary>
	/// Affects only living soldiers whose unitType matches, within damageRadius tiles of the skill
	/// position.
	/// </summary>
	public void HeroSkillEffect(int affectedUnitType, Vector3 skillPos, int damageRadius, int damageBoost, int speedBoost, int effectTime)
	{
		float distance = 0f;
		Tile skillTile = floor.WorldToTile(skillPos.x, skillPos.z);
		
		for(int i = 0 ; i < numSoldierInList ; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDie() || listSoldiers[i].unitType != affectedUnitType)
				continue;
			
			unitPos = listSoldiers[i].GetCurrentPos();
			Tile unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			distance = (new Vector2(skillTile.xPos - unitTile.xPos, skillTile.yPos - unitTile.yPos)).magnitude;
			if(distance <= damageRadius)
			{
				listSoldiers[i].BoostEffect(damageBoost, 0, speedBoost, effectTime, 1);
			}
		}
	}
#endregion // spell_handling

	/// <summary>
	/// After RemoveAt the next element moves into index i, so i is decremented to check that
	/// element on the next pass instead of skipping it.
	/// </summary>
	public override void SubUpdate()
	{
		for(int i = 0 ; i < spellEffects.Count ; i ++)
		{
			// when the spell is done effecting
			if(spellEffects[i].CheckExpire())
			{
				spellEffects.RemoveAt(i); // remove spell from array which is not necessary anymore
				i--;
			}
		}
	}
	
	/// <summary>
	/// Ends every active spell effect, then empties the list.
	/// </summary>
	public override void EndEffect()
	{
		for(int i = 0 ; i < spellEffects.Count ; i ++)
		{
			spellEffects[i].BattleEnd();
		}
		spellEffects.Clear();
	}

	/// <summary>
	/// Forwards the destroyed object's index to every listed soldier.
	/// </summary>
	public void ItemDestroy(int objectIndex, bool wallDestroy)
	{
		for(int i = 0 ; i < numSoldierInList ; i++)
		{
			listSoldiers[i].ItemDestroy(objectIndex, wallDestroy);
		}
	}

	public void HiddenDartBlowerShow()
	{
		for(int i = 0 ; i < numSoldierInList ; i++)
		{
			listSoldiers[i].HiddenDartBlowerShow();
		}
	}

	/// <summary>
	/// Must be called before AddCombatUnit; sIndex is the slot in usedUnits and the troop text.
	/// </summary>
	public void SetSoldier(int sType, int sIndex)
	{
		soldierType = sType;
		soldierIndex = sIndex;
	}

	/// <summary>
	/// Returns the shared static array itself, so callers see later changes to the counts.
	/// </summary>
	public int[] GetSoldiersCount()
	{
		return usedUnits;
	}

	public int GetSoldierType()	// get type of selected soldier
	{
		return soldierType;
	}
	
	public override bool IsOutOfUnit()
	{
		// True only when no clan units are still being added, every real soldier minus dead heroes
		// is gone, no units remain in training stock and the lightning or freeze window has
		// passed.
		return !isAddingCastleClanUnit && (numRealSoldier - numHeroesDie) <= 0 && !UnitTrainingManager.IsRemainUnit() && (float)Network.time > lightSpellTime;
	}

	/// <summary>
	/// Returns the nearest soldier that is not skill-visible and that IsSupportUnitAttack accepts,
	/// or null if none qualifies. Because of the &lt;= comparison, a tie goes to the later index.
	/// </summary>
	public override SoldierBaseObject GetAttackSoldier(Vector3 checkPos, int opponentGroup, bool isShootingUnitTryingToAttack)
	{
		int closeUnitIndex = -1;
		float closeRange = -1;

		for(int i = 0 ; i < numSoldierInList ; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsSkillVisible() || !listSoldiers[i].IsSupportUnitAttack(opponentGroup, isShootingUnitTryingToAttack)) continue;

			unitPos = listSoldiers[i].GetCurrentPos();
			distanceTo = Utils.VectorDistance(checkPos, unitPos);
			if(closeRange == -1 || distanceTo <= closeRange)
			{
				closeUnitIndex = i;
				closeRange = distanceTo;
			}
		}
		if(closeUnitIndex < 0) return null;

		return listSoldiers[closeUnitIndex];
	}

	public void StartHeroSkill(int skillType, int skillLevel)
	{	
		// Skill type 0 belongs to hero type 14; any other value maps to 15.
		int heroType = skillType == 0 ? 14 : 15;
		
		for(int i = 0 ; i < numSoldierInList ; i++)
		{
			if(listSoldiers[i] != null && !listSoldiers[i].IsDie() && listSoldiers[i].unitType == heroType)
			{
				listSoldiers[i].gameObject.GetComponent<SoldierHero>().StartSkill(skillType, skillLevel);
			}
		}
	}
}
