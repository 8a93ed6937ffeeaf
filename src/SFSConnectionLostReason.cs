// Reasons that SmartFox gives with CONNECTION_LOST.
public class SFSConnectionLostReason
{
	public const string MANUAL = "manual";
	public const string KICK = "kick";
}
