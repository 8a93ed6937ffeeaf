/*
 * Plays sound effects and music through MasterAudio, behind a lazily created singleton. Each
 * PlaySound call queues the effect name without duplicates and starts a coroutine that waits for
 * the end of the frame. The first coroutine to resume plays the whole queue and clears it. General
 * music first stops GameMusicManager's track. The battle-prepare and battle-music handles are kept
 * for later fades and stops, and theme handles collect in playingThemes until ReleaseThemes. The
 * sound and music volumes gate playback at zero, and SetMusic pushes them to the AudioTracking
 * groups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;


public partial class AudioManager : MonoBehaviour
{
	public static AudioManager _Instance;
	
	public static AudioManager Instance
	{
		get
		{
			if (_Instance == null) {
				_Instance = new GameObject("AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
			}
			return _Instance;
		}
	}
	
	private AudioReference audioReference;

	public float sound = 1.0f;
	public float music = 1.0f;

	private PlaySoundResult battlePrepareSound = null;
	private PlaySoundResult battleMusic = null;

	private float fadeOutSeconds = 0.5f;

	// track playing themes
	List<PlaySoundResult> playingThemes = new List<PlaySoundResult>();
	private List<string> listPlaying = new List<string>();

	/// <summary>
	/// A linear scan skips names already queued this frame.
	/// </summary>
	private void AddToQueueList(string soundName)
	{
		for (int i = listPlaying.Count, j = 0; j < i; j++) {
			if (listPlaying[j] == soundName) {
				return;
			}
		}
		listPlaying.Add(soundName);
	}
	
	IEnumerator PlaySoundCoroutine(string soundName)
	{
		AddToQueueList(soundName);
		// Example: PlaySound("a") twice and PlaySound("b") once in one frame queue ["a","b"]. The
		// first coroutine plays "a" and "b" once each, and the other two find an empty list.
		yield return new WaitForEndOfFrame();
		int count = listPlaying.Count;
		for (int i = 0; i < count; i++) {
			DarkTonic.MasterAudio.MasterAudio.PlaySound(listPlaying[i]);
		}
		listPlaying.Clear();
	}

	public void SetMusic()
	{
		AudioTracking.Instance.SetMusicVolume(music);
		AudioTracking.Instance.SetSoundVolume(sound);
	}

	public void PlaySound(string soundName)
	{
		// At zero sound volume nothing is queued, and no coroutine starts.
		if (sound > 0) {
			StartCoroutine(PlaySoundCoroutine(soundName));
		}
	}

	public float GetMusicVolume()
	{
		return music;
	}

	public float GetSoundVolume()
	{
		return sound;
	}

	/// <summary>
	/// Looks up the entry for the tile type, overwriting the shared audioReference field. An empty
	/// sound name means none is set for that type, so nothing plays.
	/// </summary>
	public void PlayPickupSound(TileObject.Type type)
	{
		audioReference = AudioReference.Get(type);

		if (audioReference.pickupSound != string.Empty) {
			PlaySound(audioReference.pickupSound);
		}
	}

	/// <summary>
	/// Uses the int lookup of AudioReference but still plays its pickupSound entry.
	/// </summary>
	public void PlayOtherSound(int type)
	{
		audioReference = AudioReference.Get(type);
		
		if (audioReference.pickupSound != string.Empty)
		{
			PlaySound(audioReference.pickupSound);
		}
	}

	public void PlayPlaceSound(TileObject.Type type)
	{
		audioReference = AudioReference.Get(type);
		
		if (audioReference.placeSound != string.Empty)
		{
			PlaySound(audioReference.placeSound);
		}
	}

	public void PlayCollectSound(TileObject.Type type)
	{
		audioReference = AudioReference.Get(type);

		if (audioReference.collectSound != string.Empty)
		{
			PlaySound(audioReference.collectSound);
		}
	}

	public void PlayStealSound(TileObject.Type type)
	{
		audioReference = AudioReference.Get(type);
		
		if (audioReference.stealSound != string.Empty)
		{
			PlaySound(audioReference.stealSound);
		}
	}
	
	public void StopAllMusic()
	{
		if (GameMusicManager.Instance != null)
		{
			GameMusicManager.Instance.StopMusic(true);

			// Invoke finds the method by name, so renaming StopMusicNow silently stops this
			// delayed callback.
			Invoke("StopMusicNow", 0.5f);
		}
	}

	void  StopMusicNow ()
	{
		GameMusicManager.Instance.StopMusicCallback();
	}
	
	// Cutscene
	public void ReleaseThemes()
	{
		// Stops every theme still alive, then empties the list so later fades ignore these
		// handles.
		for(int i = 0; i < playingThemes.Count; i++){
			if(playingThemes[i] != null && playingThemes[i].ActingVariation != null){
				playingThemes[i].ActingVariation.Stop();
			}
		}
		
		playingThemes.Clear();
		
	}

	public void StopAll(bool fadeOut = true)
	{
		if (GameMusicManager.Instance != null)
		{
			GameMusicManager.Instance.StopMusic(fadeOut);
		}
		// The battle handles are only stopped while Global.isOnFightScreen is set.
		if(Global.isOnFightScreen){
			AudioManager.Instance.StopBattlePrepare();
			AudioManager.Instance.StopBattleMusic();
		}
	}

	// generic music
	public PlaySoundResult PlayMusic(string musicName)
	{
		// Current music is stopped even when the music volume is zero, in which case nothing new
		// plays and null is returned.
		StopAllMusic();

		if (music > 0) {
			return DarkTonic.MasterAudio.MasterAudio.PlaySound(musicName);
		}
		return null;
	}

	public PlaySoundResult PlayCutscene(string musicName){

		PlaySoundResult theResult = null;
		if (music > 0) {
			theResult = DarkTonic.MasterAudio.MasterAudio.PlaySound(musicName);
		}

		return theResult;
	}

	// Cutscene
	public void PlayTheme(string musicName=null)
	{
		StopAllMusic();
		if (music > 0) {
			DarkTonic.MasterAudio.MasterAudio.PlaySound(musicName);
		}
	}

	public PlaySoundResult PlayThemeMusic(string musicName = null)
	{
		if (music > 0) {
			PlaySoundResult theResult = DarkTonic.MasterAudio.MasterAudio.PlaySound(musicName);
			// Every started theme is appended, so the list grows until ReleaseThemes clears it.
			playingThemes.Add(theResult);
			return theResult;
		}
		return null;
	}

	public void FadeOutThemes(float times)
	{
		for(int i = 0; i < playingThemes.Count; i++){
			if(playingThemes[i] != null && playingThemes[i].ActingVariation != null){
				playingThemes[i].ActingVariation.FadeOutNow(times);
			}
		}
	}

	public void PlayBattlePrepare(string soundName)
	{
		battlePrepareSound = PlayMusic(soundName);
	}

	public void FadeOutBattleMusic(float delay)
	{
		// Cancelling first makes a repeat call restart the delay instead of queuing a second fade.
		// With delay 2, the fade starts at 2 s and StopBattleMusic runs 0.5 s later.
		CancelInvoke("DoFadeOutBattleMusic");
		Invoke("DoFadeOutBattleMusic", delay);
	}

	void DoFadeOutBattleMusic()
	{
		if (battleMusic != null)
		{
			battleMusic.ActingVariation.FadeOutNow();
			Invoke("StopBattleMusic", fadeOutSeconds);
		}
	}

	public void FadeOutBattlePrepare()
	{
		// ActingVariation is tested as a Unity object, so a destroyed variation counts as absent.
		if (battlePrepareSound != null && battlePrepareSound.ActingVariation)
		{
			battlePrepareSound.ActingVariation.FadeOutNow();
			Invoke("StopBattlePrepare", fadeOutSeconds);
		}
	}

	public void StopBattlePrepare()
	{
		if (battlePrepareSound != null)
		{
			battlePrepareSound.ActingVariation.Stop();
		}
		battlePrepareSound = null;
	}

	public void PlayBattleMusic(string soundName)
	{
		battleMusic = PlayMusic(soundName);
	}

	public void StopBattleMusic()
	{
		// Cancels a fade still waiting, so it cannot fire after the music is stopped here.
		CancelInvoke("DoFadeOutBattleMusic");
		if (battleMusic != null)
		{
			battleMusic.ActingVariation.Stop();
		}
		battleMusic = null;
	}
}
