/*
 * Maps a numeric achievement type and tier to one of sixty-six stored ID strings and passes that
 * ID to UnlockAchievementById on the SA_Singleton<GooglePlayManager> instance. The ID fields come
 * in twenty-two groups of three tiers (I, Ii, Iii), and switch case n reads the n-th group in
 * declaration order. The key strings and boolean flags are not read by any method here, so code
 * elsewhere decides what they mean. Every field is static and writable, so a reassignment anywhere
 * changes what every later call sends.
 */
using UnityEngine;

public static class GoogleAchievement
{
	/// <summary>
	/// These are plain static fields rather than const, so any caller can change their text at run
	/// time.
	/// </summary>
	public static string PlayerPrefKey = "GOOGLE_ACHIEVEMENT_KEY";
	public static string GoogleSignInReminderKey = "GOOGLE_SIGN_IN_REMINDER_KEY";

	/// <summary>
	/// The three flags start false each time the static class is loaded. After that they keep
	/// whatever value code elsewhere assigns, since this class neither sets nor reads them.
	/// </summary>
	public static bool shouldShowReminder = false;
	public static bool shouldAuthenticated = false;
	
	public static bool isAddGameServiceToAccountPopupShowing = false;
	
	public static string GameID = "YOUR_GAME_ID";

	/// <summary>
	/// The second field in this group is named achievementLargerChestIi, and case 0 refers to it by
	/// that exact name, so renaming it means changing both places.
	/// </summary>
	public static string achievementLargeChestI = "CgkI2NqUor0HEAIQBg";
	public static string achievementLargerChestIi = "CgkI2NqUor0HEAIQBw";
	public static string achievementLargeChestIii = "CgkI2NqUor0HEAIQCA";
	public static string achievementGetThoseSalukisI = "CgkI2NqUor0HEAIQCQ";
	public static string achievementGetThoseSalukisIi = "CgkI2NqUor0HEAIQCg";
	public static string achievementGetThoseSalukisIii = "CgkI2NqUor0HEAIQCw";
	public static string achievementBiggerBetterI = "CgkI2NqUor0HEAIQDA";
	public static string achievementBiggerBetterIi = "CgkI2NqUor0HEAIQDQ";
	public static string achievementBiggerBetterIii = "CgkI2NqUor0HEAIQDg";
	public static string achievementCleanTidyI = "CgkI2NqUor0HEAIQDw";
	public static string achievementCleanTidyIi = "CgkI2NqUor0HEAIQEA";
	public static string achievementCleanTidyIii = "CgkI2NqUor0HEAIQEQ";
	public static string achievementReleaseTheArcherI = "CgkI2NqUor0HEAIQEg";
	public static string achievementReleaseTheArcherIi = "CgkI2NqUor0HEAIQEw";
	public static string achievementReleaseTheArcherIii = "CgkI2NqUor0HEAIQFA";
	public static string achievementSeizeGoldI = "CgkI2NqUor0HEAIQFQ";
	public static string achievementSeizeGoldIi = "CgkI2NqUor0HEAIQFg";
	public static string achievementSeizeGoldIii = "CgkI2NqUor0HEAIQFw";
	public static string achievementWaterMirageI = "CgkI2NqUor0HEAIQGA";
	public static string achievementWaterMirageIi = "CgkI2NqUor0HEAIQGQ";
	public static string achievementWaterMirageIii = "CgkI2NqUor0HEAIQGg";
	public static string achievementVictoryBlitzI = "CgkI2NqUor0HEAIQGw";
	public static string achievementVictoryBlitzIi = "CgkI2NqUor0HEAIQHA";
	public static string achievementVictoryBlitzIii = "CgkI2NqUor0HEAIQHQ";
	public static string achievementTribeBuilderI = "CgkI2NqUor0HEAIQHg";
	public static string achievementTribeBuilderIi = "CgkI2NqUor0HEAIQHw";
	public static string achievementTribeBuilderIii = "CgkI2NqUor0HEAIQIA";
	public static string achievementWallDestroyerI = "CgkI2NqUor0HEAIQIQ";
	public static string achievementWallDestroyerIi = "CgkI2NqUor0HEAIQIg";
	public static string achievementWallDestroyerIii = "CgkI2NqUor0HEAIQIw";
	public static string achievementNoMercyI = "CgkI2NqUor0HEAIQJA";
	public static string achievementNoMercyIi = "CgkI2NqUor0HEAIQJQ";
	public static string achievementNoMercyIii = "CgkI2NqUor0HEAIQJg";
	public static string achievementToolBusterI = "CgkI2NqUor0HEAIQJw";
	public static string achievementToolBusterIi = "CgkI2NqUor0HEAIQKA";
	public static string achievementToolBusterIii = "CgkI2NqUor0HEAIQKQ";
	public static string achievementVictorI = "CgkI2NqUor0HEAIQKg";
	public static string achievementVictorIi = "CgkI2NqUor0HEAIQKw";
	public static string achievementVictorIii = "CgkI2NqUor0HEAIQLA";
	public static string achievementToughAsSteelI = "CgkI2NqUor0HEAIQLQ";
	public static string achievementToughAsSteelIi = "CgkI2NqUor0HEAIQLg";
	public static string achievementToughAsSteelIii = "CgkI2NqUor0HEAIQLw";
	public static string achievementDonatorDominatorI = "CgkI2NqUor0HEAIQMA";
	public static string achievementDonatorDominatorIi = "CgkI2NqUor0HEAIQMQ";
	public static string achievementDonatorDominatorIii = "CgkI2NqUor0HEAIQMg";
	public static string achievementCatapultWreckerI = "CgkI2NqUor0HEAIQMw";
	public static string achievementCatapultWreckerIi = "CgkI2NqUor0HEAIQNA";
	public static string achievementCatapultWreckerIii = "CgkI2NqUor0HEAIQNQ";
	public static string achievementOilStingI = "CgkI2NqUor0HEAIQNg";
	public static string achievementOilStingIi = "CgkI2NqUor0HEAIQNw";
	public static string achievementOilStingIii = "CgkI2NqUor0HEAIQOA";
	public static string achievementLeagueAllStarI = "CgkI2NqUor0HEAIQOQ";
	public static string achievementLeagueAllStarIi = "CgkI2NqUor0HEAIQOg";
	public static string achievementLeagueAllStarIii = "CgkI2NqUor0HEAIQOw";
	public static string achievementCannonBreakerI = "CgkI2NqUor0HEAIQPA";
	public static string achievementCannonBreakerIi = "CgkI2NqUor0HEAIQPQ";
	public static string achievementCannonBreakerIii = "CgkI2NqUor0HEAIQPg";
	public static string achievementFirefighterI = "CgkI2NqUor0HEAIQQA";
	public static string achievementFirefighterIi = "CgkI2NqUor0HEAIQQQ";
	public static string achievementFirefighterIii = "CgkI2NqUor0HEAIQQg";
	public static string achievementWarHeroI = "CgkI2NqUor0HEAIQQw";
	public static string achievementWarHeroIi = "CgkI2NqUor0HEAIQRA";
	public static string achievementWarHeroIii = "CgkI2NqUor0HEAIQRQ";
	public static string achievementSpoilsOfWarI = "CgkI2NqUor0HEAIQRg";
	public static string achievementSpoilsOfWarIi = "CgkI2NqUor0HEAIQRw";
	public static string achievementSpoilsOfWarIii = "CgkI2NqUor0HEAIQSA";



	/// <summary>
	/// achievementType selects a group from 0 to 21 and achievementLevel selects a tier from 1 to
	/// 3, so each invocation makes at most one UnlockAchievementById call. Values outside those
	/// ranges, such as type 22, type -1 or level 0, match no branch and return without a call or an
	/// error.
	/// </summary>
	public static void UnlockAchievement(int achievementType, int achievementLevel)
	{
		// The switch has no default branch, so a new group of fields also needs a new case here,
		// numbered to match the values callers pass.
		switch (achievementType) 
		{
		// Type 0 reads the first declared group, so UnlockAchievement(0, 2) sends
		// achievementLargerChestIi.
		case 0:
			// The else-if chain tests the level against 1, 2 and 3 in turn, so one ID is sent, or
			// none when the level is outside that range.
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementLargeChestI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementLargerChestIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementLargeChestIii);
			
			// Each case ends with break, so one type never reaches another group's IDs.
			break;
		// Type 1 uses the second group: UnlockAchievement(1, 3) sends
		// achievementGetThoseSalukisIii.
		case 1:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementGetThoseSalukisI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementGetThoseSalukisIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementGetThoseSalukisIii);
			
			break;
		// Type 2 uses the third group: (2, 1) sends achievementBiggerBetterI, while (2, 4) sends
		// nothing.
		case 2:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementBiggerBetterI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementBiggerBetterIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementBiggerBetterIii);
			
			break;
		// Type 3 pairs with the fourth group, so (3, 2) ends at achievementCleanTidyIi.
		case 3:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementCleanTidyI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementCleanTidyIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementCleanTidyIii);
			
			break;
		// Type 4 sends the achievementReleaseTheArcher tiers; (4, 3) sends
		// achievementReleaseTheArcherIii.
		case 4:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementReleaseTheArcherI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementReleaseTheArcherIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementReleaseTheArcherIii);

			break;
		// Type 5: (5, 2) fails the first check, matches the second and sends
		// achievementSeizeGoldIi.
		case 5:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementSeizeGoldI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementSeizeGoldIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementSeizeGoldIii);

			break;
		// Type 6 covers achievementWaterMirage; (6, 0) fails all three checks and reaches break
		// without a call.
		case 6:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementWaterMirageI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementWaterMirageIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementWaterMirageIii);

			break;
		// Type 7: (7, 1) stops at the first branch and sends achievementVictoryBlitzI.
		case 7:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementVictoryBlitzI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementVictoryBlitzIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementVictoryBlitzIii);

			break;
		// Type 8 is the ninth group: (8, 3) sends achievementTribeBuilderIii.
		case 8:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementTribeBuilderI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementTribeBuilderIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementTribeBuilderIii);

			break;
		// Type 9: (9, 2) sends achievementWallDestroyerIi.
		case 9:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementWallDestroyerI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementWallDestroyerIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementWallDestroyerIii);

			break;
		// Type 10 is the eleventh group: (10, 1) sends achievementNoMercyI.
		case 10:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementNoMercyI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementNoMercyIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementNoMercyIii);

            break;
		// Type 11: (11, 3) sends achievementToolBusterIii.
		case 11:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementToolBusterI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementToolBusterIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementToolBusterIii);

			break;
		// Type 12: (12, 2) sends only achievementVictorIi. A higher tier does not also send the
		// lower tiers in this method.
		case 12:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementVictorI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementVictorIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementVictorIii);

			break;
		// Type 13: (13, 1) sends achievementToughAsSteelI.
		case 13:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementToughAsSteelI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementToughAsSteelIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementToughAsSteelIii);

			break;
		// Type 14: (14, 3) sends achievementDonatorDominatorIii.
		case 14:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementDonatorDominatorI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementDonatorDominatorIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementDonatorDominatorIii);

			break;
		// Type 15: (15, 2) sends achievementCatapultWreckerIi.
		case 15:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementCatapultWreckerI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementCatapultWreckerIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementCatapultWreckerIii);

			break;
		// Type 16: (16, 1) sends achievementOilStingI.
		case 16:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementOilStingI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementOilStingIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementOilStingIii);

			break;
		// Type 17: (17, 3) sends achievementLeagueAllStarIii.
		case 17:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementLeagueAllStarI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementLeagueAllStarIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementLeagueAllStarIii);

			break;
		// Type 18: (18, 2) sends achievementCannonBreakerIi.
		case 18:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementCannonBreakerI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementCannonBreakerIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementCannonBreakerIii);

			break;
		// Type 19: (19, 1) sends achievementFirefighterI.
		case 19:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementFirefighterI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementFirefighterIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementFirefighterIii);

			break;
		// Type 20: (20, 3) sends achievementWarHeroIii.
		case 20:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementWarHeroI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementWarHeroIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementWarHeroIii);

			break;
		// Type 21 is the last case and matches the last declared group, so (21, 2) sends
		// achievementSpoilsOfWarIi and any type from 22 upward does nothing.
		case 21:
			if(achievementLevel == 1)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementSpoilsOfWarI);
			else if(achievementLevel == 2)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementSpoilsOfWarIi);
			else if(achievementLevel == 3)
				SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(achievementSpoilsOfWarIii);

			break;
		}
		
	}
	

	
}
