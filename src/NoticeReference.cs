// The kinds of notice the server keeps for a player (the "type" of each notice) and the clan status it reports.
public class NoticeReference
{
	public enum Type { DEFENSE = 0, INBOX = 1, CLAN_STATUS = 2, NEWS = 3, CLAN_WAR = 4 }
	public enum State { CLAN_CHANGED = 1 }
}
