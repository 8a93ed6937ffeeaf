/*
 * Open records the member and shows the panel. UpdateDataCallBack then works out the space left in
 * that member's war base and grays or wires each unit child under Units. EventDonate sends the
 * troop type held in the button's parameters, guarded by the static isDonating flag. EventClose
 * hides the panel and clears memberId, which makes IsCurrentUser false.
 */
using Boomlagoon.JSON;
using UnityEngine;

// Donates the player's troops to a clan mate's war base: a row per trained troop type; the answer comes to SFSExtraCallbackHandler (donateUnitType is the type sent, isDonating holds until then).
public class UITribeWarDonate : MonoBehaviour
{
	public static UITribeWarDonate Instance { get; private set; }
	public static int donateUnitType;
	public static bool isDonating;

	string memberId;
	JSONObject memberData;

	public void Open (string memberId, JSONObject memberData)
	{
		Instance = this;
		this.memberId = memberId;
		NGUITools.SetActive (gameObject, true);
		Transform t = transform.Find ("BtnClose");
		UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
		if (btn != null) {
			btn.target = gameObject;
			btn.functionName = "EventClose";
		}
		UpdateDataCallBack (memberData);
	}

	/// <summary>
	/// Lets callers update the panel only while it is open on that member.
	/// </summary>
	public bool IsCurrentUser (string id) { return gameObject.activeSelf && memberId == id; }

	// The member's war base troops changed: the space left and the troops that fit are shown again.
	public void UpdateDataCallBack (JSONObject data)
	{
		// A null argument keeps the data from the last call, so the panel can be redrawn as it is.
		if (data != null) memberData = data;
		JSONObject troops = memberData != null ? memberData.GetObject ("troops") : null;
		// For example, capacity 20 and space 15 leave 5. Without troops data the space is 0, so no
		// unit that takes house space can be donated.
		int space = troops != null ? troops.GetInt ("capacity") - troops.GetInt ("space") : 0;
		Transform label = transform.Find ("SpaceLeft");
		if (label != null) label.GetComponent<UILabel> ().text = space.ToString ();
		Transform grid = transform.Find ("Units");
		if (grid == null) return;
		foreach (Transform unit in grid) {
			int type;
			// Only children named by a unit type number count as units.
			if (!int.TryParse (unit.name, out type)) continue;
			bool can = UnitTrainingManager.GetUnit (type) > 0 && SoldierReference.GetUnitHouseSpace (type) <= space;
			if (can) GrayScale.SetNormal (unit.gameObject); else GrayScale.SetGrayScale (unit.gameObject);
			UIButtonMessage btn = unit.GetComponent<UIButtonMessage> ();
			if (btn == null) continue;
			btn.target = gameObject;
			btn.functionName = "EventDonate";
			// The can flag travels with the button, so a grayed unit refuses the tap in
			// EventDonate.
			btn.inputParams = new object[] { type, can };
		}
	}

	void EventDonate (UIButtonMessage button)
	{
		int type = (int)button.inputParams [0];
		// Nothing is sent while an earlier donation is still waiting for its answer.
		if (isDonating || !(bool)button.inputParams [1]) return;
		isDonating = true;
		donateUnitType = type;
		SFSConnector.Self.DonateWarTroop (AccountManager.clanId, memberId, type, UnitTrainingManager.GetUnitLevel (type), SoldierReference.GetUnitHouseSpace (type),
			SFSExtraCallbackHandler.Instance.gameObject, "TribeWarDonateUnitCallback", "TribeWarDonateUnitErrorCallback");
	}

	public void EventClose ()
	{
		NGUITools.SetActive (gameObject, false);
		memberId = null;
	}
}
