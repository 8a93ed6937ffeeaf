/*
 * Keeps MasterAudio groups in separate sound and music lists and sets each group's master volume
 * to one shared value. Instance is set only in Awake, so it stays null until a component in the
 * scene wakes.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class AudioTracking : MonoBehaviour
{
	public static AudioTracking Instance;

	public List<MasterAudioGroup> listSound = new List<MasterAudioGroup>();
	
	public List<MasterAudioGroup> listMusic = new List<MasterAudioGroup>();
	
	/// <summary>
	/// Music names, with an index comment on each entry (0 to 14).
	/// </summary>
	public string[] musicfileName = {
		"T2 Cutscene BAD 1",	// 0
		"T2 Cutscene BAD 2", 	// 1
		"T2 Cutscene GOOD 1", 	// 2
		"T2 Cutscene GOOD 2", 	// 3
		"T2 Cutscene GOOD 3", 	// 4
		"T2 Cutscene Neutral", 	// 5
		"T2 Cutscene Transition", // 6
		"T2 Gameplay 2", 		// 7
		"T2 Main Theme", 		// 8
		"loose_battle", 		// 9
		"prepare_battle", 		// 10
		"start_battle", 		// 11
		"win_battle",			// 12
		"gameMusic1",			// 13
		"gameMusic2"			// 14
	};
	
	void Awake()
	{
		Instance = this;
	}
	
	public int GetSoundCount()
	{
		return listSound.Count;
	}
	
	public void SetMusicVolume(float value)
	{
		for (int i = listMusic.Count, j = 0; j < i; j++) {
			listMusic[j].groupMasterVolume = value;
		}
	}
	
	public void SetSoundVolume(float value)
	{
		for (int i = listSound.Count, j = 0; j < i; j++) {
			listSound[j].groupMasterVolume = value;
		}
	}
}
