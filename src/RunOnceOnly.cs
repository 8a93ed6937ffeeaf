using UnityEngine;
using System;

/// <summary>
/// Tao them vao scene Splash de co chung 1 seed cho random
/// </summary>
public class RunOnceOnly : MonoBehaviour
{
	void Start ()
	{
		// A nonzero value means the seed was already set, so reloading the splash scene keeps one
		// shared seed.
		if (UIAchievements.random == 0) { 
			int value = new System.Random ().Next ();
			BuildingReference.random = value;
			UnitTrainingManager.random = value;
			UIAchievements.random = value;
			BattleReplay.playSpeed = 1;
			Global.systemRandom = new System.Random ();	
		}
	}
}
