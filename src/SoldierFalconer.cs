/*
 * A defending unit that, once it has an existing target, switches its own type to FALCON and plays
 * its attack state. It releases a pooled falcon after 0.5 s and goes to sleep after 1 s. The
 * falcon gets a new SoldierFly component with this unit as parent, and the unit manager adds it as
 * a FALCON of the same level.
 */
using UnityEngine;

public class SoldierFalconer : SoldierBaseObject {

    private Transform falcon;

    public void StartFalcon() {
        // Switching unitType to FALCON is what SetTarget checks to avoid starting again.
        unitType = (int)SoldierReference.Type.FALCON;
        SetState(State.ATTACK, spriteDirection);
        Invoke("ReleaseFalcon", 0.5f);
        Invoke("PlayIdleNoFalcon", 1f);
    }

    private void ReleaseFalcon() {
        falcon = MyPoolManager.Spawn("Falcon");
        // Spawns the falcon 5 units to the side the falconer faces, in the falconer's parent.
        falcon.position = new Vector3((isFaceLeft ? thisTransform.position.x - 5 : thisTransform.position.x + 5), thisTransform.position.y, thisTransform.position.z);

        falcon.parent = thisTransform.parent;
        DortefenCharacter character = falcon.GetComponent<DortefenCharacter>();
        character.Init((int)SoldierReference.Type.FALCON, unitLevel);
        SoldierBaseObject soldier = falcon.gameObject.AddComponent<SoldierFly>();
        
        soldier.SetInitialFace(spriteDirection, isFaceLeft, Director.Instance.CurrentScreen.GetDefendUnitManager(), this, unitEventId);
        unitManager.ManualAddSoldierToList(soldier, character, (int)SoldierReference.Type.FALCON, unitLevel, true);
    }

    private void PlayIdleNoFalcon() {
        SetState(State.SLEEP, spriteDirection);
    }

    public override void SearchPath() {
        // Searches from the unit's ground position, offset removed, toward its preferred target
        // type.
        pathFinder.GetPath(thisTransform.position - snapOffset, this, preferredTarget, true);
    }

    public override void SetTarget(TileObject tileObject) {
        targetObj = tileObject;
        if (targetObj != null && targetObj.IsExist()) {
            UpdateMoveDirection(GetAttackEffectPos());
            UnitUpdateFaceLook(false, GetAttackEffectPos(), -1);
            if (isJustInit) {
                isJustInit = false;
                characterControl.Hide(false);
            }
        }
        if (unitEventId < 0)
            UnitStartEvent();
        // Releases the falcon once, when the first valid target is set.
        if (targetObj != null && targetObj.IsExist() && unitType != (int)SoldierReference.Type.FALCON)
            StartFalcon();
    }

    public override bool IsFlyUnit() {
        return true;
    }

    public override bool IsFalconer() {
        return true;
    }

    /// <summary>
    /// A stand distance of 0 keeps the falconer where it is.
    /// </summary>
    public override int GetStandDistance() {
        return 0;
    }
}
