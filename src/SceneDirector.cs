/*
 * Runs on the splash scene. It sets up Google account and sign-in reminder state and assigns the
 * splash atlas texture. After five frames it records the screen size in landscape order and starts
 * loading the Game scene asynchronously.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SceneDirector : MonoBehaviour
{
	public GameObject logoGameObject;
	AsyncOperation async;
	private int numFrames;

	void Awake ()
	{
		SA_Singleton<GooglePlayManager>.instance.RetrieveDeviceGoogleAccounts ();
		if (Application.platform == RuntimePlatform.OSXEditor) {
			GoogleAchievement.shouldShowReminder = true;
		} else if(Time.realtimeSinceStartup <= 60f
		           && PlayerPrefs.GetInt(GoogleAchievement.GoogleSignInReminderKey, 0) < 3){
			GoogleAchievement.shouldShowReminder = true;
		}
		
		// The first-time key limits the automatic Google Play connect to one run; the key is set
		// right after connecting.
		if (MyAndroidPlugins.SharedPreferencesGetString (MyGooglePlay.Google1stTimeSignInKey) != "true") {
			MyGooglePlay.ConnectToGooglePlay ();
			MyAndroidPlugins.SharedPreferencesSet (MyGooglePlay.Google1stTimeSignInKey, "true");
		}
		
		GoogleAchievement.shouldAuthenticated = false;
		GoogleAchievement.isAddGameServiceToAccountPopupShowing = false;

		// Setup logo
		string atlasName = "Splash_UHD";
		GameObject atlasPrefab = Resources.Load("Atlas/" + atlasName + "/" + atlasName, typeof(GameObject)) as GameObject;
		UIAtlas atlas = atlasPrefab.GetComponent<UIAtlas>();
		// The texture is loaded separately from the same resource path and assigned to the atlas
		// material at runtime.
		atlas.spriteMaterial.mainTexture = Resources.Load("Atlas/" + atlasName + "/" + atlasName, typeof(Texture2D)) as Texture2D;

		if (Global.shouldPlayComic) {
			logoGameObject.SetActive (false);
		}
	}

	void Update ()
	{
		numFrames++;
		// Fires only on frame five, so the scene switch starts once. The larger side is stored as
		// the width, so 1080 by 1920 becomes 1920 by 1080.
		if (numFrames == 5) {
			if(Screen.width >= Screen.height){
				Global.cameraScreenWidth = Screen.width;
				Global.cameraScreenHeight = Screen.height;
			} else {
				Global.cameraScreenWidth = Screen.height;
				Global.cameraScreenHeight = Screen.width;
			}
			Debug.Log("Screen: " + Screen.width + "/" + Screen.height + "==" + Screen.currentResolution + "==" + Global.cameraScreenWidth + "/" + Global.cameraScreenHeight);
			StartCoroutine (SwitchScene ());
		}
	}

	IEnumerator SwitchScene ()
	{
		async = Application.LoadLevelAsync("Game");
		yield return async;
	}
}
