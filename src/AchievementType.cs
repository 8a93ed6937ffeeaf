// Achievement types whose tiers are not counted by quantity.
public enum AchievementType {
	AchievementType_Level_Image = 2,
	AchievementType_Unlock = 4
}
