/*
 * Holds one row of the HeroSkills reference table per skill type and level. The rows are loaded
 * from CSV text into a static list, and Get finds one by type and level. Each numeric field is
 * stored XOR-ed with UnitTrainingManager.random, and its property applies the same XOR again to
 * read it back. So a value set with one random reads back wrong if random changes before the get.
 */
using System.Collections.Generic;

public class HeroSkillReference
{
	private int mSkillType;
	private int mLevel;
	private int mDamageIncrease;
	private int mHealthRecovery;
    private int mNumbSummonedUnit;
    private int mSummonedUnitType;
    private int mDuration;
    private int mSpeedIncrease;

    /// <summary>
    /// Every assignment goes through the properties, so the private fields only ever hold XOR-ed
    /// values.
    /// </summary>
    public HeroSkillReference(int type, int level, int damageIncrease, int healthRecovery, int speedIncrease,
        int numbSummonedUnit, int summonedUnitType, int duration)
	{
		skillType = type;
		this.level = level;
		this.damageIncrease  = damageIncrease;
		this.healthRecovery  = healthRecovery;
        this.speedIncrease = speedIncrease;
        this.numbSummonedUnit = numbSummonedUnit;
        this.summonedUnitType = summonedUnitType;
        this.duration = duration;
	}
	
	public int skillType
	{
		get { return mSkillType ^ UnitTrainingManager.random; }
		set { mSkillType = value ^ UnitTrainingManager.random; }
	}
	public int level
	{
		get { return mLevel ^ UnitTrainingManager.random; }
		set { mLevel = value ^ UnitTrainingManager.random; }
	}
	public int damageIncrease
	{
		get { return mDamageIncrease ^ UnitTrainingManager.random; }
		set { mDamageIncrease = value ^ UnitTrainingManager.random; }
	}
	public int healthRecovery
	{
		get { return mHealthRecovery ^ UnitTrainingManager.random; }
		set { mHealthRecovery = value ^ UnitTrainingManager.random; }
	}
	public int numbSummonedUnit
    {
        get { return mNumbSummonedUnit ^ UnitTrainingManager.random; }
        set { mNumbSummonedUnit = value ^ UnitTrainingManager.random; }
    }
	public int summonedUnitType
    {
        get { return mSummonedUnitType ^ UnitTrainingManager.random; }
        set { mSummonedUnitType = value ^ UnitTrainingManager.random; }
    }
	public int duration
    {
        get { return mDuration ^ UnitTrainingManager.random; }
        set { mDuration = value ^ UnitTrainingManager.random; }
    }
	public int speedIncrease
    {
        get { return mSpeedIncrease ^ UnitTrainingManager.random; }
        set { mSpeedIncrease = value ^ UnitTrainingManager.random; }
    }
	
	/// <summary>
	/// Declared with default values 0 and 1.
	/// </summary>
	public enum SkillType
	{
		KING_SKILL,
		QUEEN_SKILL
	}
	
	private static List<HeroSkillReference> listHeroSkills = new List<HeroSkillReference>();
	
	/// <summary>
	/// Clears the list first, so calling it again replaces the table instead of adding to it.
	/// Columns 1 to 8 of each row are read and column 0 is skipped. A cell that is not an integer
	/// makes int.Parse throw.
	/// </summary>
	public  static void Init(string data)
	{
		listHeroSkills.Clear();
		int rows = 0;
		string [,] result = CSVReader.GetDataReference("HeroSkills",data,out rows);
		for(int i = 0; i < rows; i++)
		{
			listHeroSkills.Add(new HeroSkillReference(int.Parse(result[i,1]),
				int.Parse(result[i,2]), int.Parse(result[i,3]), int.Parse(result[i,4]), int.Parse(result[i,5]),
                int.Parse(result[i, 6]), int.Parse(result[i, 7]), int.Parse(result[i, 8])));
		}
	}
	
	/// <summary>
	/// Linear scan that returns the first row matching both type and level, or null when none
	/// matches.
	/// </summary>
	public static HeroSkillReference Get(int type, int level)
	{
		for(int i = 0, count = listHeroSkills.Count; i < count; i++)
		{
			if(listHeroSkills[i].skillType == type && listHeroSkills[i].level == level)
			{
				return listHeroSkills[i];
			}
		}
		return null;
	}
}
