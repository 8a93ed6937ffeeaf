/*
 * Keeps one side's deployed soldiers in listSoldiers, advances them each frame and answers spatial
 * queries and area effects over them. Init must run first with the Floor, because most methods
 * turn world positions into tiles through floor.WorldToTile and measure Euclidean distance between
 * tile coordinates. Soldiers come in through AddSoldierToList or ManualAddSoldierToList, and
 * DoUpdate drops each soldier whose own DoUpdate returns false. BattleEnd stops every soldier,
 * zeroes the walked count and then explodes the soldiers one at a time on a timer. The scratch
 * fields unitPos and distanceTo are overwritten by every method that uses them. Virtual no-op
 * methods let subclasses add their own behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitManager : MonoBehaviour
{
    /// <summary>
    /// Loop index for DoUpdate, kept as a field rather than a local.
    /// </summary>
    protected int iVar;
    protected int soldierType;
    
    protected Transform combatUnit;
    protected Transform thisTransform;
    protected DortefenCharacter dortefenCharacter;
    
    protected Floor floor;
    
    protected List<SoldierBaseObject> listSoldiers = new List<SoldierBaseObject>();
    protected Vector3 unitPos;
    
    protected float distanceTo;
    
    /// <summary>
    /// Number of entries the loops walk. It equals listSoldiers.Count until BattleEnd sets it to 0
    /// while the list is kept for ExplodeUnit and Destroy.
    /// </summary>
    protected int numSoldierInList;
    /// <summary>
    /// AddSoldierToList increments this for every unit, including type 5 units that never enter the
    /// list. DoUpdate decrements it when it drops a soldier.
    /// </summary>
    protected int numRealSoldier;
    /// <summary>
    /// Index of the next soldier that ExplodeUnit will detonate.
    /// </summary>
    int numExplode;
    
    /// <summary>
    /// Capped at 2 by HeroesDie and subtracted from numRealSoldier in the out-of-units checks.
    /// </summary>
    protected int numHeroesDie;
    
    Vector3 affectedUnitPos;
    
    /// <summary>
    /// Counts GolemiteDie calls. The second call and every later one remove a type 22 unit from
    /// ClanCastle.
    /// </summary>
    int golemiteDie;
    
    bool isHealingEffectShow = true;
    
    /// <summary>
    /// Attacker and defender pairs recorded by SaveUnitAttack. VerifyClosedUnit reads them and
    /// prunes obsolete entries.
    /// </summary>
    List <CurrentUnitAttack> existAttack = new List <CurrentUnitAttack>();
    
    /// <summary>
    /// Resets the counters but does not clear listSoldiers. SubStart runs last, so an override
    /// already sees floor and thisTransform set.
    /// </summary>
    public void Init(Floor aFloor)
    {
        soldierType = 0;
        numSoldierInList = 0;
        numRealSoldier = 0;
        numHeroesDie = 0;
        
        golemiteDie = 0;
        
        thisTransform = this.transform;
        floor = aFloor;
        
        SubStart();
    }
    
    public virtual void SubStart() {}
    
    public virtual SoldierBaseObject AddSkeleton(int unitType, int unitLevel, Vector3 spawnPos, Vector3 jumpPos, int parentId)
    {
        return null;
    }
    
    public void AddSoldierToList(SoldierBaseObject s, Vector3 addPos, int unitType, int unitLevel, bool isFlyUnit)
    {
        // The random offset lies inside a diamond where |x| + |y| ≤ 6.01. For z = 2, x = 2 and y
        // is drawn from [-4.01, 4.01]. Flying units keep only the x part. The y value offsets
        // world x and the x value offsets world z.
        float z = Random.Range(-6.01f, 6.01f);
        float x = z;
        float y = 6.01f - Mathf.Abs(z);
        y = Random.Range(-y, y);
        
        if (isFlyUnit)
        {
            y = 0;
        }
        
        // Raises the unit 0.1 above addPos, then initialises the soldier with the same offset and
        // parents combatUnit under this manager.
        combatUnit.position = new Vector3(addPos.x + y, addPos.y + 0.1f, addPos.z + x);
                        
        s.PlaySound("Deploy");
        s.Init(new Vector3(y, 0, x), unitType, unitLevel, dortefenCharacter);
                        
        combatUnit.parent = thisTransform;
        
        // Update Healer Blood
        if (unitType == 14 || unitType == 15)
        {
            UpdateHeroBlood(s, unitType);
        }
        
        // Add the troop except Scouting Balloon
        if (unitType != 5)
        {
            listSoldiers.Add(s);
            numSoldierInList++;
        }
        
        numRealSoldier++;
    }
    
    /// <summary>
    /// Uses the same diamond with a 3.01 half-width. Unlike AddSoldierToList it neither moves a
    /// transform nor increments numRealSoldier.
    /// </summary>
    public void ManualAddSoldierToList(SoldierBaseObject s, DortefenCharacter characterControl, int unitType, int unitLevel, bool isFlyUnit)
    {
        float z = Random.Range(-3.01f, 3.01f);
        float x = z;
        float y = 3.01f - Mathf.Abs(z);
        y = Random.Range(-y, y);
        
        if (isFlyUnit)
        {
            y = 0;
        }
        
        s.Init(new Vector3(y, 0, x), unitType, unitLevel, characterControl);
        listSoldiers.Add(s);
        numSoldierInList++;
    }
    
    public virtual void UpdateHeroBlood(SoldierBaseObject s, int sType)
    {}
    
    /// <summary>
    /// Returns the HP of the first listed soldier that IsPreferredTarget accepts for unitType.
    /// </summary>
    public int GetHeroHP(int unitType) {
        for (int i = 0; i < numSoldierInList; i++) {
            if (listSoldiers[i].IsPreferredTarget(unitType)) {
                return listSoldiers[i].GetUnitCurrentHP();
            }
        }
        
        // no hero
        return -1;
    }
    
    public void DoUpdate()
    {
        for (iVar = 0; iVar < numSoldierInList; iVar++)
        {
            // When a soldier is removed, iVar steps back so the next soldier, which shifts into
            // this slot, is still updated. For [A, B, C], removing B at index 1 rechecks index 1,
            // which is now C.
            if (!listSoldiers[iVar].DoUpdate())
            {
                listSoldiers.RemoveAt(iVar);
                numSoldierInList--;
                numRealSoldier--;
                iVar--;
            }
        }
        
        // SubUpdate runs after all soldiers have been advanced and pruned.
        SubUpdate();
    }
    
    public virtual void SubUpdate() { }
    
    public void HeroesDie()
    {
        // Three calls still leave the count at 2.
        numHeroesDie = Mathf.Min(numHeroesDie + 1, 2);
    }
    
    public virtual bool IsMajilisTile(Tile compareTile)
    {
        return false;
    }
    
    public virtual bool IsOutOfUnit()
    { 
        // For example, 2 real soldiers and 2 hero deaths give 0, so the side is out of units.
        return (numRealSoldier - numHeroesDie) <= 0;
    }
    
    public bool IsNoUnitInBattle()
    {
        return (numRealSoldier - numHeroesDie) <= 0;
    }
    
    public void BattleEnd()
    {
        for (int i = 0; i < numSoldierInList; i++)
        {
            listSoldiers[i].StopAction();
        }
        
        // CancelInvoke with no argument cancels every pending Invoke on this component before the
        // explosion timer starts.
        CancelInvoke();
        
        EndEffect();
        
        // Zeroing the count makes the update, search and damage loops see no soldiers. The list
        // itself stays for ExplodeUnit.
        numSoldierInList = 0;
        
        numExplode = 0;
        // Starts after 1 s and repeats every 0.3 s. With 5 soldiers they explode at 1.0, 1.3, 1.6,
        // 1.9 and 2.2 s, and the call at 2.5 s cancels the timer.
        InvokeRepeating("ExplodeUnit", 1f, 0.3f);
    }
    
    void ExplodeUnit()
    {
        // Compares against listSoldiers.Count because numSoldierInList is already 0 after
        // BattleEnd.
        if (numExplode < listSoldiers.Count)
        {
            listSoldiers[numExplode].Explode();
            numExplode++;
        }
        else 
        {
            CancelInvoke("ExplodeUnit");
        }
    }
    
    public void VictoryAction()
    {
        for (int i = 0; i < numSoldierInList; i++)
        {
            listSoldiers[i].VictoryAction();
        }
        
        CancelInvoke();
    }
    
    public virtual void EndEffect(){}
    public void Destroy()
    {
        // Walks listSoldiers.Count, so soldiers are still covered after BattleEnd has zeroed
        // numSoldierInList.
        for (int i = 0; i < listSoldiers.Count; i++)
        {
            listSoldiers[i].EndScene();
        }
    }
    
    /// <summary>
    /// Skips null soldiers, units not attackable by unitGroup, flying units and checkObj itself.
    /// Distance is measured with Utils.VectorDistance on world positions. Only soldiers that
    /// NeedHealer shrink lastDis, so the result is the nearest such soldier. If none is found and
    /// isGetWounded is false, the result is the last non-needing soldier in list order that was
    /// nearer than the best needing distance at the moment it was checked.
    /// </summary>
    public SoldierBaseObject GetWondedSoldier(GameObject checkObj, Vector3 checkPos, int unitGroup, bool isGetWounded)
    {
        if (numSoldierInList == 0)
        {
            return null;
        }
        
        int foundIndex = -1;
        int noHealIndex = -1;
        float lastDis = -1;
        
        for (int i = 0; i < numSoldierInList; i++)
        {
            if (listSoldiers[i] == null || !listSoldiers[i].IsAbleToBeAttacked(unitGroup) || listSoldiers[i].IsFlyUnit())
            {
                continue;
            }
            
            unitPos = listSoldiers[i].GetCurrentPos();
            if (listSoldiers[i].gameObject != checkObj)
            {
                if (Utils.VectorDistance(checkPos, unitPos) < lastDis || lastDis < 0)
                {
                    if (listSoldiers[i].NeedHealer())
                    {
                        lastDis = Utils.VectorDistance(checkPos, unitPos);
                        foundIndex = i;
                    }
                    else
                    {
                        noHealIndex = i;
                    }
                }
            }
        }
        
        if (foundIndex >= 0)
        {
            return listSoldiers[foundIndex];
        }
        else if (noHealIndex >= 0 && !isGetWounded)
        {
            return listSoldiers[noHealIndex];
        }
        
        return null;
    }
    
    /// <summary>
    /// Heals every listed ground soldier whose tile equals or touches the tile under healPos,
    /// except healedObj.
    /// </summary>
    public void Healing(float healAmount, Vector3 healPos, GameObject healedObj)
    {
        Tile centerTile = floor.WorldToTile(healPos.x, healPos.z);
        Tile neighborTile;
        
        for (int i = 0; i < numSoldierInList; i++)
        {
            if (listSoldiers[i] == null || listSoldiers[i].gameObject == healedObj || listSoldiers[i].IsFlyUnit())
            {
                continue;
            }
            
            unitPos = listSoldiers[i].GetCurrentPos();
            neighborTile = floor.WorldToTile(unitPos.x, unitPos.z);
            if (neighborTile.IsEqualOrNextTo(centerTile))
            {
                listSoldiers[i].GetHeal(healAmount, false, false, false);
            }
        }
    }
    
    public virtual SoldierBaseObject GetAttackSoldier(Vector3 checkPos, int opponentGroup, bool isShootingUnitTryingToAttack)
    {
        return null;
    }
    
    public SoldierBaseObject SearchSoldierByPos(int unitType, Vector3 checkPos, Vector3 startPos, Vector3 endPos,float standDistance, int opponentGroup, bool isShootingUnitTryingToAttack)
    {
        Tile startTile = floor.WorldToTile (startPos.x, startPos.z);
        Tile endTile = floor.WorldToTile (endPos.x, endPos.z);
        // The search range is the tile distance from startPos to endPos, raised to standDistance
        // if shorter. Tiles (0,0) and (3,4) give 5, and a standDistance of 6 makes it 6.
        float checkDistance = new Vector2 (startTile.xPos-endTile.xPos, startTile.yPos-endTile.yPos).magnitude;
        if(checkDistance<standDistance){
            checkDistance=standDistance;
        }
        return SearchSoldier(unitType, checkPos, 0f, checkDistance, opponentGroup, isShootingUnitTryingToAttack);
    }
    
    public SoldierBaseObject SearchSoldier(int unitType, Vector3 checkPos, float rangeStart, float rangeEnd, int opponentGroup, bool isShootingUnitTryingToAttack)
    {
        int foundIndex = -1;
        
        Tile checkTile = floor.WorldToTile(checkPos.x, checkPos.z);
        Tile neighborTile;
        
        float checkingDistance = 0;
        
        // If there are over 100 soldiers, check only half of them to reduce the CPU usage
        int fromIter = 0;
        int toIter = listSoldiers.Count;
        if (numSoldierInList > 100)
        {
            int r = Random.Range(0, 2);
            if (r == 0)
            {
                fromIter = numSoldierInList / 2;
                toIter = numSoldierInList;
            }
            else
            {
                fromIter = 0;
                toIter = numSoldierInList / 2;
            }
        }
        
        for (int i = fromIter; i < toIter; i++)
        {
            if (listSoldiers[i] == null || !listSoldiers[i].IsSupportUnitAttack(opponentGroup, isShootingUnitTryingToAttack))
            {
                continue;
            }
            
            unitPos = listSoldiers[i].GetCurrentPos();
            neighborTile = floor.WorldToTile(unitPos.x, unitPos.z);
            checkingDistance = new Vector2(checkTile.xPos - neighborTile.xPos, checkTile.yPos - neighborTile.yPos).magnitude;
            
            // Shrinking rangeEnd to each match keeps the nearest one. With <=, a later soldier at
            // an equal distance replaces an earlier one.
            if (rangeStart <= checkingDistance && checkingDistance <= rangeEnd)
            {
                foundIndex = i;
                rangeEnd = checkingDistance;
            }
        }
        
        if (foundIndex < 0)
        {
            return null;
        }
        
        // A unit from a recorded attack whose attack position is nearer checkPos than the found
        // soldier takes priority over it.
        SoldierBaseObject closedUnit = VerifyClosedUnit(unitType, checkPos, listSoldiers[foundIndex].GetCurrentPos());
        if (closedUnit != null)
        {
            return closedUnit;
        }
        
        return listSoldiers[foundIndex];
    }
    
    /// <summary>
    /// Finds the nearest attackable soldier in the tile range. Soldiers whose skill is visible are
    /// skipped unless the call is for a bomb or quicksand, and an air-bomb seek also skips minions
    /// and healers.
    /// </summary>
    public SoldierBaseObject SearchSoldierByTile(Vector3 checkPos, float rangeStart, float rangeEnd, int opponentGroup, 
      bool isSeekingAirBomb, bool isQuickSand, bool isBomb)
    {
        int foundIndex = -1;
        float checkingDistance = 0;
        Tile checkTile = floor.WorldToTile(checkPos.x, checkPos.z);
        Tile neighborTile;
        
        // If there are over 100 soldiers, check only half of them to reduce the CPU usage
        int fromIter = 0;
        int toIter = listSoldiers.Count;
        if (numSoldierInList > 100)
        {
            int r = Random.Range(0, 2);
            if (r == 0)
            {
                fromIter = numSoldierInList / 2;
                toIter = numSoldierInList;
            }
            else
            {
                fromIter = 0;
                toIter = numSoldierInList / 2;
            }
        }
        
        for (int i = fromIter; i < toIter; i++)
        {
            if (listSoldiers[i] == null || (listSoldiers[i].IsSkillVisible() && !isBomb && !isQuickSand) || !listSoldiers[i].IsAbleToBeAttacked(opponentGroup) || (isSeekingAirBomb && (listSoldiers[i].IsMinion() || listSoldiers[i].IsHealer())))
            {
                continue;
            }
            
            unitPos = listSoldiers[i].GetCurrentPos();
            neighborTile = floor.WorldToTile(unitPos.x, unitPos.z);
            checkingDistance = new Vector2(checkTile.xPos - neighborTile.xPos, checkTile.yPos - neighborTile.yPos).magnitude;
            
            if (rangeStart <= checkingDistance)
            {
                // After the first match the comparison is strict, so at equal distance the earlier
                // soldier is kept. With rangeEnd 5, a match at 3 sets it to 3; a later 3 is
                // ignored and a later 2 wins.
                if ((foundIndex < 0 && checkingDistance <= rangeEnd) || (foundIndex >= 0 && checkingDistance < rangeEnd))
                {
                    foundIndex = i;
                    rangeEnd = checkingDistance;
                }
            }
        }
        
        if (foundIndex < 0)
        {
            return null;
        }
        
        return listSoldiers[foundIndex];
    }
    
    /// <summary>
    /// Matches by gameObject and ignores null entries in the array.
    /// </summary>
    bool IsSoldierInTheList(SoldierBaseObject[] listTargetSoldiers, GameObject obj)
    {
        for (int i = 0; i < listTargetSoldiers.Length; i++)
        {
            if (listTargetSoldiers[i] != null && listTargetSoldiers[i].gameObject == obj)
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Has the same nearest-match rules as the other overload, but always skips visible-skill
    /// soldiers and any soldier already present in listTargetSoldiers.
    /// </summary>
    public SoldierBaseObject SearchSoldierByTile(Vector3 checkPos, float rangeStart, float rangeEnd, int opponentGroup, SoldierBaseObject[] listTargetSoldiers)
    {
        int foundIndex = -1;
        float checkingDistance = 0;
        Tile checkTile = floor.WorldToTile(checkPos.x, checkPos.z);
        Tile neighborTile;
        
        // If there are over 100 soldiers, check only half of them to reduce the CPU usage
        int fromIter = 0;
        int toIter = listSoldiers.Count;
        if (numSoldierInList > 100)
        {
            int r = Random.Range(0, 2);
            if (r == 0)
            {
                fromIter = numSoldierInList / 2;
                toIter = numSoldierInList;
            }
            else
            {
                fromIter = 0;
                toIter = numSoldierInList / 2;
            }
        }
        
        for (int i = fromIter; i < toIter; i++)
        {
            if (listSoldiers[i] == null || listSoldiers[i].IsSkillVisible() || !listSoldiers[i].IsAbleToBeAttacked(opponentGroup) || IsSoldierInTheList(listTargetSoldiers, listSoldiers[i].gameObject))
            {
                continue;
            }
            
            unitPos = listSoldiers[i].GetCurrentPos();
            neighborTile = floor.WorldToTile(unitPos.x, unitPos.z);
            checkingDistance = new Vector2(checkTile.xPos - neighborTile.xPos, checkTile.yPos - neighborTile.yPos).magnitude;
            
            if (rangeStart <= checkingDistance)
            {
                if ((foundIndex < 0 && checkingDistance <= rangeEnd) || (foundIndex >= 0 && checkingDistance < rangeEnd))
                {
                    foundIndex = i;
                    rangeEnd = checkingDistance;
                }
            }
        }
        
        if (foundIndex < 0)
        {
            return null;
        }
        
        return listSoldiers[foundIndex];
    }
    
    public void HitTheGroundUnit(Vector3 attackPos, SoldierBaseObject targetObj, float damage)
    {
        unitPos = targetObj.GetTargetUnitPos ();
        Tile attackTile = floor.WorldToTile(attackPos.x, attackPos.z);
        Tile neighborTile = floor.WorldToTile(unitPos.x, unitPos.z);
        
        // Hits only when the target's tile equals or touches the attack tile. DontRequireReceiver
        // means an object with no GetHit handler is silently ignored.
        if (neighborTile.IsEqualOrNextTo(attackTile))
        {
            targetObj.gameObject.SendMessage("GetHit", damage, SendMessageOptions.DontRequireReceiver);
        }
    }
    
    // Defense ability won't affect the unit group
    public void BeingAttack(SoldierBaseObject attackUnit, Vector3 attackPos)
    {
        Tile attackTile = floor.WorldToTile(attackPos.x, attackPos.z);
        Tile neighborTile;
        
        for (int i = 0; i < numSoldierInList; i++)
        {
            // Defending units never react. Every other soldier decides through IsAbleToReAct using
            // its tile distance from the attack.
            if (listSoldiers[i] == null || listSoldiers[i].IsDefendUnit())
            {
                continue;
            }
            
            unitPos = listSoldiers[i].GetCurrentPos();
            neighborTile = floor.WorldToTile(unitPos.x, unitPos.z);
            float distanceCheck = new Vector2(neighborTile.xPos - attackTile.xPos, neighborTile.yPos - attackTile.yPos).magnitude;
            if (listSoldiers[i].IsAbleToReAct(distanceCheck))
            {
                listSoldiers[i].GetAttack(attackUnit);
            }
        }
    }
    
    public void AreaDamage(float hitPerShot, Vector3 attackPos, int damageRadius, int unitGroup, SoldierBaseObject targetObj, bool isAttackDefend, bool isUnitGetHit = false, bool isGolemExplode=false, bool isRiflemanAttack=false)
    {
        Tile attackTile = floor.WorldToTile(attackPos.x, attackPos.z);
        Tile neighborTile;
        float distanceCheck;
        
        bool isNotGetHitUnit = false;
        
        for (int i = 0; i < numSoldierInList; i++)
        {
            // Besides the group check and excluding targetObj, a soldier is hit only if its
            // IsDefendUnit matches isAttackDefend, unless this is a golem explosion.
            if (listSoldiers[i] == null || !listSoldiers[i].IsAbleToBeAttacked(unitGroup) || 
            	(targetObj!=null && targetObj.gameObject==listSoldiers[i].gameObject) || 
                (!isGolemExplode && !listSoldiers[i].IsDefendUnit() && isAttackDefend) || (!isGolemExplode && listSoldiers[i].IsDefendUnit() && !isAttackDefend))
            {
                continue;
            }
            
            unitPos = listSoldiers[i].GetTargetUnitPos();
            Tile hitUnitTile = attackTile;
            // With isUnitGetHit and a target, soldiers standing on the target's tile are also hit,
            // whatever the radius.
            if (isUnitGetHit)
            {
                if(targetObj != null)
                {
                    affectedUnitPos = targetObj.GetTargetUnitPos();
                    hitUnitTile = floor.WorldToTile(affectedUnitPos.x, affectedUnitPos.z);
                    isNotGetHitUnit = true;            
                }
            }
            
            neighborTile = floor.WorldToTile(unitPos.x, unitPos.z);
            // Subtracting 1.1 widens the reach. A tile distance of 3 gives 1.9, inside radius 2,
            // while 3.2 gives 2.1, outside it.
            distanceCheck = new Vector2(attackTile.xPos - neighborTile.xPos, attackTile.yPos - neighborTile.yPos).magnitude - 1.1f;
            
            if (distanceCheck <= damageRadius || (isNotGetHitUnit && neighborTile.IsEqual(hitUnitTile)))
            {
                // Rifleman hits are delivered by message to GetHitByShoot instead of calling
                // GetHit directly.
                if (isRiflemanAttack)
                {
                    listSoldiers[i].gameObject.SendMessage("GetHitByShoot", hitPerShot, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    listSoldiers[i].GetHit(hitPerShot, isGolemExplode);
                }
            }
        }
    }
    
    // For effect after bomb kill
    public void AreaDamageByFreeSpell(Tile checkTile, float damageRadius, int effectTime)
    {
        // Freezes every living listed soldier within damageRadius tiles of checkTile. There is no
        // group check.
        Tile neighborTile;

        for (int i = 0; i < numSoldierInList; i++)
        {
            if (listSoldiers[i] == null || listSoldiers[i].IsDie())
            {
                continue;
            }

            unitPos = listSoldiers[i].GetCurrentPos();
            neighborTile = floor.WorldToTile(unitPos.x, unitPos.z);
            float distanceCheck = new Vector2(checkTile.xPos - neighborTile.xPos, checkTile.yPos - neighborTile.yPos).magnitude;

            if (distanceCheck <= damageRadius)
            {
                listSoldiers[i].FreezeEffect(effectTime);
            }
        }
    }
    
    public void AreaDamageByTile(float hitPerShot, Tile attackTile, int damageRadius, int unitGroup, bool isOnlyGround=false)
    {
        Tile neighborTile;

        for (int i = 0; i < numSoldierInList; i++)
        {
            if (listSoldiers[i] == null || !listSoldiers[i].IsAbleToBeAttacked(unitGroup))
            {
                continue;
            }
            
            // The flag only chooses which position is used: GetCurrentPos when true,
            // GetTargetUnitPos otherwise.
            if (isOnlyGround)
            {
                unitPos = listSoldiers[i].GetCurrentPos();
            }
            else
            {
                unitPos = listSoldiers[i].GetTargetUnitPos();
            }
            neighborTile = floor.WorldToTile(unitPos.x, unitPos.z);

            // A radius of exactly 1 hits only the same tile. Any other value hits the same or
            // adjacent tiles, and the number is not otherwise used.
            if (damageRadius == 1)
            {
                if (neighborTile.IsEqual(attackTile))
                {
                    listSoldiers[i].GetHit(hitPerShot);
                }
            }
            else
            {
                if (neighborTile.IsEqualOrNextTo(attackTile))
                {
                    listSoldiers[i].GetHit(hitPerShot);
                }
            }
        }
    }
    
    public void AreaDamageByDistance(float hitPerShot, Vector3 attackPos, float damageArea, int sizeLimit, int preferredTarget, float preferredBonus, bool isBombAttack, bool isAirAttack = false)
    {
        int totalSize = 0;
        
        for (int i = 0; i < numSoldierInList; i++)
        {
            // sizeLimit caps the total unitSpace damaged, and 0 or less means no cap. With a cap
            // of 10 and spaces 4, 8, 5: the first unit is hit (total 4), the second is skipped
            // because 12 would exceed 10, and the third is hit (total 9).
            if (listSoldiers[i]==null || (sizeLimit > 0 && totalSize + listSoldiers[i].unitSpace > sizeLimit))
            {
                continue;
            }
            
            // An air attack reaches only flying units and any other attack only non-flying ones.
            if (isAirAttack && !listSoldiers[i].IsFlyUnit() || !isAirAttack && listSoldiers[i].IsFlyUnit())
            {
                continue;
            }
            
            unitPos = listSoldiers[i].GetTargetUnitPos();            
            distanceTo = Utils.VectorDistance(attackPos, unitPos);
            
            if (distanceTo <= damageArea)
            {
                if (listSoldiers[i].IsPreferredTarget(preferredTarget))
                {
                    // A preferred target takes preferredBonus times the base damage.
                    listSoldiers[i].GetHit(preferredBonus * hitPerShot, isBombAttack);
                }
                else
                {
                    listSoldiers[i].GetHit(hitPerShot, isBombAttack);
                }
                totalSize += listSoldiers[i].unitSpace;
            }
            if (sizeLimit > 0 && totalSize >= sizeLimit)
            {
                break;
            }
        }
    }
    
    /// <summary>
    /// Starts the size total at currentKill and returns the new total, so a caller can carry the
    /// cap across calls. From 8 with a cap of 10, a unit of space 3 is skipped, a unit of space 2
    /// brings the total to 10, and the loop stops.
    /// </summary>
    public int AreaDamageByDistanceByQuickSand(Vector3 attackPos, float damageArea, int sizeLimit, int currentKill)
    {
        int totalSize = currentKill;
        
        for (int i = 0; i < numSoldierInList; i++)
        {
            if (listSoldiers[i] == null || listSoldiers[i].IsFlyUnit() || !listSoldiers[i].IsQuickSandEffect() || (sizeLimit > 0 && totalSize + listSoldiers[i].unitSpace > sizeLimit))
            {
                continue;
            }
            
            unitPos = listSoldiers[i].GetCurrentPos();            
            distanceTo = Utils.VectorDistance(attackPos, unitPos);
            
            if (distanceTo <= damageArea)
            {
                listSoldiers[i].GetHitByQuickSand();
                totalSize += listSoldiers[i].unitSpace;
            }
            if (sizeLimit > 0 && totalSize >= sizeLimit)
            {
                break;
            }
        }
        
        return totalSize;
    }
    
    public void GolemiteDie(int unitLevel)
    {
        golemiteDie ++;
        if (golemiteDie >= 2)
        {
            ClanCastle.RemoveUnit(22, unitLevel);
        }
    }
    
    /// <summary>
    /// Returns the Euclidean distance between the tile coordinates of the two positions.
    /// </summary>
    public float GetTileDistance(Vector3 pos1, Vector3 pos2)
    {
        Tile tile1 = floor.WorldToTile (pos1.x, pos1.z);
        Tile tile2 = floor.WorldToTile (pos2.x, pos2.z);
        
        return new Vector2 (tile1.xPos-tile2.xPos, tile1.yPos-tile2.yPos).magnitude;
    }
    
    public void SaveUnitAttack(SoldierBaseObject _attackUnit, SoldierBaseObject _defendUnit)
    {
        // Records are appended without any duplicate check.
        existAttack.Add(new CurrentUnitAttack (_attackUnit, _defendUnit));
    }
    
    public SoldierBaseObject VerifyClosedUnit(int unitType, Vector3 checkPos, Vector3 targetPos)
    {
        Vector3 attackPos;

        for (int i = 0; i < existAttack.Count; i++)
        {
            // The first loadable record whose attack position is nearer than targetPos returns its
            // opponent at once, so records after it are not pruned on that call.
            if (existAttack[i].IsAbleToLoad(unitType))
            {
                attackPos = existAttack[i].GetAttackPos();
                if (Utils.VectorDistance(checkPos, attackPos) < Utils.VectorDistance(checkPos, targetPos))
                {
                    return existAttack[i].GetOpponent();
                }
            }
            if (existAttack[i].IsObsolete())
            {
                existAttack.RemoveAt(i);
                // Stepping back keeps the record that shifts into slot i from being skipped.
                i--;
            }
        }
        
        return null;
    }
}
