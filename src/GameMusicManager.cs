/*
 * Plays background music by alternating between two theme tracks, scheduling each switch by
 * Unity's Invoke for the track's length plus a pause. Start waits two seconds, then begins music
 * only if no skip, viewing or playing flag blocks it and the music volume is above zero. The track
 * type, the playing sound and the flags are static, so they carry over when a new instance
 * replaces the old one.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class GameMusicManager : MonoBehaviour
{
	public enum Type
	{
		MUSIC1,
		MUSIC2,
		
		TOTAL
	}
	
	/// <summary>
	/// -1 means no track has played yet; otherwise 0 or 1, matching Type and indexing musicLength.
	/// </summary>
	private static int currentMusicType = -1;
	/// <summary>
	/// Track lengths in seconds, indexed by currentMusicType.
	/// </summary>
	private int[] musicLength = { 89 ,247};

	public static GameMusicManager Instance {
		get ;private set ;
	}

	public static bool skipStartupMusic;
	public static bool isPlaying;
	
	private static PlaySoundResult currentMusic = null;
	
	// Use this for initialization
	IEnumerator Start ()
	{
		Instance = this;
	
		yield return new WaitForSeconds (2.0f);
		
		// after leaving clan castle, we don't want the startup music to play
		if (GameMusicManager.skipStartupMusic) {
			// The flag is consumed once, so later loads play music normally.
			GameMusicManager.skipStartupMusic = false;
			yield break;
		}
		
		if (Global.isViewingOther) {
			yield break;
		}
		
		if (isPlaying) {
			yield break;
		}
		
		if (AudioManager.Instance.music > 0.0f) {
			ChangeMusic ();
		}
	}

	public void StopMusic (bool fadeOut = true)
	{
		isPlaying = false;
		
		// Cancelling the pending switch keeps music from restarting after a stop.
		CancelInvoke ("ChangeMusic");
		if (currentMusic != null && currentMusic.ActingVariation != null) {
			if (fadeOut) {
				currentMusic.ActingVariation.FadeOutNow(0.5f);
			} else {
				currentMusic.ActingVariation.Stop(false);
			}
		}
	}
	
	public void StopMusicCallback()
	{
		isPlaying = false;
		
		if (currentMusic != null && currentMusic.ActingVariation != null) {
			currentMusic.ActingVariation.Stop(false);
			currentMusic = null;
		}
	}
	
	public void StartMusic()
	{
		// Cancels a pending delayed stop so it cannot silence the track started here.
		CancelInvoke ("StopMusicCallback");
		ChangeMusic ();
	}

	public void ChangeMusic ()
	{
		// First pick is random; afterwards the tracks alternate, e.g. 0 becomes (0+1)%2 = 1.
		if (currentMusicType == -1) {
			PlayMusic (UnityEngine.Random.Range(0, 2));
		} else {
			PlayMusic((currentMusicType+ 1)%2);	
		}
		
		if (currentMusic != null) {
			// After track 1 starts, the next switch comes at 247 + 15 = 262 seconds.
			Invoke("ChangeMusic", musicLength[currentMusicType] + 15f);
		}
	}

	private void PlayMusic (int type)
	{
		isPlaying = true;
		
		if (currentMusic != null && currentMusic.ActingVariation != null) {
			// The previous track fades out so two themes do not overlap.
			currentMusic.ActingVariation.FadeOutNow();
		}
		
		switch (type) {
		case 0:
			currentMusicType = 0;
			currentMusic = AudioManager.Instance.PlayThemeMusic("gameMusic1");
			break;
		case 1:
			currentMusicType = 1;
			currentMusic = AudioManager.Instance.PlayThemeMusic("gameMusic2");
			break;
		}
		
	}
}
