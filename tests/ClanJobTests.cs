using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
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
		Player.Select(Player.Building(CLAN_CASTLE));
		Player.Click(VillageJobTests.Action(button));
	}

	// Text typed into an input of the open popup.
	static void Type(string path, string text) { Player.Popup(path).GetComponent<UIInput>().text = text; }

	const string Title = "DragContent/00_0TitleBox/Child/";

	// Another player without a device, on a client of its own: its commands reach the server stand-in as the game sends
	// them, and it keeps the messages pushed to it.
	public sealed class Other
	{
		readonly SmartFox sfs = new SmartFox();
		readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
		public readonly string Id;
		public readonly List<ISFSObject> Private = new List<ISFSObject>();
		public readonly List<string> Public = new List<string>();
		ISFSObject answer;

		public Other(GameServer.Server server, string name = "", string id = "")
		{
			sfs.AddEventListener(SFSEvent.LOGIN, e => answer = (ISFSObject)e.Params["data"]);
			sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => answer = (ISFSObject)e.Params["params"]);
			sfs.AddEventListener(SFSEvent.PRIVATE_MESSAGE, e => Private.Add((ISFSObject)e.Params["data"]));
			sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, e => Public.Add((string)e.Params["message"]));
			sfs.AddEventListener(SFSEvent.ROOM_JOIN, e => rooms[((Room)e.Params["room"]).GroupId] = (Room)e.Params["room"]);
			sfs.Connect(GameServer.Server.Host, server.Port);
			sfs.Send(new LoginRequest(id, ServerConfig.Instance.GetZonePassword(), ServerConfig.Instance.GetZoneName(), new SFSObject()));
			sfs.ProcessEvents();
			Id = answer.GetUtfString("userId");
			if (name != "") server.Accounts[Id].Name = name;
		}

		// A command with its fields (names and values: strings, ints, bools or bytes); the answer's error code.
		public int Send(string service, Cmd command, params object[] fields)
		{
			var q = new SFSObject();
			q.PutInt("commandId", (int)command);
			q.PutLong("timeStamp", 0);
			for (int i = 0; i < fields.Length; i += 2)
				if (fields[i + 1] is int n) q.PutInt((string)fields[i], n);
				else if (fields[i + 1] is bool b) q.PutBool((string)fields[i], b);
				else if (fields[i + 1] is byte[] bytes) q.PutByteArray((string)fields[i], new Sfs2X.Util.ByteArray(bytes));
				else q.PutUtfString((string)fields[i], (string)fields[i + 1]);
			sfs.Send(new ExtensionRequest(service, q));
			sfs.ProcessEvents();
			return answer.GetInt("errorCode");
		}

		public void Read() { sfs.ProcessEvents(); }

		// A chat message in the room of this group ("clan", "freeclan"), as ClanMessage writes it.
		public void Say(string group, string name, string text)
		{
			sfs.Send(new PublicMessageRequest("{\"type\":0,\"clanGroupId\":\"" + group + "\",\"senderId\":\"" + Id + "\",\"senderName\":\"" + name + "\",\"text\":\"" + text
				+ "eom\",\"serverTime\":\"" + DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss") + "\"}", null, rooms[group]));
		}

		public int CreateClan(string name, int policy, int trophies = 0) { return Send(GameServer.Server.CLAN, Cmd.CREATE_CLAN, "name", name, "description", "", "symbol", 1, "joinPolicy", policy, "requiredTrophies", trophies); }
	}

	// The OK of an open confirm popup.
	public static void Confirm(UIPopup.PopupType type)
	{
		Assert.True(Player.RunUntil(() => UIPopup.Instance.GetOpeningPopup(type) != null, 60), "no popup " + type);
		Player.Click(UIPopup.Instance.GetOpeningPopup(type).transform.Find("BtnOK").GetComponent<UIButtonMessage>());
	}

	// The player's gold as a rich village has it (a clan costs 40000).
	public static void Rich()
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
	public void AClanIsCreatedForItsGoldFromTheCastleAndItsLeaderEditsItAndAnswersJoinRequestsFromTheChat()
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
			Assert.True(Player.RunUntil(() => Player.Find(Chat + "Container/ClanInfo/Name").GetComponent<UILabel>().text == "Lions", 60));   // over the chat

			// The leader's edit button: a new description and the trophies asked for.
			Player.Click(title.Find("ButtonGrid/02_BtnEdit").GetComponent<UIButtonMessage>());
			Assert.Equal("We win", Player.Popup("PopupClan/ClanContent/Description").GetComponent<UIInput>().text);
			Type("PopupClan/ClanContent/Description", "We win more");
			Player.Click(Player.Popup("PopupClan/ClanContent/Trophies/BtnNext"));
			Player.Click(Player.Popup("PopupClan/ClanContent/BtnSave"));
			Assert.True(Player.RunUntil(() => kept.Description == "We win more", 60));
			Assert.Equal((100, "Lions"), (kept.RequiredTrophies, AccountManager.clanName));

			// Two players ask to join; from their rows of the clan chat the leader accepts one and rejects the other.
			Other ann = new Other(server, "Ann"), bob = new Other(server, "Bob");
			foreach (Other o in new[] { ann, bob })
			{
				server.Accounts[o.Id].Trophies = 100;
				Assert.Equal(0, o.Send(GameServer.Server.CLAN, Cmd.JOIN_CLAN, "clanId", kept.Id, "message", "Let me in"));
			}
			Player.Click(Player.Popup("PopupClan/BtnClose"));
			ToggleChat();
			foreach (var (who, button) in new[] { (ann, "BtnAccept"), (bob, "BtnReject") })
			{
				DragRowGlobalChatExtend row = null;
				Assert.True(Player.RunUntil(() => (row = Asked().FirstOrDefault(r => r.rowData.GetString("senderId") == who.Id)) != null, 60));
				Player.Click(row.transform.Find(button).GetComponent<UIButtonMessage>());
				Assert.True(Player.RunUntil(() => !kept.Requests.Contains(who.Id) && Asked().All(r => r.rowData.GetString("senderId") != who.Id), 60), Player.Log.ToString());
			}
			Assert.Equal((kept.Id, ""), (server.Accounts[ann.Id].ClanId, server.Accounts[bob.Id].ClanId));
			Assert.DoesNotContain(kept.Messages, m => m.Contains("Let me in"));
		}
		finally { server.Stop(); }
	}

	// The clans that the castle's clan button finds by a part of their names, a row each.
	static Transform Search(string text)
	{
		Type("PopupClan/SearchClanContent/SearchBox/TxtSearchBox", text);
		Player.Click(Player.Popup("PopupClan/SearchClanContent/SearchBox/BtnSearch"));
		Assert.True(Player.RunUntil(() => global::Clan.searchedClans.Count > 0 && global::Clan.searchedClans.All(c => c.name.ToLower().Contains(text.ToLower())), 60));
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
			Other ann = new Other(server), bob = new Other(server), cid = new Other(server);
			ann.CreateClan("Lions", ClanPolicy.ANYONE);
			bob.CreateClan("Lionesses", ClanPolicy.REQUEST);
			cid.CreateClan("Lynx", ClanPolicy.ANYONE, 500);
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

			// A clan that asks for more trophies than the player has: refused.
			Player.Click(Player.Popup("PopupClan/BtnBack"));
			Player.Click(View(Search("lynx"), 0, "Lynx"));
			Assert.True(Player.Logged("FlyText: Error_NOT_ENOUGH_TROPHIES_TO_JOIN_CLAN"));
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

			// The request's clan takes the player in while online: a member, whose chat has no answer to a join request.
			Assert.Equal(0, bob.Send(GameServer.Server.CLAN, Cmd.ACCEPT_JOIN_CLAN_REQUEST, "memberId", me.Id));
			Assert.True(Player.RunUntil(() => AccountManager.clanId == lionesses.Id, 300), Player.Log.ToString());
			Assert.Equal(0, new Other(server).Send(GameServer.Server.CLAN, Cmd.JOIN_CLAN, "clanId", lionesses.Id, "message", "Me too"));
			ToggleChat();
			Assert.True(Player.RunUntil(() => Asked().Any(), 60));
			Assert.DoesNotContain(Asked().SelectMany(r => r.GetComponentsInChildren<UIButtonMessage>()), b => b.functionName == "EventAnswerJoin");
		}
		finally { server.Stop(); }
	}

	// A member's row of the my-clan tab tapped: the tip box with the actions over them.
	static Transform Tip(string name)
	{
		UIMyClanContent content = UIClan.Instance.GetComponentInChildren<UIMyClanContent>();
		int i = global::Clan.current.users.FindIndex(u => u.name == name);
		Player.Click(content.transform.Find("DragContent/" + Utils.GetSortCharacters(i) + "_ViewClanRow").GetComponent<UIButtonMessage>());
		return content.tipBox.Find("Content/Table");
	}

	// The leaderboard from the HUD's cup, on a tab.
	static UILeaderboard Leaderboard(int tab)
	{
		Player.Click(MainUI + "BottomLeft/BtnCup", "OpenLeaderboard");
		Assert.True(Player.RunUntil(() => UILeaderboard.Instance != null && UILeaderboard.Instance.gameObject.activeSelf && !Global.isAnimatingPopup, 60));
		if (tab != 0) Player.Click(Player.Popup("PopupLeaderboard/Tabs/" + tab));
		return UILeaderboard.Instance;
	}

	// The league's row of this player (of so many rows), tapped: the profile.
	public static UIViewProfile LeagueProfile(string userId, int rows)
	{
		UILeaderboard board = Leaderboard(0);
		DraggableCameraExtend league = board.myLeagueContent.GetComponentInChildren<DraggableCameraExtend>();
		Assert.True(Player.RunUntil(() => league.listRowScripts?.Length == rows, 60));
		Player.Click(league.listRowScripts.Cast<LeagueDragRow>().First(r => r.rowData.GetString("userId") == userId).child.GetComponent<ViewClanRowScript>().btnRow);
		return board.viewProfile;
	}

	[Fact]
	public void ALeaderPromotesDemotesAndKicksMembersAndAnInvitedPlayerAnswersInTheMail()
	{
		if (Player.Elsewhere()) return;
		Player.NewWorld("clan-members");
		GameServer.Server server = Player.Village("clan-invited");
		server.Stop();
		Assert.Equal(AccountManager.userId, Player.Again(typeof(ClanJobTests), nameof(Lead)));
		Player.Again(typeof(ClanJobTests), nameof(Invited));
	}

	// The leader of a new clan: a member promoted, demoted and kicked out; the player in no clan invited from the league's row.
	public static string Lead()
	{
		GameServer.Server server = Player.Village("clan-leader");
		try
		{
			Rich();
			Create("Lions");
			string lions = AccountManager.clanId, invited = server.Accounts.Values.First(a => a.Id != AccountManager.userId).Id;
			Other cid = new Other(server, "Cid"), dee = new Other(server, "Dee");
			Assert.Equal(0, cid.Send(GameServer.Server.CLAN, Cmd.JOIN_CLAN, "clanId", lions));
			dee.CreateClan("Eagles", ClanPolicy.REQUEST);
			Assert.Equal(0, dee.Send(GameServer.Server.CLAN, Cmd.INVITE_JOIN_CLAN, "friendId", invited, "clanId", dee.Id));
			GameServer.Account member = server.Accounts[cid.Id];

			// A tap on the member's row, an action of the tip box, confirmed: the role kept.
			Player.Click(Player.Popup("PopupClan/BtnClose"));
			foreach (var (button, popup, role) in new[] { ("04_BtnPromoteElder", UIPopup.PopupType.PROMOTE_TO_CLAN_ELDER, JSONClanRole.Elder), ("05_BtnDemote", UIPopup.PopupType.DEMOTE_TO_CLAN_MEMBER, JSONClanRole.Member) })
			{
				Castle(UIObjectInfo.ButtonType.CLAN);
				MyClan("Lions");
				Player.Click(Tip("Cid").Find(button).GetComponent<UIButtonMessage>());
				Confirm(popup);
				Assert.True(Player.RunUntil(() => member.ClanRole == (int)role, 60), button);
			}
			Castle(UIObjectInfo.ButtonType.CLAN);
			Assert.Equal("PopupClan_ClanContent_MemberType_Member", global::Clan.current.users.Find(u => u.name == "Cid").GetRole());
			Player.Click(Tip("Cid").Find("07_BtnKickOut").GetComponent<UIButtonMessage>());
			Type("PopupKickOutClanMember/Input", "Bye");
			Player.Click(Player.Popup("PopupKickOutClanMember/BtnOK"));
			Assert.True(Player.RunUntil(() => member.ClanId == "", 60));
			cid.Read();
			Assert.Contains(cid.Private, m => m.GetInt("eventId") == (int)ServerPrivateMessageType.NOTICE_KICK_OUT_CLAN && m.GetUtfString("kickedOutMemberId") == cid.Id);
			Assert.Contains(member.Mail, m => m.Contains("Bye"));

			// The league's row of the player in no clan, the profile's invite button.
			Player.Click(LeagueProfile(invited, 4).btnInvite);
			Assert.True(Player.RunUntil(() => server.Accounts[invited].Mail.Count == 2, 60));
			return invited;
		}
		finally { server.Stop(); }
	}

	// The invited player's next start: the HUD's mail, its inbox tab: one invitation turned down, the other taken; then the
	// leader (on another device) kicks the player out, who is told at once.
	public static void Invited()
	{
		GameServer.Server server = Player.Returning("clan-invited");
		try
		{
			GameServer.Clan lions = server.ClanList.Find(c => c.Name == "Lions"), eagles = server.ClanList.Find(c => c.Name == "Eagles");
			Player.Click(MainUI + "BottomLeft/BtnMail", "OpenInbox");
			Player.Click(UIInbox.Instance.transform.Find("TabInbox").GetComponent<UIButtonMessage>());
			Transform mail = UIInbox.Instance.transform.Find("InboxContent/DragContent");
			Assert.True(Player.RunUntil(() => mail.childCount == 2, 60));
			Assert.Equal("Dee", mail.Find("001/Sender").GetComponent<UILabel>().text);   // the latest first
			Player.Click(mail.Find("001/BtnReject").GetComponent<UIButtonMessage>());
			Player.Click(mail.Find("000/BtnAccept").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => AccountManager.clanId == lions.Id, 300), Player.Log.ToString());
			GameServer.Account me = server.Accounts[AccountManager.userId];
			Assert.Equal((lions.Id, 0), (me.ClanId, me.Mail.Count));

			Other leader = new Other(server, "", server.Accounts.Values.First(a => a.ClanId == lions.Id && a.ClanRole == (int)JSONClanRole.Leader).Id);
			Assert.Equal(0, leader.Send(GameServer.Server.CLAN, Cmd.KICK_MEMBER, "clanId", lions.Id, "memberId", me.Id, "message", "Bye"));
			Assert.True(Player.RunUntil(() => !AccountManager.HasJoinedClan(), 60));
			Assert.Equal("", me.ClanId);
		}
		finally { server.Stop(); }
	}

	const string Chat = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat/LeftCenter/";

	// A tap on the chat panel's handle opens it (or closes it), as NGUI delivers a tap.
	static void ToggleChat()
	{
		GameObject handle = Player.Find(Chat + "Drag");
		handle.SendMessage("OnPress", true);
		handle.SendMessage("OnPress", false);
		Engine.Run(10);
	}

	// A message typed into the open chat panel and sent.
	static void Send(string text)
	{
		Player.Find(Chat + "Container/Input").GetComponent<UIInput>().text = text;
		Player.Click(Player.Find(Chat + "Container/BtnSend").GetComponent<UIButtonMessage>());
	}

	// The open chat's rows of join requests.
	static IEnumerable<DragRowGlobalChatExtend> Asked() { return UIClanChat.Instance.GetComponentsInChildren<DragRowGlobalChatExtend>().Where(r => r.rowData.GetInt("type") == (int)ClanMessage.Type.ASK_TO_JOIN_CLAN); }

	// The texts that the open chat's rows show.
	static string Shown() { return string.Join("|", UIClanChat.Instance.GetComponentsInChildren<UIClanChatData>().Select(d => d.messageLabel.text)); }

	[Fact]
	public void ClanAndFreeChatReachTheOtherPlayersAndTheClanChatIsThereAtTheNextStart()
	{
		if (Player.Elsewhere()) return;
		Player.NewWorld("clan-chat");
		GameServer.Server server = Player.Village("clan-chatter");
		try
		{
			Rich();
			Create("Lions");
			Player.Click(Player.Popup("PopupClan/BtnClose"));
			Other bob = new Other(server, "Bob");
			bob.Send(GameServer.Server.CLAN, Cmd.LOGIN_CLAN, "languageType", Localization.GetLanguageCode(), "hasJoined", false, "hasJoinedClan", false);
			bob.Send(GameServer.Server.CLAN, Cmd.JOIN_CLAN, "clanId", AccountManager.clanId);
			ToggleChat();
			Send("Hello clan");
			Player.Click(Player.Find(Chat + "Container/TabGlobal").GetComponent<UIButtonMessage>());
			Send("Hello all");
			bob.Read();
			Assert.Contains(bob.Public, m => m.Contains("Hello clan") && m.Contains("\"clanGroupId\":\"clan\""));
			Assert.Contains(bob.Public, m => m.Contains("Hello all") && m.Contains("\"clanGroupId\":\"freeclan\""));
			bob.Say("clan", "Bob", "Hi there");
			Player.Click(Player.Find(Chat + "Container/TabClan").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => Shown().Contains("Hi there"), 30), Shown());
			GameServer.Clan lions = Assert.Single(server.ClanList);
			Assert.Equal(3, lions.Messages.Count(m => m.Contains("Hello clan") || m.Contains("Hi there") || m.Contains("\"eventType\":" + (int)ClanMessage.EventType.JOIN_CLAN)));
		}
		finally { server.Stop(); }
		Assert.Equal("Hello clan|Hi there", Player.Again(typeof(ClanJobTests), nameof(ChatAgain)));
	}

	// The next start: the clan chat as the server kept it.
	public static string ChatAgain()
	{
		GameServer.Server server = Player.Returning("clan-chatter");
		try
		{
			ToggleChat();
			Assert.True(Player.RunUntil(() => Shown().Contains("Hi there"), 60), Shown() + Player.Log);
			return string.Join("|", Shown().Split('|').Where(t => t.StartsWith("H")));
		}
		finally { server.Stop(); }
	}

	// The clan castle's troop request button, a message and the send button.
	static void Request(string message)
	{
		Castle(UIObjectInfo.ButtonType.REQUEST_TROOPS);
		Type("PopupRequestTroop/Input", message);
		Player.Click(Player.Popup("PopupRequestTroop/BtnSend"));
	}

	static System.Text.Json.Nodes.JsonNode CastleKept(GameServer.Account a) { return System.Text.Json.Nodes.JsonNode.Parse(a.GameState)["clanUnits"]; }

	[Fact]
	public void TroopsRequestedFromTheCastleAgainForGemsAreDonatedFromTheChatIntoTheRequestersCastle()
	{
		if (Player.Elsewhere()) return;
		Player.NewWorld("clan-troops");
		GameServer.Server server = BattleJobTests.Attacker("clan-requester", 4);
		try
		{
			Rich();
			Create("Lions", 0);
			Player.Click(Player.Popup("PopupClan/BtnClose"));
			Request("Giants please");
			Assert.True(Player.RunUntil(() => Player.Logged("FlyText: FlyText_TroopRequestSent"), 60));
			GameServer.Clan lions = Assert.Single(server.ClanList);
			Assert.Contains(lions.Messages, m => m.Contains("Giants please") && m.Contains("\"clanCapacity\":10"));

			// At once again: the wait is paid for in gems, then the request goes out.
			int gems = HUDUser.Instance.GetGem();
			Request("");
			UIPopupRequestNow now = null;
			Assert.True(Player.RunUntil(() => (now = UIPopup.Instance.popupParent.GetComponentInChildren<UIPopupRequestNow>()) != null, 60));
			int price = int.Parse(now.finishNowBtnLabel.text);
			Player.Click(now.transform.Find("FinishNowPanel/BtnFinishNow").GetComponent<UIButtonMessage>());
			Assert.Equal("Giants please", Player.Popup("PopupRequestTroop/Input").GetComponent<UIInput>().text);   // the last request's message
			Type("PopupRequestTroop/Input", "Archers please");
			Player.Click(Player.Popup("PopupRequestTroop/BtnSend"));
			Assert.True(Player.RunUntil(() => lions.Messages.Any(m => m.Contains("Archers please")), 60));
			Assert.Equal((gems - price, 1), (HUDUser.Instance.GetGem(), lions.Messages.Count(m => m.Contains("\"type\":" + (int)ClanMessage.Type.ASK_FOR_DONATE))));
			Assert.True(price > 0);
		}
		finally { server.Stop(); }
		Player.Again(typeof(ClanJobTests), nameof(Donor));
		Player.Again(typeof(ClanJobTests), nameof(Requester));
		Player.Again(typeof(ClanJobTests), nameof(CastleDefends));
		Player.Again(typeof(ClanJobTests), nameof(CastleAttacks));
	}

	// A player with two barbarians joins the clan and gives one from the request's row of the clan chat.
	public static void Donor()
	{
		GameServer.Server server = BattleJobTests.Attacker("clan-donor", 2);
		try
		{
			GameServer.Account requester = server.Accounts.Values.First(a => a.ClanId != "");
			Other online = new Other(server, "", requester.Id);   // the requester, on another device
			Castle(UIObjectInfo.ButtonType.CLAN);
			Player.Click(View(Search("Lions"), 0, "Lions"));
			Assert.True(Player.RunUntil(() => AccountManager.clanId == requester.ClanId, 300));
			ToggleChat();
			DragRowGlobalChatExtend row = null;
			Assert.True(Player.RunUntil(() => (row = UIClanChat.Instance.GetComponentsInChildren<DragRowGlobalChatExtend>().FirstOrDefault(r => r.rowData.GetInt("type") == (int)ClanMessage.Type.ASK_FOR_DONATE)) != null, 60));
			Player.Click(row.transform.Find("BtnDonate").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => UIPopupDonateTroops.Instance != null, 60));
			Player.Click(UIPopupDonateTroops.Instance.transform.Find("Table/0").GetComponent<UIButtonMessage>());
			Assert.True(Player.RunUntil(() => UnitTrainingManager.GetUnit(0) == 1, 60));
			Assert.Equal("1", UIPopupDonateTroops.Instance.transform.Find("Table/0/DonateUnit/Number").GetComponent<UILabel>().text);
			Assert.Equal((1, 1), (requester.TroopsReceived, server.Accounts[AccountManager.userId].TroopsDonated));
			Assert.Equal(1, (int)CastleKept(requester)["units"][0]["num"]);
			online.Read();
			Assert.Contains(online.Private, m => m.GetInt("eventId") == (int)ServerPrivateMessageType.DONATE_TROOPS && m.GetUtfString("donateTroopMessage").Contains(requester.Id));
		}
		finally { server.Stop(); }
	}

	// The requester's next start: the castle holds the barbarian; a second one given meanwhile comes in at once.
	public static void Requester()
	{
		GameServer.Server server = Player.Returning("clan-requester");
		try
		{
			Assert.Equal(1, ClanCastle.units.Sum(u => u.quantity));
			GameServer.Account donor = server.Accounts.Values.First(a => a.TroopsDonated > 0);
			Other online = new Other(server, "", donor.Id);
			Assert.Equal(0, online.Send(GameServer.Server.CLAN, Cmd.DONATE_CLAN_TROOP, "memberId", AccountManager.userId, "unitType", 0, "unitLevel", 1, "unitSpace", 1, "clanId", AccountManager.clanId));
			Assert.True(Player.RunUntil(() => ClanCastle.units.Sum(u => u.quantity) == 2, 60));
			Assert.True(Player.Logged("FlyText: FlyText_GetTroop"));

			// An attack shows the castle's slot; left alone, the castle keeps its troops.
			FightScreen screen = BattleJobTests.Search();
			Assert.Equal(UnitTrainingManager.CLAN_TROOP, UnitTrainingManager.fightUnits.Last());
			PopupResultScript result = BattleJobTests.Fight(screen, 2);
			Assert.True(Player.RunUntil(() => server.Accounts[AccountManager.userId].TotalBattles == 1, 300));   // the fight's save
			Assert.Equal(2, (int)CastleKept(server.Accounts[AccountManager.userId])["occupied"]);   // what a donation before the next save adds to
			Player.Click(result.btnReturn);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal((2, 2), (ClanCastle.units.Sum(u => u.quantity), Castle(server.Accounts[AccountManager.userId])));
			Assert.Equal(1, Player.Exceptions());
		}
		finally { server.Stop(); }
	}

	static int Castle(GameServer.Account a) { return CastleKept(a)["units"].AsArray().Sum(u => (int)u["num"]); }

	// The donor attacks the requester: the castle's troops come out against its barbarians; those that fall are gone from it.
	public static void CastleDefends()
	{
		GameServer.Server server = Player.Returning("clan-donor");
		try
		{
			GameServer.Account requester = server.Accounts.Values.First(a => a.TroopsReceived > 0);
			Assert.True(Player.RunUntil(() => UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.DEFENSE_NOTICE), 300));   // the requester's attack
			Player.Click(Player.Popup("PopupDefenseNotice/BtnOK"));
			FightScreen screen = BattleJobTests.Search(true);
			Assert.Equal(requester.Id, FightScreen.opponentId);
			for (int i = 0; i < 2; i++) Player.Tap(screen.floor.TileToWorld(25, 25));
			DefendUnit[] defenders = null;
			Assert.True(Player.RunUntil(() => (defenders = UnityEngine.Object.FindObjectsOfType<DefendUnit>()).Length == 2, 30 * 60), Player.Log.ToString());
			PopupResultScript result = BattleJobTests.Fight(screen, 0);
			int fallen = defenders.Count(d => d.IsDie());
			Player.Click(result.btnReturn);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal(2 - fallen, Castle(requester));
			Assert.Equal(1, Player.Exceptions());
		}
		finally { server.Stop(); }
	}

	// The requester's next start: the castle holds what the defence left; put down in an attack, its troops come out, and
	// afterwards it is empty.
	public static void CastleAttacks()
	{
		GameServer.Server server = Player.Returning("clan-requester");
		try
		{
			int kept = Castle(server.Accounts[AccountManager.userId]);
			Assert.Equal(kept, ClanCastle.units.Sum(u => u.quantity));
			FightScreen screen = BattleJobTests.Search();
			Player.Click(FightUIManager.Instance.fightScript.unitGrid.GetChild(1).GetComponent<UIButtonMessage>());
			Player.Tap(screen.floor.TileToWorld(25, 25));
			Assert.True(Player.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Soldier>().Length == kept, 150), Player.Log.ToString());
			Player.Click(FightUIManager.Instance.fightScript.unitGrid.GetChild(0).GetComponent<UIButtonMessage>());
			Player.Click(BattleJobTests.Fight(screen, 2).btnReturn);
			Assert.True(Player.RunUntil(() => Director.Instance.currentScreen is GameScreen && Global.isScreenLoaded, 600), Player.Log.ToString());
			Assert.Equal((0, 0), (ClanCastle.units.Sum(u => u.quantity), Castle(server.Accounts[AccountManager.userId])));

			// A troop given on the request that outlived the fight: the castle and the request's row count the one troop it holds.
			GameServer.Account donor = server.Accounts.Values.First(a => a.TroopsDonated > 0);
			Assert.Equal(0, new Other(server, "", donor.Id).Send(GameServer.Server.CLAN, Cmd.DONATE_CLAN_TROOP, "memberId", AccountManager.userId, "unitType", 0, "unitLevel", 1, "unitSpace", 1, "clanId", AccountManager.clanId));
			Assert.True(Player.RunUntil(() => ClanCastle.units.Sum(u => u.quantity) == 1, 60));
			Assert.Equal((1, 1), ((int)CastleKept(server.Accounts[AccountManager.userId])["occupied"], ClanCastle.occupiedCapacity));
			Assert.Contains(server.ClanList[0].Messages, m => m.Contains("\"clanSpace\":1,"));
			Assert.Equal(1, Player.Exceptions());
		}
		finally { server.Stop(); }
	}

	[Fact]
	public void LeaderboardsRankThePlayersAndClansByTheirTrophiesAndARowOpensThePlayerOrTheClan()
	{
		if (Player.Elsewhere()) return;
		GameServer.Server server = Player.Village("clan-boards");
		try
		{
			Other ann = new Other(server, "Ann"), bob = new Other(server, "Bob"), cid = new Other(server, "Cid");
			ann.CreateClan("Eagles", ClanPolicy.ANYONE);
			bob.CreateClan("Owls", ClanPolicy.ANYONE);
			cid.Send(GameServer.Server.CLAN, Cmd.JOIN_CLAN, "clanId", server.ClanList[1].Id);
			foreach (var (who, trophies) in new[] { (ann, 900), (bob, 500), (cid, 450) }) server.Accounts[who.Id].Trophies = trophies;

			// The league: the players of the player's league, the most trophies first; a row opens the profile.
			UILeaderboard board = Leaderboard(0);
			DraggableCameraExtend league = board.myLeagueContent.GetComponentInChildren<DraggableCameraExtend>();
			Assert.True(Player.RunUntil(() => league.listRowScripts?.Length == 4, 60));
			ViewClanRowScript[] rows = league.listRowScripts.Select(r => r.child.GetComponent<ViewClanRowScript>()).ToArray();
			Assert.Equal("1.Ann 2.Bob 3.Cid 4." + AccountManager.username, string.Join(" ", rows.Select(r => r.lblIndex.text + r.lblUsername.text)));
			Assert.Equal("Eagles", rows[0].lblClanStatus.text);
			Player.Click(rows[1].btnRow);
			Assert.True(Player.RunUntil(() => board.viewProfile.lblUsername.text == "Bob", 60));
			Assert.Equal(("500", "Owls"), (board.viewProfile.lblTrophyNum.text, board.viewProfile.lblClanName.text));

			// The top players, from their tab.
			Player.Click(Player.Popup("PopupLeaderboard/Tabs/2"));
			TopPlayerRowScript[] top = null;
			Assert.True(Player.RunUntil(() => (top = board.GetComponentsInChildren<TopPlayerRowScript>()).Length == 4, 60));
			Assert.Equal("Ann:900 Bob:500 Cid:450", string.Join(" ", top.Take(3).Select(r => r.lblClan.text + ":" + r.trophyNumb.text)));
			Player.Click(top[2].btnRow);
			Assert.True(Player.RunUntil(() => board.viewProfile.lblUsername.text == "Cid", 60));

			// The top clans, by their members' trophies; a row opens the clan.
			Player.Click(Player.Popup("PopupLeaderboard/Tabs/1"));
			DraggableCameraExtend clans = board.transform.Find("TopClansContent").GetComponentInChildren<DraggableCameraExtend>();
			Assert.True(Player.RunUntil(() => clans.listRowScripts?.Length == 2, 60));
			TopClanScript[] ranked = clans.listRowScripts.Select(r => r.child.GetComponent<TopClanScript>()).ToArray();
			Assert.Equal("1 Owls 950 2/50, 2 Eagles 900 1/50", string.Join(", ", ranked.Select(r => r.lblRank.text + " " + r.lblClan.text + " " + r.trophyNumb.text + " " + r.lblMemberValue.text)));
			Player.Click(ranked[0].rowBtnMessage);
			Assert.True(Player.RunUntil(() => global::Clan.current?.name == "Owls" && global::Clan.current.users.Count == 2, 60));

			// The league again, twice, as players leave it: only those still in it are listed.
			foreach (var (gone, left) in new[] { (ann, "1.Bob 2.Cid 3."), (bob, "1.Cid 2.") })
			{
				server.Accounts[gone.Id].LeagueLevel = 1;
				Player.Click(Player.Popup("PopupLeaderboard/Tabs/2"));
				Player.Click(Player.Popup("PopupLeaderboard/Tabs/0"));
				Assert.True(Player.RunUntil(() => league.listRowScripts.Length == left.Count(c => c == '.'), 60));
				Assert.Equal(left + AccountManager.username, string.Join(" ", league.listRowScripts.Select(r => r.child.GetComponent<ViewClanRowScript>()).Select(r => r.lblIndex.text + r.lblUsername.text)));
			}
		}
		finally { server.Stop(); }
	}
}
