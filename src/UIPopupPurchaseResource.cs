/*
 * Init sets the UI variables quantity and resourceType before it builds the content text, since
 * GetProcessString fills them into that label. The OK button shows data[3] gems. EventConfirm pays
 * those gems, adds the missing amount of the resource, closes, and then goes on with the request
 * named by the Type.
 */
using UnityEngine;

// Resources are short: offers the missing amount for gems and then does what was asked. Data: the Type, the object asking, the resource, the gem price, the amount, and for spells or lab upgrades what is made.
public class UIPopupPurchaseResource : Popup
{
	/// <summary>
	/// RESOURCE has no case in EventConfirm, so the gems are paid and the resource is added, and
	/// nothing else follows.
	/// </summary>
	public enum Type { NEW_BUILDING, UPGRADE, REMOVE_OBSTACLE, UPGRADE_WALLS, REARM, CREATE_SPELL, UPGRADE_ITEM, FIND_A_MATCH, RESOURCE }

	object[] data;

	public override void Init (object[] data)
	{
		this.data = data;
		WireButtons ("EventConfirm");
		HUDUser.UseResource resource = (HUDUser.UseResource)data [2];
		UIVariables.AddVar ("quantity", ((int)data [4]).ToString ("N0"));
		// The second argument is true only for an amount above one: 1 gives false and 500 gives
		// true.
		UIVariables.AddVar ("resourceType", HUDUser.Instance.GetResourceName (resource, (int)data [4] > 1));
		Transform label = thisTransform.Find ("Content");
		if (label != null) label.GetComponent<UILabel> ().text = StringProcessor.GetProcessString ("NotEnough_Label_PurchaseResource");
		label = thisTransform.Find ("BtnOK/Label");
		if (label != null) label.GetComponent<UILabel> ().text = ((int)data [3]).ToString ();
	}

	void EventConfirm ()
	{
		int gems = (int)data [3];
		if (!PayGems (gems)) return;
		Type type = (Type)data [0];
		object asking = data [1];
		HUDUser.Instance.AddResource ((HUDUser.UseResource)data [2], (int)data [4], false);
		// The resource is added before the request goes on, so the resumed action finds enough of
		// it.
		CloseNoAnimation (false, true, false);
		switch (type) {
		case Type.NEW_BUILDING: ((TileObject)asking).ConfirmPurchase (); break;
		// An upgrade goes back through the free builder check, with UPGRADE passed as the reason.
		case Type.UPGRADE: ((TileObject)asking).CheckFreeBuilder (Type.UPGRADE); break;
		case Type.REMOVE_OBSTACLE: ((Obstacle)asking).Remove ((TileObject)asking); break;
		case Type.UPGRADE_WALLS: ((WallMover)asking).CheckUpgradeWalls (); break;
		case Type.REARM: ((TileObject)asking).Rearm (); break;
		// Spells read data[6]. Lab upgrades read both data[5] and data[6], so the data for these
		// types must hold those indices.
		case Type.CREATE_SPELL: UIPopupCreateSpells.Instance.AddSpellToCreatingList ((SpellLevelReference)data [6]); break;
		case Type.UPGRADE_ITEM: UIPopupResearch.Instance.DoUpgradeItem ((SoldierLevelReference)data [5], (SpellLevelReference)data [6]); break;
		case Type.FIND_A_MATCH: UICampaign.Instance.DoOpenAttackScreen (false, Global.isOnFightScreen, true, gems); break;
		}
		GameData.EnableSaveGame ();
	}
}
