using System;
using Boomlagoon.JSON;
using UnityEngine;

// The player's own figures and the top bar that shows them: gold, water, dark water, gems, experience, trophies,
// league, town hall level, shield and village layouts. Save and LoadData give the "HUD" part of the game state;
// its "hInfo" array is [level, exp, gold, water, dark water, gem, trophies, town hall level].
public class HUDUser : MonoBehaviour
{
	public enum UseResource
	{
		GOLD,
		WATER,
		DARK_WATER,
		GEM
	}

	const string TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
	static readonly string[] LEAGUE_LEVELS = { "", "III", "II", "I" };

	public static HUDUser Instance { get; private set; }

	public int currentLeague;
	public int isPromote;
	public string facebookId;
	public int layout = 1;
	public int warLayout = 4;
	public bool shouldSaveFirstWarLayout;
	public bool sawSpectatorPopup;
	public bool isAnimatingGold;
	public bool isAnimatingWater;
	public bool isAnimatingDarkWater;

	int level = 1;
	int exp;
	int trophies;
	int townHallLevel = 1;
	int[] amount = new int[4];
	int[] maxCapacity = new int[3];
	float[] shown = new float[3];
	DateTime? shieldActiveTime;

	UILabel[] labels = new UILabel[4];
	UISlider[] sliders = new UISlider[3];
	UILabel levelLabel;
	UILabel expLabel;
	UISlider expSlider;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	// Takes the bar of the screen now shown: the fight's or the village's.
	public void Init()
	{
		if (Director.Instance.IsFightScreen() && FightUIManager.Instance != null)
		{
			SetFightScript s = FightUIManager.Instance.fightScript;
			labels = new UILabel[] { s.goldLabel, s.liquidLabel, s.darkLiquidLabel, s.gemLabel };
			sliders = new UISlider[] { s.goldSlider, s.waterSlider, s.darkWaterSlider };
			levelLabel = s.levelLabel;
			expLabel = null;
			expSlider = null;
		}
		else if (UIManager.Instance != null)
		{
			UIManager m = UIManager.Instance;
			labels = new UILabel[] { m.goldLabel, m.liquidLabel, m.darkLiquidLabel, m.gemLabel };
			sliders = new UISlider[] { m.goldSlider, m.waterSlider, m.darkWaterSlider };
			levelLabel = m.levelLabel;
			expLabel = m.expLabel;
			expSlider = m.expSlider;
		}
		for (int i = 0; i < 3; i++)
			Display(i, true);
		AddResource(UseResource.GEM, 0);
		CompleteExpUpdate();
	}

	// The bar belongs to the screen being left.
	public void Destroy()
	{
		labels = new UILabel[4];
		sliders = new UISlider[3];
		levelLabel = expLabel = null;
		expSlider = null;
	}

	void Update()
	{
		for (int i = 0; i < 3; i++)
		{
			if (shown[i] == amount[i])
				continue;
			float step = Mathf.Max(1f, Mathf.Abs(amount[i] - shown[i]) * 4f * Time.deltaTime);
			shown[i] = Mathf.Abs(amount[i] - shown[i]) <= step ? amount[i] : shown[i] + (amount[i] > shown[i] ? step : -step);
			Display(i, false);
		}
	}

	void Display(int index, bool isFinal)
	{
		if (isFinal)
			shown[index] = amount[index];
		if (labels[index] != null)
			labels[index].text = ((int)shown[index]).ToString("N0");
		if (sliders[index] != null)
			sliders[index].sliderValue = maxCapacity[index] > 0 ? Mathf.Min(1f, shown[index] / maxCapacity[index]) : 0f;
		bool isAnimating = shown[index] != amount[index];
		if (index == 0) isAnimatingGold = isAnimating;
		else if (index == 1) isAnimatingWater = isAnimating;
		else isAnimatingDarkWater = isAnimating;
	}

	public void UpdateDisplayGold(int change, bool isImmediate) { UpdateDisplay(0, change, isImmediate); }
	public void UpdateDisplayWater(int change, bool isImmediate) { UpdateDisplay(1, change, isImmediate); }
	public void UpdateDisplayDarkWater(int change, bool isImmediate) { UpdateDisplay(2, change, isImmediate); }

	// The bar counts from the old value to the new one, unless isImmediate.
	void UpdateDisplay(int index, int change, bool isImmediate)
	{
		shown[index] = amount[index] - change;
		Display(index, isImmediate);
	}

	public void DisplayFinalGold() { Display(0, true); }
	public void DisplayFinalWater() { Display(1, true); }
	public void DisplayFinalDarkWater() { Display(2, true); }
	public void UpdateGoldSlider() { Display(0, !isAnimatingGold); }
	public void UpdateWaterSlider() { Display(1, !isAnimatingWater); }
	public void UpdateDarkWaterSlider() { Display(2, !isAnimatingDarkWater); }

	// Gold, water and dark water stop at the storages' capacity; gems have no limit.
	public void AddResource(UseResource type, int value, bool isAnimate = true)
	{
		int i = (int)type;
		int old = amount[i];
		amount[i] = type == UseResource.GEM ? Mathf.Max(0, amount[i] + value) : Mathf.Clamp(amount[i] + value, 0, Mathf.Max(maxCapacity[i], amount[i]));
		if (amount[i] != old)
			GameData.EnableSaveGame();
		if (type == UseResource.GEM)
		{
			if (labels[3] != null)
				labels[3].text = amount[3].ToString("N0");
			return;
		}
		UpdateDisplay(i, amount[i] - old, !isAnimate);
	}

	// Gives back part of what the building cost (ratio 0.5 when a build is cancelled).
	public void AddResource(BuildingReference reference, float ratio)
	{
		AddResource(reference.costType, (int)(GetCost(reference) * ratio), false);
	}

	public void DeductResource(UseResource type, int value)
	{
		AddResource(type, -value);
	}

	public void DeductResource(BuildingReference reference)
	{
		DeductResource(reference.costType, GetCost(reference));
	}

	static int GetCost(BuildingReference reference)
	{
		switch (reference.costType)
		{
		case UseResource.GOLD: return reference.buildCostGold;
		case UseResource.WATER: return reference.buildCostElixir;
		case UseResource.DARK_WATER: return reference.buildCostDarkElixir;
		default: return reference.buildCostGem;
		}
	}

	// Short of it, the purchase popup opens with popupContent to buy the rest with gems.
	public bool CanPurchase(UseResource type, int price, object[] popupContent = null)
	{
		if (amount[(int)type] >= price)
			return true;
		// Short of gems, the player is sent to the gems; of another resource, offered it for gems.
		if (popupContent != null && type == UseResource.GEM)
			UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE, null, null);
		else if (popupContent != null)
			UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, popupContent);
		return false;
	}

	public bool CanPurchase(BuildingReference reference, object[] popupContent)
	{
		return CanPurchase(reference.costType, GetCost(reference), popupContent);
	}

	public bool IsMaxResource(UseResource type)
	{
		return amount[(int)type] >= maxCapacity[(int)type];
	}

	public string GetResourceName(UseResource type, bool isPlural)
	{
		return Localization.instance.Get("Resource_" + type + (isPlural ? "_Plural" : ""));
	}

	public int GetGold() { return amount[0]; }
	public int GetWater() { return amount[1]; }
	public int GetDarkWater() { return amount[2]; }
	public int GetGem() { return amount[3]; }
	public void SetGoldViewOther(int value) { amount[0] = value; }
	public void SetWaterViewOther(int value) { amount[1] = value; }
	public void SetDarkWaterViewOther(int value) { amount[2] = value; }
	public void SetGem(int value) { amount[3] = value; }
	public int GetMaxGoldCapacity() { return maxCapacity[0]; }
	public int GetMaxWaterCapacity() { return maxCapacity[1]; }
	public int GetMaxDarkWaterCapacity() { return maxCapacity[2]; }
	public void SetMaxGoldCapacity(int value) { maxCapacity[0] = value; }
	public void SetMaxWaterCapacity(int value) { maxCapacity[1] = value; }
	public void SetMaxDarkWaterCapacity(int value) { maxCapacity[2] = value; }

	// A storage adds its capacity: all of it when loaded or newly built, the gain when upgraded.
	public void UpdateResourceMaxCap(UseResource type, BuildingReference reference, bool isReload)
	{
		int gain = reference.capacity;
		if (!isReload && reference.level > 1)
			gain -= BuildingReference.Get(reference.type, reference.level - 1).capacity;
		maxCapacity[(int)type] += gain;
	}

	public int GetLevel() { return level; }
	public int GetTrophies() { return trophies; }
	public int GetTownHallLevel() { return townHallLevel; }
	// The town hall's level; what it holds of gold and of elixir follows it.
	public void SetTownHallLevel(int value)
	{
		int gain = BuildingReference.Get(TileObject.Type.TOWN_HALL, value).capacity - ObjectManager.townHallCapacity;
		townHallLevel = value;
		maxCapacity[0] += gain;
		maxCapacity[1] += gain;
	}
	public void SetLayout(int index) { layout = index; }
	public void SetWarLayout(int index) { warLayout = index; }

	public void UpdateTrophy(int gained)
	{
		trophies = Mathf.Max(0, trophies + gained);
	}

	static int GetExpToNextLevel(int lv)
	{
		return lv * 50;
	}

	public void AddExperience(int value)
	{
		exp += value;
		while (exp >= GetExpToNextLevel(level))
		{
			exp -= GetExpToNextLevel(level);
			level++;
		}
		CompleteExpUpdate();
	}

	public void CompleteExpUpdate()
	{
		if (levelLabel != null)
			levelLabel.text = level.ToString();
		if (expLabel != null)
			expLabel.text = exp + "/" + GetExpToNextLevel(level);
		if (expSlider != null)
			expSlider.sliderValue = (float)exp / GetExpToNextLevel(level);
	}

	// Three levels to a league: league 1 is the first league's level III.
	public int GetLeagueType(int league)
	{
		return league <= 0 ? 0 : (league - 1) / 3 + 1;
	}

	public int GetLeagueLevel(int league)
	{
		return league <= 0 ? 0 : (league - 1) % 3 + 1;
	}

	public string GetLeagueLevelString(int league)
	{
		return LEAGUE_LEVELS[GetLeagueLevel(league)];
	}

	public DateTime? GetShieldActiveTime() { return shieldActiveTime; }
	public void SetShieldActiveTime(DateTime? time) { shieldActiveTime = time; }

	public void SetShieldActiveTimeFromString(string time)
	{
		shieldActiveTime = Utils.ConvertStringToTime(time);
	}

	public string GetShieldActiveTimeString()
	{
		return shieldActiveTime.HasValue ? shieldActiveTime.Value.ToString(TIME_FORMAT) : string.Empty;
	}

	// The save before a story comic (ChapterManager's SaveAndRestart) came back, or failed: the game starts again to play it.
	public void SaveAndRestartCallback()
	{
		SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
	}

	public JSONObject SaveShield()
	{
		JSONObject obj = new JSONObject();
		obj.Add("shieldActiveTime", GetShieldActiveTimeString());
		return obj;
	}

	public JSONObject SaveForFight()
	{
		JSONObject obj = new JSONObject();
		obj.Add("hInfo", new JSONArray(new int[] { level, exp, amount[0], amount[1], amount[2], amount[3], trophies, townHallLevel }));
		return obj;
	}

	public JSONObject Save()
	{
		JSONObject obj = SaveForFight();
		obj.Add("layout", layout);
		obj.Add("warLayout", warLayout);
		obj.Add("sawSpectatorPopup", sawSpectatorPopup);
		if (facebookId != null)
			obj.Add("facebookId", facebookId);
		return obj;
	}

	public void LoadData(JSONObject data)
	{
		JSONArray info = data.GetArray("hInfo");
		level = (int)info[0].Number;
		exp = (int)info[1].Number;
		for (int i = 0; i < 4; i++)
			amount[i] = (int)info[2 + i].Number;
		trophies = (int)info[6].Number;
		townHallLevel = (int)info[7].Number;
		if (data.ContainsKey("layout"))
			layout = data.GetInt("layout");
		shouldSaveFirstWarLayout = !data.ContainsKey("warLayout");
		if (!shouldSaveFirstWarLayout)
			warLayout = data.GetInt("warLayout");
		sawSpectatorPopup = data.GetBoolean("sawSpectatorPopup");
		if (data.ContainsKey("facebookId"))
			facebookId = data.GetString("facebookId");
		for (int i = 0; i < 3; i++)
			shown[i] = amount[i];
	}
}
