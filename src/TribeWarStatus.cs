// The clan war states the server numbers (warStatus): preparation day, battle day, and the war over.
public static class TribeWarStatus
{
	public const int PREPARATION = 3, BATTLE = 4, OVERDUE = 5;
}
