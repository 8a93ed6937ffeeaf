using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The account, the game services, purchases, the server link, and the reminders and notices, from the game screen that
// the start reaches, done as a user does them; the server stand-in keeps what they change.
public class ServiceJobTests
{
	const string MainUI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";

	static int KeptGems(GameServer.Server server) { return (int)JsonNode.Parse(server.Accounts[AccountManager.userId].GameState)["HUD"]["hInfo"][5]; }

	[Fact]
	public void AGemPackIsBoughtOnlyWhenTheStorePaidAndTheServerCreditsTheOrderItCompleted()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("purchase");
		try
		{
			Player.Click(MainUI + "TopRight/Table/04_Gem/BtnAddGem", "OpenShopTreasure");
			UIShopTreasure shop = UIManager.Instance.uiShop.uiShopTreasure;
			Transform pack = shop.table.children.Find(t => t.Find("Child/Icon").GetComponent<UISprite>().spriteName == "Store_Icon_Pearl01");
			Assert.Equal(6, shop.table.children.Count(t => t.Find("Child/Icon").GetComponent<UISprite>().spriteName.StartsWith("Store_Icon_Pearl")));

			// Unpaid (the store answers so): no gems, nothing sent.
			Player.Click(pack.GetComponent<UIButtonMessage>());
			Engine.Run(5);
			Assert.False(shop.purchasingPopup.activeSelf);
			Assert.Equal(250, HUDUser.Instance.GetGem());
			Assert.Equal(250, KeptGems(server));

			// Paid: the receipt goes to the server, which credits the pack's 500 gems.
			GoogleIAB.testPurchaseSucceeds = true;
			try { Player.Click(pack.GetComponent<UIButtonMessage>()); }
			finally { GoogleIAB.testPurchaseSucceeds = false; }
			Assert.True(Player.RunUntil(() => HUDUser.Instance.GetGem() == 750, 60), Player.Log.ToString());
			Assert.Equal(750, KeptGems(server));
			Assert.Single(server.Accounts[AccountManager.userId].Orders);
			Assert.Equal("[]", TextFileManager.LoadFromFile("purchases"));
			Assert.Equal(1, Player.Exceptions());   // the signature check's
		}
		finally { server.Stop(); }
	}

	// What a user types into an input of the settings popup.
	static void Type(UIPopupSetting setting, string input, string text) { setting.transform.Find("Email/Popup/" + input).GetComponent<UIInput>().text = text; }

	// A click on a button that shows a part of the popup.
	static void Press(UIPopupSetting setting, string button)
	{
		GameObject b = setting.transform.Find(button).gameObject;
		Assert.True(Player.RunUntil(() => b.activeInHierarchy && !Global.isAnimatingPopup, 60), "button not shown: " + button);
		b.SendMessage("OnClick");
		Engine.Run(2);
	}

	static UIPopupSetting Settings()
	{
		Player.Click(MainUI + "BottomRight/BtnSetting", "OpenSetting");
		return (UIPopupSetting)UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.SETTINGS);
	}

	static bool Shown(UIPopupSetting setting, string part) { return setting.transform.Find("Email/Popup/" + part).gameObject.activeSelf; }

	// The first device: an email and a password added to the account in the settings, and a reset of it asked for.
	public static string AddEmail()
	{
		GameServer.Server server = Player.Village("account-first");
		try
		{
			UIPopupSetting setting = Settings();
			Press(setting, "Email/BtnAddEmail");
			Type(setting, "AddEmailPopUp/EmailInput", " Ann@Example.com");
			Type(setting, "AddEmailPopUp/PasswordInput", "secret");
			Type(setting, "AddEmailPopUp/ConfirmPasswordInput", "secret");
			Player.Click(setting.transform.Find("Email/Popup/AddEmailPopUp/BtnOK").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => !Shown(setting, "AddEmailPopUp"), 60));
			Assert.Equal("Settings_ChangeEmail", setting.transform.Find("Email/BtnAddEmail/Label").GetComponent<UILocalize>().key);
			GameServer.Account me = server.Accounts[AccountManager.userId];
			Assert.Equal(("ann@example.com", "secret"), (me.Email, me.Password));

			Press(setting, "Email/BtnResetPassword");
			Type(setting, "ResetCodePopup/EmailInput", "ann@example.com");
			Player.Click(setting.transform.Find("Email/Popup/ResetCodePopup/BtnOK").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => Shown(setting, "ResetPasswordSucceededPopup"), 60));
			Assert.Equal("ann@example.com", setting.transform.Find("Email/Popup/ResetPasswordSucceededPopup/Email").GetComponent<UILabel>().text);
			Assert.Matches("^[0-9]{6}$", me.ResetCode);
			return me.Id;
		}
		finally { server.Stop(); }
	}

	// The second device: not signed in to the game service, its village by email is refused; a wrong password is refused;
	// the right one loads the first device's village, and the game starts again as that player.
	public static string LoadByEmail()
	{
		GameServer.Server server = Player.Village("account-second");
		try
		{
			UIPopupSetting setting = Settings();
			Player.Click(setting.btnAccount);
			Assert.Equal(Localization.instance.Get("Settings_LoginToGooglePlayText"), GameTest.FlyText());
			Assert.Null(UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.LOAD_VILLAGE_BY_EMAIL));

			Player.Click(setting.transform.Find("Email/BtnLoadEmail").GetComponent<UIButtonMessage>());
			Type(setting, "LoadEmailPopUp/EmailInput", "ann@example.com");
			Type(setting, "LoadEmailPopUp/PasswordInput", "guess");
			UIButtonMessage load = setting.transform.Find("Email/Popup/LoadEmailPopUp/BtnOK").GetComponent<UIButtonMessage>();
			Player.Click(load);
			Assert.True(Player.RunUntil(() => Shown(setting, "InvalidLoadEmailPopup"), 60));
			string second = AccountManager.userId;

			Type(setting, "LoadEmailPopUp/PasswordInput", "secret");
			Player.Click(load);
			Player.Relogin();
			Assert.NotEqual(second, AccountManager.userId);
			return AccountManager.userId;
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void AnEmailAndPasswordAddedInTheSettingsLoadTheVillageOnAnotherDeviceButAWrongPasswordIsRefused()
	{
		if (Player.Elsewhere()) return;
		Player.NewWorld("account");
		string first = (string)Player.Again(typeof(ServiceJobTests), nameof(AddEmail));
		Assert.Equal(first, (string)Player.Again(typeof(ServiceJobTests), nameof(LoadByEmail)));
	}

	// The first device: the settings' link-device button shows this account's code.
	public static string ShowLinkCode()
	{
		GameServer.Server server = Player.Village("link-first");
		try
		{
			Player.Click(Settings().btnLinkDevice);
			Transform code = Player.Popup("PopupLinkDevice/Code").transform;
			Assert.True(Player.RunUntil(() => code.GetComponent<UILabel>().text != "", 60));
			Assert.False(code.parent.Find("Input").gameObject.activeSelf);
			Assert.Equal(server.Accounts[AccountManager.userId].LinkCode, code.GetComponent<UILabel>().text);
			return AccountManager.userId + " " + code.GetComponent<UILabel>().text;
		}
		finally { server.Stop(); }
	}

	// The second device: the settings' sign-in button, a wrong code refused with the game's message, the right one loads
	// the first device's village.
	public static string EnterLinkCode()
	{
		GameServer.Server server = Player.Village("link-second");
		try
		{
			string code = Environment.GetEnvironmentVariable("LINK_CODE");   // read off the first device's screen
			Player.Click(Settings().transform.Find("ContentSetting/BtnSignIn").GetComponent<UIButtonMessage>());
			UIInput input = Player.Popup("PopupLinkDevice/Input").GetComponent<UIInput>();
			input.text = code == "123456" ? "654321" : "123456";
			Player.Click(Player.Popup("PopupLinkDevice/BtnLoad"));
			Assert.True(Player.RunUntil(() => GameTest.FlyText() == ServerError.ToString(ServerError.DATA_NOT_FOUND), 60));
			input.text = code;
			Player.Click(Player.Popup("PopupLinkDevice/BtnLoad"));
			Player.Relogin();
			Assert.Equal("", server.Accounts[AccountManager.userId].LinkCode);   // used once
			return AccountManager.userId;
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void ACodeShownOnOneDeviceAndTypedOnAnotherLoadsTheVillageButAWrongCodeIsRefused()
	{
		if (Player.Elsewhere()) return;
		Player.NewWorld("link");
		string[] first = ((string)Player.Again(typeof(ServiceJobTests), nameof(ShowLinkCode))).Split(' ');
		Environment.SetEnvironmentVariable("LINK_CODE", first[1]);
		Assert.Equal(first[0], (string)Player.Again(typeof(ServiceJobTests), nameof(EnterLinkCode)));
	}

	// Not signed in to the game service (its stand-in never connects): the settings' sign-in button stays "sign in" and the
	// popup closes. A rock removed reaches the first tier of its achievement: the HUD's achievements button lists it, whose
	// row claims its reward and starts the next tier, kept by the server.
	[Fact]
	public void WithoutTheGameServiceAnAchievementReachedInTheVillageIsClaimedInItsRow()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("achievements");
		try
		{
			UIPopupSetting setting = Settings();
			Player.Click(setting.btnGooglePlay);
			Assert.Equal((Localization.instance.Get("GoogleAchivement_Sign_In"), true), (setting.lblGooglePlay.text, setting.canClose));
			Player.Click(setting.transform.Find("BtnClose").GetComponent<UIButtonMessage>());
			Assert.Equal("", server.Accounts[AccountManager.userId].GameServiceId);

			Player.Select(Player.Building(TileObject.Type.SMALL_STONE1));
			Player.Click(VillageJobTests.Action(UIObjectInfo.ButtonType.REMOVE_GOLD));
			Player.Wait(server, TimeSpan.FromSeconds(11));
			int gems = HUDUser.Instance.GetGem();
			Player.Click(MainUI + "TopLeft/BtnAchievements", "OpenAchievements");
			AchievementRow row = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.ACHIEVEMENTS).transform.Find("ScrollView/Table/" + Utils.GetSortCharacters(3) + "_AchievementRowSmall").GetComponent<AchievementRow>();
			Assert.Equal(("Icon_Cresent", "BattleEnd_Cresent_Slot"), (row.stars[0].spriteName, row.stars[1].spriteName));
			Player.Click(row.claimRewardMsg);
			Assert.Equal(gems + 5, HUDUser.Instance.GetGem());
			Assert.False(row.claimRewardMsg.gameObject.activeSelf);
			Assert.Equal(0.2f, row.progressBar.sliderValue, 3);   // 1 of the next tier's 5
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Assert.True(Player.RunUntil(() => server.Accounts[AccountManager.userId].Achievements.Contains("{\"type\":3,\"quantity\":1,\"level\":2,\"state\":0}"), 30), server.Accounts[AccountManager.userId].Achievements);
		}
		finally { server.Stop(); }
	}

	// The connection is lost: the game's alert, whose button restarts the game to the login and the village. News published
	// meanwhile come with the village's notices: the news mark; the settings open on the news tab, which lists them and
	// marks them read for the server too.
	[Fact]
	public void ALostConnectionReloadsTheGameAndTheServersNewsAreMarkedAndListed()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("server-link");
		try
		{
			string me = AccountManager.userId;
			Assert.True(Player.RunUntil(() => !BundleManager.downloadingBundles, 300));   // a drop while bundles download waits for them
			var sfs = (Sfs2X.SmartFox)typeof(SFSConnector).GetField("sfs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(SFSConnector.Self);
			sfs.Drop("unknown");
			Assert.True(Player.RunUntil(() => Player.Logged("Alert: " + Localization.instance.Get("ConnectionLost_Title")), 30), Player.Log.ToString());
			Assert.False(SFSConnector.Self.IsConnected());
			server.Publish("Update", "New walls");
			// The alert's button, as the device's alert sends it.
			GameObject.Find("CustomAlertManager").SendMessage("alertViewClickedButton", Localization.instance.Get("TextYes"));
			Player.Relogin();
			Assert.Equal(me, AccountManager.userId);

			Assert.True(Player.RunUntil(() => UIManager.Instance.newNewsNotices == 1, 30));
			Assert.True(UIManager.Instance.helpShiftNotice.activeSelf);
			UIPopupSetting setting = Settings();
			Transform news = setting.transform.Find("ContentNews/DragContent");
			Assert.True(Player.RunUntil(() => news.childCount == 1, 30), Player.Log.ToString());
			Assert.Equal(("Update", "New walls"), (news.GetChild(0).Find("Title").GetComponent<UILabel>().text, news.GetChild(0).Find("Content").GetComponent<UILabel>().text));
			Assert.False(UIManager.Instance.helpShiftNotice.activeSelf);
			Assert.Equal(0, server.Accounts[me].Notices[(int)NoticeReference.Type.NEWS]);
		}
		finally { server.Stop(); }
	}

	// Half an hour in the village, the game asks whether the player is still there; answered, it asks again an hour on;
	// unanswered ten minutes more, the village is saved and the take-a-break alert's reload starts the game again.
	public static string PlayLong()
	{
		GameServer.Server server = Player.Village("reminders");
		try
		{
			Assert.False(UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.SIGN_IN_REMINDER));   // not while the tutorial runs
			Player.Wait(server, TimeSpan.FromMinutes(31));
			Player.StillThere();
			Player.Wait(server, TimeSpan.FromMinutes(61));
			Player.StillThere("BtnClose");   // closed, not confirmed: the check goes on all the same
			Player.Wait(server, TimeSpan.FromMinutes(121));
			Assert.True(Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME), 200));
			Player.Wait(server, TimeSpan.FromSeconds(601));
			Assert.True(Player.RunUntil(() => Player.Logged("Alert: " + Localization.instance.Get("TextTakeBreak")), 60), Player.Log.ToString());
			Assert.False(SFSConnector.Self.IsConnected());
			GameObject.Find("CustomAlertManager").SendMessage("alertViewClickedButton", Localization.instance.Get("BtnReload"));
			Player.Relogin();
			return AccountManager.userId;
		}
		finally { server.Stop(); }
	}

	// The next start, in its first minute: the village shows the sign-in reminder (counted on the device), whose sign-in
	// does not connect (the sign-in stand-in never does) and closes it.
	public static string NextStart()
	{
		GameServer.Server server = Player.Start("reminders", false);
		try
		{
			Player.Login();
			Assert.True(Player.RunUntil(() => UIPopup.Instance != null && UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.SIGN_IN_REMINDER), 600), Player.Log.ToString());
			Assert.Equal(1, PlayerPrefs.GetInt(GoogleAchievement.GoogleSignInReminderKey));
			Player.Click(Player.Popup("PopupSignInReminder/btnSignIn"));
			Assert.True(Player.RunUntil(() => !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.SIGN_IN_REMINDER), 60));
			Assert.False(MyGooglePlay.IsConnectedToGooglePlay());
			return AccountManager.userId;
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void ALongVisitAsksForTheBreakAndTheNextStartRemindsToSignIn()
	{
		if (Player.Elsewhere()) return;
		Player.NewWorld("reminders");
		string id = (string)Player.Again(typeof(ServiceJobTests), nameof(PlayLong));
		Assert.Equal(id, (string)Player.Again(typeof(ServiceJobTests), nameof(NextStart)));
	}

	// A promo code redeemed in the store's app: the store's next look at what the player owns (after a pack bought) replays
	// it to the server, which answers it as a promo; the game's promo popup leads to the decorations.
	[Fact]
	public void APromoCodeRedeemedInTheStoreShowsThePromoPopupWhichLeadsToTheDecorations()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("promo");
		try
		{
			GoogleIAB.testRedeemPromoCode("ba.lum.tribalrivals.pearls.vipdecorationpromo.ar");
			Player.Click(MainUI + "TopRight/Table/04_Gem/BtnAddGem", "OpenShopTreasure");
			Transform pack = UIManager.Instance.uiShop.uiShopTreasure.table.children.Find(t => t.Find("Child/Icon").GetComponent<UISprite>().spriteName == "Store_Icon_Pearl00");
			GoogleIAB.testPurchaseSucceeds = true;
			try { Player.Click(pack.GetComponent<UIButtonMessage>()); }
			finally { GoogleIAB.testPurchaseSucceeds = false; }
			Assert.True(Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PROMO_DECORATION_ANDROID_SUCCESS), 300), Player.Log.ToString());
			Assert.True(Global.isRedeemDecor);
			Assert.Equal(250 + 80, HUDUser.Instance.GetGem());   // the starter pack's gems; the promo gives none
			Assert.Equal(2, server.Accounts[AccountManager.userId].Orders.Count);
			Player.Click(UIPopup.Instance.popupPromoDecorationAndroid.btnOK);
			Assert.True(Player.RunUntil(() => UIManager.Instance.uiShop.uiShopDecorations != null && UIManager.Instance.uiShop.uiShopDecorations.gameObject.activeSelf, 60));
		}
		finally { server.Stop(); }
	}

	// A server that serves no client older than its lowest version: from a league row's profile, a visit to a player whose
	// client is older shows the update popup without its update button; once this client is older too, a clan invitation
	// shows it with the button, which opens the store.
	[Fact]
	public void AVisitOrInvitationFromOrToAClientOlderThanTheServerServesShowsTheUpdatePopup()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("update-game");
		try
		{
			string ann = new ClanJobTests.Other(server, "Ann").Id;   // its client sent no version
			ClanJobTests.Rich();
			ClanJobTests.Create("Lions");
			Player.Click(Player.Popup("PopupClan/BtnClose"));
			UIViewProfile profile = ClanJobTests.LeagueProfile(ann, 2);
			Assert.True(Player.RunUntil(() => profile.lblUsername.text == "Ann", 60));
			foreach (var (lowest, button, text, update) in new[] { (ServerConfig.Instance.GetBuildNumber(), profile.btnVisit, "Lower", false), ("99.0", profile.btnInvite, "Higher", true) })
			{
				server.LowestVersion = lowest;
				Player.Click(button);
				Assert.True(Player.RunUntil(() => UIPopup.Instance.popupUpdateGame != null, 60), Player.Log.ToString());
				UIPopupUpdateGame popup = UIPopup.Instance.popupUpdateGame;
				Assert.Equal(("NotEnough_Label_Interact_" + text + "_Version", update), (popup.contentLabel.key, popup.btnUpdate.gameObject.activeSelf));
				Player.Click(update ? popup.btnUpdate : Player.Popup("PopupUpdateGame/Camera/BtnClose"));
				Assert.True(Player.RunUntil(() => UIPopup.Instance.popupUpdateGame == null, 60));
			}
			Assert.True(Player.Logged("Open URL: https://play.google.com/store/apps/details?id=" + Application.bundleIdentifier));
			Assert.Empty(server.Accounts[ann].Mail);
			Assert.True(Director.Instance.currentScreen is GameScreen);
		}
		finally { server.Stop(); }
	}

	// The first start: a barrack, an army camp and four barbarians, saved.
	public static string Army()
	{
		GameServer.Server server = BattleJobTests.Attacker("rate", 4);
		try
		{
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Assert.True(Player.RunUntil(() => server.Accounts[AccountManager.userId].GameState.Contains("\"units\":[4"), 30));
			return AccountManager.userId;
		}
		finally { server.Stop(); }
	}

	// The next start, the town hall at level 4 with the gold for its next (as the village's save would have it): its upgrade,
	// a won attack, and back home the upgrade done: the game hands the rate popup on to the help desk, once, and the village
	// keeps that it did.
	public static string RateAfterTheUpgrade()
	{
		GameServer.Server server = Player.Start("rate", false);
		try
		{
			GameServer.Account me = server.Accounts.Values.Single();
			JsonNode state = JsonNode.Parse(me.GameState);
			state["Objects"]["bds"].AsArray().First(b => (int)b["ty"] == (int)TileObject.Type.TOWN_HALL)["ti"][3] = 4;
			(state["HUD"]["hInfo"][2], state["HUD"]["hInfo"][7]) = (15000, 4);
			me.GameState = state.ToJsonString();
			Player.Other(server);   // an opponent
			Player.Login();
			Assert.True(Player.RunUntil(() => UIPopup.Instance != null && UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.SIGN_IN_REMINDER), 600), Player.Log.ToString());
			Player.Click(Player.Popup("PopupSignInReminder/btnSignIn"));
			Player.Dialogues();   // the town hall's level brings its dialogue

			VillageJobTests.Upgrade(Player.Building(TileObject.Type.TOWN_HALL), UIObjectInfo.ButtonType.UPGRADE_GOLD);
			FightScreen screen = BattleJobTests.Search();
			PopupResultScript result = BattleJobTests.Fight(screen, 4);
			Assert.True(screen.numStars > 0);
			Player.Wait(server, TimeSpan.FromSeconds(601));
			Player.Click(result.btnReturn);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal(5, Player.Building(TileObject.Type.TOWN_HALL).level);
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(Player.Log.ToString(), "Helpshift rate popup: no help desk here"));
			Player.Wait(server, TimeSpan.FromSeconds(31));
			Assert.True(Player.RunUntil(() => (bool)JsonNode.Parse(me.GameState)["ChapterManager"]["showrate"], 30), me.GameState);
			Assert.True((bool)JsonNode.Parse(me.GameState)["ChapterManager"]["dialogue04:completed"]);
			return me.Id;
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void AWonAttackAndATownHallUpgradedToLevelFiveHandTheRatePopupOnOnce()
	{
		if (Player.Elsewhere()) return;
		Player.NewWorld("rate");
		string id = (string)Player.Again(typeof(ServiceJobTests), nameof(Army));
		Assert.Equal(id, (string)Player.Again(typeof(ServiceJobTests), nameof(RateAfterTheUpgrade)));
	}
}
