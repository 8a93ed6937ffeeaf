// Ids of the server's private messages to one user.
public enum ServerPrivateMessageType
{
	DONATE_TROOPS = 1,
	NOTICE_KICK_OUT_CLAN,
	NOTICE_BLACKLIST_CLAN,
	NOTICE_UNLOCK_CLAN,
	ADMIN_MESSAGE_NOTICE
}
