/*
 * Respawns obstacle trees over time and schedules a one-off box-of-pearls spawn, using two static
 * server-time fields. LoadData restores those fields from saved strings, and Save and SaveBOPTime
 * write them back out. Init, or either SetRespawnObstacleTime, starts a CountDown that repeats
 * every 5 seconds. That tick places one tree per elapsed 8-hour period until 40 obstacles exist,
 * and spawns the pearl box once its time has passed. Instance is set only in Start, so the static
 * setter cannot start the countdown before Start has run.
 */
using System;
using UnityEngine;

public class ObstacleManager : MonoBehaviour
{
	
	private int respawnTimeSeconds = 28800; // 8h
    /// <summary>
    /// Cap on obstacles on the floor; reaching it stops respawning and clears the timer.
    /// </summary>
    private int maxObstacle = 40;
	public static DateTime? startRespawnTime = null;
    public static DateTime? bopRespawnTime = null;

    void Start()
    {
        Instance = this;
    }
	
    public static ObstacleManager Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// If a respawn time is pending, catch up on the periods that already elapsed. Otherwise start
    /// a new timer from now, but only when below the cap.
    /// </summary>
    public void Init()
    {
        if (startRespawnTime != null)
        {
            AddObstacles();
        }
        else
        {
            if (CountObstacles() < maxObstacle)
            {
                startRespawnTime = SFSConnector.GetCurrentServerTime();
            }
        }

        StartCountDown();
    }

    /// <summary>
    /// Only fills an empty timer, so an earlier pending start time is kept.
    /// </summary>
    public static void SetRespawnObstacleTime(DateTime finishRemovedTime)
    {
        if (startRespawnTime == null)
        {
            startRespawnTime = finishRemovedTime;
        }

        if (Instance != null)
        {
            Instance.StartCountDown();
        }
    }
	
	/// <summary>
	/// Uses &lt;= against the cap where Init uses &lt;. With isReload set, the countdown is not
	/// started in either branch.
	/// </summary>
	public void SetRespawnObstacleTime(DateTime finishRemovedTime, bool isReload)
	{
		if (startRespawnTime == null && (CountObstacles() <= maxObstacle))
        {
            startRespawnTime = finishRemovedTime;
            if (isReload == false)
            {
                StartCountDown();
            }
        }
        else
        {
            if (isReload == false)
            {
                StartCountDown();
            }
        }
	}
	
	private static int CountObstacles()
	{
		int count = 0 ;
		
		for (int i = 0 ; i < ObjectManager.Instance.tileObjects.Count ; i++)
		{
			if (ObjectManager.Instance.tileObjects[i].IsObstacle())
			{
				count++ ;
			}
		}
		
		return count ;
	}
	
	/// <summary>
	/// The IsInvoking guard keeps repeated calls from stacking duplicate repeating invokes. The
	/// first tick comes after 5 seconds, then one every 5 seconds, and nothing starts while both
	/// times are null.
	/// </summary>
	public void StartCountDown()
	{
		if (!IsInvoking("CountDown"))
		{
            if (startRespawnTime != null || bopRespawnTime != null)
            {
                InvokeRepeating("CountDown", 5, 5);
            }
		}
	}
	
	private void StopCountDown(bool isClearTime)
	{
        // Nulling the start time lets a later Init start a fresh timer from the current time.
        if (isClearTime)
        {
            startRespawnTime = null;
        }
		CancelInvoke("CountDown");
	}

    private void CountDown()
    {
        if (startRespawnTime != null)
        {
            DateTime currentTime = SFSConnector.GetCurrentServerTime();
            // The integer division happens before the float cast, so Round only sees whole
            // periods. For example, 28799 s elapsed gives 0 (no spawn) and 57600 s gives 2. No
            // spawning happens in edit mode.
            if (Mathf.Round((float)(((int)currentTime.Subtract((DateTime)startRespawnTime).TotalSeconds) / respawnTimeSeconds)) > 0 && !Global.isEditMode)
            {
                AddObstacles();
            }
        }

        if (GameConstants.ENABLE_BOX_OF_PEARLS && bopRespawnTime != null)
        {
            if (bopRespawnTime != null && SFSConnector.GetCurrentServerTime() > bopRespawnTime && Global.isScreenLoaded)
            {
                SpawnBoxOfPearls();
                // Cleared after spawning so the box is attempted only once per scheduled time. The
                // change is then saved.
                bopRespawnTime = null;
                Manager.gameData.SaveChangesOnly(true, false);
            }
        }
        
    }
	
	private void AddObstacles()
	{
		DateTime currentTime = SFSConnector.GetCurrentServerTime();
		bool saveChange = false;
		// Assumes startRespawnTime is set; Init and CountDown call this only when it is.
		int offsetTime = (int)currentTime.Subtract((DateTime)startRespawnTime).TotalSeconds;
		int count = (int)Mathf.Round((float)(offsetTime / respawnTimeSeconds));
	
		for (int i = 0 ; i < count ; i++)
		{
            // Example: 3 periods elapsed with 38 obstacles places 2 trees, then the third pass
            // sees 40 and stops and clears the timer.
            if (CountObstacles() < maxObstacle)
            {
                ObstacleReference reference = SpawnTrees();
                Tile tile = Floor.Instance.FindRandomEmptyPlace(reference.numTileOneSide);

                if (tile != null)
                {
                    Boomlagoon.JSON.JSONObject data = new Boomlagoon.JSON.JSONObject();

                    data.Add("ty", (int)reference.type);

                    Boomlagoon.JSON.JSONArray info = new Boomlagoon.JSON.JSONArray();
                    info.Add(tile.xPos);
                    info.Add(tile.yPos);
                    info.Add(7);
                    info.Add(0);
                    info.Add(false);
                    info.Add("null");

                    data.Add("ti", info);

                    (Director.Instance.currentScreen as GameScreen).objectManager.Add(data, TileObject.State.PLACED, ObjectManager.Instance.gameObject, false, 0);

                    // The start time advances by one period per tree actually placed. When no
                    // empty tile is found, the time stays put and the next tick tries again.
                    startRespawnTime = startRespawnTime.Value.AddSeconds(respawnTimeSeconds);

                    saveChange = true;
                }
            }
            else
            {
                StopCountDown(true);
                break;
            }
		}

		if (saveChange)
		{
            Manager.gameData.SaveChangesOnly(true, false);
		}
	}

    public static void RandomSpawnBOPTime()
    {
        // Random.Range with int arguments excludes the maximum, so the +1 makes MAX reachable. For
        // example, MIN 3 and MAX 5 gives 3, 4 or 5 days.
        bopRespawnTime = SFSConnector.GetCurrentServerTime().AddDays(UnityEngine.Random.Range(GameConstants.BOX_PEARLS_RESPAWN_DAY_MIN, GameConstants.BOX_PEARLS_RESPAWN_DAY_MAX + 1));
    }

    public static void LoadData(string time, string boxOfPearlTime, bool alreadySpawnFirstBOP)
    {
        // Empty or null saved values are replaced by the same "null" text that Save writes.
        if (time == string.Empty || time == null)
            time = "null";

        if (boxOfPearlTime == string.Empty || boxOfPearlTime == null || boxOfPearlTime == string.Empty)
            boxOfPearlTime = "null";

        startRespawnTime = Utils.ConvertStringToTime(time);

        // If the first box has not spawned yet, the saved box time is ignored and a new random one
        // is picked.
        if (!alreadySpawnFirstBOP)
        {
            RandomSpawnBOPTime();
        }
        else
        {
            bopRespawnTime = Utils.ConvertStringToTime(boxOfPearlTime);
        }
    }

    /// <summary>
    /// Weighted pick in which weights are fractions scaled to 0–999 and summed in list order. For
    /// example, with weights 0.3 and 0.7, rand 250 picks the first (250 ≤ 300) and rand 600 picks
    /// the second (600 ≤ 300+700). If no cumulative bound reaches rand, the first entry is
    /// returned.
    /// </summary>
    public ObstacleReference SpawnTrees()
    {
        int rand = UnityEngine.Random.Range(0, 1000);
        int sumRsw = 0;
        for (int i = 0; i < ObstacleReference.spawnTrees.Count; ++i)
        {
            if (rand <= sumRsw + ObstacleReference.spawnTrees[i].respawnWeight * 1000)
            {
                return ObstacleReference.spawnTrees[i];
            }
            else
            {
                sumRsw += (int)(ObstacleReference.spawnTrees[i].respawnWeight * 1000);
            }
        }
        return ObstacleReference.spawnTrees[0];
    }

    private void SpawnBoxOfPearls()
    {
        ObstacleReference reference = ObstacleReference.Get(2016, 1);
        Tile tile = Floor.Instance.FindRandomEmptyPlace(reference.numTileOneSide);

        if (tile != null)
        {
            Boomlagoon.JSON.JSONObject data = new Boomlagoon.JSON.JSONObject();

            data.Add("ty", (int)reference.type);

            // Same tile record layout as in AddObstacles.
            Boomlagoon.JSON.JSONArray info = new Boomlagoon.JSON.JSONArray();
            info.Add(tile.xPos);
            info.Add(tile.yPos);
            info.Add(7);
            info.Add(0);
            info.Add(false);
            info.Add("null");

            data.Add("ti", info);

            (Director.Instance.currentScreen as GameScreen).objectManager.Add(data, TileObject.State.PLACED, ObjectManager.Instance.gameObject, false, 0);
        }
    }

    public static string Save()
    {
        // Writes the "yyyy/MM/dd HH:mm:ss" format, or "null" when no timer is pending; the result
        // is what LoadData receives as time.
        return startRespawnTime.HasValue ? startRespawnTime.Value.ToString("yyyy/MM/dd HH:mm:ss") : "null";
    }

    public static string SaveBOPTime()
    {
        return bopRespawnTime.HasValue ? bopRespawnTime.Value.ToString("yyyy/MM/dd HH:mm:ss") : "null";
    }
}
