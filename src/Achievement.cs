// States and tier bounds shared by the achievement rows.
public class Achievement {
	public const int DoingState = 0;
	public const int FinishedState = 1;
	public const int RewardedState = 2;
	public const int maxLevel = 3;
	public const int nextHigh = 3;
}
