// A clan's join policy as the server sends it ("joinPolicy"): 0 anyone joins, 1 closed, 2 by request.
public static class ClanPolicy
{
	public const int ANYONE = 0, CLOSED = 1, REQUEST = 2;

	public static string ToLocalizeString (int policy)
	{
		switch (policy) {
		case ANYONE: return "PopupClan_ClanContent_Type_Anyone";
		case REQUEST: return "PopupClan_ClanContent_Type_InviteOnly";
		default: return "PopupClan_ClanContent_Type_Closed";
		}
	}
}
