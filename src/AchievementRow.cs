/*
 * Drives one achievement row in a scrolling list. UpdateRowData fills the title, description,
 * rewards and stars from an AchievementData record, and shows one of three panels depending on its
 * state. Init must run first: it wires the drag-scroll view and stores the parent that later
 * receives the ClaimReward message. FinishedAchievementLevel counts the tiers already earned,
 * which decides how many star sprites light up.
 */
using UnityEngine;

public class AchievementRow : MonoBehaviour {

	public UIDragCamera dragCamera;
	public UILocalize achieveTitleLabel;
	public UILabel titleLabel;
	public StringProcessor achieveDesLabel;

	public UILabel profile_lblAchieveDes;
	public UILabel currentPass;
	public UILabel rewardGem;
	public UILabel rewardExp;
	public UISlider progressBar;

	public UISprite[] stars;

	public GameObject barPanel;
	public UIButtonMessage claimRewardMsg;

	public GameObject finishPanel;
	public UILabel lblFinishInfo;
	public UIDragScrollView dragScrollView;

	/// <summary>
	/// Holds the last record passed to UpdateRowData; the parameterless overload redraws from it,
	/// so that overload needs an earlier call with data.
	/// </summary>
	private AchievementData rowData;
	
	public int type;
	private GameObject parent;

	/// <summary>
	/// Language code 1 gets a 40 point title font; every other language gets 50.
	/// </summary>
	public void Init(UIScrollView scrollView, GameObject parent)
	{
		dragScrollView.scrollView = scrollView;
		this.parent = parent;
		if(Localization.GetLanguageCode() != 1){
			titleLabel.fontSize = 50;
		}else{
			titleLabel.fontSize = 40;
		}
	}

	/// <summary>
	/// For language code 1 the title and description sit lower (y 33 and 18) than for other
	/// languages (40 and 27).
	/// </summary>
	public void SubInit()
	{
		if(Localization.GetLanguageCode() == 1){
			titleLabel.transform.localPosition = new Vector3(0,33,0);
			achieveDesLabel.transform.localPosition = new Vector3(0,18,0);
		}
		else
		{
			titleLabel.transform.localPosition = new Vector3(0,40,0);
			achieveDesLabel.transform.localPosition = new Vector3(0,27,0);
		}
	}

	public void UpdateRowData()
	{
		UpdateRowData(rowData);
	}

	public void UpdateRowData(AchievementData data)
	{
		rowData = data;
		type = data.type;
		
		achieveTitleLabel.SetText("Achivements_"+rowData.name+"_Name");
		
		// The formatted required quantity is registered as a variable before ProcessString runs on
		// the description key. N0 adds group separators, so 1500 becomes 1,500 under an English
		// culture.
		UIVariables.AddVar("quantity", rowData.reqQuantity.ToString("N0"));
		achieveDesLabel.ProcessString("Achivements_"+rowData.name+"_Description_"+rowData.level);	
		
		rewardGem.text = rowData.gemReward.ToString();
		rewardExp.text = rowData.expReward.ToString();
		
		// Doing shows the progress bar, Finished shows only the claim button, and any other state
		// shows the finish panel.
		if(rowData.state == Achievement.DoingState)
		{
			NGUITools.SetActive(finishPanel, false);
			NGUITools.SetActive(claimRewardMsg.gameObject, false);
			NGUITools.SetActive(barPanel, true);
			currentPass.text = Utils.GetCorrectString(rowData.quantity.ToString("N0"), rowData.reqQuantity.ToString("N0"));
			progressBar.sliderValue = Utils.GetBarWidth(rowData.quantity, rowData.reqQuantity);
		}
		else if(rowData.state == Achievement.FinishedState)
		{
			NGUITools.SetActive(finishPanel, false);
			NGUITools.SetActive(claimRewardMsg.gameObject, true);
			NGUITools.SetActive(barPanel, false);
			
			// Clicking claim sends ClaimReward to the parent stored by Init, with this row's type
			// as the argument.
			claimRewardMsg.target = parent;
			claimRewardMsg.functionName = "ClaimReward";
			claimRewardMsg.inputParams = new object[]{type};
		}
		else
		{
			NGUITools.SetActive(finishPanel, true);
			NGUITools.SetActive(claimRewardMsg.gameObject, false);
			NGUITools.SetActive(barPanel, false);
		}


		int star=0;
		// A max-level, rewarded achievement lights all three stars and skips the tier lookup.
		if(rowData.level == Achievement.maxLevel && rowData.state == Achievement.RewardedState)
		{
			star = 3;
		}
		else
		{
			star = FinishedAchievementLevel(rowData.type,rowData.quantity,rowData.level,rowData.state);
		}

		// The first star slots get the lit sprite and the rest get the empty slot, so stars needs
		// at least three entries.
		for(int i = 0 ; i < 3 ; ++i)
		{
			if(i < star)
			{
				stars[i].spriteName = "Icon_Cresent";
			}
			else
			{
				stars[i].spriteName = "BattleEnd_Cresent_Slot";
			}
		}
	}

	/// <summary>
	/// Returns 0 to 3 stars. Counted types walk tiers 1 to 3 and step on while quantity reaches
	/// each tier's reqQuantity. With tiers of 10, 50 and 100 and a quantity of 60, the result is 2.
	/// Achievement.nextHigh limits how far the walk may step.
	/// </summary>
	private int FinishedAchievementLevel(int aType,long quantity,int level,int state)
	{
		int next = 1;
		int star = 0;
		
		AchievementReference aRef = AchievementReference.Get(aType,next);
		if(aType != (int)AchievementType.AchievementType_Unlock && aType != (int)AchievementType.AchievementType_Level_Image)
		{
			if(quantity >= aRef.reqQuantity && next+1<=Achievement.nextHigh)
			{	
				next = next + 1;
				star++;
				
				aRef = AchievementReference.Get(aType,next);
				if(quantity >= aRef.reqQuantity && next+1<=Achievement.nextHigh)
				{
					next = next + 1;
					star++;
					
					aRef = AchievementReference.Get(aType,next);
					if(quantity >= aRef.reqQuantity)
					{
						next = next + 1;
						star++;
					}
				}
			}
		}
		else if(aType == (int)AchievementType.AchievementType_Unlock)
		{
			// Unlock achievements check the unit at unlockUnits[next-1] instead of a quantity, in
			// the same stepwise order.
			if(UIAchievements.IsUnlocked((int)UIAchievements.unlockUnits[next-1]) && next+1<=Achievement.nextHigh)
			{	
				next = next + 1;
				star++;
				
				aRef = AchievementReference.Get(aType,next);
				if(UIAchievements.IsUnlocked((int)UIAchievements.unlockUnits[next-1]) && next+1<=Achievement.nextHigh)
				{
					next = next + 1;
					star++;		
					
					aRef = AchievementReference.Get(aType,next);
					if(UIAchievements.IsUnlocked((int)UIAchievements.unlockUnits[next-1]))
					{
						next = next + 1;
						star++;
					}
				}
			}
		}
		else if(aType == (int)AchievementType.AchievementType_Level_Image)
		{
			// In Doing state the current level is not finished yet, so level 2 gives 1 star; any
			// other state at level 2 gives 2.
			if(state == (int)Achievement.DoingState)
			{
				star = level-1;
			}
			else
			{
				star = level;
			}
		}
		
		return star;
	}

}
