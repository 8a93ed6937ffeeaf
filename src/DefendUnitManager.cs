/*
 * Creates defending units from the object pool and gives each one the behaviour component for its
 * type. It then sets its manager and opponent and registers it with AddSoldierToList. The field s
 * holds the unit created last. The public overloads read it straight after the private AddUnit, so
 * that call must come first. Batches are spread over time with coroutines.
 */
using System.Collections;
using UnityEngine;

public class DefendUnitManager : UnitManager
{
	private int soldierIndex;
    private SoldierBaseObject s;

    /// <summary>
    /// Each unit is delayed 0.3 s times its index: three units appear at 0.3, 0.6 and 0.9 s.
    /// </summary>
    public void AddBatchUnit(Vector3 addPos, int unitType, int unitLevel, int quantity, SoldierBaseObject opponent)
    {
        for (int i = 0; i < quantity; i++)
        {
            StartCoroutine(CastleClanUnit(addPos, unitType, unitLevel, opponent, i + 1));
        }
    }

    private IEnumerator CastleClanUnit(Vector3 addPos, int unitType, int unitLevel, SoldierBaseObject opponent, int index)
    {
        yield return new WaitForSeconds(0.3f * index);
        AddUnit(addPos, unitType, unitLevel, opponent);
    }

    #region AddUnit
    /// <summary>
    /// Builds the unit through AddUnit, then casts the stored unit to DefendSoldierScorpion to set
    /// its jump target.
    /// </summary>
    public override SoldierBaseObject AddSkeleton(int unitType, int unitLevel, Vector3 spawnPos, Vector3 jumpPos, int parentId)
    {
        AddUnit(spawnPos, unitType, unitLevel, null, jumpPos, parentId);
        (s as DefendSoldierScorpion).SetJumpProperties(jumpPos);
        return s;
    }

    public void AddUnit(Vector3 addPos, int unitType, int unitLevel, SoldierBaseObject opponent)
    {
        AddUnit(addPos, unitType, unitLevel, opponent, Vector3.zero, -1);
    }

    public void AddUnit(Vector3 addPos, int unitType, int unitLevel, SoldierBaseObject opponent, SoldierBaseObject parentUnit)
    {
        AddUnit(addPos, unitType, unitLevel, opponent, Vector3.zero, -1);
        (s as DefendUnit).SetParentUnit(parentUnit);
    }

    /// <summary>
    /// Leaves without creating anything when there is no current screen.
    /// </summary>
    private void AddUnit(Vector3 addPos, int unitType, int unitLevel,
        SoldierBaseObject opponent, Vector3 jumpPos, int parentId)
    {
        bool isFlyingUnit = false;

        if (Director.Instance.CurrentScreen == null) return;

        combatUnit = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType]);
        dortefenCharacter = combatUnit.GetComponent<DortefenCharacter>();
        dortefenCharacter.Init(unitType, unitLevel);

        // Picks the behaviour component by type id. DefendSoldierWitch also gets this manager, and
        // DefendSoldierScorpion gets its jump and parent data. Ids not listed get plain
        // DefendUnit.
        switch (unitType)
        {
            case 7: s = combatUnit.gameObject.AddComponent<DefendUnitHealer>(); break;
            case 5: s = combatUnit.gameObject.AddComponent<DefendUnitFalconer>(); break;
            case 1:
            case 6: s = combatUnit.gameObject.AddComponent<DefendUnitShooting>(); break;
            case 8:
            case 10: s = combatUnit.gameObject.AddComponent<DefendUnitFLy>(); isFlyingUnit = true; break;
            case 23: s = combatUnit.gameObject.AddComponent<DefendSoldierWitch>(); (s as DefendSoldierWitch).SetSoldierManager(this); break;
            case 24: s = combatUnit.gameObject.AddComponent<DefendSoldierScorpion>();
                s.SetSkeletonJumpPos(jumpPos, addPos, parentId);
                break;
            default: s = combatUnit.gameObject.AddComponent<DefendUnit>(); break;
        }

        // The DefendUnitHealer and DefendUnitFalconer types are managed by this manager. All
        // others use the soldier manager of the current screen.
        if (unitType == 7 || unitType == 5)
        {
            s.SetManager(this);
        }
        else
        {
            s.SetManager(Director.Instance.CurrentScreen.GetSoldierManager());
        }

        s.SetOpponent(opponent);

        AddSoldierToList(s, addPos, unitType, unitLevel, isFlyingUnit);
    }

    /// <summary>
    /// Heroes skip the type switch. They always get DefendUnitHero, with stand tiles from the
    /// object's GetRunTile.
    /// </summary>
    public void AddHero(Vector3 addPos, int unitType, int unitLevel, int unitHitPoints, TileObject tileObject)
    {
        combatUnit = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType]);
        dortefenCharacter = combatUnit.GetComponent<DortefenCharacter>();
        dortefenCharacter.Init(unitType, unitLevel);
        s = combatUnit.gameObject.AddComponent<DefendUnitHero>();
        (s as DefendUnitHero).SetHeroProperties(unitHitPoints, tileObject.GetRunTile(), tileObject);
        s.SetManager(Director.Instance.CurrentScreen.GetSoldierManager());
        AddSoldierToList(s, addPos, unitType, unitLevel, false);
    }
    #endregion

    /// <summary>
    /// Calls StartDefendHeroAtFirst on the first numSoldierInList entries of listSoldiers.
    /// </summary>
    public void RecordHero()
    {
        for (int i = 0; i < numSoldierInList; i++)
        {
            listSoldiers[i].StartDefendHeroAtFirst();
        }
    }
}
