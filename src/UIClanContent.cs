/*
 * Holds the form values in fields; step buttons change them, and Refresh copies them to the labels
 * after each change. Open must run first, because it sets create or edit mode and fills the fields
 * from Clan.current or from defaults. Save in create mode checks gold, then sends the request with
 * callbacks on the UIManager object. In edit mode it sets IsSavingClan, copies the values to
 * SFSExtraCallbackHandler and sends the request with callbacks on that handler.
 */
using UnityEngine;

// The create and edit clan content of the clan popup: name, description, symbol, join policy and the trophies required; Save creates the clan or sends the edit.
public class UIClanContent : MonoBehaviour
{
	/// <summary>
	/// Symbols run from 0 to 19 and wrap around at both ends.
	/// </summary>
	const int SYMBOL_COUNT = 20;

	public static UIClanContent Instance { get; private set; }

	/// <summary>
	/// IsSavingClan blocks a second edit request, and Open clears it. hideOtherTab is set by
	/// UIClan.Open.
	/// </summary>
	public bool IsSavingClan, hideOtherTab;

	UIInput nameInput, descriptionInput;
	UISprite symbolSprite;
	UILabel policyLabel, trophiesLabel;
	int symbol, policy, requiredTrophies;
	bool isCreate;

	public static string GetFlagSpriteName (int symbol) { return "ClanFlag_" + symbol; }

	T Find<T> (string path) where T : Component
	{
		Transform t = transform.Find (path);
		return t != null ? t.GetComponent<T> () : null;
	}

	void Wire (string path, string function, int step)
	{
		UIButtonMessage btn = Find<UIButtonMessage> (path);
		if (btn == null) return;
		btn.target = gameObject;
		btn.functionName = function;
		btn.inputParams = new object[] { step };
	}

	public void Init ()
	{
		Instance = this;
		nameInput = Find<UIInput> ("Name");
		descriptionInput = Find<UIInput> ("Description");
		symbolSprite = Find<UISprite> ("Symbol/Icon");
		policyLabel = Find<UILabel> ("Policy/Label");
		trophiesLabel = Find<UILabel> ("Trophies/Label");
		Wire ("Symbol/BtnPrev", "EventSymbol", -1);
		Wire ("Symbol/BtnNext", "EventSymbol", 1);
		Wire ("Policy/BtnPrev", "EventPolicy", -1);
		Wire ("Policy/BtnNext", "EventPolicy", 1);
		Wire ("Trophies/BtnPrev", "EventTrophies", -100);
		Wire ("Trophies/BtnNext", "EventTrophies", 100);
		Wire ("BtnSave", "EventSave", 0);
	}

	// A new clan starts blank; an edit starts from the clan of the player.
	public void Open (bool create)
	{
		isCreate = create;
		IsSavingClan = false;
		// Edit mode without a current clan falls back to a blank form, the same as create.
		bool edit = !create && Clan.current != null;
		if (nameInput != null) nameInput.text = edit ? Clan.current.name : string.Empty;
		if (descriptionInput != null) descriptionInput.text = edit ? Clan.current.description : string.Empty;
		symbol = edit ? Clan.current.symbol : 0;
		policy = edit ? Clan.current.policy : ClanPolicy.ANYONE;
		requiredTrophies = edit ? Clan.current.requiredTrophies : 0;
		Refresh ();
	}

	void Refresh ()
	{
		if (symbolSprite != null) symbolSprite.spriteName = GetFlagSpriteName (symbol);
		if (policyLabel != null) policyLabel.text = Localization.instance.Get (ClanPolicy.ToLocalizeString (policy));
		if (trophiesLabel != null) trophiesLabel.text = requiredTrophies.ToString ();
	}

	void EventSymbol (UIButtonMessage button)
	{
		// Adding SYMBOL_COUNT before the modulo keeps the result non-negative: symbol 0 with -1
		// gives (0-1+20)%20 = 19, and 19 with +1 gives 0.
		symbol = (symbol + (int)button.inputParams [0] + SYMBOL_COUNT) % SYMBOL_COUNT;
		Refresh ();
	}

	void EventPolicy (UIButtonMessage button)
	{
		// The three policies cycle the same way: 0 with -1 gives 2.
		policy = (policy + (int)button.inputParams [0] + 3) % 3;
		Refresh ();
	}

	void EventTrophies (UIButtonMessage button)
	{
		// Steps of 100, clamped to the range 0 to 4000. An edit can start from any value, so
		// 3950+100 clamps to 4000 and 50-100 clamps to 0.
		requiredTrophies = Mathf.Clamp (requiredTrophies + (int)button.inputParams [0], 0, 4000);
		Refresh ();
	}

	void EventSave ()
	{
		string clanName = nameInput != null ? nameInput.text.Trim () : string.Empty;
		string description = descriptionInput != null ? descriptionInput.text : string.Empty;
		// The name is trimmed and must not be empty; the description is sent as typed. The two
		// flags stop a second request while one is pending.
		if (clanName.Length == 0 || IsSavingClan || UIManager.Instance.isSendingRequest) return;
		if (isCreate) {
			// Gold is only checked here, not spent.
			if (!HUDUser.Instance.CanPurchase (HUDUser.UseResource.GOLD, GameConstants.CREATE_CLAN_COST)) {
				HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get ("FlyText_NotEnoughGold"), Color.red, 0f, 2f);
				return;
			}
			UIManager.Instance.isSendingRequest = true;
			SFSConnector.Self.CreateClan (clanName, description, requiredTrophies, symbol, policy, UIManager.Instance.gameObject, "CreateClanSucceeded", "CreateClanFailed");
			return;
		}
		IsSavingClan = true;
		// The values are stored on the handler before the request, where its callbacks can reach
		// them.
		SFSExtraCallbackHandler handler = SFSExtraCallbackHandler.Instance;
		handler.clanName = clanName;
		handler.description = description;
		handler.symbol = symbol;
		handler.clanType = policy;
		handler.requireTrophy = requiredTrophies;
		SFSConnector.Self.EditClan (clanName, description, requiredTrophies, symbol, policy, handler.gameObject, "EditClanSucceeded", "EditClanFailed");
	}
}
