// Stand-in for Dark Tonic's Master Audio: plays nothing; keeps the results, variations and group volumes the game reads back.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public static class MasterAudio
	{
		public static PlaySoundResult PlaySound(string sType)
		{
			return new PlaySoundResult { ActingVariation = new SoundGroupVariation { soundName = sType, isPlaying = true } };
		}
	}

	public class MasterAudioGroup : MonoBehaviour
	{
		public float groupMasterVolume = 1f;
	}

	public class PlaySoundResult
	{
		public SoundGroupVariation ActingVariation;
	}

	public class SoundGroupVariation
	{
		public string soundName;
		public bool isPlaying;

		public void Stop(bool stopEndDetection = false) { isPlaying = false; }

		public void FadeOutNow(float fadeTime = 0f) { isPlaying = false; }

		public static implicit operator bool(SoundGroupVariation v) { return (object)v != null; }
	}
}
