/*
 * Runs a full-screen dim overlay, a loading panel with a percentage circle, and a weak-connection
 * indicator. ShowLoadingPanel starts a once-per-second timer that moves the circle from 80% toward
 * 100%. UpdateFullLoadingCircle freezes the circle at 100%, and HideLoadingPanel stops the timer,
 * resets to 80% and unloads the splash textures a second later. FadeIn and FadeOut tween the dim
 * background's color, then raise callbackEvent with null in both directions.
 */
using UnityEngine;
using System;
using System.Collections;

public class ScreenDim : MonoBehaviour {

	public event Action <string>	callbackEvent;
	public GameObject dimBackground;
	public GameObject loadingText;
	public GameObject loadingPanel;
	public UILabel percentLabel;
	public UITexture loadingBackground;
	public UITexture loadingBackgroundTitle;
	public UIStretch loadingBackgroundTitleStretch;

	public UIStretch loadingBackgroundStretch;

	public UIAnchor loadingTextAnchor;
	public UIAnchor progressBarAnchor;
	public UIAnchor loadingBackgroundAnchor;
	public UIAnchor loadingBackgroundTitleAnchor;

	public UIAnchor textAnchor;
	public UIAnchor textLabelAnchor;

	public UILabel textLabel;
	public UISprite loadingForeground;
	public GameObject weakConnectionIndicator;
	
	/// <summary>
	/// This is the default tween length in seconds for the overloads that take no time argument.
	/// </summary>
	private float fadeTime	= 0.4f;
	private bool isShowingWeakConnection;
	private int countPercent;
	private bool fulledCircle;

	public void ShowLoadingPanel()
	{
		percentLabel.autoFontSize = false;
		loadingPanel.SetActive(true);

		progressBarAnchor.Init();
		loadingTextAnchor.Init();
		textAnchor.Init();
		textLabelAnchor.Init();
		loadingBackgroundAnchor.Init();
		loadingBackgroundTitleAnchor.Init();

		if(Localization.instance.currentLanguage=="English")
		{
			loadingBackgroundTitle.gameObject.SetActive(false);		
		}
		else
		{
			loadingBackgroundTitle.gameObject.SetActive(true);		
		}


		// The counter and freeze flag are reset before the first immediate tick; InvokeRepeating
		// then ticks every second, starting one second later.
		countPercent = 0;
		fulledCircle = false;
		UpdateLoadingCircle();
		InvokeRepeating("UpdateLoadingCircle", 1f, 1f);
	}

	void UpdateLoadingCircle()
	{
		// Each tick adds one point above 80, clamped at 100. After 5 ticks the label reads 85% and
		// fillAmount is 0.85; from the 21st tick on it stays at 100%.
		if (!fulledCircle)
		{
			countPercent += 1;
			int percentNum = 80 + countPercent;
			percentLabel.text = percentNum > 100 ? "100%" : percentNum.ToString() + "%";
			loadingForeground.fillAmount =  percentNum > 100 ? 1 : (float)percentNum / 100;
		}
	}

	public void UpdateFullLoadingCircle()
	{
		fulledCircle = true;
		percentLabel.text = "100%";
		loadingForeground.fillAmount = 1f;
	}

	public void UpdateLoadingText(string text)
	{
		textLabel.text = text;
	}

	public void HideLoadingPanel()
	{
		// The timer is cancelled first so that a pending tick cannot overwrite the reset 80% state
		// of the hidden panel.
		CancelInvoke("UpdateLoadingCircle");
		percentLabel.text = "80%";
		loadingForeground.fillAmount = 0.8f;
		loadingPanel.SetActive(false);
		StartCoroutine(UnloadResources());
	}

	IEnumerator UnloadResources()
	{
		// Unloading waits one second after the panel is hidden.
		yield return new WaitForSeconds(1f);
		AtlasManager.Instance.UnloadSplashScreen();
		Resources.UnloadAsset(loadingBackground.mainTexture);
		Resources.UnloadAsset(loadingBackgroundTitle.mainTexture);
	}



	public void ShowWeakConnection()
	{
		// The flag skips re-activating the indicator while it is already shown; hiding always
		// clears the flag.
		if(!isShowingWeakConnection)
		{
			isShowingWeakConnection = true;
			NGUITools.SetActive(weakConnectionIndicator, true);
		}
	}

	public void HideWeakConnection()
	{
		isShowingWeakConnection = false;
		NGUITools.SetActive(weakConnectionIndicator, false);
	}
	
	/// <summary>
	/// Fades the dim from clear to black over fadeTime. If dimBackground or loadingText is missing,
	/// the callback fires at once without a tween.
	/// </summary>
	public void FadeIn(bool showLoading = false)
	{
		if (dimBackground != null && loadingText != null)
		{
			dimBackground.SetActive(true);
			
			if (showLoading)
			{
				UIManager.Instance.ShowLoadingIndicator();
				loadingText.SetActive(true);
			}
			else
			{
				loadingText.SetActive(false);
			}
			
			TweenColor tween = TweenColor.Begin(dimBackground, fadeTime, Color.black);
			tween.from = Color.clear;
			// Set replaces any earlier finish handler on the tween, so only the latest fade's
			// callback runs.
			EventDelegate.Set(tween.onFinished, EventFadeInCallback);
		}
		else
		{
			EventFadeInCallback();
		}
	}

	public void FadeIn(float afadeTime, bool showLoading = false)
	{
		if (dimBackground != null && loadingText != null)
		{
			dimBackground.SetActive(true);
			
			if (showLoading)
			{
				UIManager.Instance.ShowLoadingIndicator();
				loadingText.SetActive(true);
			}
			else
			{
				loadingText.SetActive(false);
			}
			
			TweenColor tween = TweenColor.Begin(dimBackground, afadeTime, Color.black);
			tween.from = Color.clear;
			EventDelegate.Set(tween.onFinished, EventFadeInCallback);
		}
		else
		{
			EventFadeInCallback();
		}
	}
	
	void EventFadeInCallback()
	{
		if(callbackEvent != null)
		{
			callbackEvent(null);
		}
	}
	
	/// <summary>
	/// After fading out, both overlay objects are deactivated before subscribers are notified.
	/// </summary>
	void EventFadeOutCallback()
	{
		dimBackground.SetActive(false);
		loadingText.SetActive(false);
		
		if(callbackEvent != null)
		{
			callbackEvent(null);
		}
	}
	
	public void FadeOut()
	{
		dimBackground.SetActive(true);
		TweenColor tween = TweenColor.Begin(dimBackground, fadeTime, Color.clear);
		EventDelegate.Set(tween.onFinished, EventFadeOutCallback);
	}

	public void FadeOut(float afadeTime)
	{
		dimBackground.SetActive(true);
		TweenColor tween = TweenColor.Begin(dimBackground, afadeTime, Color.clear);
		EventDelegate.Set(tween.onFinished, EventFadeOutCallback);
	}
}
