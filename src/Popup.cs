using System.Collections;
using UnityEngine;

// Base of the game's popup windows: Open shows the popup with a short scale-in and lists it in UIPopup.listOpeningPopup, ClosePopup scales it out; the Handle*Callback methods run when either ends.
public class Popup : MonoBehaviour
{
	const float ANIMATION_TIME = 0.2f;

	public Transform thisTransform;
	public UITexture topMiddle;
	public UIPanel thisPanel;

	public virtual void Init ()
	{
		if (thisTransform == null) thisTransform = transform;
	}

	public virtual void Init (object[] data) { Init (); }

	// Takes the gems, or, when the player has too few, closes and opens the treasure shop.
	protected bool PayGems (int gems)
	{
		if (!HUDUser.Instance.CanPurchase (HUDUser.UseResource.GEM, gems)) {
			CloseNoAnimation (false, true, false);
			UIPopup.Instance.SetContent (UIPopup.PopupType.OPEN_SHOP_TREASURE, null, null);
			return false;
		}
		HUDUser.Instance.DeductResource (HUDUser.UseResource.GEM, gems);
		return true;
	}

	// The OK button (BtnOK, or okButton) calls okFunction on this popup, BtnClose closes it.
	protected void WireButtons (string okFunction, string okButton = "BtnOK")
	{
		thisTransform = transform;
		foreach (string name in new[] { okButton, "BtnClose" }) {
			Transform t = thisTransform.Find (name);
			UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
			if (btn == null) continue;
			btn.target = gameObject;
			btn.functionName = name == okButton ? okFunction : "ClosePopup";
		}
	}

	public virtual void Open () { Show (true); }

	public virtual void OpenNoAnimation () { Show (false); }

	void Show (bool animate)
	{
		if (thisTransform == null) thisTransform = transform;
		NGUITools.SetActive (gameObject, true);
		bool wasOpen = UIPopup.listOpeningPopup.Contains (this);
		if (!wasOpen) UIPopup.listOpeningPopup.Add (this);
		if (UIPopup.Instance != null) UIPopup.Instance.ShowDim ();
		if (animate && !wasOpen) {
			Global.isAnimatingPopup = true;
			StartCoroutine (Scale (0.5f, 1f, true));
		} else {
			thisTransform.localScale = Vector3.one;
			HandleOpenPopupCallback ();
		}
	}

	IEnumerator Scale (float from, float to, bool opening)
	{
		for (float t = 0; t < ANIMATION_TIME; t += Time.deltaTime) {
			thisTransform.localScale = Vector3.one * Mathf.Lerp (from, to, t / ANIMATION_TIME);
			yield return null;
		}
		thisTransform.localScale = Vector3.one * to;
		if (opening) HandleOpenPopupCallback (); else HandleClosePopupCallback ();
	}

	public virtual void HandleOpenPopupCallback ()
	{
		Global.isAnimatingPopup = false;
	}

	public virtual void ClosePopup ()
	{
		if (!gameObject.activeInHierarchy) {
			if (UIPopup.listOpeningPopup.Contains (this)) HandleClosePopupCallback ();
			return;
		}
		StopAllCoroutines ();
		UIPopup.listOpeningPopup.Remove (this);   // closing, no longer open: a close that opens another screen closes all but this again
		Global.isAnimatingPopup = Global.isClosingPopup = true;
		StartCoroutine (Scale (thisTransform.localScale.x, 0.5f, false));
	}

	// The hardware back key closes the popup.
	public virtual void ClosePopupByBtnBack () { ClosePopup (); }

	// Closes at once; closeAll takes every other open popup along, and runCallback runs HandleClosePopupCallback (its clean-up) as an animated close would.
	public virtual void CloseNoAnimation (bool closeAll = false, bool runCallback = true, bool keepDim = false)
	{
		StopAllCoroutines ();
		if (closeAll && UIPopup.Instance != null) UIPopup.Instance.CloseAllNoAnimation (this);
		if (runCallback) HandleClosePopupCallback ();
		else Hide ();
		if (keepDim && UIPopup.Instance != null) UIPopup.Instance.ShowDim ();
	}

	public virtual void HandleClosePopupCallback () { Hide (); }

	void Hide ()
	{
		Global.isAnimatingPopup = Global.isClosingPopup = false;
		UIPopup.listOpeningPopup.Remove (this);
		if (thisTransform != null) thisTransform.localScale = Vector3.one;
		NGUITools.SetActive (gameObject, false);
		if (UIPopup.Instance != null) UIPopup.Instance.HideDimIfNoPopup ();
	}

	// Closes every open popup, this one too.
	public virtual void CloseAll (bool noAnimation = false)
	{
		if (UIPopup.Instance == null) {
			if (noAnimation) CloseNoAnimation (); else ClosePopup ();
		} else if (noAnimation) UIPopup.Instance.CloseAllNoAnimation ();
		else UIPopup.Instance.CloseAll ();
	}

	public virtual void Destroy ()
	{
		UIPopup.listOpeningPopup.Remove (this);
		Destroy (gameObject);
	}
}
