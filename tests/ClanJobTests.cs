using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;
using static TileObject.Type;
using Cmd = ClientUserRequestCommandId;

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

	// Another player without a device, on a client of its own: its commands reach the server stand-in as the game sends
	// them, and it keeps the messages pushed to it.
	public sealed class Other
	{
		readonly SmartFox sfs = new SmartFox();
		public readonly string Id;
		public readonly List<ISFSObject> Private = new List<ISFSObject>();
		public readonly List<string> Public = new List<string>();
		ISFSObject answer;

		public Other(GameServer.Server server, string id = "")
		{
			sfs.AddEventListener(SFSEvent.LOGIN, e => answer = (ISFSObject)e.Params["data"]);
			sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => answer = (ISFSObject)e.Params["params"]);
			sfs.AddEventListener(SFSEvent.PRIVATE_MESSAGE, e => Private.Add((ISFSObject)e.Params["data"]));
			sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, e => Public.Add((string)e.Params["message"]));
			sfs.Connect(GameServer.Server.Host, server.Port);
			sfs.Send(new LoginRequest(id, ServerConfig.Instance.GetZonePassword(), ServerConfig.Instance.GetZoneName(), new SFSObject()));
			sfs.ProcessEvents();
			Id = answer.GetUtfString("userId");
		}

		// A command with its fields (names and values, strings or ints); the answer's error code.
		public int Send(string service, Cmd command, params object[] fields)
		{
			var q = new SFSObject();
			q.PutInt("commandId", (int)command);
			q.PutLong("timeStamp", 0);
			for (int i = 0; i < fields.Length; i += 2)
				if (fields[i + 1] is int n) q.PutInt((string)fields[i], n); else q.PutUtfString((string)fields[i], (string)fields[i + 1]);
			sfs.Send(new ExtensionRequest(service, q));
			sfs.ProcessEvents();
			return answer.GetInt("errorCode");
		}

		public void Read() { sfs.ProcessEvents(); }

		public int CreateClan(string name, int policy) { return Send(GameServer.Server.CLAN, Cmd.CREATE_CLAN, "name", name, "description", "", "symbol", 1, "joinPolicy", policy, "requiredTrophies", 0); }
	}

	// The OK of an open confirm popup.
	static void Confirm(UIPopup.PopupType type)
	{
		Assert.True(Player.RunUntil(() => UIPopup.Instance.GetOpeningPopup(type) != null, 60), "no popup " + type);
		Player.Click(UIPopup.Instance.GetOpeningPopup(type).transform.Find("BtnOK").GetComponent<UIButtonMessage>());
	}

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

	// The clans that the castle's clan button finds by a part of their names, a row each.
	static Transform Search(string text)
	{
		Type("PopupClan/SearchClanContent/SearchBox/TxtSearchBox", text);
		Player.Click(Player.Popup("PopupClan/SearchClanContent/SearchBox/BtnSearch"));
		Assert.True(Player.RunUntil(() => global::Clan.searchedClans.Count > 0, 60));
		return UIClan.Instance.transform.Find("SearchClanContent/DragContent");
	}

	// A found clan's row tapped: the clan shown, loaded; its join button.
	static UIButtonMessage View(Transform table, int row, string name)
	{
		Player.Click(table.Find(row.ToString()).GetComponent<UIButtonMessage>());
		Assert.True(Player.RunUntil(() => global::Clan.current?.name == name && UIClan.Instance.ccViewClanContent.transform.Find("DragContent").childCount > 0, 60));
		return UIClan.Instance.ccViewClanContent.transform.Find(Title + "ButtonGrid/04_BtnJoin").GetComponent<UIButtonMessage>();
	}

	[Fact]
	public void ClansFoundByNameAreJoinedByTheirPolicyAndLeft()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("clan-join");
		try
		{
			Other ann = new Other(server), bob = new Other(server);
			ann.CreateClan("Lions", ClanPolicy.ANYONE);
			bob.CreateClan("Lionesses", ClanPolicy.REQUEST);
			GameServer.Account me = server.Accounts[AccountManager.userId];
			GameServer.Clan lions = server.ClanList[0], lionesses = server.ClanList[1];

			// The castle's clan button, for a player in no clan: the search. Both found; the one by request asks first.
			Castle(UIObjectInfo.ButtonType.CLAN);
			Transform found = Search("lion");
			Assert.Equal(("Lions", "Lionesses", "PopupClan_ClanContent_Type_InviteOnly"), (found.Find("0/Child/LblClan").GetComponent<UILabel>().text,
				found.Find("1/Child/LblClan").GetComponent<UILabel>().text, found.Find("1/Child/LblClanStatus").GetComponent<UILabel>().text));
			Player.Click(View(found, 1, "Lionesses"));
			Confirm(UIPopup.PopupType.SEND_JOIN_CLAN_REQUEST);
			Assert.True(Player.RunUntil(() => lionesses.Requests.Contains(me.Id), 60));
			bob.Read();
			Assert.Contains(bob.Public, m => m.Contains("\"type\":" + (int)ClanMessage.Type.ASK_TO_JOIN_CLAN) && m.Contains(me.Id));   // the leader sees the request
			Assert.Equal("", me.ClanId);

			// The open clan takes the player at once.
			Player.Click(Player.Popup("PopupClan/BtnBack"));
			Player.Click(View(Search("lions"), 0, "Lions"));
			Assert.True(Player.RunUntil(() => AccountManager.clanId == lions.Id, 300), Player.Log.ToString());
			Assert.Equal((lions.Id, (int)JSONClanRole.Member), (me.ClanId, me.ClanRole));
			Assert.True(Player.RunUntil(() => Player.Logged("FlyText: FlyText_InClan"), 60));
			ann.Read();
			Assert.Contains(ann.Public, m => m.Contains("\"eventType\":" + (int)ClanMessage.EventType.JOIN_CLAN));

			// The my-clan tab's leave button, confirmed.
			Castle(UIObjectInfo.ButtonType.CLAN);
			Player.Click(MyClan("Lions").Find("ButtonGrid/03_BtnLeave").GetComponent<UIButtonMessage>());
			Confirm(UIPopup.PopupType.LEAVE_CLAN);
			Assert.True(Player.RunUntil(() => !AccountManager.HasJoinedClan(), 60));
			Assert.Equal("", me.ClanId);
			Assert.Single(server.Accounts.Values, a => a.ClanId == lions.Id);
		}
		finally { server.Stop(); }
	}
}
