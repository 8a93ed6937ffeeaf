/*
 * Shows a clan member's troop request and lets the local player donate trained units to it. Init
 * spawns one pooled DonateUnit row for each barrack and dark barrack unit type and names the row
 * after the numeric type, which the other methods parse back. Open collects this user's earlier
 * donations from rowData into units, and SetContent refreshes every row through UpdateUnitInfo. A
 * click calls DonateUnit, which updates the row at once and sends the server request, with
 * isDonating blocking a second request. The static Instance points to the popup Init ran on last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

// The script to manage all action Popup Donate Troops
public class UIPopupDonateTroops : Popup
{
	/// <summary>
	/// Set by callers; SetContent places the popup 1.5 units to the left of this point.
	/// </summary>
	public static Vector3 settingPosition = new Vector3 (0, 0, 0);
	/// <summary>
	/// Holds the row of the last donation request so later handling can find it.
	/// </summary>
	public static GameObject currentUnitObject;

    #region Init variable
	// This is a row save all data of our Popup
    public JSONObject rowData;

	private UITable table; // Table in Popup
	private UITable starTable; // a small table to config star each level and capacity each donate unit
	private UIButtonMessage buttonMessage; // cached button
	private Transform unitTransform; // cache unit
	private UILabel donateTotal; // total unit in troop which donated
    private List<int> units = new List<int>(); // all unit in donated troop
	private int totaldonateUnits;
    private int unitType; // cache unit type
	private int mNumUnitLeft;
    /// <summary>
    /// Stored XORed with UnitTrainingManager.random and decoded on read, like the other masked
    /// counters.
    /// </summary>
    private int numUnitLeft{ // encrypt when set and decrypt when get
		get
		{
			return mNumUnitLeft ^ UnitTrainingManager.random;
		}
		set
		{
			mNumUnitLeft = value ^ UnitTrainingManager.random; 
		}
	}
    private int unitLevel; // to save level of each unit in list
	private int curClanSpace; // to save clan space we used
	private int clanSpace; // to save clan space we have in total
	public bool isDonating; // flag check donating

	public static UIPopupDonateTroops Instance
	{
		get; private set;
	}
    #endregion

	//init gameObject
	public override void Init (object [] data)
	{
		// Stored before any setup so other code can reach the popup while it is opening.
		Instance = this;

		thisTransform = transform;
		rowData = (JSONObject)data[0];
		buttonMessage = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		buttonMessage.target = gameObject;
		buttonMessage.functionName = "ClosePopup";

		table = thisTransform.Find ("Table").GetComponent<UITable> ();

		List<SoldierReference.UnitType> unitList = new List<SoldierReference.UnitType> ();

		for (int i = 0; i < SoldierReference.barrackUnits.Length; i++) {
			unitList.Add (SoldierReference.barrackUnits [i]);
		}

		for (int i = 0; i < SoldierReference.darkBarrackUnits.Length; i++) {
			unitList.Add (SoldierReference.darkBarrackUnits [i]);
		}

		for (int i = 0; i < unitList.Count; i++)
			{
				Transform unitNormal = MyPoolManager.Spawn ("DonateUnit");
				NGUITools.AddChildNoInstantiate (table.gameObject, unitNormal.gameObject, false);
				unitNormal.localPosition = new Vector3(unitNormal.localPosition.x, unitNormal.localPosition.y, -1);
			
				unitNormal.localScale = new Vector3(1, 1, 1);
				// The numeric unit type becomes the object name; UpdateUnitInfo and DonateUnit
				// read it back with int.Parse, and the click sends this object.
				unitNormal.gameObject.name = ((int)unitList[i]).ToString ();
			
				Transform unitChild = unitNormal.Find ("DonateUnit");
				NGUITools.SetActive (unitChild.gameObject, true);
			}
	}

    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();
        Destroy(gameObject);
        // Clears the owner's reference so a later request creates a new popup.
        UIPopup.Instance.popupDonateTroops = null;
    }

	public void SetData(JSONObject newData)
	{
		rowData = newData;
	}

	public override void Open ()
	{
		if (UITribeWarDonate.Instance != null && UITribeWarDonate.Instance.gameObject.activeSelf) {
			UITribeWarDonate.Instance.EventClose ();
		}
		// Cleared before the donator list is read again, so reopening does not count earlier
		// donations twice.
		units.Clear ();
		base.Open ();
		JSONArray donatedTroop = rowData.GetArray ("donators");
		JSONObject tempObject;
		JSONArray tempTrops;
		for (int i = 0; i < donatedTroop.Length; i++) {
			tempObject = donatedTroop [i].Obj;
			if (tempObject.GetString ("donatorId") == AccountManager.userId) {
				tempTrops = tempObject.GetArray ("unitTypes");
				for (int j = 0; j < tempTrops.Length; j++) {
					units.Add (int.Parse(tempTrops [j].ToString ()));
				}
				// Only the first donator entry matching this user is read.
				break;
			}
		}
		donateTotal = thisTransform.Find ("DonateNum").GetComponent<UILabel> ();
		donateTotal.text = Utils.GetCorrectString(units.Count, 5);
		// Seeded from the parsed donations; UpdateUnitInfo increments it for each new donation to
		// this request.
		totaldonateUnits = units.Count;
		SetContent (true);
	}

	// Set data and new position for Popup
	public void SetContent(bool isLoading, int checkUnit = -1)
	{
		NGUITools.SetActive (gameObject, true);
		// The clan space values are read again on every refresh, so a new rowData from SetData
		// takes effect here.
		curClanSpace = rowData.GetInt ("clanSpace");
		clanSpace = rowData.GetInt ("clanCapacity");
		thisTransform.position = new Vector3 (settingPosition.x - 1.5f, settingPosition.y, -0.1f);
		for(int i = 0; i < table.children.Count; i ++)
		{
			UpdateUnitInfo (table.children [i], isLoading, checkUnit);
		}
		table.repositionNow = true;
	}

	// update total number of unit we have left to donate (train only)
	public void UpdateUnitInfo(Transform unitTranform, bool isLoading, int checkUnit = -1, bool updateImmediately = false)
	{
		unitType = int.Parse (unitTranform.gameObject.name);

		if (!updateImmediately) {
			numUnitLeft = UnitTrainingManager.GetUnit (unitType);
		} else {
			// During a donation the shown stock is one lower than the trained count, because the
			// server has not confirmed the donation yet.
			numUnitLeft = UnitTrainingManager.GetUnit (unitType) - 1;
		}
		unitLevel = UnitTrainingManager.GetUnitLevel (unitType);
		buttonMessage = unitTranform.gameObject.GetComponent<UIButtonMessage>();
		buttonMessage.target = gameObject;
		buttonMessage.functionName = "DonateUnit";
        int count = CountDonatedUnit(unitType);
        if (isLoading)
        {
            
        }
        else if (checkUnit == unitType)
        {
            units.Add(unitType);
            count++;
            totaldonateUnits++;
            donateTotal.text = Utils.GetCorrectString(totaldonateUnits, 5);
        }
        unitTranform.Find("DonateUnit/Number").gameObject.GetComponent<UILabel>().text = count.ToString();
        UIVariables.AddVar("number", numUnitLeft.ToString());
        unitTranform.Find ("DonateUnit/NumberLeft").gameObject.GetComponent<UILabel> ().text 
			= StringProcessor.GetProcessString ("TextUnitLeft", true);
		unitTranform.Find ("DonateUnit/UnitIcon").gameObject.GetComponent<UISprite> ().spriteName 
			= SoldierReference.unitSpriteNames [unitType];

		starTable = unitTranform.Find ("DonateUnit/Stars").gameObject.GetComponent<UITable> ();
		// Stars appear only above level 1, and the first unitLevel children are enabled; at level
		// 3 with 5 star children, stars 0–2 show.
		if (unitLevel > 1) {
			NGUITools.SetActive (starTable.gameObject, true);
			for (int i = 0; i < starTable.transform.childCount; i++) {
				if (i < unitLevel) {
					NGUITools.SetActive (starTable.transform.GetChild (i).gameObject, true);
				} else {
					NGUITools.SetActive (starTable.transform.GetChild (i).gameObject, false);
				}
			}
			starTable.Reposition ();
		} else {
			NGUITools.SetActive (starTable.gameObject, false);
		}
		// Rows are grayed first and restored only when stock remains and the unit fits the free
		// space. With capacity 20 and 15 used, a unit taking 5 fits and a unit taking 6 does not.
		GrayScale.SetGrayScale (unitTranform.gameObject);
		if (numUnitLeft > 0 && SoldierReference.GetUnitHouseSpace (unitType) <= clanSpace - curClanSpace) {
			GrayScale.SetNormal (unitTranform.gameObject);
		}
	}

    public int CountDonatedUnit(int unitType)
    {
        int count = 0;
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] == unitType)
            {
                count++;
            }
        }
        return count;
    }

	//a Method to get our unit object and fire a request to our server
    public void DonateUnit(GameObject unitObject)
	{
		// While a request is pending, further clicks are ignored.
		if (!isDonating) {
			currentUnitObject = unitObject;
			unitType = int.Parse (unitObject.name);
			// Uses the real trained count, so the last available unit can still be donated; this
			// matches the gating in UpdateUnitInfo.
			if (UnitTrainingManager.GetUnit (unitType) > 0 && SoldierReference.GetUnitHouseSpace (unitType) <= clanSpace - curClanSpace) {
				isDonating = true;
				unitLevel = UnitTrainingManager.GetUnitLevel (unitType);
				// Updates the row before the request is sent, so the lower stock shows while the
				// server reply is pending.
				UpdateUnitInfo (unitObject.transform, false, -1, true);
				SFSConnector.Self.DonateClanTroops (rowData.GetString ("userId"), unitType, unitLevel, SFSExtraCallbackHandler.Instance.gameObject, "DonateUnitCallback", "DonateUnitError");
			}
		}
	}

    public override void Destroy()
    {
		// The transform is returned to the pool only when Init has cached it.
		if (thisTransform != null) {
			MyPoolManager.Despawn (thisTransform);
		}
    }
}
