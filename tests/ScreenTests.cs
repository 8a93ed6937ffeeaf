using System.IO;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class ScreenTests
{
	static readonly string DataPath = Path.Combine(Path.GetTempPath(), "village-game-screen-tests");

	// A fresh engine and an empty device: no saved prefs, no text files.
	static void FreshDevice()
	{
		Engine.Reset();
		if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
		Engine.SetPersistentDataPath(DataPath);
	}

	static GameObject Child(GameObject parent, string name)
	{
		var child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	// The scene's AudioTracking with one sound and one music group of Master Audio.
	static AudioTracking AudioGroups()
	{
		var tracking = new GameObject("AudioTracking").AddComponent<AudioTracking>();
		tracking.listSound.Add(Child(tracking.gameObject, "Sound").AddComponent<MasterAudioGroup>());
		tracking.listMusic.Add(Child(tracking.gameObject, "Music").AddComponent<MasterAudioGroup>());
		return tracking;
	}

	[Fact]
	public void SavedSoundSettingsSetTheGroupVolumesAndMutedMusicPlaysNothing()
	{
		if (Player.Elsewhere()) return;
		FreshDevice();
		AudioTracking tracking = AudioGroups();
		PlayerPrefs.SetFloat("sound", 0f);
		PlayerPrefs.SetFloat("music", 1f);
		UIPopupSetting.LoadData(null);
		Assert.Equal(0f, tracking.listSound[0].groupMasterVolume);
		Assert.Equal(1f, tracking.listMusic[0].groupMasterVolume);
		PlaySoundResult music = AudioManager.Instance.PlayMusic("gameMusic1");
		Assert.True(music.ActingVariation.isPlaying);

		PlayerPrefs.SetFloat("sound", 1f);
		PlayerPrefs.SetFloat("music", 0f);
		UIPopupSetting.LoadData(null);
		Assert.Equal(1f, tracking.listSound[0].groupMasterVolume);
		Assert.Equal(0f, tracking.listMusic[0].groupMasterVolume);
		Assert.Null(AudioManager.Instance.PlayMusic("gameMusic1"));
		Assert.Null(AudioManager.Instance.PlayThemeMusic("gameMusic2"));
		Assert.Null(AudioManager.Instance.PlayCutscene("T2 Main Theme"));
	}

	[Fact]
	public void TurretStepsItsRotationFramesTheShortWayAndFiresOnTheTargetFrame()
	{
		if (Player.Elsewhere()) return;
		Engine.Reset();
		Global.openingShopOrCampaign = false;
		new GameObject("Director").AddComponent<Director>().enabled = false; // the director, with no screen made
		// The level's assets: under MirrorObject the gun's sprite animator and fire animation with its clips "1".."9".
		GameObject assets = new GameObject("lvl1");
		GameObject gun = Child(Child(assets, "MirrorObject"), "Gun");
		gun.AddComponent<tk2dSpriteAnimator>();
		Animation fire = gun.AddComponent<Animation>();
		for (int i = 1; i <= 9; i++) _ = fire[i.ToString()];
		assets.AddComponent<RotatingPrefabAnimationClips>().Init();
		RotatingPrefab turret = new GameObject("Cannon").AddComponent<RotatingPrefab>();
		turret.Init("Cannon");
		turret.totalFrames = 16;
		turret.timePerRotationFrame = 0.1f;
		turret.mirrorImage = true;
		turret.buildingAssets = assets;
		turret.buildingSprite = assets.AddComponent<BuildingSprite>();
		assets.transform.parent = turret.transform;
		turret.SetWeapon();
		Transform mirror = assets.transform.Find("MirrorObject");

		// A target along +x faces frame 12: from frame 0 the short way is back over frame 0, one frame
		// each 0.1 s; frames past the half (8) are drawn as their mirror (15 as 1, clip "2").
		turret.SetNewTargetPos(new Vector3(10, 0, 0));
		Assert.Equal("2", fire.clip.name);
		Assert.Equal(new Vector3(-1, 1, 1), mirror.localScale);
		Engine.Run(5);
		Assert.Equal("3", fire.clip.name);
		Assert.Equal(0f, fire["3"].speed);
		Engine.Run(30);
		Assert.Equal("5", fire.clip.name);
		Assert.Equal(1f, fire["5"].speed);
		Assert.True(fire.isPlaying);

		// Then frame 2 (up-left): forward over frame 0 (13 is drawn as 3), and unmirrored there.
		turret.SetNewTargetPos(new Vector3(-10, 0, 10));
		Assert.Equal("4", fire.clip.name);
		Engine.Run(30);
		Assert.Equal("3", fire.clip.name);
		Assert.Equal(Vector3.one, mirror.localScale);
	}
}
