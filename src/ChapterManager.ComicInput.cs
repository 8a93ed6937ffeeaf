/*
 * Runs touch input, camera panning, music and setup or teardown for a chapter whose comic pages
 * and text pages slide sideways under two cameras. OnPress and OnDrag share the gesture fields
 * (IsDragging, IsTapping, BeginTouchX, LastTouchX, LastDeltaX, hasMoved, hasDraggedToNextComic,
 * lastDelta) and the IsTranstion flag, which blocks input while a move runs. A release either
 * snaps back or advances, starts LeanTween moves and uses Invoke to schedule a completion handler
 * after ComicTimes + ComicDelay; that handler clears IsTranstion and resets the gesture. When no
 * next comic page exists, everything fades out and _OnFadeOutComplete releases textures, destroys
 * the pages, stops music and calls FinishedAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;
using fastJSON;

public sealed partial class ChapterManager : MonoBehaviour {

	/// <summary>
	/// Press starts a gesture; release picks previous (snap back), next, or end of comic. During a
	/// transition any press or release cancels dragging and zeroes the drag scale.
	/// </summary>
	private void OnPress (bool pressed) {
		// Cleared on every press, so in OnDrag a backward move only ends the gesture after a
		// forward move has been recorded in this press.
		lastDelta = Vector2.zero;
		if (IsTranstion) {
			IsDragging = false;
			DraggableTextCamera.scale = Vector2.zero;
			return;
		}

		if (pressed) {
			// X scale is the UI root pixel adjustment and Y is 0, so the text camera is dragged
			// horizontally only.
			DraggableTextCamera.scale = new Vector2(1f * uiRoot.pixelSizeAdjustment, 0f);
			IsDragging = true;
			IsTapping = true;
			ComputeComicPage();
			// LastTouchX -1 tells OnDrag that no drag sample exists yet; BeginTouchX is the origin
			// for the tap distance and the swipe delta.
			LastTouchX = -1f;
			LastDeltaX = 0f;
			BeginTouchX = UICamera.lastTouchPosition.x;
			LastPressed = Time.realtimeSinceStartup;
		} else {	
			
			(DraggableTextCamera as DraggableCameraStoryText).canDrag = false;
			// The finger moved but its last drag step was backward, so this release only clears
			// hasMoved and changes no page.
			if (!hasDraggedToNextComic && hasMoved) {
				hasMoved = false;
				return;
			}
			hasMoved = false;
			hasDraggedToNextComic = false;

			// No drag is active, so the gesture state is reset and nothing moves.
			if (!IsDragging) {
				IsTranstion = false;
				LastPressed = 0f;
				BeginTouchX = -1f;
				BeginTextCameraX = 0f;
				BeginComicCameraX = 0f;
				DraggableTextCamera.scale = Vector2.zero;
				return;
			}

			float delta = UICamera.lastTouchPosition.x - BeginTouchX;

			bool hasNext = false;
			bool hasPrevious = false;

			// A negative BeginTouchX means the origin was reset by an earlier completion, so the
			// release snaps back.
			if (BeginTouchX >= 0f) {

				if (IsTapping) {
					// Tap zones use integer half width: with Screen.width 1080, x < 490 is left, x
					// > 590 is right, and 490..590 snaps back.
					if (UICamera.lastTouchPosition.x < Screen.width / 2 - 50) {
						hasNext = IsReversedText;
					} else if (UICamera.lastTouchPosition.x > Screen.width / 2 + 50) {
						hasNext = !IsReversedText;
					} else {
						hasPrevious = true;
					}
				} else {
					DraggableTextCamera.scale = new Vector2(1f * uiRoot.pixelSizeAdjustment, 0f);
					// Positive delta means the finger moved right. A swipe shorter than minSwipe
					// in either direction also advances.
					if (delta > minSwipe) {
						hasNext = IsReversedText;
					} else if (delta < -minSwipe) {
						hasNext = !IsReversedText;
					} else {
						hasNext = true;
					}
					IsDragging = false;
					BeginTextCameraX = 0f;
					BeginComicCameraX = 0f;
					BeginTouchX = -1f;
				}
			} else {
				hasPrevious = true;
			}

			// Snap back: both cameras return to the current pages, and the text-camera completion
			// callback clears IsTranstion.
			if (hasPrevious) {
				if (CurrentTextPage != null) {
					IsTranstion = true;
					Invoke("OnTextTransitionComplete", ComicTimes + ComicDelay);
					LeanTween.moveX(TextCamera.gameObject, CurrentTextPage.position.x, ComicTimes, new Hashtable { { "ease", LeanTweenType.easeOutQuad } });
				}

				if (CurrentComicPage != null) {
					LeanTween.moveX(ComicCamera.gameObject, CurrentComicPage.position.x, ComicTimes, new Hashtable { { "ease", LeanTweenType.easeOutQuad } });
				}
			} else if (hasNext) {
				if (NextComicPage != null) {
					// Key is two-digit padded, e.g. NextComic 3 gives "Page03"; a missing key
					// leaves comicpage null and skips the music switch.
					string pagecontent = "Page" + NextComic.ToString("00");
					ComicInfor comicpage = CurrentActionParams.ContainsKey(pagecontent) ? CurrentActionParams[pagecontent] as ComicInfor : null;
					// Music switches only when OverallTextIndex passes CurrentMusic, which is then
					// raised to it, so each index switches at most once.
					if (OverallTextIndex > CurrentMusic) {
						if (comicpage != null && comicpage.Texts != null && comicpage.Texts.Count > 0 && 
						    NextText >= 0 && NextText < comicpage.Texts.Count) {
							if (!string.IsNullOrEmpty(comicpage.Texts[NextText].Music)) {
								StartCoroutine(_SwitchMusic(comicpage.Texts[NextText].Music, true, comicpage.Texts[NextText].Transition));
								CurrentMusic = OverallTextIndex;
							}
						}
					}
					if (NextTextPage != null) {
						IsTranstion = true;
						// Clamped to TextCount, because OnTextTransitionComplete uses it as the
						// progress bar numerator.
						OverallTextIndex++;
						if (OverallTextIndex > TextCount) {
							OverallTextIndex = TextCount;
						}
						Invoke("OnTextTransitionComplete", ComicTimes + ComicDelay);
						LeanTween.moveX(TextCamera.gameObject, NextTextPage.position.x, ComicTimes, new Hashtable { { "ease", LeanTweenType.easeOutQuad } });
						CurrentText = NextText;
					}
					// The comic camera moves only when the comic page changes. Leaving page 0
					// hides the comic character, and OnNextPageTransitionComplete then loads the
					// following page.
					if (CurrentComic != NextComic) {
						if (CurrentComic == 0) {
							StartCoroutine(_ShowComicCharacter(false));
						}
						Invoke("OnNextPageTransitionComplete", ComicTimes + ComicDelay);
						LeanTween.moveX(ComicCamera.gameObject, NextComicPage.position.x, ComicTimes, new Hashtable { { "ease", LeanTweenType.easeOutQuad } });
						CurrentComic = NextComic;
					} else {
						LeanTween.moveX(ComicCamera.gameObject, CurrentComicPage.position.x, ComicTimes);
					}
				} else {
					// End of the comic: music, character, text, background, progress bar and skip
					// button fade over about a second. IsTranstion stays set so input stays
					// blocked, and OnFadeOutComplete is scheduled only when a current comic page
					// exists.
					IsTranstion = true;
					if (Director.Instance.IsGameScreen()) {
						AtlasManager.Instance.LoadUI();
					}
					FadeOutMusic(1f);
					Transform child = null;
					child = TextCamera.Find("Left/Character");
					if (child != null) {
						SpriteManager.ColorTo(child.gameObject, new Color(0f, 0f, 0f, 0f), 1f);
					}
					if (CurrentTextPage != null) {
						LeanTween.moveX(TextCamera.gameObject, CurrentTextPage.position.x, ComicTimes);
						child = CurrentTextPage.Find("BottomPanel/Text/Label");
						if (child != null) {
							TweenAlpha tweenalpha = global::TweenAlpha.Begin(child.gameObject, 1f, .5f);
							tweenalpha.to = 0;
						}
						child = CurrentTextPage.Find("BottomPanel/Head");
						if (child != null) {
							SpriteManager.QuadColorTo(child.parent.gameObject, new Color(0f, 0f, 0f, 0f), 1f);
						}
					}
					if (CurrentComicPage != null) {
						LeanTween.moveX(ComicCamera.gameObject, CurrentComicPage.position.x, ComicTimes);
						if (MainCamera != null && MainCamera.GetComponent<Camera>() != null) {
							MainCamera.GetComponent<Camera>().enabled = true;
						}
						SpriteManager.QuadColorTo(CurrentComicPage.transform.Find("Background").gameObject, new Color(0f, 0f, 0f, 0f), 1f);
						Invoke("OnFadeOutComplete", 1f);
					}
					if (ComicProgressBar != null) {
						LeanTween.moveX(ComicProgressBar.gameObject, ComicProgressBar.transform.position.x, ComicTimes);
						if (MainCamera != null && MainCamera.GetComponent<Camera>() != null) {
							MainCamera.GetComponent<Camera>().enabled = true;
						}
						global::TweenAlpha.Begin(ComicProgressBar.gameObject, 1f, .5f).to = 0;
						LeanTween.moveX(ComicProgressBar.transform.parent.Find("Background").gameObject, ComicProgressBar.transform.parent.Find("Background").position.x, ComicTimes);
						if (MainCamera != null && MainCamera.GetComponent<Camera>() != null) {
							MainCamera.GetComponent<Camera>().enabled = true;
						}
						global::TweenAlpha.Begin(ComicProgressBar.transform.parent.Find("Background").gameObject, 1f, .5f).to = 0;
					}
					
					if (btnSkip != null) {
						LeanTween.moveX(btnSkip, btnSkip.transform.position.x, ComicTimes);
						if (MainCamera != null && MainCamera.GetComponent<Camera>() != null) {
							MainCamera.GetComponent<Camera>().enabled = true;
						}
						// The skip button's click message is disabled so it cannot fire during the
						// fade.
						UIButtonMessage btnMessage = btnSkip.GetComponent<UIButtonMessage>();
						if (btnMessage != null) {
							btnMessage.enabled = false;
						}
						// With ComicIndex 1 the skip button stays visible, though its click is
						// already disabled.
						if (CurrentChapter.ComicIndex != 1) {
							global::TweenAlpha.Begin(btnSkip, 1f, .5f).to = 0;
						} // End of [if] statement

					}
				} // End of if (NextComicPage != null)
			}
		} // End of else
	}

	/// <summary>
	/// Stops only the first entry with the same name, and only if ShouldStop allows it; that entry
	/// stays in the list, and the new result is appended after it.
	/// </summary>
	public void PlayCutscene(string music) {
		for (int i = 0; i < chapterSoundResults.Count; i++) {
			if (chapterSoundResults[i].soundName == music) {
				if (chapterSoundResults[i].ShouldStop()) {
					chapterSoundResults[i].Stop();
				}
				break;
			}
		}
		chapterSoundResults.Add(new ChapterSoundResult(AudioManager.Instance.PlayCutscene(music), music));
	}

	/// <summary>
	/// Fades only the most recently added entry; the parameter is used as the fade-out duration.
	/// </summary>
	public void FadeOutMusic(float fadeInTime = 1f) {
		if (chapterSoundResults.Count > 0) {
			ChapterSoundResult chapterSoundResult = chapterSoundResults[chapterSoundResults.Count - 1];
			chapterSoundResult.FadeOut(fadeInTime);
		}
	}

	/// <summary>
	/// Cancels any pending self-invoke first so only one polling timer exists. A forced stop stops
	/// and clears every entry; otherwise entries that report ShouldStop are stopped and the check
	/// repeats every second while IsRunning.
	/// </summary>
	public void StopMusic() {
		CancelInvoke("StopMusic");
		for (int i = 0; i < chapterSoundResults.Count; i++) {
			if (forcedStopMusic || chapterSoundResults[i].ShouldStop()) {
				chapterSoundResults[i].Stop();
			}
		}
		if (forcedStopMusic) {
			chapterSoundResults.Clear();
		} else if (IsRunning) {
			Invoke("StopMusic", 1f);
		}
	}

	#region Helper Functions
	/// <summary>
	/// Forward drag is delta.x &lt;= 0 outside Arabic and delta.x &gt;= 0 in Arabic. A backward
	/// step after a forward one ends the gesture through OnPress(false); while dragging, the comic
	/// camera follows the text camera offset.
	/// </summary>
	private void OnDrag (Vector2 delta) {
		if (!(DraggableTextCamera as DraggableCameraStoryText).canDrag) {
			return;
		}

		hasMoved = true;
		if ((Localization.GetLanguageCode() != Localization.Language.Arabic && delta.x > 0) 
			|| (Localization.GetLanguageCode() == Localization.Language.Arabic && delta.x < 0)) {
			// Disabling canDrag makes later drag events of this press return at once.
			if (lastDelta != Vector2.zero) {
				(DraggableTextCamera as DraggableCameraStoryText).canDrag = false;
				OnPress(false);
				hasDraggedToNextComic = false;
			}
			return;
		}
		hasDraggedToNextComic = true;
		lastDelta = delta;
		if (IsTranstion) {
			IsDragging = false;
			return;
		}
		
		// IsDragging may have been cleared by a transition or a completion, so the drag is
		// restarted and the pages are recomputed.
		if (!IsDragging) {
			IsDragging = true;
			ComputeComicPage();
		}

		// Once the finger is more than maxTouch from the origin, the gesture counts as a swipe
		// until the next press.
		if (IsTapping && Math.Abs(UICamera.lastTouchPosition.x - BeginTouchX) > maxTouch) {
			IsTapping = false;
		}


		float delta_x = TextCamera.localPosition.x - BeginTextCameraX;

		// LastDeltaX keeps only the first step's sign. A later step of opposite sign (product <=
		// 0) moves BeginTouchX to the turning point: first step +10, later step -5 gives -50, so
		// the swipe delta on release counts from there.
		if (LastTouchX < 0f) {
			LastTouchX = UICamera.lastTouchPosition.x;
			LastDeltaX = 0f;
		} else {
			float touch_delta_x = UICamera.lastTouchPosition.x - LastTouchX;
			if (LastDeltaX == 0f) {
				LastDeltaX = touch_delta_x;
			} else if (LastDeltaX * touch_delta_x <= 0f) {
				BeginTouchX = LastTouchX;
			}
			LastTouchX = UICamera.lastTouchPosition.x;
		}
		
		bool hasTextTransitioned = false;
		// The comic camera follows the text offset only when the drag heads toward a different
		// comic page, otherwise it stays at BeginComicCameraX; IsReversedText flips which sign
		// means next.
		if (IsReversedText) {
			if (delta_x < 0f) {
				hasTextTransitioned = !(CurrentComic == NextComic); 
			} else {
				hasTextTransitioned = !(CurrentComic == PreviousComic);
			}
		} else {
			if (delta_x > 0f) {
				hasTextTransitioned = !(CurrentComic == NextComic);
			} else {
				hasTextTransitioned = !(CurrentComic == PreviousComic);
			}
		}

		if (hasTextTransitioned) {
			ComicCamera.localPosition = new Vector3(BeginComicCameraX + delta_x, ComicCamera.localPosition.y, ComicCamera.localPosition.z);
			IsComicCameraChanged = true;
		} else {
			ComicCamera.localPosition = new Vector3(BeginComicCameraX, ComicCamera.localPosition.y, ComicCamera.localPosition.z);	
			IsComicCameraChanged = false;
		}
	}
	
	private void OnFadeOutComplete() {
		Global.openingShopOrCampaign = false;
		StartCoroutine(_OnFadeOutComplete());
	}

	/// <summary>
	/// After a forward page move: stops the leftover tween, loads the next page and frees the page
	/// two behind. With CurrentComic 5 it loads 6 and unloads "03_ComicPage/Background". If not
	/// running, it returns with IsTranstion unchanged.
	/// </summary>
	private void OnNextPageTransitionComplete() {
		lock (this) {
		if (!IsRunning)
			return;

		if (ComicCamera != null) {
			LeanTween.cancel(ComicCamera.gameObject);
		}

		StartCoroutine(_LoadComic(CurrentComic + 1));
		if (CurrentComic > 2) {
			int pageid = CurrentComic - 2;
			Transform child = ComicPanel.Find(pageid.ToString("00") + "_ComicPage/Background");
			if (child != null) {
				UnloadTexture(child.GetComponent<Renderer>().material);
			}
		}
		IsTranstion = false;
		}
	}

	/// <summary>
	/// Mirror of the forward handler. With CurrentComic 4 it loads 3, frees "06_ComicPage", and
	/// reloads page 03's texture from the bundle using the "Page03" entry.
	/// </summary>
	private void OnPreviousPageTransitionComplete() {
		lock (this) {
		if (!IsRunning)
			return;
		if (CurrentComic - 1 > 0) {
			StartCoroutine(_LoadComic(CurrentComic - 1));
		}
		int pageid = CurrentComic + 2;
		string pagename = pageid.ToString("00") + "_ComicPage";
		Transform child = ComicPanel.Find(pagename + "/Background");
		if (child != null) {
			UnloadTexture(child.GetComponent<Renderer>().material);
		}
		if (CurrentComic > 1) {
			pagename = "Page" + (CurrentComic - 1).ToString("00");
			ComicInfor comicpage = CurrentActionParams[pagename] as ComicInfor;
			child = ComicPanel.Find((CurrentComic - 1).ToString("00") + "_ComicPage/Background");
			if (child != null) {
				child.GetComponent<Renderer>().material.mainTexture = (Texture2D)BundleManager.Load(ComicBasePath + comicpage.Texture);
			}
		}
		IsTranstion = false;
		}
	}

	/// <summary>
	/// Resources.UnloadAsset frees the texture memory, and clearing mainTexture drops the
	/// material's reference to it; materials without _MainTex are left alone.
	/// </summary>
	private void UnloadTexture(Material mat) {
		if (mat.HasProperty("_MainTex")) {
			Resources.UnloadAsset(mat.GetTexture("_MainTex"));
			mat.mainTexture = null;
		}
	}

	/// <summary>
	/// Progress fill, e.g. OverallTextIndex 3 of TextCount 12 gives 0.25; the TextCount guard
	/// avoids dividing by zero. The gesture fields are reset for the next press.
	/// </summary>
	private void OnTextTransitionComplete() {
		lock (this) {
		if (!IsRunning)
			return;

		if (TextCamera != null) {
			LeanTween.cancel(TextCamera.gameObject);
		}

		if (ComicProgressBar != null && TextCount > 0) {
			ComicProgressBar.fillAmount = (float)OverallTextIndex / (float)TextCount;
		}
		IsTranstion = false;
		IsDragging = false;
		LastPressed = 0f;
		BeginTouchX = -1f;
		BeginTextCameraX = 0f;
		BeginComicCameraX = 0f;
		}
	}

	/// <summary>
	/// Hides the main UI and the chat panel by layer, replaces the chapter object, fills
	/// Environments and starts the first action. If ResumeChapter is already past the last action,
	/// it restores the layers and stops instead.
	/// </summary>
	IEnumerator _StartChapter() {
		lock (this) {
		if (ChapterName == null)
			yield break;

		GameObject mainUI = GameObject.Find ("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
		if (mainUI != null)
			mainUI.layer = (int) Layer.HiddenByCamera;
		
		// Remove previous chapter object.
		if (ChapterGameObject != null) {	
			// Destroyed at once, so the old object is gone before the new instance with the same
			// name is created.
			DestroyImmediate(ChapterGameObject);
		}

		// Load fresh chapter object in memory.
		ChapterGameObject = (GameObject)Instantiate(Resources.Load(PrefabPath + ChapterName));			
		// The texture is set on the shared material, so every renderer using that material shows
		// it.
		GameObject gomat = Find("Left/Character/Character");
		if (gomat != null && gomat.GetComponent<Renderer>() != null) {
			Material mat = gomat.GetComponent<Renderer>().sharedMaterial;
			if (mat != null) {
				mat.mainTexture = Resources.Load("Prefabs/TileObjects/Misc/Tutorial/TalkingCharacter/atlas0") as Texture2D;
			}
		}

		// Prepare transform for this object.
		Transform tmpTrans = ChapterGameObject.transform;
		ChapterGameObject.name = ChapterName;
		tmpTrans.parent = this.transform;
		tmpTrans.localPosition = new Vector3(0f, 0f, 0f);
		tmpTrans.eulerAngles = new Vector3(0f, 0f, 0f);
		tmpTrans.localScale = new Vector3(1f, 1f, 1f);
		Environments["username"] = AccountManager.username;
		Environments["villagename"] = ProcessEnvironmentParams(Localization.instance.Get("Tutorial_villagename"));

		// With 5 actions, ResumeChapter -1 or 3 keeps state, while 4 or -2 falls outside and
		// resets to InitState.
		if (ResumeChapter + 1 < 0 || ResumeChapter + 1 >= Actions.Count) {
			if (CurrentChapter.InitState != null) {
				ResetState(CurrentChapter.InitState);
			}
		}

		GameObject goPanelChat = GameObject.Find ("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
		if (goPanelChat != null)
			goPanelChat.layer = (int) Layer.HiddenByCamera;
		
		buttonFilter = null;
		FuntionTable = TUTORIAL_FUNCTIONS;
			
		// NGUITools.SetLayer also sets the layer on the chat panel's children, while mainUI gets
		// only its own layer.
		if(ResumeChapter >= CurrentChapter.Actions.Count)
		{
			CurrentChapter = null;
			IsRunning = false;
			if (mainUI != null)
				mainUI.layer = (int) Layer.Default;
			
			if (goPanelChat != null)
				NGUITools.SetLayer(goPanelChat, (int) Layer.Default);

			yield break;
		}

		DisableMoveTile();
		
		// The first tutorial start downloads the extension pack, and later starts download the
		// comic packs.
		if (ChapterName.Equals("tutorial", StringComparison.InvariantCultureIgnoreCase)) {
			if (IsFirstStart) {
				IsFirstStart = false;
				BundleManager.DownloadExtensionPack();
			} else {
				BundleManager.DownloadComicPacks();
			}
		}

		CurrentAction = 0;
		DisableShop = true;

		if (ChapterName == "Comic01" || ChapterName == "Tutorial") {
			yield return new WaitForEndOfFrame();
		}
		
		NextAction();
		}
	}

	/// <summary>
	/// Waits one frame, drops references to cameras and pages, unloads the pack bundle, destroys
	/// every child of both panels after freeing their textures, then stops all music and finishes
	/// the action.
	/// </summary>
	IEnumerator _OnFadeOutComplete() {
		if (!IsRunning)
			yield break;

		yield return new WaitForEndOfFrame();

		if (CurrentChapter.ComicIndex == 1)
			GameAnalytics.NewDesignEvent("First Loading Screen");

		#region ReleaseMaterial

		// Release all of the decals used in this chapter.
		ComicProgressBar = null;
		btnSkip = null;

		NextTextPage = null;
		CurrentTextPage = null;
		PreviousTextPage = null;

		NextComicPage = null;
		CurrentComicPage = null;
		PreviousComicPage = null;

		ComicCamera = null;
		TextCamera = null;

		DraggableTextCamera = null;

		if (CurrentActionParams.ContainsKey("pack-name")) {
			string packname = (string)CurrentActionParams["pack-name"];
			if (!string.IsNullOrEmpty(packname)) {
				BundleManager.UnloadBundle(packname);
			}
		}

		Transform trans = ComicPanel;
		// Each pass takes child 0. Detaching it and destroying it immediately lowers childCount,
		// so the loop ends when the panel is empty.
		while (trans.childCount > 0) {
			Transform child = trans.GetChild(0);
			Transform background = child.Find("Background");
			if (background != null) {
				UnloadTexture(background.GetComponent<Renderer>().material);
			}
			child.parent = null;
			DestroyImmediate(child.gameObject, true);
		}

		trans = TextPanel;
		while (trans.childCount > 0) {
			Transform child = trans.GetChild(0);
			Transform background = child.Find("BottomPanel/Head");
			if (background != null) {
				UnloadTexture(background.GetComponent<Renderer>().material);
			}
			background = child.Find("BottomPanel/Text");
			if (background != null) {
				UILabel label = background.GetComponent<UILabel>();
				if (label != null) {
					label.text = string.Empty;
				}
			}
			background = child.Find("Background");
			if (background != null) {
				TweenAlpha tween = background.GetComponent<TweenAlpha>();
				if (tween != null) {
					Destroy(tween);
				}
			}
			child.parent = null;
			DestroyImmediate(child.gameObject, true);
		}

		#endregion

		// Set before StopMusic, so every entry is stopped and the list is cleared rather than
		// polled again.
		forcedStopMusic = true;
		StopMusic();
		FinishedAction();
	}

	/// <summary>
	/// Fades chapter and theme music for one second, then releases themes. It plays an optional
	/// transition cue with a 0.1 s gap, then starts the new track through PlayCutscene so it is
	/// tracked. Exceptions are swallowed, and a failed transition skips the gap.
	/// </summary>
	IEnumerator _SwitchMusic(string music, bool fade = true, string transition = null) {
		FadeOutMusic(1f);
		AudioManager.Instance.FadeOutThemes(1f);
		yield return new WaitForSeconds(1f);
		AudioManager.Instance.ReleaseThemes();
		float times = Time.realtimeSinceStartup;
		bool isplaytransition = false;
		try {
			if (!string.IsNullOrEmpty(transition)) {
				AudioManager.Instance.PlayCutscene(transition);
				isplaytransition = true;
			} // End of [if] statement

		} catch {
			isplaytransition = false;
		}
		if (isplaytransition) {
			yield return new WaitForSeconds(.1f);
		} // End of [if] statement

		try {
			if (!string.IsNullOrEmpty(music)) {
				PlayCutscene(music);
			} // End of [if] statement

		} catch {
		}
	}

	/// <summary>
	/// Times outside 0..60 become 5 seconds, e.g. 90 gives 5 and the default 10 is kept. The popup
	/// is closed by SendMessage, which does not need a receiver.
	/// </summary>
	IEnumerator _CloseCampaign(float time = 10) {
		lock (this) {
		if (time < 0f || time > 60f) {
			time = 5f;
		}	
		
		yield return new WaitForSeconds(time);
		((MonoBehaviour)UIManager.Instance).SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
		FinishedAction();
		}
	}

	#endregion
	
	#region Action Functions	
	/// <summary>
	/// Follows the first unit and checks every 0.1 s until the launcher is within 150 units of it,
	/// then targets it.
	/// </summary>
	IEnumerator _WaitSoldier() {
		yield return new WaitForSeconds(.05f);
		Follow(units[0].transform);
		while (Utils.VectorDistance(javelineLauncher.transform.position, units[0].transform.position) > 150f) {
			yield return new WaitForSeconds(.1f);
		}
		StartCoroutine(javelineLauncher.SetTargetSoldier(units[0], .05f));
	}


	/// <summary>
	/// The character is named by the Page00 entry. True activates it; false plays the move-out
	/// clip, waits its length plus 0.1 s, then deactivates only the child "Character" object.
	/// </summary>
	IEnumerator _ShowComicCharacter(bool state) {
		if (IsCharacter && ComicReader != null) {
			ComicInfor comicinfor = CurrentActionParams["Page00"] as ComicInfor;
			GameObject go = Find(comicinfor.Character);
			if (go != null) {
				if (state) {
					NGUITools.SetActive(go, true);
				} else {
					Transform trans = go.transform.Find("Character");
					if (trans != null) {
						go = trans.gameObject;
						string clip = "BackdropLeft_anim_MoveOut";
						float wait = go.GetComponent<Animation>()[clip].length;
						go.GetComponent<Animation>().Play(clip, PlayMode.StopAll);
						yield return new WaitForSeconds(wait + .1f);
						go.SetActive(false);
					}
				} 
			}
		}
	}
	#endregion
}
