/*
 * Builds and decodes clan chat messages as JSON objects. Create fills an outgoing chat object from
 * the current account, connection and HUD state, after PreCreate escapes backslashes and quotes
 * and appends an "eom" marker. ParseMessage and Handle reverse this on received text: they undo
 * regex-style escapes, collapse doubled backslashes, strip a trailing "eom", restore quotes and
 * finish with Utils.ChatUnescape. The enums give the numeric codes for message and event kinds.
 */
using Boomlagoon.JSON;
using System.Text.RegularExpressions;
using System;

public class ClanMessage
{
	public JSONObject messageJsonObject;

	public ClanMessage(string jsonString)
	{
		this.messageJsonObject = JSONObject.Parse(jsonString);
	}

	public enum Type
	{
		CHAT = 0,
		DEFAULT_MESSAGE = 9,
		ASK_FOR_DONATE = 3,
		EVENT = 1,
		ASK_TO_JOIN_CLAN = 2,
		CLAN_INFO_UPDATE = 8,
		CLAN_JOIN_INVITE = 7,
		CLAN_LEADER_INBOX = 4,
		CLAN_DONATE_TROOP = 6,
		TOURNAMENT_REWARD = 5,

		CLANWAR_EVENT = 50,
	}

	public enum AdminEvent
	{
		MAINTAIN = 0
	}
	
	public enum EventType
	{
		JOIN_CLAN = 0,
		LEAVE_CLAN = 1,
		ACCEPTED_TO_CLAN = 2,
		REJECTED_TO_CLAN = 3,
		PROMOTED_TO_CLAN_ELDER = 4,
		PROMOTED_TO_CLAN_LEADER = 5,
		DEMOTED_TO_CLAN_MEMBER = 6,
		KICKED_MEMBER_OUT_OF_CLAN = 7,
		REMOVE_CLAN_REQUEST = 8,
		LOCK_CLAN_FEATURE = 9,
		UNLOCK_CLAN_FEATURE = 10,
		LOCK_BATTLE_ATTACK = 11,
		UNLOCK_BATTLE_ATTACK = 12,
		PROMOTED_TO_CLAN_COLEADER = 13,
		DEMOTED_TO_CLAN_ELDER = 14,

		PREPARATION_START = 50,
		BATTLE_DAY = 51,
		BATTLE_END = 52,
		DONATE_MSG_CHANGED = 53,
		UPDATE_AFTER_BATTLE = 54,
		DONATE_TROOP = 55,
        WAR_RECEIVE_DONATE_TROOPS = 56,
		WAR_SEARCHING = 57,
		WAR_CANCEL = 58,
	}

	public enum JoinRequestStatus
	{
		PENDING = 0,
		ACCEPTED = 1,
		REJECTED = 2
	}

	public enum TournamentRewardMessageState
	{
		PENDING = 0,
		ACCEPTED = 1
	}


	public static JSONObject Create( string message, bool isTribeChat = true)
	{
		message = PreCreate(message);

		JSONObject jsonObject = new JSONObject();

		// Enum values are stored as doubles, the numeric form the JSON object is given for every
		// number here.
		jsonObject.Add("type", (double)Type.CHAT);
		// Tribe chat goes to the clan's own room; otherwise the free room name comes from the
		// connector.
		jsonObject.Add("clanGroupId", isTribeChat ? "clan" : "freeclan");
		jsonObject.Add("roomName", isTribeChat ? AccountManager.clanName : SFSConnector.Self.GetFreeRoomName());

		jsonObject.Add("senderId", AccountManager.userId);
		jsonObject.Add("senderName", AccountManager.username);

		jsonObject.Add("clanId", AccountManager.clanId);
		jsonObject.Add("clanRole", (double)AccountManager.clanRole);
		// The league field is added only when a HUD instance exists, so receivers cannot rely on
		// "cL" being present.
		if ( HUDUser.Instance != null )
		{
			jsonObject.Add("cL", (double)HUDUser.Instance.currentLeague );
		}

		message = message.Replace("\"","\\\"");
        jsonObject.Add("text", message );
		jsonObject.Add("serverTime", SFSConnector.GetCurrentServerTime().ToString( "yyyy/MM/dd HH:mm:ss" ) );

		// Free-room messages also carry the sender's clan name and symbol, since the room name
		// alone does not identify the clan.
		if ( isTribeChat == false )
		{
			jsonObject.Add( "clanName", AccountManager.clanName );
			jsonObject.Add( "clanSymbol", (double)AccountManager.clanSymbol );
		}
        

		return jsonObject;
	}

    public static string PreCreate(string message,  bool shouldReplaceSpecialCharacters = true )
    {
		if ( shouldReplaceSpecialCharacters )
		{
	        message = message.Replace("\\","\\\\");
	        message = message.Replace("\"", "\\\"");
		}

        // An empty message gets no marker and stays empty; "hi" becomes "hieom".
        if (message != string.Empty)
        {
            message += "eom";
        }

        return message;
    }

    public static string CreateString(string message, bool isTribeChat = true )
	{
		return Create( message, isTribeChat ).ToString();
    }

	public static string ParseMessage( string message )
	{
		message = ConvertUnicodeToASC(message);
		// Doubled backslashes are collapsed before the marker check, and escaped quotes are
		// restored only after it.
		message = message.Replace("\\\\","\\");

		// Requiring more than three characters keeps a message that is exactly "eom"; "hieom"
		// becomes "hi".
		if (message.Length > 3)
        {
            if (message.Substring(message.Length - 3) == "eom")
            {
                  message = message.Substring( 0, message.Length - 3 );
            }
        }

		message = message.Replace("\\\"", "\"");
        message = Utils.ChatUnescape(message);

		return message;
	}

	public static JSONObject Handle( string messageJsonString )
    {
		return Handle( JSONObject.Parse(messageJsonString) );
	}

	public static JSONObject Handle( JSONObject messageJson )
    {
		if (messageJson.ContainsKey("text"))
        {
            string message = messageJson.GetString("text");
			message = ConvertUnicodeToASC(message);
            message = message.Replace("\\\\","\\");

            if (message.Length > 3)
            {
                if (message.Substring(message.Length - 3) == "eom")
                {
                    message = message.Substring(0, message.Length - 3);
                }
            }

			message = message.Replace("\\\"", "\"");
            message = Utils.ChatUnescape(message);
            // The decoded text is stored back under "text" in the same object that is returned.
            messageJson.Add("text", message);
        }

        return messageJson;
    }

	public static string ConvertUnicodeToASC( string unicodeString )
    {
        // Regex.Unescape throws on an invalid escape, such as a trailing lone backslash; the input
        // is then returned unchanged.
        try {
            return Regex.Unescape(unicodeString);
        }
        catch (Exception){
            return unicodeString;
        }
	}
}
