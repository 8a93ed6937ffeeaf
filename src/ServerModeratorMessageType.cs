// Ids of the server's moderator messages.
public enum ServerModeratorMessageType
{
	UPDATE_AFTER_BATTLE = 1,
	NOTICE_BLACKLIST_CLAN,
	NOTICE_UNLOCK_CLAN,
	ADMIN_MESSAGE_NOTICE
}
