// Spell types as unit types: the five spells follow the troops, from 16.
public static class SpecialSkill
{
	public const int SKILL_LIGHTING = 16;
	public const int SKILL_HEAL = 17;
	public const int SKILL_RAGE = 18;
	public const int SKILL_JUMP = 19;
	public const int SKILL_FREEZE = 20;
}
