/*
 * Fills one row of the inbox battle log from a JSON record. Init stores the record; UpdateRowData,
 * called afterwards with the row index, parses the record's escaped "data" string and writes loot,
 * trophies, result text, stars, clan, age, replay and revenge buttons and a units strip onto the
 * row's BattleItemScript. The current inbox tab decides whose fields are shown: the opponent on
 * the attack log, the attacking user on the defense log. The sign of gainedTrophy decides won or
 * lost, and that picks light or dark sprites. Row buttons are pointed at the parent object by
 * method name and argument array, and the units strip is rebuilt from pooled items, one per unit
 * slot.
 */
using UnityEngine;

public class BattleItemDragRow : DragRowExtend {
	/// <summary>
	/// Record for this row, set by Init and read again on every UpdateRowData call.
	/// </summary>
	public Boomlagoon.JSON.JSONObject rowData;
	
	BattleItemScript battleItemScript;
	
	/// <summary>
	/// Parsed form of the record's "data" string, replaced on each UpdateRowData call.
	/// </summary>
	Boomlagoon.JSON.JSONObject datas;
	string replayId;
	
	/// <summary>
	/// Clan fields of whichever side the row shows. The clan block is hidden when the id or the
	/// name is empty.
	/// </summary>
	string tempClanId;
	string tempClanName;
	int tempClanSymbol;
	
	bool tempBool;
	
	public UIButtonMessage btnInvite;
	
	UsedUnitScript usedUnitScript;
	
	/// <summary>
	/// Flag symbol drawn on unit slot 13. It is read from userClanSymbol on both tabs.
	/// </summary>
	int clanUnitSymbol;
	
	Transform usedUnit;
	
	/// <summary>
	/// Parallel arrays indexed by unit slot: units holds counts and unitLevel holds levels.
	/// </summary>
	int[] units;
	int[] unitLevel;
	
	/// <summary>
	/// Passes the record to the base class and also keeps it in the public rowData field that
	/// UpdateRowData reads.
	/// </summary>
	public override void Init(DraggableCameraExtend draggableCameraExtend, Boomlagoon.JSON.JSONObject rowData) 
	{
		base.Init(draggableCameraExtend, rowData);
		
		this.rowData = rowData;
	}
	
	public override void UpdateRowData (int rowIndex, GameObject parent)
	{
		// The selected inbox tab decides which side's fields fill the row and which result texts
		// apply.
		bool isAttackerLog = UIInbox.Instance.currentTab == UIInbox.TabType.INBOX_ATTACK_LOG;
			
		replayId = rowData.GetString("replayId");

		// Every backslash is stripped from the embedded JSON text before parsing, so escaped
		// quotes become plain quotes. A backslash inside a value is removed as well.
		datas = Boomlagoon.JSON.JSONObject.Parse(rowData.GetString("data").Replace("\\",string.Empty));
		
		battleItemScript = child.GetComponent<BattleItemScript>();
		
		battleItemScript.goldLabel.text = datas.GetInt("gold").ToString("N0");
		battleItemScript.waterLabel.text = datas.GetInt("water").ToString("N0");
        // The third resource line is shown only when darkWater is above zero; zero or a negative
        // value hides its parent object.
        int darkElixir = datas.GetInt("darkWater");
        if (darkElixir > 0)
        {
            battleItemScript.oilLabel.transform.parent.gameObject.SetActive(true);
            battleItemScript.oilLabel.text = darkElixir.ToString("N0");
        }
        else
            battleItemScript.oilLabel.transform.parent.gameObject.SetActive(false);
		
		// Tapping the row calls ShowTipbox on the parent with the shown player's id, name and clan
		// id, plus the row index.
		battleItemScript.rowBtnMessage.target = parent;
		battleItemScript.rowBtnMessage.functionName = "ShowTipbox";
		
		bool isWon = true;
		
		// The name label is allowed to grow to its text width first, so the width check further
		// down measures the real text.
		battleItemScript.username.overflowMethod = UILabel.Overflow.ResizeFreely;
		
		// On the attack log the row describes the opponent, and both revenge controls are hidden.
		if(isAttackerLog) 
		{
			battleItemScript.rowBtnMessage.inputParams = new object[]{
				datas.GetString("opponentId"),
				datas.GetString("opponentName"),
				datas.GetString("opponentClanId"),	
				rowIndex
			};

			battleItemScript.trophyLabel.text = datas.GetInt("opponentTrophy").ToString("N0");
			battleItemScript.gainedTrophyLabel.text = datas.GetInt("gainedTrophy").ToString();
			
			battleItemScript.username.text = Utils.ChatUnescape(datas.GetString("opponentName"));

			tempClanName = Utils.ChatUnescape(datas.GetString("opponentClanName"));
			tempClanSymbol = datas.GetInt("opponentClanSymbol");
			clanUnitSymbol = datas.GetInt("userClanSymbol");
			
			tempClanId = datas.GetString("opponentClanId");

			battleItemScript.notRevenge.gameObject.SetActive(false);		
			battleItemScript.btnRevenge.gameObject.SetActive(false);		
			
			// A gainedTrophy of zero counts as a lost attack: 12 shows AttackWon, while 0 or -5
			// shows AttackLost.
			if(datas.GetInt("gainedTrophy") <= 0) 
			{
				isWon = false;
				
				battleItemScript.resultLabel.SetText("PopupInbox_Result_AttackLost");
			} 
			else
			{	
				battleItemScript.resultLabel.SetText("PopupInbox_Result_AttackWon");
			}
		}
		else 
		{
			battleItemScript.rowBtnMessage.inputParams = new object[]{
				datas.GetString("userId"),
				datas.GetString("username"),
				datas.GetString("userClanId"),
				rowIndex
			};

			battleItemScript.trophyLabel.text = datas.GetInt("userTrophy").ToString("N0");
			// The value is stored from the attacker's side, so its sign is flipped here: a
			// gainedTrophy of 15 shows -15.
			battleItemScript.gainedTrophyLabel.text = (-datas.GetInt("gainedTrophy")).ToString();
			
			battleItemScript.username.text = Utils.ChatUnescape(datas.GetString("username"));

			tempClanName = Utils.ChatUnescape(datas.GetString("userClanName"));
			tempClanSymbol = datas.GetInt("userClanSymbol");
			clanUnitSymbol = datas.GetInt("userClanSymbol");
			
			tempClanId = datas.GetString("userClanId");


			// canRevenge is read from the outer record, not from the parsed data.
			if(rowData.GetBoolean("canRevenge"))
			{
				battleItemScript.btnRevenge.gameObject.SetActive(true);		
				battleItemScript.notRevenge.gameObject.SetActive(false);		
			
				battleItemScript.btnRevenge.target = parent;
				battleItemScript.btnRevenge.functionName = "EventRevenge";
				// The revenge argument counts rows from the other end of the defense log. With
				// defenseLogCount 10, row 0 passes 9 and row 9 passes 0.
				battleItemScript.btnRevenge.inputParams = new object[]{datas.GetString("userId"),
					UIInbox.Instance.defenseLogCount - rowIndex - 1};
			}
			else
			{
				battleItemScript.btnRevenge.gameObject.SetActive(false);		
				battleItemScript.notRevenge.gameObject.SetActive(true);		
			}
			
			// Here a gainedTrophy of zero or more means the defense was lost. Only a negative
			// value, such as -8, shows DefenseWon.
			if(datas.GetInt("gainedTrophy") >= 0) 
			{
				isWon = false;
				
				battleItemScript.resultLabel.SetText("PopupInbox_Result_DefenseLost");
			} 
			else 
			{
				battleItemScript.resultLabel.SetText("PopupInbox_Result_DefenseWon");
			}
		}
		
		// Names wider than 640 are clamped to 640, and narrower ones keep their natural width. The
		// table is repositioned afterwards so the items beside the name follow its final width.
		if(battleItemScript.username.width > 640) {
			battleItemScript.username.overflowMethod = UILabel.Overflow.ClampContent;
			battleItemScript.username.width = 640;
		}
	
		battleItemScript.nameTable.Reposition();
		
		if(isWon) {
			battleItemScript.background1.spriteName = "MainPanel_Subpanel";
			battleItemScript.background2.spriteName = "MainPanel_Subpanel";

			battleItemScript.rightPanelBackground.spriteName = "MainPanel_Separator_Light";
			battleItemScript.rightPanelLabel.color = Color.black;
		}
		else {
			battleItemScript.background1.spriteName = "MainPanel_Subpanel_dark";
			battleItemScript.background2.spriteName = "MainPanel_Subpanel_dark";

			battleItemScript.rightPanelBackground.spriteName = "MainPanel_Separator_Dark";	
			battleItemScript.rightPanelLabel.color = Color.white;
		}
			
		battleItemScript.percentLabel.text = datas.GetInt("percentDamage") + "%";
		
		// Three star sprites are filled in order. With numStars 2, stars 0 and 1 are filled and
		// star 2 shows the empty slot; zero hides the whole panel. The loop reads stars[0] to
		// stars[2], so that array needs three entries.
		if(datas.GetInt("numStars") > 0)
        {
			battleItemScript.starPanel.SetActive(true);
			
			for(int i = 0; i < 3; i++) 
			{
				if(i < datas.GetInt("numStars"))
					battleItemScript.stars[i].spriteName = "BattleLog_CresentMini";
				else	
					battleItemScript.stars[i].spriteName = "BattleLog_CresentSlot";
			}
		} 
		else 
		{
			battleItemScript.starPanel.SetActive(false);
		}

		// A replay button appears only when the record has a non-empty replayId; otherwise the
		// placeholder is shown.
		if(!string.IsNullOrEmpty(replayId))
		{
			battleItemScript.btnReplay.gameObject.SetActive(true);
			battleItemScript.notReplay.gameObject.SetActive(false);		
			
			battleItemScript.btnReplay.target = parent;
			battleItemScript.btnReplay.functionName = "ReplayBattle";
			
			// The third replay argument is true only for the last loaded row of the defense log,
			// where rowIndex equals currentNumRow - 1.
			if(!isAttackerLog && rowIndex == draggableCameraExtend.currentNumRow - 1) {
				battleItemScript.btnReplay.inputParams = new object[]{replayId, rowData, true, isAttackerLog};
			}
			else {
				battleItemScript.btnReplay.inputParams = new object[]{replayId, rowData, false, isAttackerLog};
			}
		} 
		else 
		{
			battleItemScript.btnReplay.gameObject.SetActive(false);
			battleItemScript.notReplay.gameObject.SetActive(true);		
		}

		// The clan block is shown when the id differs from the empty string and the name is
		// neither null nor empty.
		if(tempClanId != string.Empty && tempClanName != null && tempClanName != string.Empty) {
			battleItemScript.clanInfo.gameObject.SetActive(true);

			battleItemScript.clanName.text = tempClanName;
			battleItemScript.clanIconSprite.spriteName = UIClanContent.GetFlagSpriteName(tempClanSymbol);
		} else {
			battleItemScript.clanInfo.gameObject.SetActive(false);
		}
		
		// Age is the current server time minus the record's serverTime, truncated to whole
		// seconds, plus one. A battle 59.7 s ago gives 59 + 1 = 60. The .Value access requires the
		// time conversion to return a value.
		battleItemScript.createTimeLabel.text = Utils.GetChatTime((int)
			(SFSConnector.GetCurrentServerTime().Subtract(Utils.ConvertStringToTime(datas.GetString("serverTime")).Value).TotalSeconds) + 1);

		battleItemScript.unitsTable = battleItemScript.unitsTable;
		// The scroll position returns to the start before the strip is refilled.
		battleItemScript.unitScrollView.ResetPosition();
		
		// The strip is rebuilt only when the data carries a units array. Otherwise the items from
		// a previous fill stay in place.
		if(datas.GetIntArray("units") != null)
		{
			units = datas.GetIntArray("units");
			unitLevel = datas.GetIntArray("unitLevel");
			
			// Old items are cleared so that a reused row doesn't keep the previous record's units.
			battleItemScript.unitsTable.ClearChildren();
			
			for(int i = 0; i < units.Length; i++)
			{
				// Each index i stands for a fixed unit slot, and slots with a count of zero or
				// less get no item.
				if(units[i] > 0)
				{				
					usedUnit = MyPoolManager.Spawn("UsedUnitItem");
					usedUnit.name = Utils.GetSortCharacters(SoldierReference.unitListOrder[i]);
					usedUnitScript = usedUnit.gameObject.GetComponent<UsedUnitScript>();
					
					// Any drag-scroll component already on the pooled item is removed and a new
					// one is added. Dragging on a unit then still scrolls the strip under its new
					// parent.
					if(usedUnit.gameObject.GetComponent<UIDragScrollView>() != null)
						DestroyImmediate(usedUnit.gameObject.GetComponent<UIDragScrollView>());
					
					usedUnit.gameObject.AddComponent<UIDragScrollView>();				     
					
					NGUITools.AddChildNoInstantiate(battleItemScript.unitsTable.gameObject, usedUnit.gameObject, false);
					// This is only a starting offset; Reposition at the end lays the items out.
					usedUnit.localPosition = new Vector3(40, 0, 0);
					
					// Slot 13 shows the user's clan flag when userClanId is non-empty and a fixed
					// icon otherwise. On both tabs it reads the user's clan fields.
					if(i == 13)
					{
						if(!string.IsNullOrEmpty(datas.GetString("userClanId")))
						{
							usedUnitScript.clanIcon.gameObject.SetActive(true);
							usedUnitScript.unitIcon.gameObject.SetActive(false);
							
							usedUnitScript.clanIcon.spriteName = UIClanContent.GetFlagSpriteName(clanUnitSymbol);
						}
						else
						{
							usedUnitScript.clanIcon.gameObject.SetActive(false);
							usedUnitScript.unitIcon.gameObject.SetActive(true);
							
							usedUnitScript.unitIcon.spriteName = "Chat_Majlis";
						}
					}
					else
					{
						usedUnitScript.clanIcon.gameObject.SetActive(false);
						usedUnitScript.unitIcon.gameObject.SetActive(true);
						
						// Other slots take their sprite from unitSpriteNames keyed by slot index,
						// and fall back to a generic icon when the slot has no entry.
						if(SoldierReference.unitSpriteNames.ContainsKey(i))
							usedUnitScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[i];
						else
							usedUnitScript.unitIcon.spriteName = "Icon_TroopCapacity";
					}
					
					// Slots 14 and 15 show a level number instead of a count and stars. Slot 13
					// shows neither. Every other slot shows "x" with its count plus level stars.
					// unitLevel must have an entry for each slot used.
					if(i == 14 || i == 15)
					{
						usedUnitScript.unitNum.gameObject.SetActive(false);
						usedUnitScript.stars.gameObject.SetActive(false);
						
						usedUnitScript.unitLevel.transform.parent.gameObject.SetActive(true);
						usedUnitScript.unitLevel.text = unitLevel[i].ToString();
					}
					else if(i == 13)
					{
						usedUnitScript.unitNum.gameObject.SetActive(false);
						usedUnitScript.stars.gameObject.SetActive(false);
						
						usedUnitScript.unitLevel.transform.parent.gameObject.SetActive(false);
					}
					else
					{
						usedUnitScript.unitLevel.transform.parent.gameObject.SetActive(false);
						
						usedUnitScript.unitNum.gameObject.SetActive(true);
						usedUnitScript.unitNum.text = "x"+ units[i];
						
						usedUnitScript.stars.gameObject.SetActive(true);
						// Star children are shown up to the unit's level, and none at level 1 or
						// below. For example, level 3 with five children shows children 0 to 2.
						for(int j = 0; j < usedUnitScript.stars.childCount; j++)
						{
							if(unitLevel[i] > 1 && j < unitLevel[i])
								NGUITools.SetActive(usedUnitScript.stars.GetChild(j).gameObject, true);
							else
								NGUITools.SetActive(usedUnitScript.stars.GetChild(j).gameObject, false);
						}
					}
				}
			}
			
			// The strip scrolls only when it holds more than 11 items; with 11 or fewer, the
			// scroll view is disabled.
			battleItemScript.unitsTable.Reposition();
			battleItemScript.unitScrollView.enabled = 
				(battleItemScript.unitsTable.children.Count > 11)? true :false;
		}
	}
}
