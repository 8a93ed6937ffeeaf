// The game's fixed settings.
public class GameConstants
{
	public const bool ENABLE_LOG = true;
	public const bool ENABLE_WEAK_CONNECTION = true;
	public const bool ENABLE_AUTOTAP_CHECK = true;
	public const bool ENABLE_BOX_OF_PEARLS = true;
	public const bool ENABLE_TRIM_USERID = false;
	public const bool SHOULD_RESET_CONNECTION = false;
	public const bool SHOULD_RESET_CONNECTION_IN_FIGHT = false;
	public const bool SHOULD_FIND_SFS_SERVER = true;

	public const int REQUEST_TIME_OUT = 15;
	public const int BATTLE_REQUEST_TIME_OUT = 30;
	public const float WEAK_CONNECTION_TIME_SECONDS = 3f;
	public const float MAX_RECONNECT_WAIT_SECONDS = 10f;
	public const int MAX_RESET_CONNECTION_TIME = 3;
	public const float PING_INTERVAL_SECONDS = 60f;
	public const float RECONNECT_RESENT_REQUEST_DELAY = 1f;
	public const float SEND_LOAD_COMMAND_DELAY_SECONDS = 0.5f;
	public const float SEND_ATTACK_REQUEST_INTERVAL = 2f;
	public const float SEND_REVENGE_REQUEST_INTERVAL = 2f;
	public const float SEND_BATLLE_STATUS_FIRST_TIME_SECONDS = 5f;
	public const float SEND_BATLLE_STATUS_SECONDS = 10f;
	public const float SEND_TROOP_SECONDS = 1f;
	public const float MAX_IDLE_TIME_ARE_YOU_THERE = 600f;
	/// <summary>
	/// 3600 seconds is one hour.
	/// </summary>
	public const int MIN_SECONDS_TO_RESET_CHECK_ONLINE = 3600;
	/// <summary>
	/// 600 seconds is ten minutes.
	/// </summary>
	public const int KICK_OUT_COOLDOWN_SECONDS = 600;

	public const int AVAILABLE_WAR_ATTACKS = 2;
	public const int CREATE_CLAN_COST = 40000;
	public const int BOX_PEARLS_RESPAWN_DAY_MIN = 1;
	public const int BOX_PEARLS_RESPAWN_DAY_MAX = 3;
	public const float IAP_RATIO = 0.7f;
	public const string PROMO_IAP_PRODUCT_ID = "promo_pearls";

	public const string EN_POLICY_LINK = "";
	public const string AR_POLICY_LINK = "";
	public const string EN_TERM_SERVICE_LINK = "";
	public const string AR_TERM_SERVICE_LINK = "";

	// Gem packs: pile, bag, sack, box, chest, starter.
	public static readonly int[] ENGLISH_PURCHASE_GEMS = { 500, 1200, 2500, 6500, 14000, 80 };
	/// <summary>
	/// Same six packs in the same order as the English list.
	/// </summary>
	public static readonly int[] ARABIC_PURCHASE_GEMS = { 500, 1200, 2500, 6500, 14000, 80 };
	/// <summary>
	/// Index for index with the gem pack arrays, six entries each.
	/// </summary>
	public static readonly int[] GEM_SALES = { 0, 0, 0, 0, 0, 0 };
	public static readonly int[] GEM_SALE_PERCENTAGES = { 0, 0, 0, 0, 0, 0 };

	public static readonly int[] AUTOTAP_CHECK_MINUTES_ONLINE = { 30, 60, 120 };
	public static readonly int[] LAYOUT_OPEN_BY_TOWN_HALL_LEVEL = { 1, 4, 7 };

	/// <summary>
	/// Holds a single code, us as 0.
	/// </summary>
	public class CountryCodes
	{
		public const int us = 0;
	}

	/// <summary>
	/// The index must be 0 to 2; anything else throws IndexOutOfRangeException.
	/// </summary>
	public static int GetAutoTapCheckMinuteOnline (int index)
	{
		return AUTOTAP_CHECK_MINUTES_ONLINE [index];
	}

	// Kept XORed with BuildingReference.random; the readers XOR again.
	static readonly int[] matchCost = { 10, 10, 50, 75, 110, 170, 250, 380, 580, 750, 1000, 1000 };

	/// <summary>
	/// Builds a new array on every read, so callers can change it without touching matchCost.
	/// </summary>
	public static int[] MATCH_COST {
		get {
			int[] masked = new int[matchCost.Length];
			// XOR twice with the same value gives the number back: 10 ^ r ^ r is 10.
			for (int i = 0; i < masked.Length; i++) masked [i] = matchCost [i] ^ BuildingReference.random;
			return masked;
		}
	}

	/// <summary>
	/// The same masking for one value; XOR with BuildingReference.random gives 25.
	/// </summary>
	public static int BOX_PEARLS_VALUE {
		get { return 25 ^ BuildingReference.random; }
	}
}
