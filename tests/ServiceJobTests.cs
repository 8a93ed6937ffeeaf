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
}
