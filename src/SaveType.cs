// Kinds of SAVE request; the numbers are ServerCommand.SaveType's for the same saves.
public enum SaveType
{
	GAME = 0,
	CAMPAIGN = 1,
	DEVICE_ID = 2,
	FACEBOOK_ID = 3,
	FIGHT = 4,
	DEVICE_INFO_AND_CURRENCY = 5,
	GAME_LAYOUTS = 6,
	LAYOUTS_ONLY = 8,
	TOGGLE_TROOP_DEVIL_METER = 9
}
