/*
 * Plays back a recorded battle by turning timed troop, building and spell events into calls on
 * spawned units, map objects and effects. Init binds the event lists from BattleEvent and fills
 * the spell table, SetMapObjects fetches the map objects that building events index, and
 * StartReplay sets a short warm-up delay. Each DoUpdate call steps the units, waits out that
 * delay, then dispatches and removes every event whose start time has been reached on
 * FightScreen's replay clock. Once all three lists are empty and the fight screen reports the
 * replay end time, BattleEnd stops the units, ends spell effects and explodes the units one at a
 * time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Events refer to units by their position in listBattleUnits, so units must be added in the
/// recorded order for those indices to line up.
/// </summary>
public class BattleReplay : MonoBehaviour
{
    /// <summary>
    /// Indexed by the unitIndex carried in events; AddUnit appends to it and ManualAddSoldierToList
    /// overwrites a slot.
    /// </summary>
    private List<BattleUnit> listBattleUnits = new List<BattleUnit>();
    private List<TroopEventData> troopEvents = new List<TroopEventData>();
    private List<BuildingEventData> buildingEvents = new List<BuildingEventData>();
    public List<SpellEventData> spellEvents = new List<SpellEventData>();
    private List<SpellEffect> spellEffects = new List<SpellEffect>();
    /// <summary>
    /// Shared loop counter for all of DoUpdate's loops; each loop resets it before use.
    /// </summary>
    private int iVar;
    private Transform battleUnit, castleClan;
    private Transform thisTransform;
    private DortefenCharacter lumbaCharacter;
    private FightScreen fightScreen;
    /// <summary>
    /// Soldiers added so far. DoUpdate only steps this many units, and BattleEnd sets it to zero so
    /// they stop being stepped. Castle spawns (type 13) are not counted.
    /// </summary>
    int numUnit;
    BattleUnit s;
    List<TileObject> tileObjects = new List<TileObject>();

   
    bool isBufferReady;
    /// <summary>
    /// Object count captured by SetMapObjects; building events with an index outside 0 to
    /// numBuildings-1 are dropped.
    /// </summary>
    int numBuildings;
    int numExplode;

    /// <summary>
    /// Default spell durations indexed by spellIndex, paired with spellType; indices 3 and 4 use
    /// the event's own duration instead.
    /// </summary>
    int [] spellTime = new int[5]{5,14,20, 10, 15};

    EffectReference.Type[] spellType = new EffectReference.Type[5];

    /// <summary>
    /// Warm-up delay in real seconds applied by StartReplay; until StartReplay runs, Init's 10
    /// seconds apply.
    /// </summary>
    float bufferTime=3f;
    float startTime;
    public static bool isBattleEnd;
    static int mPlaySpeed =1;
    /// <summary>
    /// The backing field stores the value XORed with BuildingReference.random and the getter XORs
    /// it back, so a read returns the last set value only while that key is unchanged. Before any
    /// set, a read gives the initial 1 XORed with the key, which is why Init sets 1 first.
    /// </summary>
    public static int playSpeed {
        get{ return mPlaySpeed ^ BuildingReference.random; }
        set{ mPlaySpeed = value ^ BuildingReference.random; }
    }
    float Freeze_Spell_OffsetTime = 2f;

    /// <summary>
    /// Must run before DoUpdate: it binds the event lists, fills spellType and resets the static
    /// end flag.
    /// </summary>
    public void Init(FightScreen fScreen)
    {
        playSpeed = 1;
        numUnit = 0;
        thisTransform = transform;
        fightScreen = fScreen;
        troopEvents = BattleEvent.troopEvents;
        buildingEvents = BattleEvent.buildingEvents;
        spellEvents = BattleEvent.spellEvents;
        spellType [0] = EffectReference.Type.SpellLighting;
        spellType [1] = EffectReference.Type.SpellHealing;
        spellType [2] = EffectReference.Type.SpellRage;
        spellType [3] = EffectReference.Type.SpellJump;
        spellType [4] = EffectReference.Type.SpellFreeze;
        // Real time is unaffected by Time.timeScale, so the warm-up lasts the same at any speed.
        startTime = Time.realtimeSinceStartup + 10f;
        isBufferReady =false;
        isBattleEnd = false;
    }
    public void StartReplay(){
        startTime = Time.realtimeSinceStartup + bufferTime;
        isBufferReady = false;
    }
    /// <summary>
    /// Must run before building events fire, because they index tileObjects and their bound is the
    /// count taken here.
    /// </summary>
    public void SetMapObjects(){
        tileObjects = ObjectManager.Instance.GetTileObjects;
        numBuildings = tileObjects.Count;
    }
    /// <summary>
    /// Only the direction of the change matters. A higher xSpeed gives 0.5 to spell effects and 2
    /// to units and the screen; any other value, including an equal one, gives 4 and 0.25. Going
    /// from 1 to 2 uses 0.5 and 2, and going back from 2 to 1 uses 4 and 0.25. The comparison
    /// happens before playSpeed is stored.
    /// </summary>
    public void SetSpeed(int xSpeed)
    {
        float timeScale = 0;
        if (xSpeed > playSpeed) {
            timeScale = 0.5f;
        } else {
            timeScale = 4;
        }
        for(int i=0;i<spellEffects.Count;i++){
            spellEffects[i].AdjustTime(timeScale);
        }
        playSpeed = xSpeed;
        for(int i = 0;i<listBattleUnits.Count;i++){
            listBattleUnits[i].SetPlaySpeed(timeScale>1?0.25f:2f);
        }
       
        Director.Instance.currentScreen.PlayerFaster(timeScale>1?0.25f:2f);
    }


    /// <summary>
    /// Spawns a pooled soldier and attaches the behaviour that matches unitType. Type 13 places the
    /// clan castle building instead. Only soldiers are appended and counted, so each soldier's list
    /// position equals numUnit at the time of the call.
    /// </summary>
    public void AddUnit(Vector3 unitOffset,int unitType,int unitLevel,Vector3 addPos, int sDirection ,bool isDefend,Vector3 jumpPos)
    {
        bool isFlying = false;
        if (unitType != 13) {
            battleUnit = MyPoolManager.Spawn (SoldierReference.prefabNames [unitType], false, true,new Vector3());
            lumbaCharacter = battleUnit.GetComponent<DortefenCharacter> ();
            lumbaCharacter.Init ((int)unitType,unitLevel);
            switch (unitType) {
            case 5://falconer
                // The falconer receives its own list index, which is numUnit before the increment
                // below.
                s = battleUnit.gameObject.AddComponent<BattleUnitFalconer> ();
                (s as BattleUnitFalconer).SetManager (this, numUnit);
                break;
            case 1: //archor and mage
            case 6://heal
            case 15://hero archer
                s = battleUnit.gameObject.AddComponent<BattleUnitShooting> ();
                break;
            case 7: ////lighting
            case 8: //hound
            case 10:
                s = battleUnit.gameObject.AddComponent<BattleUnitFly> ();
                isFlying = true;
                break;
            case 24:
                s = battleUnit.gameObject.AddComponent<BattleUnitScorpion> ();
                break;
            default:
                s = battleUnit.gameObject.AddComponent<BattleUnit >();
                break;
            }
            // Types 14 and 15 also get a SoldierHero that drives the behaviour chosen above, so
            // type 15 is both a shooter and a hero.
            if (unitType == 14 || unitType == 15) {
                var hero=battleUnit.gameObject.AddComponent<SoldierHero> ();
                hero.SetManagerForReplay (s,lumbaCharacter);
            }
        } else {
            // The castle is not tracked in listBattleUnits, and only the most recently spawned one
            // is held in castleClan for BattleEnd to destroy.
            castleClan = MyPoolManager.Spawn ("Majlis", false, true);
            Utils.SetLayerRecursively (castleClan.gameObject, "Default");
            BuildingPrefab castleClanControl = castleClan.GetComponent<BuildingPrefab> ();
            castleClanControl.Init ("Majlis");
            castleClanControl.SetLevel (10, false, TileObject.Type.NULL);
            castleClanControl.HideAllShadow ();
        }
        if (unitType != 13) {
            battleUnit.position = addPos;
            s.PlaySound ("Deploy");
            s.Init (unitOffset, unitType, unitLevel, lumbaCharacter, sDirection,isDefend);
            
            battleUnit.parent = thisTransform;
            listBattleUnits.Add (s);
            numUnit++;
        } else {
            castleClan.position = addPos;
        }
        // For scorpions, DoUpdate passes the event's targetPos as jumpPos.
        if (unitType == 24) {
            (s as BattleUnitScorpion).SetJumpProperties (jumpPos);
        }
    }
    /// <summary>
    /// Replaces an existing slot. unitIndex must already lie within the list, or the List indexer
    /// throws. The unit is initialised with isDefend false, and numUnit is left unchanged.
    /// </summary>
    public void ManualAddSoldierToList(BattleUnit s,Vector3 unitOffset,DortefenCharacter characterControl,int unitType,int unitLevel,int unitIndex,int sDirection)
    {
        s.Init (unitOffset, unitType, unitLevel, characterControl, sDirection,false);
        listBattleUnits[unitIndex] = s;
        
    }
    /// <summary>
    /// Ends every unit in the list, including any beyond numUnit after BattleEnd. Because this
    /// method takes no arguments, the Destroy call in BattleEnd still resolves to Unity's
    /// Object.Destroy.
    /// </summary>
    public void Destroy()
    {
        for (int i=0; i< listBattleUnits.Count; i++) {
            listBattleUnits[i].EndScene();
        }
    }

    /// <summary>
    /// Before playback, spawns each unit whose event action is 11 as a defender and starts its
    /// first move. It then removes those events so DoUpdate never sees them. Each event's unitIndex
    /// must equal the slot its unit lands in.
    /// </summary>
    public void ShowHeroFirst()
    {
        for (int i=0; i<troopEvents.Count; i++) {
            if (troopEvents [i].action == 11) {
                AddUnit (troopEvents [i].snapOffset, troopEvents [i].soldierType, troopEvents [i].soliderLevel, troopEvents [i].startLocation, troopEvents [i].spriteDirection, true, new Vector3());
                listBattleUnits [troopEvents [i].unitIndex].StartFirstMove (troopEvents [i].targetPos, troopEvents[i].movePath, troopEvents[i].wallPath);
                troopEvents.RemoveAt (i);
                // Steps back so the element shifted into position i by RemoveAt is not skipped.
                i--;
            }
        }
    }


    public void DoUpdate()
    {
        // Units are stepped every frame, even during the warm-up delay.
        for (iVar = 0; iVar < numUnit; iVar++) {
            listBattleUnits [iVar].DoUpdate ();
        }
        if (!isBufferReady) {
            // When the delay ends, the fight screen is reset once, and events start dispatching on
            // the next call.
            if (Time.realtimeSinceStartup >= startTime ) {
                isBufferReady = true;
                (Director.Instance.currentScreen as FightScreen).ResetForReplay ();
            }
        } else {

            for (iVar = 0; iVar < troopEvents.Count; iVar++) {
                // An event fires up to 0.02 s early; for example, start 5.00 fires at pass time
                // 4.99. Every pending event is scanned on each call, so the lists need not be
                // sorted.
                if (troopEvents [iVar].startTime - FightScreen.GetPassTime () < 0.02) {
                    if (troopEvents[iVar].action != 0) { // action
                        // An action event for a unit index outside the spawned units is dropped.
                        // The return then ends the whole update, so the remaining troop, building
                        // and spell events wait for the next call.
                        if (troopEvents [iVar].unitIndex >= numUnit || troopEvents [iVar].unitIndex < 0) {
                            troopEvents.RemoveAt (iVar);
                            iVar--;
                            return;
                        }
                    }
                    if (troopEvents [iVar].action == 0) { // add
                        if (troopEvents [iVar].soldierType == 24) {
                            // A scorpion tied to a living unit of type 23 starts at that unit's
                            // spawn position instead of the recorded location.
                            if(troopEvents[iVar].targetUnitIndex >=0 && troopEvents[iVar].targetUnitIndex < numUnit && listBattleUnits[troopEvents[iVar].targetUnitIndex].unitType == 23 && !listBattleUnits[troopEvents[iVar].targetUnitIndex].IsDie()){
                            troopEvents[iVar].startLocation = listBattleUnits [troopEvents[iVar].targetUnitIndex].CharacterControl.GetSpawnPos();
                            }
                        }
                        // isAttackMode is passed as AddUnit's isDefend argument, and targetPos as
                        // the jump position.
                        AddUnit (troopEvents [iVar].snapOffset, troopEvents [iVar].soldierType, troopEvents [iVar].soliderLevel, troopEvents [iVar].startLocation, troopEvents [iVar].spriteDirection, troopEvents [iVar].isAttackMode,troopEvents [iVar].targetPos);
                    } else if (troopEvents [iVar].action == 5) { // get hit
                        
                        // For hit type 4, the quicksand position is set before the hit is applied.
                        if (troopEvents [iVar].getHitType == 4) {
                            listBattleUnits [troopEvents [iVar].unitIndex].SetQuicksandPos (troopEvents [iVar].targetPos);
                        }
                        listBattleUnits [troopEvents [iVar].unitIndex].GetHit (troopEvents [iVar].hitDamage, troopEvents [iVar].getHitType, troopEvents [iVar].isAttackMode);
                    } else if (troopEvents [iVar].action == 7) {
                        //die
                        listBattleUnits [troopEvents [iVar].unitIndex].UnitDieManually ();
                    } else if (troopEvents [iVar].action == 1) { // idle
                        listBattleUnits [troopEvents [iVar].unitIndex].StartIdle ();
                    } else if (troopEvents [iVar].action == 6) {
                        // In attack mode the unit faces the unit at targetUnitIndex; otherwise
                        // only the position is used.
                        if (troopEvents [iVar].isAttackMode) {
                            listBattleUnits [troopEvents [iVar].unitIndex].UpdateUnitFace (troopEvents [iVar].targetPos, listBattleUnits [troopEvents [iVar].targetUnitIndex], troopEvents [iVar].isAttackMode);
                        } else {
                            listBattleUnits [troopEvents [iVar].unitIndex].UpdateUnitFace (troopEvents [iVar].targetPos, null, troopEvents [iVar].isAttackMode);
                        }
                    } else if (troopEvents [iVar].action == 8) {
                        listBattleUnits [troopEvents [iVar].unitIndex].UpdateUnitRageSpell (troopEvents [iVar].spriteDirection);
                    } else if (troopEvents [iVar].action == 9) {
                        listBattleUnits [troopEvents [iVar].unitIndex].UpdateUnitJumpSpell ();
                    } else if (troopEvents [iVar].action == 10) {
                        listBattleUnits [troopEvents [iVar].unitIndex].UpdateUnitFreezeSpell (troopEvents [iVar].hitDamage);
                    } else if (troopEvents [iVar].action == 3) {
                        listBattleUnits [troopEvents [iVar].unitIndex].StartUnitAttack (troopEvents [iVar].spriteDirection, troopEvents [iVar].targetPos);
                    } else if (troopEvents [iVar].action == 4) {
                        listBattleUnits [troopEvents [iVar].unitIndex].StopUnitAttack (troopEvents [iVar].spriteDirection);

                    } else if (troopEvents [iVar].action == 12) {
                        listBattleUnits [troopEvents [iVar].unitIndex].StartHeroAbility (troopEvents [iVar].hitDamage, troopEvents [iVar].spriteDirection);
                    } else if (listBattleUnits [troopEvents [iVar].unitIndex].IsFlyUnit ()) {
                        if (troopEvents [iVar].targetUnitIndex >= 0) {
                            listBattleUnits [troopEvents [iVar].unitIndex].SetOpponentUnit (listBattleUnits [troopEvents [iVar].targetUnitIndex]);
                        } else {
                            listBattleUnits [troopEvents [iVar].unitIndex].SetOpponentUnit (null);
                        }
                        listBattleUnits [troopEvents [iVar].unitIndex].StartMoveAndAttackUnit (troopEvents [iVar].targetPos, troopEvents [iVar].isAttackMode);

                    } else {
                        // The move lasts the event's span; for example, start 4.2 and end 5.0 give
                        // 0.8.
                        listBattleUnits [troopEvents [iVar].unitIndex].StartMoveAction (troopEvents [iVar].endTime - troopEvents [iVar].startTime, troopEvents [iVar].targetPos, troopEvents [iVar].isAttackMode,troopEvents[iVar].movePath,troopEvents[iVar].wallPath);
                    }
                    // The event is consumed, and the counter steps back so the next event is not
                    // skipped.
                    troopEvents.RemoveAt (iVar);
                    iVar--;
                }
            }
            for (iVar = 0; iVar < buildingEvents.Count; iVar++) {
                if (buildingEvents [iVar].startTime - FightScreen.GetPassTime () < 0.02) {

                    // An index that is negative or at or above numBuildings is always dropped,
                    // whatever its action type.
                    if (buildingEvents [iVar].objectIndex >= numBuildings || buildingEvents [iVar].objectIndex < 0) {
                        // This can only be true when tileObjects holds more entries than the count
                        // taken in SetMapObjects. A trap at such an index starts an untargeted
                        // attack before its event is dropped. As with troops, the return defers
                        // the remaining events to the next call.
                        if(buildingEvents [iVar].objectIndex>=0 && buildingEvents [iVar].objectIndex<tileObjects.Count && tileObjects[buildingEvents [iVar].objectIndex] != null && tileObjects [buildingEvents [iVar].objectIndex].IsTrap ()){
                            tileObjects [buildingEvents [iVar].objectIndex].StartAttackReplay (buildingEvents [iVar].targetPos, null);
                        }
                        buildingEvents.RemoveAt (iVar);
                        iVar--;
                        return;
                    }
                    if (buildingEvents [iVar].actionType == 2) {
                        // get hit
                        tileObjects [buildingEvents [iVar].objectIndex].GetHitReplay (buildingEvents [iVar].hitDamage, buildingEvents [iVar].getHitType, buildingEvents [iVar].unitIndex);
                    } else if (buildingEvents [iVar].actionType == 3) {
                        // die
                        tileObjects [buildingEvents [iVar].objectIndex].DisplayReplay ();
                    } else if (buildingEvents [iVar].actionType == 1) {
                        // attack stop
                        tileObjects [buildingEvents [iVar].objectIndex].StopAttackReplay ();
                    } else if (buildingEvents [iVar].actionType == 0) {
                        // The building targets the unit when unitIndex is a valid list position;
                        // otherwise it attacks targetPos alone.
                        if (buildingEvents [iVar].unitIndex >= 0 && buildingEvents [iVar].unitIndex < listBattleUnits.Count) {
                            tileObjects [buildingEvents [iVar].objectIndex].StartAttackReplay (buildingEvents [iVar].targetPos, listBattleUnits [buildingEvents [iVar].unitIndex]);
                        } else {
                            tileObjects [buildingEvents [iVar].objectIndex].StartAttackReplay (buildingEvents [iVar].targetPos, null);
                        }
                    } else {
                        // Any other action type moves the object toward the event's unit.
                        tileObjects [buildingEvents [iVar].objectIndex].MoveToUnit (listBattleUnits [buildingEvents [iVar].unitIndex]);
                    }
                    buildingEvents.RemoveAt (iVar);
                    iVar--;
                }
            }
            for (iVar=0; iVar<spellEvents.Count; iVar++) {
                if (spellEvents [iVar].startTime - FightScreen.GetPassTime () < 0.02) {
                    // battleUnit is reused here to hold the spawned effect's transform.
                    battleUnit = EffectManager.Instance.AddAndReturn (spellType [spellEvents [iVar].spellIndex], spellEvents [iVar].addPos);
                    spellEffects.Add (battleUnit.gameObject.AddComponent<SpellEffect> ());
                    int duration = spellTime [spellEvents [iVar].spellIndex];
                    if (spellEvents [iVar].spellIndex == 3) {
                        duration = spellEvents [iVar].duration;
                    }
                    if (spellEvents [iVar].spellIndex == 4) {
                        duration = spellEvents [iVar].duration;
                    }
                    // This is integer division: at playSpeed 2, lightning's 5 becomes 2 and
                    // healing's 14 becomes 7.
                    spellEffects [spellEffects.Count - 1].Init (duration / playSpeed);
                    if (spellEvents [iVar].spellIndex == 0) {
                        // Lightning also shakes the camera after a delay.
                        StartCoroutine (ScreenShake ());
                    }
                    AudioManager.Instance.PlaySound (SoldierReference.spellNames [spellEvents [iVar].spellIndex] + "_Deploy");
                    spellEvents.RemoveAt (iVar);
                    iVar--;
                }
            }
            // The end check runs only after the warm-up and once every event list is empty;
            // IsReplayEndTime decides the moment.
            if (troopEvents.Count == 0 && buildingEvents.Count == 0 && spellEvents.Count == 0) {
                if (fightScreen.IsReplayEndTime ()) {
                    BattleEnd ();
                }
            }
        }
    }
    IEnumerator ScreenShake(){
        // WaitForSeconds counts scaled game time; at playSpeed 2 the wait is 1.5 s.
        yield return new WaitForSeconds (3f/playSpeed);
        (Director.Instance.currentScreen as FightScreen).gameCamera.Shake (0.5f, new Vector3 (3, 3, 3), ShakeType.vertical | ShakeType.horizontal);
    }
    /// <summary>
    /// Sets the static end flag, stops the counted units, schedules their explosions and ends spell
    /// effects. It clears troop and building events but not spellEvents.
    /// </summary>
    public void BattleEnd()
    {
        isBattleEnd = true;
        troopEvents.Clear();
        buildingEvents.Clear();
        for (int i = 0; i < numUnit; i++)
        {
            listBattleUnits[i].StopAction();
        }
        // With numUnit at zero, DoUpdate stops stepping units, while ExplodeUnit still walks the
        // full list.
        numUnit = 0;
        numExplode = 0;
        // Starts after 1 s and repeats every 0.3 s. With 5 units, explosions run from 1.0 s to 2.2
        // s and the repeat is cancelled at 2.5 s. Because the method is found by name, renaming
        // ExplodeUnit silently stops this.
        InvokeRepeating("ExplodeUnit", 1, 0.3f);
        for(int i=0;i<spellEffects.Count;i++){
            spellEffects [i].BattleEnd();
        }
        spellEffects.Clear ();
        // The stop-battle coroutine starts only when the replay clock has reached the recorded
        // battle time.
        if (FightScreen.GetPassTime () >= BattleEvent.battleTime) {
            StartCoroutine (fightScreen.EventStopBattle (false,true));
        }
        if (castleClan != null) {
            Destroy (castleClan.gameObject);
            castleClan = null;
        }
    }
    /// <summary>
    /// Explodes one unit per call in list order, then cancels its own repeat once every unit has
    /// exploded.
    /// </summary>
    private void ExplodeUnit()
    {
        if (numExplode < listBattleUnits.Count){
            listBattleUnits[numExplode].Explode();
            numExplode++;
        }
        else{
            CancelInvoke("ExplodeUnit");
        }
    }
}
