// A player's progress on one achievement, with the texts and rewards of its current tier.
public class AchievementData {
	public int type;
	public long quantity;
	public int level;
	public int state;
	public string name;
	public string description;
	public int expReward;
	public int gemReward;
	public long reqQuantity;

	/// <summary>
	/// Sets only the progress fields; name and description stay null, and the rewards and
	/// reqQuantity stay zero.
	/// </summary>
	public AchievementData(int type, long quantity, int level, int state) {
		this.type = type;
		this.quantity = quantity;
		this.level = level;
		this.state = state;
	}

	/// <summary>
	/// Runs the progress constructor first, so both constructors set the four progress fields
	/// alike, then adds the tier's texts, rewards and required quantity.
	/// </summary>
	public AchievementData(int type, long quantity, int level, int state, string name, string description, int expReward, int gemReward, long reqQuantity)
		: this(type, quantity, level, state) {
		this.name = name;
		this.description = description;
		this.expReward = expReward;
		this.gemReward = gemReward;
		this.reqQuantity = reqQuantity;
	}
}
