/*
 * Drives a dropped spell over time and forwards each strike to the SoldierManager. Init stores the
 * target tile, world position and strike count, then schedules one handler chosen by spell type.
 * Lightning and the generic handler each use up one strike per tick and, on the tick after the
 * count hits zero, cancel themselves and remove this component. The jump handler ends by time
 * instead, and freeze fires a single delayed effect.
 */
using UnityEngine;

// SpellStrike is used to drop the spell in the context, and call the SoldierManager to affect troops/building
public class SpellStrike : MonoBehaviour {
    // Reference
    private SoldierManager soldierManager;

    // Strike data 
    private int numStrike = 0;
    private int strikeArea = 0;
    private int spellType;
    private Tile attackTile;
    private Vector3 spellPos;
    private float spellTime;
    private bool isSpellAffectBuilding;
    
	// Use this for initialization
    public void Init(int sType, int nStrikes, int sArea, float strikeInterval, Tile aTile, Vector3 sPos, SoldierManager manager, float sDuration = 1) {
        spellType = sType;
        numStrike = nStrikes;
        attackTile = aTile;
        strikeArea = sArea;
        spellPos = sPos;
        soldierManager = manager;
        // Only the jump handler reads this deadline, so sDuration matters only for jump spells.
        spellTime = Time.time + sDuration;
        isSpellAffectBuilding = false;

        switch(spellType)
        {
            case SpecialSkill.SKILL_LIGHTING:
                // Lightning waits 2 s before its first strike, then repeats at strikeInterval.
                InvokeRepeating("LightingSpellEffect", 2f, strikeInterval);
                break;

            case SpecialSkill.SKILL_FREEZE:
                // The active sound plays at once, the drop sound at 1.2 s and the freeze itself at
                // 2 s.
                AudioManager.Instance.PlaySound("FreezeSpell_Active");
                Invoke("PlayFreezeSpellDropSound", 1.2f);
                Invoke("FreezeSpellEffect", 2.0f);
                break;

            case SpecialSkill.SKILL_JUMP:
                // Jump ticks every 0.1 s regardless of strikeInterval.
                InvokeRepeating("JumpSpellEffect", 1f, 0.1f);
                break;

            case SpecialSkill.SKILL_HEAL:
                InvokeRepeating("SpellEffect", 1f, strikeInterval);
                break;
                
            default:
                // Types with no case here, such as rage, start after 0.3 s; heal starts after 1 s.
                InvokeRepeating("SpellEffect", 0.3f, strikeInterval);
                break;
        }
    }

	// Drop the Jump Spell to the context
    public void JumpSpellEffect()
    {
        // With sDuration 5 started at t=0, the 1.0 s tick hits buildings, ticks up to 4 s hit
        // units, later ticks do nothing, and after 5 s the spell ends.
        if(spellTime < Time.time)
        {
            CancelInvoke("JumpSpellEffect");
            soldierManager.EndJumpSpellEffect(spellPos);
            // Destroy on this removes only the component, not its GameObject.
            Destroy(this);
            return;
        }
        
        // Affect building
        if(!isSpellAffectBuilding)
        {
            isSpellAffectBuilding = true;
            soldierManager.JumpSpellEffectToBuilding(attackTile.xPos, attackTile.yPos, spellPos);
        }
        // Affect the unit
        else if(Time.time < spellTime - 1f)
        {
            soldierManager.JumpSpellEffect(spellPos);
        }
    }
    
	// Drop the lighting spell to the context
    public void LightingSpellEffect()
    {
        if(numStrike == 0)
        {
            CancelInvoke("LightingSpellEffect");
            Destroy(this);
            return;
        }

        // The distance runs from 0 to strikeArea minus 1, so a strike can land on the target tile
        // itself.
        int tmpRange = Random.Range(0, strikeArea);
        // One of eight directions; with attackTile (10,10), tmpRange 2 and case 3, the strike
        // lands on (12,12).
        switch(Random.Range(0, 8))
        {
            // Top
            case 0:
                soldierManager.LightingSpellEffect(attackTile.xPos, attackTile.yPos - 1 * tmpRange);
                break;

            // Top Right
            case 1:
                soldierManager.LightingSpellEffect(attackTile.xPos + 1 * tmpRange, attackTile.yPos - 1 * tmpRange);
                break;

            // Right
            case 2:
                soldierManager.LightingSpellEffect(attackTile.xPos + 1 * tmpRange, attackTile.yPos);
                break;

            // Right bottom
            case 3:
                soldierManager.LightingSpellEffect(attackTile.xPos + 1 * tmpRange, attackTile.yPos + 1 * tmpRange);
                break;

            // Under
            case 4:
                soldierManager.LightingSpellEffect(attackTile.xPos, attackTile.yPos + 1 * tmpRange);
                break;

            // Left down
            case 5:
                soldierManager.LightingSpellEffect(attackTile.xPos - 1 * tmpRange, attackTile.yPos + 1 * tmpRange);
                break;

            // Left
            case 6:
                soldierManager.LightingSpellEffect(attackTile.xPos - 1 * tmpRange, attackTile.yPos);
                break;

            // Left top
            case 7:
                soldierManager.LightingSpellEffect(attackTile.xPos - 1 * tmpRange, attackTile.yPos - 1 * tmpRange);
                break;

        }
        numStrike--;
    }

    private void PlayFreezeSpellDropSound()
    {
        AudioManager.Instance.PlaySound("FreezeSpell_Drop");
    }

	// Drop Freeze spell
    public void FreezeSpellEffect()
    {
        soldierManager.FreezeSpellEffect(attackTile.xPos, attackTile.yPos);
    }

	// Drop rage/heal spell 
    public void SpellEffect()
    {
        if(numStrike == 0)
        {
            CancelInvoke("SpellEffect");
            Destroy(this);
            return;
        }

        // Types without a case here only use up strikes.
        switch (spellType)
        {
            case SpecialSkill.SKILL_HEAL:
                soldierManager.HealSpellEffect(spellPos);
                break;

            case SpecialSkill.SKILL_JUMP:
                soldierManager.JumpSpellEffect(spellPos);
                break;

            case SpecialSkill.SKILL_RAGE:
                soldierManager.RageSpellEffect(spellPos);
                break;
        }
        numStrike--;
    }
}
