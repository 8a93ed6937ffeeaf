/*
 * Runs a hero's skill. SetManager must come first: it stores the soldier and character and
 * prepares a summon component. StartSkill reads the skill row, heals and boosts a living soldier,
 * summons helpers when the row asks for them, and starts the rage visual. The visual ends through
 * a timed KillEffect call.
 */
using UnityEngine;

// The hero's ability, added beside its troop script: heals the hero, boosts it for a while, calls in helpers or hides it (queen).
public class SoldierHero : MonoBehaviour
{
	SoldierBaseObject soldier;
	DortefenCharacter character;
	SoldierSummonUnit summon;
	bool isEffectOn;

	public void SetManager(SoldierManager manager, SoldierBaseObject soldierScript, DortefenCharacter characterControl)
	{
		soldier = soldierScript;
		character = characterControl;
		// An existing component is reused, so a repeated SetManager does not stack summoners.
		summon = gameObject.GetComponent<SoldierSummonUnit>() ?? gameObject.AddComponent<SoldierSummonUnit>();
		summon.SetManager(manager, soldierScript, characterControl);
	}

	public void SetManagerForReplay(BattleUnit battleUnit, DortefenCharacter characterControl)
	{
		character = characterControl;
	}

	// skillType 0 is the king's, 1 the queen's; the values come from the HeroSkills table.
	public void StartSkill(int skillType, int skillLevel)
	{
		HeroSkillReference skill = HeroSkillReference.Get(skillType, skillLevel);
		// After SetManagerForReplay, soldier stays null, so the skill does nothing here.
		if (skill == null || soldier == null || soldier.IsDie())
			return;
		soldier.GetHeal(skill.healthRecovery, false, true, false);
		soldier.BoostEffect(skill.damageIncrease, 0, skill.speedIncrease, skill.duration, 1);
		if (skill.numbSummonedUnit > 0)
		{
			summon.SetSmallUnitProperties(skill.summonedUnitType, UnitTrainingManager.GetUnitLevel(skill.summonedUnitType), skill.numbSummonedUnit);
			summon.StartSkill();
		}
		if (skillType == (int)HeroSkillReference.SkillType.QUEEN_SKILL)
			soldier.SetSkillVisible(true);
		soldier.UnitHeroAbilityEvent(skill.duration, skill.speedIncrease);
		StartHeroVisualEffect(skill.duration);
	}

	public void StartHeroVisualEffect(float skillTime)
	{
		isEffectOn = true;
		character.RageSpellEffect(true, 0);
		// Recasting restarts the timer, so the effect lasts the new duration.
		CancelInvoke("KillEffect");
		Invoke("KillEffect", skillTime);
	}

	public void KillEffect()
	{
		CancelInvoke("KillEffect");
		// The flag keeps a repeated or late call from switching the effect off twice.
		if (!isEffectOn)
			return;
		isEffectOn = false;
		character.RageSpellEffect(false, 0);
		if (soldier != null)
			soldier.SetSkillVisible(false);
	}
}
