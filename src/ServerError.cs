public partial class ServerError
{
	/// <summary>
	/// Codes are plain ints matched by ToString's switch; NULL (0) has no case there, so its text
	/// is an empty string.
	/// </summary>
	public const int NULL = 0;
	
	/// <summary>
	/// Codes 1 to 50 run without gaps, and most map to a key made of Error_ plus the constant name;
	/// DATA_NOT_FOUND's key is written in mixed case instead.
	/// </summary>
	public const int DATA_NOT_FOUND = 1;
	
	//DB related
	public const int DB_SQL = 2;
	public const int DB_CONNECTION = 3;
	
	//login related
	public const int EMAIL_EXISTS = 4;
	public const int EMAIL_INVALID = 5;
	public const int EMAIL_PASSWORD_INVALID = 6;
	
	//room
	public const int CREATE_SFS_ROOM = 7;
	public const int DATA_NOT_SAVED = 8;
	
	public const int NOT_CLAN_OWNER = 9;
	public const int CANNOT_LOGIN_ROOM = 10;
	
	public const int CLAN_IS_CLOSED = 11;
	public const int NOT_ENOUGH_TROPHIES_TO_JOIN_CLAN = 12;
	public const int CLAN_PERMISSION_LOWER_ROLE = 13;
	public const int CLAN_NO_NEW_ROLE = 14;
	public const int CLAN_NOT_MATCH = 15;
	public const int CLAN_INVALID_ROLE = 16;
	public const int CLAN_REQUEST_TOO_CLOSE = 17;
	public const int CLAN_ALREADY_JOINED = 18;
	/// <summary>
	/// CLAN_IS_FULL (19) is a separate value from CLAN_INVITE_FULL (36), and each has its own key.
	/// </summary>
	public const int CLAN_IS_FULL = 19;
	public const int CLAN_MESSAGE_HANDLER = 20;
	/// <summary>
	/// BEING_ATTACKED (21) is matched further down the switch, beside USER_ONLINE; the order of the
	/// cases does not change which text a code gets.
	/// </summary>
	public const int BEING_ATTACKED = 21;
	
	/// <summary>
	/// INVALID_VERSION (22) is also matched late in the switch, just before the purchase codes.
	/// </summary>
	public const int INVALID_VERSION = 22;
	
	public const int PUSH_IS_NOT_CONFIGURED = 23;
	
	public const int UNIT_NOT_FOUND = 24;
	/// <summary>
	/// The donation codes 24 to 27 each map to Error_ plus their constant name.
	/// </summary>
	public const int NOT_ENOUGH_TROOPS_TO_DONATE = 25;
	public const int CLAN_CASTLE_NOT_ENOUGH_SPACE = 26;
	public const int DONATE_MAX = 27;

	public const int SHIELD_IS_ACTIVE = 28;

	public const int USER_ONLINE = 29;

	public const int INVALID_EMAIL_RESET_CODE = 30;
	public const int RESET_PASSWORD_TOO_CLOSE = 31;

	public const int ATTACK_SAME_CLAN = 32;
	public const int USER_NOT_FOUND = 33;

	public const int CLAN_NOT_FOUND = 34;
	/// <summary>
	/// Its key, Error_CLAN_CASTLE_IS_BROKEN, adds IS to the constant name, so a search by the
	/// constant name alone will not find it.
	/// </summary>
	public const int CLAN_CASTLE_BROKEN = 35;
	public const int CLAN_INVITE_FULL = 36;
	/// <summary>
	/// The invitation codes 36 to 39 and the join codes 41 to 45 all have keys that match their
	/// names.
	/// </summary>
	public const int CLAN_INVITER_NOT_FOUND = 37;
	public const int CLAN_INVITER_NOT_ENOUGH_RIGHT = 38;
	public const int CLAN_INVITATION_NOT_FOUND = 39;
	public const int CLAN_WRONG_POLICY = 40;
	public const int CLAN_CANNOT_JOIN = 41;
	public const int CLAN_MESSAGE_TOO_CLOSE = 42;
	public const int CLAN_USER_ALREADY_JOINED = 43;
	public const int CLAN_CANNOT_JOIN_MEMBER_DEMOTED = 44;
	public const int CLAN_CANNOT_JOIN_INVITER_NOT_IN_CLAN = 45;
	public const int CLAN_IS_BANNED = 46;

	/// <summary>
	/// The YOU and USER lock codes are separate values with separate keys, and the switch lists 48
	/// before 47.
	/// </summary>
	public const int CLAN_FEATURE_OF_YOU_IS_LOCKED = 47;
	public const int CLAN_FEATURE_OF_USER_IS_LOCKED = 48;

	/// <summary>
	/// Codes 49 and 50 use their bare constant names as keys, without the Error_ prefix.
	/// </summary>
	public const int INTERACT_LOWER_VERSION = 49;
	public const int INTERACT_HIGHER_VERSION = 50;

	/// <summary>
	/// Numbering jumps from 50 to 97 here, and both purchase codes have Error_ keys named after
	/// them.
	/// </summary>
	public const int INVALID_PRODUCT_ID = 97;
	public const int INVALID_PURCHASE = 98;
	
	public const int HACK = 99;
	/// <summary>
	/// The UNKNOWN text is returned only for code 100 itself; codes that are not matched get an
	/// empty string instead.
	/// </summary>
	public const int UNKNOWN = 100;
	/// <summary>
	/// MAINTAINANCE (101) has no case in ToString, so it yields an empty string.
	/// </summary>
	public const int MAINTAINANCE = 101;
	
	public const int DATA_EXPIRED = 102;
	
	public const int KICKED_OUT = 103;
	/// <summary>
	/// CLAN_MESSAGE_NOT_FOUND (104) has no case either, while its neighbours 102 and 103 do.
	/// </summary>
	public const int CLAN_MESSAGE_NOT_FOUND = 104;

	/// <summary>
	/// Codes 105 to 109 each map to Error_ plus the constant name.
	/// </summary>
	public const int ATTACK_NOT_AVAILABLE = 105;

	public const int CLAN_BLOCKED = 106;

	public const int ONLINE_CONSTANTLY = 107;

	public const int GAME_STATE_ERROR = 108;
	public const int BLOCK_ATTACK_BEFORE_KICK = 109;

	/// <summary>
	/// None of the device-link codes 110 to 116 has a case in ToString, so each of them yields an
	/// empty string.
	/// </summary>
	public const int LINK_CODE_INVALID = 110;
	public const int PLATFORM_CANT_DETECTED = 111;
	public const int LINK_CODE_EXPIRED = 112;
	public const int CANT_LINK_SAME_OS = 113;
	public const int ALREADY_LINK_DEVICE = 114;
	public const int ALREADY_LINK_GAME_SERVICE = 115;
	public const int GAME_SERVICE_IS_USED = 116;

	/// <summary>
	/// 117 is not assigned here, and 118 and 119 have no ToString case.
	/// </summary>
	public const int USER_NOT_IN_CLAN_WAR = 118;
	public const int CLAN_WAR_NOT_FOUND = 119;

	public const int CLAN_WAR_ALREADY_ATTACK = 120;

	/// <summary>
	/// 121 and 122 have no case either, while 123 maps to the War_End key.
	/// </summary>
	public const int CLAN_WAR_ID_DOESNT_EXIST = 121;
	public const int CLAN_WAR_CANT_ATTACK = 122;
	public const int CLAN_WAR_ENDED = 123;

	/// <summary>
	/// 124 reuses the inbox key for an unavailable replay instead of an Error_ key.
	/// </summary>
	public const int CLAN_WAR_REPLAY_INVALID = 124;
	
	/// <summary>
	/// Among the three war-end codes only 126 has text; 125 and 127 yield an empty string.
	/// </summary>
	public const int CLAN_WAR_END_WRONG_ID = 125;
	public const int CLAN_WAR_END_ALREADY = 126;
	public const int CLAN_WAR_END_HAVE_BATTLE = 127;

	/// <summary>
	/// WAR_NOT_FOUND (128) has an Error_ key, unlike CLAN_WAR_NOT_FOUND (119).
	/// </summary>
	public const int WAR_NOT_FOUND = 128;

	/// <summary>
	/// 129 uses its bare constant name as the key, without the Error_ prefix.
	/// </summary>
	public const int PLAYER_IS_UNDER_ATTACK_IN_WAR = 129;

	/// <summary>
	/// Looks up one fixed localization key per code through Localization.instance and returns that
	/// text. Any code with no case, including values not declared above, falls through to
	/// string.Empty. For example, ToString(19) looks up Error_CLAN_IS_FULL, while ToString(101) and
	/// ToString(500) both return an empty string.
	/// </summary>
	public static string ToString(int errorCode)
	{
		// Unmatched codes return string.Empty because result starts empty and the switch has no
		// default branch to set it.
		string result = string.Empty;
		
		switch(errorCode)
		{
		case DATA_NOT_FOUND:
			// Each case assigns the looked-up text and breaks, so each call reads exactly one key,
			// or none for an unmatched code.
			result = Localization.instance.Get("Error_Data_Not_Found");
			break;
		case DB_SQL:
			result = Localization.instance.Get("Error_DB_SQL");
			break;
		case DB_CONNECTION:
			result = Localization.instance.Get("Error_DB_CONNECTION");
			break;
		case EMAIL_EXISTS:
			result = Localization.instance.Get("Error_EMAIL_EXISTS");
			break;
		case EMAIL_INVALID:
			result = Localization.instance.Get("Error_EMAIL_INVALID");
			break;
		case EMAIL_PASSWORD_INVALID:
			result = Localization.instance.Get("Error_EMAIL_PASSWORD_INVALID");
			break;
		case CREATE_SFS_ROOM:
			result = Localization.instance.Get("Error_CREATE_SFS_ROOM");
			break;
		case DATA_NOT_SAVED:
			result = Localization.instance.Get("Error_DATA_NOT_SAVED");
			break;
		case NOT_CLAN_OWNER:
			result = Localization.instance.Get("Error_NOT_CLAN_OWNER");
			break;
		case CANNOT_LOGIN_ROOM:
			result = Localization.instance.Get("Error_CANNOT_LOGIN_ROOM");
			break;
		case CLAN_IS_CLOSED:
			result = Localization.instance.Get("Error_CLAN_IS_CLOSED");
			break;
		case NOT_ENOUGH_TROPHIES_TO_JOIN_CLAN:
			result = Localization.instance.Get("Error_NOT_ENOUGH_TROPHIES_TO_JOIN_CLAN");
			break;
		case CLAN_PERMISSION_LOWER_ROLE:
			result = Localization.instance.Get("Error_CLAN_PERMISSION_LOWER_ROLE");
			break;
		case CLAN_NO_NEW_ROLE:
			result = Localization.instance.Get("Error_CLAN_NO_NEW_ROLE");
			break;
		case CLAN_NOT_MATCH:
			result = Localization.instance.Get("Error_CLAN_NOT_MATCH");
			break;
		case CLAN_INVALID_ROLE:
			result = Localization.instance.Get("Error_CLAN_INVALID_ROLE");
			break;
		case CLAN_REQUEST_TOO_CLOSE:
			result = Localization.instance.Get("Error_CLAN_REQUEST_TOO_CLOSE");
			break;
		case CLAN_ALREADY_JOINED:
			result = Localization.instance.Get("Error_CLAN_ALREADY_JOINED");
			break;
		case CLAN_IS_FULL:
			result = Localization.instance.Get("Error_CLAN_IS_FULL");
			break;
		case CLAN_MESSAGE_HANDLER:
			result = Localization.instance.Get("Error_CLAN_MESSAGE_HANDLER");
			break;

		case PUSH_IS_NOT_CONFIGURED:
			result = Localization.instance.Get("Error_PUSH_IS_NOT_CONFIGURED");
			break;
		
		case UNIT_NOT_FOUND:
			result = Localization.instance.Get("Error_UNIT_NOT_FOUND");
			break;
		case NOT_ENOUGH_TROOPS_TO_DONATE:
			result = Localization.instance.Get("Error_NOT_ENOUGH_TROOPS_TO_DONATE");
			break;
		case CLAN_CASTLE_NOT_ENOUGH_SPACE:
			result = Localization.instance.Get("Error_CLAN_CASTLE_NOT_ENOUGH_SPACE");
			break;
		case DONATE_MAX:
			result = Localization.instance.Get("Error_DONATE_MAX");
			break;
			
		case SHIELD_IS_ACTIVE:
			result = Localization.instance.Get("Error_SHIELD_IS_ACTIVE");
			break;
		case USER_ONLINE:
			result = Localization.instance.Get("Error_USER_ONLINE");
			break;
		case BEING_ATTACKED:
			result = Localization.instance.Get("Error_BEING_ATTACKED");
			break;
		case INVALID_EMAIL_RESET_CODE:
			result = Localization.instance.Get("Error_INVALID_EMAIL_RESET_CODE");
			break;
		case RESET_PASSWORD_TOO_CLOSE:
			result = Localization.instance.Get("Error_RESET_PASSWORD_TOO_CLOSE");
			break;
		case ATTACK_SAME_CLAN:
			result = Localization.instance.Get("Error_ATTACK_SAME_CLAN");
			break;
		case USER_NOT_FOUND:
			result = Localization.instance.Get("Error_USER_NOT_FOUND");
			break;
		case CLAN_NOT_FOUND:
			result = Localization.instance.Get("Error_CLAN_NOT_FOUND");
			break;
		case CLAN_CASTLE_BROKEN:
			result = Localization.instance.Get("Error_CLAN_CASTLE_IS_BROKEN");
			break;
		case CLAN_INVITE_FULL:
			result = Localization.instance.Get("Error_CLAN_INVITE_FULL");
			break;
		case CLAN_INVITER_NOT_FOUND:
			result = Localization.instance.Get("Error_CLAN_INVITER_NOT_FOUND");
			break;
		case CLAN_INVITER_NOT_ENOUGH_RIGHT:
			result = Localization.instance.Get("Error_CLAN_INVITER_NOT_ENOUGH_RIGHT");
			break;
		case CLAN_INVITATION_NOT_FOUND:
			result = Localization.instance.Get("Error_CLAN_INVITATION_NOT_FOUND");
			break;
		case CLAN_WRONG_POLICY:
			result = Localization.instance.Get("Error_CLAN_WRONG_POLICY");
			break;
		case CLAN_CANNOT_JOIN:
			result = Localization.instance.Get("Error_CLAN_CANNOT_JOIN");
			break;
		case CLAN_MESSAGE_TOO_CLOSE:
			result = Localization.instance.Get("Error_CLAN_MESSAGE_TOO_CLOSE");
			break;
		case CLAN_USER_ALREADY_JOINED:
			result = Localization.instance.Get("Error_CLAN_USER_ALREADY_JOINED");
			break;
		case CLAN_CANNOT_JOIN_MEMBER_DEMOTED:
			result = Localization.instance.Get("Error_CLAN_CANNOT_JOIN_MEMBER_DEMOTED");
			break;
		case CLAN_CANNOT_JOIN_INVITER_NOT_IN_CLAN:
			result = Localization.instance.Get("Error_CLAN_CANNOT_JOIN_INVITER_NOT_IN_CLAN");
			break;
		case CLAN_IS_BANNED:
			result = Localization.instance.Get("Error_CLAN_IS_BANNED");
			break;
		case CLAN_FEATURE_OF_USER_IS_LOCKED:
			result = Localization.instance.Get("Error_CLAN_FEATURE_OF_USER_IS_LOCKED");
			break;
		case CLAN_FEATURE_OF_YOU_IS_LOCKED:
			result = Localization.instance.Get("Error_CLAN_FEATURE_OF_YOU_IS_LOCKED");
			break;
		case INTERACT_LOWER_VERSION:
			result = Localization.instance.Get("INTERACT_LOWER_VERSION");
			break;
		case INTERACT_HIGHER_VERSION:
			result = Localization.instance.Get("INTERACT_HIGHER_VERSION");
			break;
		
		case INVALID_VERSION:
			result = Localization.instance.Get("Error_INVALID_VERSION");
			break;
				
		case INVALID_PRODUCT_ID:
			result = Localization.instance.Get("Error_INVALID_PRODUCT_ID");
			break;
		case INVALID_PURCHASE:
			result = Localization.instance.Get("Error_INVALID_PURCHASE");
			break;
		
		case HACK:
			result = Localization.instance.Get("Error_HACK");
			break;
		case UNKNOWN:
			result = Localization.instance.Get("Error_UNKNOWN");
			break;
		case DATA_EXPIRED:
			result = Localization.instance.Get("Error_DATA_EXPIRED");
			break;
		case KICKED_OUT:
			result = Localization.instance.Get("Error_KICKED_OUT");
			break;
		case ATTACK_NOT_AVAILABLE:
			result = Localization.instance.Get("Error_ATTACK_NOT_AVAILABLE");
			break;
		case CLAN_BLOCKED:
			result = Localization.instance.Get("Error_CLAN_BLOCKED");
			break;

		case ONLINE_CONSTANTLY:
			result = Localization.instance.Get("Error_ONLINE_CONSTANTLY");
			break;

		case GAME_STATE_ERROR:
			result = Localization.instance.Get("Error_GAME_STATE_ERROR");
			break;

		case BLOCK_ATTACK_BEFORE_KICK:
			result = Localization.instance.Get("Error_BLOCK_ATTACK_BEFORE_KICK");
			break;

		case WAR_NOT_FOUND:
			result = Localization.instance.Get("Error_WAR_NOT_FOUND");
			break;
		case CLAN_WAR_ALREADY_ATTACK:
			result = Localization.instance.Get("Error_CLAN_WAR_ALREADY_ATTACK");
			break;
		case CLAN_WAR_REPLAY_INVALID:
			result = Localization.instance.Get("PopupInbox_Result_ReplayNotAvailable");
			break;
		case PLAYER_IS_UNDER_ATTACK_IN_WAR:
			result = Localization.instance.Get("PLAYER_IS_UNDER_ATTACK_IN_WAR");
			break;
		case CLAN_WAR_ENDED:
			// This key is shared with CLAN_WAR_END_ALREADY, so the text alone cannot tell codes
			// 123 and 126 apart.
			result = Localization.instance.Get("War_End");
			break;
		case CLAN_WAR_END_ALREADY:
			result = Localization.instance.Get("War_End");
			break;
		}
		
		return result;
	}
}
