using System;
using System.IO;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;
using static GameTest;
using Cmd = ClientUserRequestCommandId;

public class ClanTests
{
	static string Member(string id, string name, JSONClanRole role, int trophies)
	{
		return "{\"userId\":\"" + id + "\",\"name\":\"" + name + "\",\"clanRole\":" + (int)role + ",\"level\":20,\"leagueLevel\":4,\"trophies\":" + trophies
			+ ",\"troopsDonated\":1200,\"troopsReceived\":30,\"rankChanged\":0}";
	}

	// LOAD_CLAN's clan: SFSConnector parses the bytes of its "clan" field as this JSON.
	static JSONObject ClanData(string id, int policy, int requiredTrophies, params string[] members)
	{
		return JSONObject.Parse("{\"clanId\":\"" + id + "\",\"name\":\"Lions\",\"description\":\"We win\",\"symbol\":3,\"joinPolicy\":" + policy
			+ ",\"requiredTrophies\":" + requiredTrophies + ",\"users\":[" + string.Join(",", members) + "]}");
	}

	// The row list of a list content as its prefab holds it: parent rows with TRow on their "VisibleCheck", made again by the content's Init.
	static void RowList<TList, TRow>(Component content) where TList : DraggableCameraExtend where TRow : DragRowExtend
	{
		TList list = NGUITools.AddChild(content.gameObject, Resources.Load(Global.uiPrefabPath + "Leaderboard/RowList", typeof(GameObject)) as GameObject).GetComponent<TList>();
		list.parentRowPrefab.transform.Find("VisibleCheck").gameObject.AddComponent<TRow>();
		content.SendMessage("Init");
	}

	// The child showing the data of the list's row at this index.
	static T Row<T>(DraggableCameraExtend list, int index) { return list.grid.transform.Find(Utils.GetSortCharacters3(index) + "/child").GetComponent<T>(); }

	static ISFSObject Bytes(string field, string json)
	{
		ISFSObject data = new SFSObject();
		data.PutByteArray(field, Utils.ToByteArray(json));
		return data;
	}

	static bool Shown(Transform t, string path) { return t.Find(path).gameObject.activeSelf; }

	[Fact]
	public void MyClanTabListsTheMembersAndOffersTheActionsThatTheRolesAllow()
	{
		if (global::Player.Elsewhere()) return;
		GameUi("clan", "2", "77", JSONClanRole.CoLeader);
		UIPopup.Instance.SetContent(UIPopup.PopupType.CLAN, null, false); // the clan castle's button: a member sees the clan's tab
		UIMyClanContent content = UIClan.Instance.GetComponentInChildren<UIMyClanContent>();
		ServerRequest load = Sent(Cmd.LOAD_CLAN);
		Assert.Equal("77", load.requestData.GetUtfString("clanId"));
		Answer(load, ClanData("77", ClanPolicy.REQUEST, 400, Member("1", "Ann", JSONClanRole.Leader, 2000), Member("2", "Me", JSONClanRole.CoLeader, 1500),
			Member("3", "Cid", JSONClanRole.Elder, 1000), Member("4", "Dee", JSONClanRole.Member, 500)));

		Transform table = content.transform.Find("DragContent"), title = table.Find("00_0TitleBox/Child");
		Assert.Equal(5, table.childCount);
		Assert.Equal("4/50", title.Find("TextAlignRight/LblMembers").GetComponent<UILabel>().text);
		Assert.Equal("5000", title.Find("TextAlignRight/LblTotalPoints").GetComponent<UILabel>().text);
		Assert.True(Shown(title, "ButtonGrid/02_BtnEdit")); // a co-leader edits the clan
		Func<int, Transform> row = i => table.Find(Utils.GetSortCharacters(i) + "_ViewClanRow");
		Assert.Equal("Cid", row(2).GetComponent<ViewClanRowScript>().lblClan.text);
		Assert.Equal("MainPanel_Subpanel_dark", row(1).Find("Child/Background").GetComponent<UISprite>().spriteName);

		// A tap on a row opens the tip box with the buttons that a co-leader has over that member.
		Transform tip = content.tipBox;
		Func<int, string> actions = i =>
		{
			row(i).SendMessage("OnClick");
			if (!tip.gameObject.activeSelf) return "";
			return string.Join(" ", Array.FindAll(ClanRole.ACTION_BUTTONS, b => Shown(tip, "Content/Table/" + b)));
		};
		Assert.Equal("00_BtnViewProfile 01_BtnVisit", actions(0));
		Assert.Equal("", actions(1));
		Assert.Equal("00_BtnViewProfile 01_BtnVisit 05_BtnDemote 07_BtnKickOut", actions(2));
		Assert.Equal("00_BtnViewProfile 01_BtnVisit 04_BtnPromoteElder 07_BtnKickOut", actions(3));

		// A member was kicked 100 s ago: within the cooldown the kick button is grey and a tap only says how long to wait.
		AccountManager.lastKickMemberTime = SFSConnector.GetCurrentServerTime().AddSeconds(-100);
		UISprite kick = tip.Find("Content/Table/07_BtnKickOut/Background").GetComponent<UISprite>();
		kick.color = Color.red;
		actions(2);
		actions(3);
		Assert.NotEqual(Color.red, kick.color);
		tip.Find("Content/Table/07_BtnKickOut").SendMessage("OnClick");
		Assert.StartsWith("Kick_Member_Wait_Time", FlyText());
		Assert.Null(UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.KICK_OUT_CLAN));

		// Promoting asks first (the clan popup closes); OK sends the new role.
		actions(3);
		tip.Find("Content/Table/04_BtnPromoteElder").SendMessage("OnClick");
		UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.PROMOTE_TO_CLAN_ELDER).transform.Find("BtnOK").SendMessage("OnClick");
		ServerRequest promote = Sent(Cmd.CHANGE_CLAN_ROLE);
		Assert.Equal(("4", (int)JSONClanRole.Elder), (promote.requestData.GetUtfString("memberId"), promote.requestData.GetInt("newRole")));
	}

	[Fact]
	public void TopClansShowTheRankingAndATapOpensTheClanWhoseJoinButtonFollowsItsPolicy()
	{
		if (global::Player.Elsewhere()) return;
		GameUi("clan", "5", "", JSONClanRole.Member);
		HUDUser.Instance.UpdateTrophy(450);
		UIPopup.Instance.SetContent(UIPopup.PopupType.LEADERBOARD);
		Engine.Run(20);
		UILeaderboard board = UILeaderboard.Instance;
		board.viewClanContent = null; // made when first shown, as the prefab has none
		board.transform.Find("Tabs/1").SendMessage("OnClick");
		RowList<DraggableCameraTopClanExtend, TopClanDragRow>(board.transform.Find("TopClansContent").GetComponent<UITopClansContent>());
		Answer(Sent(Cmd.LIST_CLANS), Bytes("clans", "[{\"clanId\":\"88\",\"name\":\"Eagles\",\"symbol\":2,\"trophies\":30000,\"membersCount\":12,\"rank\":1,\"rankChanged\":-2},"
			+ "{\"clanId\":\"89\",\"name\":\"Owls\",\"symbol\":4,\"trophies\":20000,\"membersCount\":50,\"rank\":5,\"rankChanged\":1}]"));

		DraggableCameraExtend list = board.GetComponentInChildren<DraggableCameraTopClanExtend>();
		TopClanScript first = Row<TopClanScript>(list, 0), second = Row<TopClanScript>(list, 1);
		Assert.Equal(("Eagles", "1", "12/50", "Leaderboard_Panel_Gold"), (first.lblClan.text, first.lblRank.text, first.lblMemberValue.text, first.iconRank.spriteName));
		Assert.Equal(("2", "Leaderboard_RankUp"), (first.rankNumber.text, first.rankIcon.spriteName));
		Assert.Equal(("5", "Leaderboard_Panel_Grey", "Leaderboard_RankDown"), (second.lblRank.text, second.iconRank.spriteName, second.rankIcon.spriteName));

		// A tap on a clan shows it, loaded from the server.
		first.rowBtnMessage.SendMessage("OnClick");
		ServerRequest load = Sent(Cmd.LOAD_CLAN);
		Assert.Equal("88", load.requestData.GetUtfString("clanId"));
		Func<int, int, string> join = (policy, requiredTrophies) =>
		{
			Answer(load, ClanData("88", policy, requiredTrophies, Member("1", "Ann", JSONClanRole.Leader, 2000), Member("3", "Cid", JSONClanRole.Elder, 1000)));
			ServerRequestQueue.Init();
			int texts = HUDRoot.Instance.transform.childCount;
			board.viewClanContent.transform.Find("DragContent/00_0TitleBox/Child/ButtonGrid/04_BtnJoin").SendMessage("OnClick");
			return HUDRoot.Instance.transform.childCount > texts ? FlyText() : null;
		};
		Assert.Equal("Error_NOT_ENOUGH_TROPHIES_TO_JOIN_CLAN", join(ClanPolicy.ANYONE, 500));
		Assert.Equal("FlyText_ClanClosed", join(ClanPolicy.CLOSED, 400));
		// By request: the request is confirmed first.
		Assert.Null(join(ClanPolicy.REQUEST, 400));
		UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.SEND_JOIN_CLAN_REQUEST).transform.Find("BtnOK").SendMessage("OnClick");
		Assert.Equal("88", Sent(Cmd.JOIN_CLAN).requestData.GetUtfString("clanId"));
		// Open to anyone: the player joins at once (after finding the clan's server), and the button sends nothing more meanwhile.
		Assert.Null(join(ClanPolicy.ANYONE, 400));
		Assert.True(UIPopup.Instance.popupConnectingServer.gameObject.activeSelf);
		Assert.Equal("", board.viewClanContent.transform.Find("DragContent/00_0TitleBox/Child/ButtonGrid/04_BtnJoin").GetComponent<UIButtonMessage>().functionName);

		// In another clan a tap on a member offers only a visit.
		Transform tip = board.viewClanContent.transform.Find("TipBox");
		board.viewClanContent.transform.Find("DragContent/" + Utils.GetSortCharacters(1) + "_ViewClanRow").SendMessage("OnClick");
		Assert.Equal("01_BtnVisit", string.Join(" ", Array.FindAll(ClanRole.ACTION_BUTTONS, b => Shown(tip, "Content/Table/" + b))));
	}

	static string Defence(string attackerId, string name, int gainedTrophy, string replayId, bool canRevenge)
	{
		string data = "{\"userId\":\"" + attackerId + "\",\"username\":\"" + name + "\",\"userClanId\":\"\",\"userTrophy\":900,\"gainedTrophy\":" + gainedTrophy
			+ ",\"gold\":1000,\"water\":2000,\"darkWater\":300,\"percentDamage\":55,\"numStars\":0,\"serverTime\":\"2024/01/01 11:00:00\"}";
		return "{\"replayId\":\"" + replayId + "\",\"canRevenge\":" + (canRevenge ? "true" : "false") + ",\"data\":\"" + data.Replace("\"", "\\\"") + "\"}";
	}

	[Fact]
	public void DefenceLogRowsOfferRevengeAndReplayAndRevengeWaitsBetweenTries()
	{
		if (global::Player.Elsewhere()) return;
		GameUi("clan", "5", "", JSONClanRole.Member);
		UnitTrainingManager.SetUnit(0, 10);
		try
		{
			UIPopup.Instance.SetContent(UIPopup.PopupType.INBOX);
			Engine.Run(20);
			UIInbox inbox = UIInbox.Instance;
			DraggableCameraExtend list = inbox.transform.Find("BattleLogContent").GetComponent<DraggableCameraExtend>();
			list.parentRowPrefab.transform.Find("VisibleCheck").gameObject.AddComponent<BattleItemDragRow>();
			ServerRequest log = Sent(Cmd.BATTLE_LOG);
			Assert.False(log.requestData.GetBool("isAttackLog"));
			Answer(log, JSONObject.Parse("{\"defense\":[" + Defence("11", "Ann", -5, "", false) + "," + Defence("12", "Bob", 12, "r2", true) + "]}"));

			// The newest defence comes first.
			BattleItemScript bob = Row<BattleItemScript>(list, 0), ann = Row<BattleItemScript>(list, 1);
			Assert.Equal(("Bob", "-12"), (bob.username.text, bob.gainedTrophyLabel.text));
			Assert.True(bob.btnRevenge.gameObject.activeSelf && bob.btnReplay.gameObject.activeSelf);
			Assert.Equal("Ann", ann.username.text);
			Assert.True(ann.notRevenge.gameObject.activeSelf && ann.notReplay.gameObject.activeSelf);

			// Revenge loads the attacker's village; the match is Bob's in the server's list.
			bob.btnRevenge.SendMessage("OnClick");
			ServerRequest revenge = Sent(Cmd.LOAD_REVENGE_USER_DATA);
			Assert.Equal(("12", 1), (revenge.requestData.GetUtfString("opponentId"), inbox.currentMatchIndex));
			// Refused: the server's error frees the button, and a new try waits two seconds.
			revenge.handler.SendMessage(revenge.errorCallback, ServerError.UNKNOWN);
			bob.btnRevenge.SendMessage("OnClick");
			Assert.Null(Sent(Cmd.LOAD_REVENGE_USER_DATA));
			Engine.Run(61);
			bob.btnRevenge.SendMessage("OnClick");
			Assert.NotNull(Sent(Cmd.LOAD_REVENGE_USER_DATA));
			revenge.handler.SendMessage(revenge.errorCallback, ServerError.UNKNOWN); // refused again

			// Replay asks for the battle's replay; the inbox stays open while it loads.
			bob.btnReplay.SendMessage("OnClick");
			Assert.Equal("r2", Sent(Cmd.LOAD_REPLAY_BYTE).requestData.GetUtfString("replayId"));
			inbox.CloseAll();
			Assert.NotNull(UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.INBOX));
		}
		finally { UnitTrainingManager.SetUnit(0, 0); }
	}

	static string Player(string id, string name, string clanId, int previousRank)
	{
		return "{\"userId\":\"" + id + "\",\"name\":\"" + name + "\",\"clanId\":\"" + clanId + "\",\"clanName\":\"Eagles\",\"clanSymbol\":2,\"attacksWon\":40,"
			+ "\"defensesWon\":3,\"trophies\":3200,\"leagueLevel\":13,\"rankChanged\":" + previousRank + "}";
	}

	// GET_PROFILE's answer (SFSConnector hands the object on): another player's profile.
	static ISFSObject Profile(string id, string clanId, JSONClanRole role)
	{
		ISFSObject data = new SFSObject();
		data.PutUtfString("profileId", id);
		data.PutUtfString("name", "Top");
		data.PutInt("level", 80);
		data.PutInt("trophies", 3200);
		data.PutInt("leagueLevel", 13);
		data.PutUtfString("clanId", clanId);
		data.PutUtfString("clanName", "Eagles");
		data.PutInt("clanSymbol", 2);
		data.PutInt("clanRole", (int)role);
		data.PutInt("attacksWon", 40);
		data.PutUtfString("achievements", "[]");
		data.PutUtfString("blevel", "[5,2,1,0,3]");
		data.PutUtfString("ulevel", "[2,2,2,2,2,2,2,2,2,2,2,2,2,2,5,0,1,1,1,1,1,1,1,1]");
		return data;
	}

	[Fact]
	public void LeagueRowsShowHowEachRankMovedAndATapShowsThatPlayersProfile()
	{
		if (global::Player.Elsewhere()) return;
		GameUi("clan", "5", "77", JSONClanRole.Elder);
		// The profile's achievement rows with their three stars, as the prefab has them.
		AchievementRow achievement = ((GameObject)Resources.Load("Prefabs/Screens/UI/AchievementRowSmall")).GetComponent<AchievementRow>();
		if (achievement.stars.Length == 0) achievement.stars = Array.ConvertAll(new[] { "1", "2", "3" }, n => achievement.transform.Find("Star" + n).GetComponent<UISprite>());
		UIPopup.Instance.SetContent(UIPopup.PopupType.LEADERBOARD);
		Engine.Run(20);
		UILeaderboard board = UILeaderboard.Instance;
		RowList<DraggableCameraLeagueExtend, LeagueDragRow>(board.myLeagueContent);
		// Each player's previous rank comes as rankChanged.
		Answer(Sent(Cmd.LIST_LEAGUE), Bytes("players", "[" + Player("9", "Top", "", 3) + "," + Player("5", "Old name", "77", 0) + "," + Player("7", "Sam", "88", 1) + "]"));

		DraggableCameraExtend list = board.GetComponentInChildren<DraggableCameraLeagueExtend>();
		ViewClanRowScript top = Row<ViewClanRowScript>(list, 0), me = Row<ViewClanRowScript>(list, 1), sam = Row<ViewClanRowScript>(list, 2);
		Assert.Equal(("1.", "2", "Leaderboard_RankUp"), (top.lblIndex.text, top.lblRankChange.text, top.iconRank.spriteName));
		Assert.False(top.lblClanStatus.gameObject.activeSelf);
		Assert.Equal(("Me", "MainPanel_Subpanel_dark"), (me.lblUsername.text, me.background.spriteName));
		Assert.True(me.equalRank.gameObject.activeSelf && !me.btnInfo.activeSelf);
		Assert.Equal(("3.", "-2", "Leaderboard_RankDown", "Eagles"), (sam.lblIndex.text, sam.lblRankChange.text, sam.iconRank.spriteName, sam.lblClanStatus.text));

		// A tap asks for the player's profile, which the answer fills in.
		top.btnRow.SendMessage("OnClick");
		ServerRequest profile = Sent(Cmd.GET_PROFILE);
		Assert.Equal("9", profile.requestData.GetUtfString("profileId"));
		Answer(profile, Profile("9", "", JSONClanRole.Member));
		UIViewProfile view = board.viewProfile;
		Assert.Equal(("Top", "80", "LeagueBadge_Master"), (view.lblUsername.text, view.lblLevel.text, view.leagueIcon.spriteName));
		Assert.False(view.clanInfo.gameObject.activeSelf || view.btnViewClan.gameObject.activeSelf);
		// The troops that the player's barracks (level 5 of "blevel") unlock show their levels ("ulevel"), and so does the king with his altar.
		Func<SoldierReference.UnitType, string> unitLevel = t => view.bottomUnits.transform.Find(Utils.GetSortCharacters((int)t) + "_unit").GetComponent<UsedUnitScript>().unitLevel.text;
		Assert.Equal(("2", ""), (unitLevel(SoldierReference.UnitType.WALL_BREAKER), unitLevel(SoldierReference.UnitType.BALLOON)));
		Assert.Equal("5", view.heroScript.unitLevel.text);
		// An elder may invite a player who is in no clan.
		Assert.True(view.btnInvite.gameObject.activeSelf && view.btnVisit.gameObject.activeSelf);
		view.btnInvite.SendMessage("OnClick");
		ServerRequest invite = Sent(Cmd.INVITE_JOIN_CLAN);
		Assert.Equal(("9", "77"), (invite.requestData.GetUtfString("friendId"), invite.requestData.GetUtfString("clanId")));

		// A player in a clan: the clan and role are shown, with no invite; the clan button shows that clan.
		Answer(profile, Profile("9", "88", JSONClanRole.CoLeader));
		Assert.True(view.clanInfo.gameObject.activeSelf && !view.btnInvite.gameObject.activeSelf);
		Assert.Equal(("Eagles", "PopupClan_ClanContent_MemberType_CoLeader"), (view.lblClanName.text, view.lblClanPosition.key));
		board.viewClanContent = null; // made when first shown, as the prefab has none
		view.btnViewClan.SendMessage("OnClick");
		Assert.Equal("88", Sent(Cmd.LOAD_CLAN).requestData.GetUtfString("clanId"));
	}

	[Fact]
	public void ClanSearchListsTheFoundClansAndATapShowsTheChosenOne()
	{
		if (global::Player.Elsewhere()) return;
		GameUi("clan", "5", "", JSONClanRole.Member);
		UIPopup.Instance.SetContent(UIPopup.PopupType.CLAN, null, true); // a player in no clan, offered to join one: the search tab
		UISearchClanContent search = UIClan.Instance.GetComponentInChildren<UISearchClanContent>();
		Transform table = search.transform.Find("DragContent"), error = search.transform.Find("SearchBox/LblError");
		Func<string, ServerRequest> find = text =>
		{
			search.transform.Find("SearchBox/TxtSearchBox").GetComponent<UIInput>().text = text;
			search.transform.Find("SearchBox/BtnSearch").SendMessage("OnClick");
			search.transform.Find("SearchBox/BtnSearch").SendMessage("OnClick"); // sends nothing while the first search is pending
			ServerRequest query = Sent(Cmd.SEARCH_CLAN);
			Assert.Equal((text, null), (query.requestData.GetUtfString("searchInput"), Sent(Cmd.SEARCH_CLAN)));
			return query;
		};
		Answer(find("zzz"), JSONArray.Parse("[]"));
		Assert.True(error.gameObject.activeSelf);
		Assert.Equal(0, table.childCount);

		// SEARCH_CLAN's clans: SFSConnector parses the bytes of its "clans" field as this JSON array.
		Answer(find("Lio"), JSONArray.Parse("[{\"clanId\":\"88\",\"name\":\"Lions\",\"symbol\":2,\"joinPolicy\":0,\"trophies\":9000,\"membersCount\":12},"
			+ "{\"clanId\":\"89\",\"name\":\"Lionesses\",\"symbol\":5,\"joinPolicy\":2,\"trophies\":7000,\"membersCount\":50}]"));
		Assert.False(error.gameObject.activeSelf);
		Transform second = table.Find("1/Child");
		Assert.Equal(("Lionesses", "50/50", "PopupClan_ClanContent_Type_InviteOnly"), (second.Find("LblClan").GetComponent<UILabel>().text,
			second.Find("MemberTable/02_LblMemberValue").GetComponent<UILabel>().text, second.Find("LblClanStatus").GetComponent<UILabel>().text));

		table.Find("1").SendMessage("OnClick");
		Assert.Equal("89", Sent(Cmd.LOAD_CLAN).requestData.GetUtfString("clanId"));
		Assert.True(UIClan.Instance.ccViewClanContent.gameObject.activeSelf && !search.gameObject.activeSelf);
	}
}
