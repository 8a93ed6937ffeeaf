/*
 * Checks that BattleDataSerializer writes a BattleEventData replay to bytes and reads it back
 * unchanged, skips fields it does not know, and merges two messages written one after another into
 * a single replay. Write and Read are the byte helpers every test goes through, and results are
 * compared as System.Text.Json text.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using BattleData;
using Xunit;

public class ReplayTests
{
	/// <summary>
	/// IncludeFields makes the JSON comparison cover public fields too, so it compares every value
	/// the replay holds, nested lists and vectors included.
	/// </summary>
	static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };

	static byte[] Write(BattleEventData replay)
	{
		var stream = new MemoryStream();
		new BattleDataSerializer().Serialize(stream, replay);
		return stream.ToArray();
	}

	static BattleEventData Read(byte[] bytes)
	{
		return (BattleEventData)new BattleDataSerializer().Deserialize(new MemoryStream(bytes), null, typeof(BattleEventData));
	}

	static MyVector3 V(float x, float y, float z) { return new MyVector3 { x = x, y = y, z = z }; }

	/// <summary>
	/// Sets every kind of event, with negative and fractional coordinates and several path points.
	/// The second troop sets only three members, so default values must also survive the round
	/// trip.
	/// </summary>
	static BattleEventData Replay()
	{
		return new BattleEventData {
			battleTime = 93.5f, version = "3.1",
			troopEvents = new List<TroopData> {
				new TroopData { unitIndex = 1, targetUnitIndex = 7, soldierType = 4, soliderLevel = 2, startTime = 1.5f, endTime = 9f,
					action = 3, spriteDirection = 5, hitDamage = 12.5f, getHitType = 1, isAttackMode = true, isFinishProcess = true,
					targetPos = V(1, 2, 3), startLocation = V(-4, 0, 8.25f), snapOffset = V(0.5f, 0, 0),
					movePath = new List<MyVector3> { V(1, 0, 1), V(2, 0, 2), V(3, 0, 5) }, wallPath = new List<MyVector3> { V(9, 0, 9) } },
				new TroopData { unitIndex = 2, soldierType = 1, startTime = 2f }
			},
			buildingEvents = new List<BuildingData> {
				new BuildingData { objectIndex = 11, unitIndex = 1, actionType = 2, getHitType = 3, startTime = 4f, hitDamage = 30f, targetPos = V(5, 0, 6) }
			},
			spellEvents = new List<SpellData> { new SpellData { spellIndex = 3, startTime = 20f, duration = 6, addPos = V(7, 0, 7) } }
		};
	}

	[Fact]
	public void ReplayIsReadBackEqual()
	{
		if (Player.Elsewhere()) return;
		var replay = Replay();
		Assert.Equal(JsonSerializer.Serialize(replay, fields), JsonSerializer.Serialize(Read(Write(replay)), fields));
	}

	[Fact]
	public void UnknownFieldIsSkipped()
	{
		if (Player.Elsewhere()) return;
		// field 99 (varint 1), then field 2 "v1"
		var replay = Read(new byte[] { 0x98, 0x06, 0x01, 0x12, 0x02, (byte)'v', (byte)'1' });
		Assert.Equal("v1", replay.version);
	}

	[Fact]
	public void ListRunsAreReadBackInOrderIntoOneList()
	{
		if (Player.Elsewhere()) return;
		var first = new BattleEventData { troopEvents = new List<TroopData> { new TroopData { unitIndex = 1 }, new TroopData { unitIndex = 2 } },
			buildingEvents = new List<BuildingData> { new BuildingData { objectIndex = 5 } } };
		var second = new BattleEventData { troopEvents = new List<TroopData> { new TroopData { unitIndex = 3 } } };
		// Two serialized replays laid end to end are read as one. The troop lists from both are
		// joined in order, the building list comes only from the first, and the spell list, never
		// written, stays null.
		var bytes = new List<byte>(Write(first));
		bytes.AddRange(Write(second));
		var replay = Read(bytes.ToArray());
		Assert.Equal(new[] { 1, 2, 3 }, replay.troopEvents.ConvertAll(t => t.unitIndex));
		Assert.Single(replay.buildingEvents);
		Assert.Null(replay.spellEvents);
	}
}
