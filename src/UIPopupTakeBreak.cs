/*
 * Shows a take-break popup that destroys itself and clears its shared reference once closed.
 */
using UnityEngine;

public class UIPopupTakeBreak : Popup
{
	public UIButtonMessage continueBtn;
	public UIStretch stretchBackground;

	/// <summary>
	/// Declared new, so calls through a Popup reference run the base Init instead.
	/// </summary>
	public new void Init()
	{
		transform.localPosition = new Vector3(45000, 0, 0);
		continueBtn.target = gameObject;
		continueBtn.functionName = "Continue";
		stretchBackground.Reset();

		Open();
	}

	private void Continue()
	{
		ClosePopup();
	}

	public override void HandleClosePopupCallback()
	{
		base.HandleClosePopupCallback();
		Destroy(gameObject);
		UIPopup.Instance.popupTakeBreak = null;
	}
}
