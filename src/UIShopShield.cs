using System;
using UnityEngine;

// The shield tab of the shop: a shield bought with gems keeps attackers away until its time runs out; starting an attack ends it.
public class UIShopShield : Shop
{
	public enum ShieldType { SHIELD_1_DAY, SHIELD_2_DAYS, SHIELD_1_WEEK }

	public class ShieldInfo
	{
		public ShieldType type;
		public int hours, gemPrice;

		public ShieldInfo (ShieldType type, int hours, int gemPrice)
		{
			this.type = type;
			this.hours = hours;
			this.gemPrice = gemPrice;
		}
	}

	static readonly ShieldInfo[] SHIELDS = { new ShieldInfo (ShieldType.SHIELD_1_DAY, 24, 100), new ShieldInfo (ShieldType.SHIELD_2_DAYS, 48, 150), new ShieldInfo (ShieldType.SHIELD_1_WEEK, 168, 250) };

	public static UIShopShield Instance { get; private set; }

	public ShieldInfo shieldInfo;
	UIButtonMessage backBtn;

	public override void Init (GameObject obj)
	{
		Instance = this;
		numItem = 0;
		listBuildingIndexs = new TileObject.Type[0];
		base.Init (obj);
		Transform back = thisTransform.Find ("UICamera/Anchor/Panel/TopPanel/BtnBack/Btn");
		backBtn = back != null ? back.GetComponent<UIButtonMessage> () : null;
		for (int i = 0; i < SHIELDS.Length; i++) {
			GameObject item = NGUITools.AddChild (tableTransform.gameObject, Resources.Load (Global.uiPrefabPath + "Shop/ShieldItem", typeof(GameObject)) as GameObject);
			item.name = Utils.GetSortCharacters (i) + "_" + SHIELDS [i].type;
			Transform label = item.transform.Find ("Price/Label");
			if (label != null) label.GetComponent<UILabel> ().text = SHIELDS [i].gemPrice.ToString ();
			UIButtonMessage btn = item.GetComponent<UIButtonMessage> ();
			if (btn == null) continue;
			btn.target = gameObject;
			btn.functionName = "EventSelectShield";
			btn.inputParams = new object[] { i };
		}
		table.Reposition ();
	}

	public new void Open (bool fromMainScreen)
	{
		if (backBtn != null) NGUITools.SetActive (backBtn.gameObject, !fromMainScreen);
		base.Open (fromMainScreen);
	}

	// Asks to confirm the purchase of the shield chosen.
	void EventSelectShield (UIButtonMessage button)
	{
		shieldInfo = SHIELDS [(int)button.inputParams [0]];
		GameObject go = NGUITools.AddChild (UIPopup.Instance.popupParent, Resources.Load (Global.uiPrefabPath + "Popup/PopupPurchaseShield", typeof(GameObject)) as GameObject);
		UIPopupPurchaseSheild popup = go.GetComponent<UIPopupPurchaseSheild> ();
		popup.Init (new object[] { HUDUser.UseResource.GEM, shieldInfo.gemPrice });
		popup.Open ();
	}

	// The gems are taken by the confirm popup; the shield runs from now, or on from the one still running.
	public void DoPurchaseShield ()
	{
		DateTime now = SFSConnector.GetCurrentServerTime ();
		DateTime? active = HUDUser.Instance.GetShieldActiveTime ();
		DateTime from = active.HasValue && active.Value > now ? active.Value : now;
		HUDUser.Instance.SetShieldActiveTime (from.AddHours (shieldInfo.hours));
		Manager.gameData.Save (true);
		UIManager.Instance.UpdateShieldTime ();
	}

	// The shield ends; the next save takes it to the server.
	public static void DisableShield ()
	{
		HUDUser.Instance.SetShieldActiveTime (null);
		GameData.EnableSaveGame ();
		if (UIManager.Instance != null) UIManager.Instance.UpdateShieldTime ();
	}

	public static int GetSecondsShieldTimeLeft ()
	{
		DateTime? active = HUDUser.Instance.GetShieldActiveTime ();
		return active.HasValue ? Math.Max (0, (int)(active.Value - SFSConnector.GetCurrentServerTime ()).TotalSeconds) : 0;
	}

	// The time left as text, or null when no shield runs.
	public static string GetShieldTimeLeft ()
	{
		int seconds = GetSecondsShieldTimeLeft ();
		return seconds > 0 ? Utils.GetTime (seconds, 2) : null;
	}
}
