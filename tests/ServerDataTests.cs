/*
 * Exercises three static stores the client keeps for the server: Settings saved to JSON and loaded
 * back, ServerBattleRequest counting released troops by unit type, and ServerRequestQueue ordering
 * its requests.
 */
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using Xunit;

public class ServerDataTests
{
	[Fact]
	public void SettingsAreSavedToJsonAndLoadedBack()
	{
		if (Player.Elsewhere()) return;
		Settings.SetFloat((int)Settings.Type.SOUND, 0f);
		Settings.SetFloat((int)Settings.Type.MUSIC, 0.5f);
		Settings.SetBool((int)Settings.Type.ROTATED, true);
		string saved = Settings.Save().ToString();
		Settings.ResetData();
		// After ResetData the sound reads 1, so the 0 seen after loading can only come from the
		// saved JSON.
		Assert.Equal(1f, Settings.GetFloat((int)Settings.Type.SOUND));

		Settings.LoadData(JSONObject.Parse(saved));
		Assert.Equal(0f, Settings.GetFloat((int)Settings.Type.SOUND));
		Assert.Equal(0.5f, Settings.GetFloat((int)Settings.Type.MUSIC));
		Assert.True(Settings.GetBool((int)Settings.Type.ROTATED));
		// Leaves the static settings at their reset values for later tests.
		Settings.ResetData();
	}

	[Fact]
	public void BattleRequestCountsTheTroopsReleasedByTypeAndEmptiesWhenSent()
	{
		if (Player.Elsewhere()) return;
		ServerBattleRequest.Init();
		ServerBattleRequest.Add(4);
		ServerBattleRequest.Add(1);
		ServerBattleRequest.Add(4);
		Assert.True(ServerBattleRequest.ShouldSend());
		// Unit 4 added twice and unit 1 once give two entries: unit 4 with quantity 2 and unit 1
		// with quantity 1. Reading them with GetAll leaves nothing to send.
		JSONArray troops = JSONArray.Parse(ServerBattleRequest.GetAll().ToString());
		Assert.Equal(2, troops.Length);
		Assert.Equal(4, troops[0].Obj.GetInt("unitType"));
		Assert.Equal(2, troops[0].Obj.GetInt("quantity"));
		Assert.Equal(1, troops[1].Obj.GetInt("quantity"));
		Assert.False(ServerBattleRequest.ShouldSend());
	}

	static ServerRequest Request(int commandId)
	{
		ISFSObject data = new SFSObject();
		data.PutInt("commandId", commandId);
		return new ServerRequest(ServerRequest.Type.EXTENSION, "user", data, null, "OnData", "OnError");
	}

	[Fact]
	public void QueueOnTopGoesBeforeQueuedRequestsAndReconnectStampsThemAll()
	{
		if (Player.Elsewhere()) return;
		ServerRequestQueue.Init();
		ServerRequestQueue.Queue(Request(1));
		ServerRequestQueue.Queue(Request(2));
		ServerRequestQueue.QueueOnTop(Request(3));
		// The stamp is applied after all three requests are queued, and each one dequeued below
		// carries it.
		ServerRequestQueue.UpdateAndroidHackTimeStampAfterReconnect(12.5f);
		Assert.Equal(3, ServerRequestQueue.FirstRequestTypeOnQueue());
		foreach (int id in new[] { 3, 1, 2 })
		{
			ServerRequest request = ServerRequestQueue.Dequeue();
			Assert.Equal(id, request.requestData.GetInt("commandId"));
			Assert.Equal(12.5f, request.requestData.GetFloat("clientPassedTime"));
		}
		// An emptied queue dequeues null.
		Assert.Null(ServerRequestQueue.Dequeue());
	}
}
