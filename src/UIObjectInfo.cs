/*
 * Runs the row of action buttons shown for the selected TileObject. Show asks the object for its
 * current button list, activates the matching child of "Buttons" for each ButtonType, wires each
 * to EventClickButton with its type, and lays them out. Update calls Show again whenever the
 * object's list changes. EventClickButton then sends each type to the popup, wall or resource
 * action it stands for. A tutorial filter in ChapterManager.buttonFilter grays out and blocks
 * every button but one, and a single pooled hint arrow is reparented under whichever button it
 * should point at.
 */
using System.Collections.Generic;
using UnityEngine;

// The action buttons under the selected building ("UIObjectInfoPanel"): Show lays out the buttons the building lists, and a tap runs the action of its ButtonType.
public class UIObjectInfo : MonoBehaviour
{
	/// <summary>
	/// Each name is also the child path under "Buttons" that Button looks up, so renaming a value
	/// needs the matching child renamed too.
	/// </summary>
	public enum ButtonType
	{
		INFO, UPGRADE_GOLD, UPGRADE_ELIXIR, UPGRADE_MULTI_WALL_GOLD, UPGRADE_MULTI_WALL_ELIXIR, CANCEL, FINISH_NOW, TRAIN_TROOPS, RESEARCH,
		COLLECT_GOLD, COLLECT_ELIXIR, COLLECT_DARK_ELIXIR, BOOST, IS_BOOSTING, REMOVE_GOLD, REMOVE_ELIXIR, REMOVE_IN_EDIT_MODE, ROTATE_ROW, SELECT_ROW,
		CLAN, REQUEST_TROOPS
	}

	public static UIObjectInfo Instance { get; private set; }
	/// <summary>
	/// Static flags read elsewhere: whether the hint arrow is up, and that training was opened from
	/// this panel.
	/// </summary>
	public static bool IsShowHintArrow, IsOpenTrainingTroops;

	public TileObject currentObj;
	public bool showHighlightArrowClan;

	GameObject panel;
	UITable table;
	Transform hintArrow;
	bool isShowing;
	/// <summary>
	/// Copy of the list the building gave at the last Show; Update compares it with a fresh list to
	/// spot changes.
	/// </summary>
	List<ButtonType> shown = new List<ButtonType> ();

	/// <summary>
	/// Must run before Show and the button helpers, which all use panel; it also starts with the
	/// panel hidden.
	/// </summary>
	public void Init (GameObject panel)
	{
		Instance = this;
		this.panel = panel;
		Transform t = panel.transform.Find ("Buttons");
		table = t != null ? t.GetComponent<UITable> () : null;
		HideAll ();
	}

	Transform Button (ButtonType type)
	{
		return panel.transform.Find ("Buttons/" + type);
	}

	public void Show (TileObject obj, bool refresh = false)
	{
		// Tapping the same building again does nothing while its panel is up; refresh forces a
		// rebuild, as Update does.
		if (obj == null || (isShowing && currentObj == obj && !refresh)) return;
		currentObj = obj;
		// Lets the building update its own button list before it is read.
		obj.ChangeButtonsInfo ();
		List<ButtonType> types = obj.GetUIObjectInfo ();
		// Copied, so later changes to the building's own list show up as a difference in Update.
		shown = new List<ButtonType> (types);
		List<UIButtonMessage> active = new List<UIButtonMessage> ();
		// Walks every ButtonType, so buttons left on for the previous building are hidden; a type
		// with no child under "Buttons" is skipped.
		foreach (ButtonType type in System.Enum.GetValues (typeof(ButtonType))) {
			Transform t = Button (type);
			if (t == null) continue;
			bool show = types.Contains (type);
			NGUITools.SetActive (t.gameObject, show);
			if (!show) continue;
			UIButtonMessage btn = t.GetComponent<UIButtonMessage> ();
			btn.target = gameObject;
			btn.functionName = "EventClickButton";
			btn.inputParams = new object[] { type };
			// During the tutorial only the button it asks for can be used.
			bool allowed = ChapterManager.buttonFilter == null || ChapterManager.buttonFilter == type;
			if (allowed) GrayScale.SetNormal (t.gameObject); else GrayScale.SetGrayScale (t.gameObject);
			// Only usable buttons go to the tutorial's list of active buttons.
			if (allowed) active.Add (btn);
		}
		if (table != null) table.Reposition ();
		NGUITools.SetActive (panel, true);
		isShowing = true;
		if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage ("OnAddToListActiveButtons", active, SendMessageOptions.DontRequireReceiver);
	}

	void EventClickButton (UIButtonMessage button)
	{
		ButtonType type = (ButtonType)button.inputParams [0];
		TileObject obj = currentObj;
		// The tutorial filter is checked again on the tap, so a tap on a grayed button does
		// nothing.
		if (obj == null || ChapterManager.buttonFilter != null && ChapterManager.buttonFilter != type) return;
		switch (type) {
		case ButtonType.INFO: UIManager.Instance.OpenPopupInfo (obj); break;
		case ButtonType.UPGRADE_GOLD:
		case ButtonType.UPGRADE_ELIXIR: UIManager.Instance.OpenPopupUpgrade (obj); break;
		case ButtonType.UPGRADE_MULTI_WALL_GOLD:
		case ButtonType.UPGRADE_MULTI_WALL_ELIXIR:
			// The gold variant selects GOLD, the elixir variant selects WATER.
			ObjectManager.Instance.wallMover.selectedUpgradeResource = type == ButtonType.UPGRADE_MULTI_WALL_GOLD ? HUDUser.UseResource.GOLD : HUDUser.UseResource.WATER;
			ObjectManager.Instance.wallMover.CheckUpgradeWalls ();
			break;
		case ButtonType.CANCEL: obj.CancelUpgrade (); break;
		case ButtonType.FINISH_NOW:
			// The popup gets the building, the gem price of its remaining build time, and BUILDING
			// as its kind.
			UIPopup.Instance.SetContent (UIPopup.PopupType.FINISH_BUILDING_NOW, null, new object[] { obj, UIShop.CalcTimeToGem (obj.GetBuildTimeLeftInt ()), UIPopupFinishNow.Type.BUILDING });
			break;
		case ButtonType.TRAIN_TROOPS:
			IsOpenTrainingTroops = true;
			// Hides the hint arrow unless it is pointing for the clan.
			HideHighlightArrowForTrainImmediate ();
			if (obj is SpellFactory) UIManager.Instance.OpenPopupCreateSpells (obj);   // a factory's brewing is its training
			else UIManager.Instance.OpenPopupTrainTroops (obj);
			break;
		case ButtonType.RESEARCH: UIManager.Instance.OpenPopupResearch (obj); break;
		case ButtonType.COLLECT_GOLD:
		case ButtonType.COLLECT_ELIXIR:
		case ButtonType.COLLECT_DARK_ELIXIR: obj.CollectResource (); break;
		case ButtonType.REMOVE_GOLD:
		// Only an Obstacle may list these two types, or the cast throws; the obstacle passes
		// itself to Remove.
		case ButtonType.REMOVE_ELIXIR: ((Obstacle)obj).Remove (obj); break;
		case ButtonType.REMOVE_IN_EDIT_MODE:
			if (obj is WallMover) ((WallMover)obj).AddWallsBuildingToList ();
			else EditVillageUI.Instance.AddBuildingToList (obj, 1, true, false, false, true);
			// The object went to the edit list, so its panel is closed at once.
			HideImmediately (obj);
			break;
		case ButtonType.ROTATE_ROW: ObjectManager.Instance.wallMover.Rotate (); break;
		case ButtonType.SELECT_ROW: ObjectManager.Instance.wallMover.Capture ((Wall)obj); break;
		case ButtonType.CLAN: UIManager.Instance.OpenPopupClan (true); break;   // the player's clan, else the search for one
		case ButtonType.REQUEST_TROOPS: UIPopup.Instance.SetContent (UIPopup.PopupType.REQUEST_TROOPS, null, null); break;
		}
	}

	public bool IsShowing (TileObject obj) { return isShowing && currentObj == obj; }

	// The panel follows the buttons its building lists (they change when the building's build ends).
	void Update ()
	{
		// Fetches a fresh list from the building every frame while shown; SequenceEqual also
		// compares order, so the same buttons in a new order rebuild the panel too.
		if (isShowing && currentObj != null && !System.Linq.Enumerable.SequenceEqual (shown, currentObj.GetUIObjectInfo ())) Show (currentObj, true);
	}

	public void Hide (TileObject obj, bool animate = true)
	{
		// Hides only for the building on display; a call for another building is ignored.
		if (currentObj != obj) return;
		HideAll ();
		if (ChapterManager.Instance != null) ChapterManager.Instance.SendMessage ("OnHideUIObjectInfo", obj, SendMessageOptions.DontRequireReceiver);
	}

	public void HideImmediately (TileObject obj) { Hide (obj, false); }

	public void HideAll ()
	{
		isShowing = false;
		if (panel != null) NGUITools.SetActive (panel, false);
	}

	// The building itself lists the buttons of the mode (TileObject.ChangeButtonsInfo), so a mode change only hides the panel.
	public void InitForEditMode () { HideAll (); }

	public void InitForNormalMode () { HideAll (); }

	/// <summary>
	/// Grays and disables, or restores, one button without hiding it.
	/// </summary>
	void SetButtonEnabled (ButtonType type, bool on)
	{
		Transform t = panel != null ? Button (type) : null;
		if (t == null) return;
		if (on) GrayScale.SetNormal (t.gameObject); else GrayScale.SetGrayScale (t.gameObject);
		UIButtonMessage btn = t.GetComponent<UIButtonMessage> ();
		if (btn != null) btn.enabled = on;
	}

	public void EnableBtnCollectGold () { SetButtonEnabled (ButtonType.COLLECT_GOLD, true); }

	public void DisableBtnCollectGold () { SetButtonEnabled (ButtonType.COLLECT_GOLD, false); }

	public void EnableBtnCollectElixir () { SetButtonEnabled (ButtonType.COLLECT_ELIXIR, true); }

	public void DisableBtnCollectElixir () { SetButtonEnabled (ButtonType.COLLECT_ELIXIR, false); }

	public void EnableBtnCollectDarkElixir () { SetButtonEnabled (ButtonType.COLLECT_DARK_ELIXIR, true); }

	public void DisableBtnCollectDarkElixir () { SetButtonEnabled (ButtonType.COLLECT_DARK_ELIXIR, false); }

	// The hint arrow points at a button of the panel.
	void ShowHintArrow (ButtonType type)
	{
		Transform t = panel != null ? Button (type) : null;
		if (t == null) return;
		// One arrow is spawned from the pool the first time and then moved between buttons.
		if (hintArrow == null) hintArrow = MyPoolManager.Spawn ("HintArrow");
		// Reparented under the button and placed at its origin, so it follows the button in the
		// layout.
		NGUITools.AddChildNoInstantiate (t.gameObject, hintArrow.gameObject, false);
		hintArrow.localPosition = Vector3.zero;
		NGUITools.SetActive (hintArrow.gameObject, true);
		IsShowHintArrow = true;
	}

	void HideHintArrow ()
	{
		if (hintArrow != null) NGUITools.SetActive (hintArrow.gameObject, false);
		IsShowHintArrow = false;
	}

	void ShowHighlightArrowForClan ()
	{
		showHighlightArrowClan = true;
		ShowHintArrow (ButtonType.INFO);
	}

	public void HideHighlightArrowForClan ()
	{
		// Does nothing unless the arrow was shown for the clan.
		if (!showHighlightArrowClan) return;
		showHighlightArrowClan = false;
		HideHintArrow ();
	}

	public void ShowHighlightArrowForTrain () { ShowHintArrow (ButtonType.TRAIN_TROOPS); }

	public void HideHighlightArrowForTrainImmediate ()
	{
		// The clan arrow takes priority: while it shows, the training path leaves it up.
		if (!showHighlightArrowClan) HideHintArrow ();
	}
}
