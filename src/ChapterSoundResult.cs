/*
 * Pairs a MasterAudio play result with its sound name and fade-out timing; FadeOut records start
 * and length, ShouldStop reports when that span has passed, and Stop halts the playing variation.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ChapterSoundResult
{
    public PlaySoundResult soundResult;
    public float startFadeOutTime = 0;
    public float fadeOutTimeLength = 0;
    public bool shouldFadeOut = false;
    public string soundName;
    public ChapterSoundResult(PlaySoundResult soundResult, string soundName)
    {
        this.soundResult = soundResult;
        shouldFadeOut = false;
        this.soundName = soundName;
    }

    public void FadeOut(float fadeOutTimeLength)
    {
        startFadeOutTime = Time.time;
        this.fadeOutTimeLength = fadeOutTimeLength;
        shouldFadeOut = true;
    }

    public bool ShouldStop()
    {
        // FadeOut(2) called at time 10 makes this true from time 12 onward; it is false while no
        // fade is pending.
        return shouldFadeOut && Time.time - startFadeOutTime >= fadeOutTimeLength;
    }

    public void Stop()
    {
        if(soundResult != null)
        {
            soundResult.ActingVariation.Stop(false);
            
        }
        shouldFadeOut = false;
        
    }
}
