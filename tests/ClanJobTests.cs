using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static TileObject.Type;

// Clans, their chat, donations, the leaderboards and friends: from the game screen that the start reaches, through the
// clan castle's buttons, the HUD and the popups as a user clicks them; two or three players share a server stand-in.
public class ClanJobTests
{
	const string MainUI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";

	// A button of the clan castle (a tap on it shows them).
	static void Castle(UIObjectInfo.ButtonType button)
	{
		Player.Tap(Player.Building(CLAN_CASTLE));
		Player.Click(VillageJobTests.Action(button));
	}

	// Text typed into an input of the open popup.
	static void Type(string path, string text) { Player.Popup(path).GetComponent<UIInput>().text = text; }

	static string Label(string path)
	{
		UILabel label = null;
		Assert.True(Player.RunUntil(() => (label = Player.Find(path)?.GetComponent<UILabel>()) != null && label.gameObject.activeInHierarchy, 300), "no label " + path);
		return label.text;
	}

	const string Title = "DragContent/00_0TitleBox/Child/";

	// The player's gold as a rich village has it (a clan costs 40000).
	static void Rich()
	{
		HUDUser.Instance.SetMaxGoldCapacity(100000);
		HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, 50000, false);
	}

	// A new clan of this name, from the castle's clan button and the clan popup's create tab: the my-clan tab shows it.
	public static void Create(string name, int policyClicks = 0)
	{
		Castle(UIObjectInfo.ButtonType.CLAN);
		Player.Click(Player.Popup("PopupClan/Tabs/0"));
		Type("PopupClan/ClanContent/Name", name);
		Type("PopupClan/ClanContent/Description", "We win");
		for (int i = 0; i < policyClicks; i++) Player.Click(Player.Popup("PopupClan/ClanContent/Policy/BtnNext"));
		Player.Click(Player.Popup("PopupClan/ClanContent/BtnSave"));
		MyClan(name);
	}

	// The my-clan tab of the clan popup, once this clan is loaded: its title box (looked for once it is there: a blank
	// prefab's search makes what it does not find).
	static Transform MyClan(string name)
	{
		Func<Transform> table = () => UIPopup.Instance.popupClan?.transform.Find("MyClanContent/DragContent");
		Assert.True(Player.RunUntil(() => global::Clan.current?.name == name && UIClan.Instance.CurrentTab == UIClan.TabType.CLAN_CASTLE_MY_CLAN && table()?.childCount > 0, 300), Player.Log.ToString());
		return table().Find("00_0TitleBox/Child");
	}

	[Fact]
	public void AClanIsCreatedForItsGoldFromTheCastleAndItsLeaderEditsIt()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("clan-create");
		try
		{
			Rich();
			int gold = HUDUser.Instance.GetGold();
			Create("Lions", 2);   // by request
			Transform title = MyClan("Lions");
			Assert.Equal(("Lions", "We win", "1/50"), (title.Find("TextAlignLeft/ClanName").GetComponent<UILabel>().text, title.Find("TextAlignLeft/Description").GetComponent<UILabel>().text,
				title.Find("TextAlignRight/LblMembers").GetComponent<UILabel>().text));
			Assert.Equal(gold - GameConstants.CREATE_CLAN_COST, HUDUser.Instance.GetGold());
			GameServer.Account me = server.Accounts[AccountManager.userId];
			GameServer.Clan kept = Assert.Single(server.ClanList);
			Assert.Equal(("Lions", ClanPolicy.REQUEST, kept.Id, (int)JSONClanRole.Leader), (kept.Name, kept.Policy, me.ClanId, me.ClanRole));

			// The leader's edit button: a new description and the trophies asked for.
			Player.Click(title.Find("ButtonGrid/02_BtnEdit").GetComponent<UIButtonMessage>());
			Assert.Equal("We win", Player.Popup("PopupClan/ClanContent/Description").GetComponent<UIInput>().text);
			Type("PopupClan/ClanContent/Description", "We win more");
			Player.Click(Player.Popup("PopupClan/ClanContent/Trophies/BtnNext"));
			Player.Click(Player.Popup("PopupClan/ClanContent/BtnSave"));
			Assert.True(Player.RunUntil(() => kept.Description == "We win more", 60));
			Assert.Equal((100, "Lions"), (kept.RequiredTrophies, AccountManager.clanName));
		}
		finally { server.Stop(); }
	}
}
