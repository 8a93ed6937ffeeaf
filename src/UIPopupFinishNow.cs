using UnityEngine;

// Asks to finish a wait now for gems: a laboratory upgrade (UPGRADE_UNIT) or a building's construction (BUILDING). Data: the laboratory or building, the gem price, the Type. isEventConfirm holds while the confirmed finish runs.
public class UIPopupFinishNow : UIPopupNotEnough
{
	public enum Type { UPGRADE_UNIT, BUILDING }

	public static bool isEventConfirm;

	public override void Open ()
	{
		base.Open ();
		price = (int)popupData [1];
		UIVariables.AddVar ("quantity", price.ToString ("N0"));
		title.ProcessString ("NotEnough_Title_FinishNow");
		finishNowLabel.ProcessString ("NotEnough_Label_FinishNow");
		finishNowBtnLabel.text = price.ToString ();
		NGUITools.SetActive (openShopTreasure, false);
		NGUITools.SetActive (finishNowPanel, true);
	}

	public override void EventConfirm ()
	{
		if (!PayGems (price)) return;
		isEventConfirm = true;
		if ((Type)popupData [2] == Type.UPGRADE_UNIT) ((Laboratory)popupData [0]).FinishUpgrade ();
		else ((TileObject)popupData [0]).FinishBuilding (false);
		GameData.EnableSaveGame ();
		isEventConfirm = false;
		ClosePopup ();
	}
}
