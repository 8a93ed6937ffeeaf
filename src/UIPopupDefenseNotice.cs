using System;
using UnityEngine;
using Boomlagoon.JSON;

/// <summary>
/// This is a popup to get notice about notify defense event in our base
/// </summary>
public class UIPopupDefenseNotice : Popup
{
	#region Init variable
	UITable defenseTable; // Table in Popup
	Transform defenseInfoRow; // a row to present DefenseEvent
	UIButtonMessage btnOkay; // a button to close
	UITable scoreTable; // Container to hold gained token
	UILabel scoreValueLabel; // label to present current gained token
	int tempGainedTrophy; // temp variable to contain gainedTrophy in this event
    #endregion
    /// <summary>
    /// Caches the background texture, the row table, the OK button and the score label, and routes
    /// the OK button to Okay.
    /// </summary>
    public override void Init()
	{
		thisTransform = transform;

		topMiddle = thisTransform.Find ("BackgroundTop/TopMiddle").GetComponent<UITexture> ();
		topMiddle.mainTexture = AtlasManager.Instance.topMiddle;
		
		defenseTable = thisTransform.Find ("InfoPanel/Table").GetComponent<UITable> ();

		btnOkay = thisTransform.Find("BtnOK").GetComponent<UIButtonMessage>();
		btnOkay.target = thisTransform.gameObject;
		btnOkay.functionName = "Okay";

		scoreTable = thisTransform.Find ("InfoPanel/ScoreTable").GetComponent<UITable> ();
		scoreValueLabel = scoreTable.transform.Find ("02_ScoreValue/Label").GetComponent<UILabel> ();

		thisPanel = gameObject.GetComponent<UIPanel>();
	}

	// Call this method to setup our popup when we open up.
	// It will temporary calculate our current gained token (include gained and lost token) to support UI before accurate data come back
    public void SetContent(JSONArray j)
	{
        OpenNoAnimation();

        int currentToken = 0;
		TimeSpan timeSpan;
		DateTime currentDateTime;
		DateTime eventDateTime;
        int length = j.Length;
		// Walks the events from last to first. Only the last five events get a row, but the trophy
		// total and the achievement count every event.
		for (int i = length - 1; i >= 0; i--)
		{

            JSONObject tempObject = j[i].Obj;

            tempGainedTrophy = tempObject.GetInt("gainedTrophies");
			if(i > length - 6)
			{
				
				defenseInfoRow = MyPoolManager.Spawn ("DefenseInfoRow");
				// The sort prefix built from the array index decides where the table places each
				// row.
				defenseInfoRow.name = Utils.GetSortCharacters (i) + "DefenseInfoRow";
				NGUITools.AddChildNoInstantiate (defenseTable.gameObject, defenseInfoRow.gameObject, false);
				defenseInfoRow.Find ("LblLevel").GetComponent<UILabel> ().text = tempObject.GetInt("level").ToString();
				defenseInfoRow.Find ("LblName").GetComponent<UILabel> ().text = tempObject.GetString("username");
				// The sign is flipped for display, so the row shows the player's gain. A stored
				// -12 shows as "+12" and a stored 7 shows as "-7".
				defenseInfoRow.Find ("LblGainedTrophy").GetComponent<UILabel> ().text = tempGainedTrophy<0?"+"+(-tempGainedTrophy):(-tempGainedTrophy)+"";
				currentDateTime = SFSConnector.GetCurrentServerTime();
				// Uses .Value, so an unparsable serverTime throws instead of giving a blank time.
				eventDateTime = Utils.ConvertStringToTime(tempObject.GetString("serverTime")).Value;
				timeSpan = currentDateTime.Subtract (eventDateTime);
                defenseInfoRow.Find("LblTime").GetComponent<UILabel>().text = Utils.GetChatTime((int)timeSpan.TotalSeconds);
			}
			// This is the running net change for the defender, the negation of what the attackers
			// gained. Stored values 5 and -8 give -5 + 8 = 3, shown as "+3".
			currentToken -= tempGainedTrophy;
			// it mean that when user defends has been attacked, we will fire a achievement event
			if(tempGainedTrophy < 0)
			{
				UIAchievements.UpdateAchievement(13, 1);
			}
		}

		defenseTable.repositionNow = true;
		// Only a positive total gets an explicit "+". Zero shows as "0", and a negative total
		// keeps its own minus sign.
		if (currentToken > 0)
		{
			scoreValueLabel.text = "+" + currentToken;
		}
		else
		{
			scoreValueLabel.text = currentToken.ToString ();
		}

		// Swaps the order of the score table's children for non-"us" language codes, flipping how
		// the score label and its icon line up.
		if (Localization.GetLanguageCode () != GameConstants.CountryCodes.us)
		{
			scoreTable.order = UITable.Order.Ascending;
		}
		else
		{
			scoreTable.order = UITable.Order.Descending;
		}
		scoreTable.repositionNow = true;
	}

	// close our popup
	private void Okay()
	{
		ClosePopup ();
	}
}
