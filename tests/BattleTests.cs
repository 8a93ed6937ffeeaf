/*
 * Tests four parts of battle code: a heap of tile nodes keyed by path distance, a floor map's
 * walking rules and wall weights, a Dijkstra path finder routing a troop around or through a wall,
 * and a battle recorded and then replayed. Each test returns early when Player.Elsewhere() is true
 * and otherwise starts from Engine.Reset(). The nested Troop gives the finder a start point and
 * keeps what FinishSearch reports, so the tests can assert on the search's outcome.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BattleTests
{
	// A troop as the path finder and the battle recorder see it: where it stands, whether it breaks walls, what the search gave it.
	class Troop : UnitBaseObject
	{
		public Vector3 start;
		public bool breaker, found, wallOnWay;
		/// <summary>
		/// Caches the transform in thisTransform, the field UnitBaseObject declares.
		/// </summary>
		void Awake() { thisTransform = transform; }
		public override bool IsJumpUnit() { return false; }
		public override bool IsWallBreaker() { return breaker; }
		public override Vector3 StartSearchPos() { return start; }
		/// <summary>
		/// Only the found flag and the wall flag are kept; the preferred building and the two
		/// positions are dropped.
		/// </summary>
		public override void FinishSearch(bool isWall, int preferredBuilding, Vector3 endPos, Vector3 aPos, bool isTargetFound) { found = isTargetFound; wallOnWay = isWall; }
	}

	/// <summary>
	/// Every node sits at (0,0), so the path distance set here is the only thing that orders it in
	/// the heap.
	/// </summary>
	static TileNode Node(float distance)
	{
		var node = new TileNode(0, 0);
		node.SetPathDistance(distance);
		return node;
	}

	[Fact]
	public void HeapPopsByDistanceAfterKeysChange()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		// Capacity 5: the five inserts succeed and the sixth returns false.
		var heap = new Heap(5);
		var nodes = new[] { Node(5), Node(1), Node(4), Node(2), Node(3) };
		foreach (var n in nodes)
			Assert.True(heap.Insert(n));
		Assert.False(heap.Insert(Node(0)));
		// Lowering the 5 to 0.5 and raising the 1 to 6 reorders the heap, so the pops come out as
		// 0.5, 2, 3, 4, 6; a node never inserted cannot be rekeyed.
		Assert.True(heap.HeapIncreaseDecreaseKey(nodes[0], 0.5f));
		Assert.True(heap.HeapIncreaseDecreaseKey(nodes[1], 6f));
		Assert.False(heap.HeapIncreaseDecreaseKey(Node(1), 0f));
		var popped = new List<float>();
		while (!heap.IsEmpty())
			popped.Add(heap.Pop().PathDistance);
		Assert.Equal(new[] { 0.5f, 2f, 3f, 4f, 6f }, popped);
	}

	[Fact]
	public void FloorMapWalkingRulesWallWeightsAndStepCosts()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		var map = new FloorMap(6, 6);
		map.MarkAreaAsBlocked(4, 4, 3);
		Assert.False(map.IsWalkable(5, 5, 4, 3));
		// On a 6 by 6 map x runs 0 to 5, so a step from x 6 fails.
		Assert.False(map.IsWalkable(6, 0, 5, 0));
		Assert.True(map.IsWalkable(3, 3, 2, 2));
		// Blocks the diagonal between (1,1) and (2,2) in both directions, while the straight step
		// from (2,1) into (1,1) stays open until MarkPathUnblock.
		map.MarkPathBlock(1, 1, 2, 2);
		Assert.False(map.IsWalkable(2, 2, 1, 1));
		Assert.False(map.IsWalkable(1, 1, 2, 2));
		Assert.True(map.IsWalkable(2, 1, 1, 1));
		map.MarkPathUnblock(1, 1);
		Assert.True(map.IsWalkable(2, 2, 1, 1));

		// After 100 and then 50 with the last flag set, the node weight reads 60 and the edge
		// weight 30. Off the map the weight is 0, and the wall tile can be stepped onto but is not
		// walkable as a point.
		map.SetWallArea(0, 3, 1, 100f);
		map.SetWallArea(0, 3, 1, 50f, true);
		Assert.Equal(60f, map.GetNodeWeight(0, 3), 3);
		Assert.Equal(30f, map.GetNode(0, 3).EdgeWeight, 3);
		Assert.Equal(0f, map.GetNodeWeight(-1, 3));
		Assert.True(map.IsWalkable(0, 3, 0, 2));
		Assert.False(map.IsPointWalkable(0, 3));

		// Step costs into the wall from beside and from a diagonal, and over plain ground.
		TileNode wall = map.GetNode(0, 3), side = map.GetNode(0, 2), diagonal = map.GetNode(1, 2);
		// The tile map is set up before the DistanceTo calls below.
		TileMap.FightInit(Floor.MAP_SIZE, Floor.MAP_SIZE, new GameObject("Floor").AddComponent<Floor>());
		// With the second flag set the cost is flat: 4 beside, 4.1 diagonal. With it clear the
		// edge weight adds 30 × 2.5 / 3 = 25, giving 26; with the first flag set the node weight
		// 60 gives 1 + 50 = 51. Plain ground costs 1 straight and 1.1 diagonal.
		Assert.Equal(4f, wall.DistanceTo(side, 3f, false, true, false, true, 2.5f));
		Assert.Equal(4.1f, wall.DistanceTo(diagonal, 3f, false, true, false, true, 2.5f));
		Assert.Equal(1f + 30f * 2.5f / 3f, wall.DistanceTo(side, 3f, false, false, false, true, 2.5f), 3);
		Assert.Equal(1f + 60f * 2.5f / 3f, wall.DistanceTo(side, 3f, true, false, false, true, 2.5f), 3);
		Assert.Equal(1.1f, side.DistanceTo(map.GetNode(1, 1), 3f, false, false, false, true, 2.5f));
		Assert.Equal(1f, side.DistanceTo(map.GetNode(0, 1), 3f, false, false, false, true, 2.5f));

		map.ResetWallArea(0, 3, 1);
		Assert.True(map.IsPointWalkable(0, 3));
	}

	[Fact]
	public void TroopWalksAroundAWallAndAWallBreakerGoesThrough()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		var floor = new GameObject("Floor").AddComponent<Floor>();
		TileMap.FightInit(Floor.MAP_SIZE, Floor.MAP_SIZE, floor);
		var finder = new GameObject("Finder").AddComponent<DijkstraFinder>();
		finder.Init(floor);
		FloorMap map = finder.GetBaseMap();
		// A wall column at x 20, y 10 to 30, weight 1000, lies between the start (15,20) and the
		// target (25,20).
		for (int y = 10; y <= 30; y++)
			map.SetWallArea(20, y, 1, 1000f);
		finder.targets.Add(new TileNode(25, 20, 0, 7));
		finder.BeforeSearch();
		// The screen offsets are added before TileToWorld and removed again by Translate, so paths
		// are checked in map tiles.
		int dx = floor.GetXFightScreenOffset(), dy = floor.GetYFightScreenOffset();

		System.Func<bool, Troop> search = breaker => {
			var troop = new GameObject("Troop").AddComponent<Troop>();
			troop.breaker = breaker;
			troop.start = floor.TileToWorld(15 + dx, 20 + dy);
			troop.movePath = new List<Vector3>();
			troop.wallPath = new List<Vector3>();
			// One frame lets the search finish before found is asserted.
			finder.GetPath(troop.start, troop, -1, false);
			Engine.Frame();
			Assert.True(troop.found);
			return troop;
		};
		System.Func<Vector3, Tile> tile = p => floor.WorldToTile(p.x, p.z).Translate(-dx, -dy);

		Troop walker = search(false);
		List<Tile> steps = walker.movePath.ConvertAll(p => tile(p));
		Assert.Equal("(15,20)", steps[0].ToString());
		Assert.Equal("(25,20)", steps[steps.Count - 1].ToString());
		for (int i = 1; i < steps.Count; i++)
		{
			Assert.True(steps[i].IsEqualOrNextTo(steps[i - 1]) && !steps[i].IsEqual(steps[i - 1]));
			Assert.False(map.GetNode(steps[i].xPos, steps[i].yPos).IsWall());
		}
		Assert.Empty(walker.wallPath);
		// The walker is told a wall lay on its way even though its own path goes round it.
		Assert.True(walker.wallOnWay);

		Troop wallBreaker = search(true);
		// The breaker walks row 20 straight from x 15 to x 25, eleven points, with the wall tile
		// (20,20) as its one wall point.
		Assert.Equal(11, wallBreaker.movePath.Count);
		Assert.All(wallBreaker.movePath, p => Assert.Equal(20, tile(p).yPos));
		Assert.Equal("(20,20)", tile(Assert.Single(wallBreaker.wallPath)).ToString());
	}

	[Fact]
	public void RecordedTroopIsReplayedAlongItsPathIntoItsAttack()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		// The shipped tables, read as Manager.Init reads them.
		var references = (TextAsset)Resources.Load("Datafiles/References", typeof(TextAsset));
		BuildingReference.Init(references.text);
		SoldierReference.Init(references.text);
		var floor = new GameObject("Floor").AddComponent<Floor>();
		// Static fight and event state is cleared so that only this troop's events are recorded.
		FightScreen.ResetStaticVars();
		BattleEvent.ClearData();

		// The live battle: a troop is deployed, walks its path and attacks; the fight ends.
		Vector3[] path = { floor.TileToWorld(30, 40), floor.TileToWorld(34, 40), floor.TileToWorld(38, 41), floor.TileToWorld(43, 41) };
		var troop = new GameObject("Troop").AddComponent<Troop>();
		troop.transform.position = path[0];
		troop.movePath = new List<Vector3>(path);
		troop.wallPath = new List<Vector3>();
		// The recorded order is start, move, move update, attack; StopBattle ends the record and
		// its saved bytes feed the replay.
		troop.UnitStartEvent();
		troop.UnitMoveEvent(true, -1);
		troop.UnitUpdateMoveEvent(false, -1);
		troop.UnitAttackEvent(true, floor.TileToWorld(44, 41));
		BattleEvent.StopBattle();
		byte[] sent = Utils.ToByteArray(BattleEvent.Save());

		// The replay, as the fight screen plays it.
		BattleEvent.ClearData();
		FightScreen.SetReplayData(null, sent);
		var screen = new GameObject("FightScreen").AddComponent<FightScreen>();
		screen.pathFinder = screen.gameObject.AddComponent<DijkstraFinder>();
		screen.pathFinder.Init(floor);
		var director = new GameObject("Director");
		director.SetActive(false);
		Director.Instance = director.AddComponent<Director>();
		Director.Instance.currentScreen = screen;
		var replay = new GameObject("Soldiers").AddComponent<BattleReplay>();
		replay.Init(screen);
		replay.StartReplay();
		// Play starts 3 s after StartReplay: the first update restarts the clock, the next fires the events.
		Engine.Run(91);
		replay.DoUpdate();
		replay.DoUpdate();
		BattleUnit unit = replay.GetComponentInChildren<BattleUnit>();
		Assert.Equal(0, unit.unitType);
		Assert.Equal(path[0], unit.transform.position);
		Assert.Equal(UnitBaseObject.State.RUN, unit.state);
		// At most 300 updates while the unit is still running; leaving RUN before then should mean
		// the attack event has been replayed.
		for (int i = 0; i < 300 && unit.state == UnitBaseObject.State.RUN; i++)
			replay.DoUpdate();
		Assert.Equal(UnitBaseObject.State.ATTACK, unit.state);
		// An attacking troop halts within 5 of its last point.
		Vector3 end = unit.transform.position - path[3];
		Assert.InRange(new Vector2(end.x, end.z).magnitude, 4.5f, 5f);
	}
}
