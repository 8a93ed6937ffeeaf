using UnityEngine;

// Every builder is busy: offers to finish the building closest to done for gems, then goes on with what was asked. Data: the Type, that building, the building asking, the gem price.
public class UIPopupFreeBuilder : Popup
{
	public enum Type { NEW_BUILDING, UPGRADE_BUILDING, REMOVE_OBSTACLE, UPGRADE_WALLS }

	object[] data;

	public override void Init (object[] data)
	{
		this.data = data;
		WireButtons ("EventConfirm");
		Transform label = thisTransform.Find ("BtnOK/Label");
		if (label != null) label.GetComponent<UILabel> ().text = ((int)data [3]).ToString ();
	}

	void EventConfirm ()
	{
		if (!PayGems ((int)data [3])) return;
		((TileObject)data [1]).FinishBuilding (false);
		ClosePopup ();
		TileObject asking = (TileObject)data [2];
		switch ((Type)data [0]) {
		case Type.NEW_BUILDING: asking.Purchase (); break;
		case Type.UPGRADE_BUILDING: asking.DoUpgrade (); break;
		case Type.REMOVE_OBSTACLE: ((Obstacle)asking).Remove (asking, false); break;
		case Type.UPGRADE_WALLS: ObjectManager.Instance.wallMover.UpgradeWalls (); break;
		}
		GameData.EnableSaveGame ();
	}
}
