// Clan war states as the server numbers them.
public class WarReference
{
	public class Status
	{
		public const int BATTLE_DAY = 4;
	}
}
