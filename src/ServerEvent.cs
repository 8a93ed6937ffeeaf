/// <summary>
/// Names the integer server event codes 0 to 8 and 10 as constants; the value 9 is not assigned
/// here.
/// </summary>
public class ServerEvent
{
	
	public const int SESSION_OVERWRITTEN = 0;
	public const int KICKED_OUT_OF_CLAN = 1;
	public const int PUBLIC_MESSAGE = 2;
	public const int INBOX_MESSAGE = 3;
	public const int RECEIVE_DONATE_TROOPS = 4;
	public const int UPDATE_APP = 5;
	public const int LOCK_CLAN_FEATURE = 6;
	public const int UNLOCK_CLAN_FEATURE = 7;
	public const int LOAD_NOTICE = 8;
	public const int CLAN_WAR_BONUS = 10;
}
