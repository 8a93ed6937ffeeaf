/*
 * Keeps the link code and its expiry in static fields, so a reopened popup can reuse them. Init
 * asks the server only when either field is missing or the expiry has passed by server time;
 * otherwise it shows the kept code at once. GetLinkDeviceCodeSuccess only copies linkDeviceCode to
 * the label, so that field must already hold the code when it runs. Loading by a typed code
 * answers this popup itself.
 */
using System;
using Sfs2X.Entities.Data;
using UnityEngine;

// Links devices: shows this account's link code (asked of the server, kept until it expires) and loads another account from the code typed in (data: whether to offer the typing).
public class UIPopupLinkDevice_NEW : Popup
{
	public static string linkDeviceCode;
	public static DateTime? codeExpireTime;

	UILabel codeLabel;
	UIInput input;

	/// <summary>
	/// Clears the kept code, so the next Init asks the server again.
	/// </summary>
	public static void Reset ()
	{
		linkDeviceCode = null;
		codeExpireTime = null;
	}

	public override void Init (object[] data)
	{
		thisTransform = transform;
		Transform t = thisTransform.Find ("Code");
		codeLabel = t != null ? t.GetComponent<UILabel> () : null;
		t = thisTransform.Find ("Input");
		input = t != null ? t.GetComponent<UIInput> () : null;
		// When the field exists, data[0] must be a bool, or the cast throws.
		if (input != null) NGUITools.SetActive (input.gameObject, (bool)data [0]);
		WireButtons ("EventLoad", "BtnLoad");
		// A code expiring exactly now counts as expired, because the test is <=.
		if (linkDeviceCode == null || codeExpireTime == null || codeExpireTime.Value <= SFSConnector.GetCurrentServerTime ())
			SFSConnector.Self.GetLinkDeviceCode (SFSExtraCallbackHandler.Instance.gameObject, "GetLinkDeviceCodeSuccess", "GetLinkDeviceCodeError");
		else GetLinkDeviceCodeSuccess ();
	}

	public void GetLinkDeviceCodeSuccess ()
	{
		if (codeLabel != null) codeLabel.text = linkDeviceCode;
	}

	void EventLoad ()
	{
		// A blank entry sends nothing, and the server gets the trimmed text.
		if (input == null || input.text.Trim ().Length == 0) return;
		SFSConnector.Self.LoadAccountByLinkDeviceCode (gameObject, input.text.Trim (), MyGooglePlay.IsConnectedToGooglePlay (), "LoadAccountCallback", "LoadAccountError");
	}

	void LoadAccountCallback (ISFSObject data)
	{
		CloseNoAnimation (false, true, false);
		AccountManager.Self.LoadAccountFromEmail (data.GetUtfString ("userId"));
	}

	void LoadAccountError (int error)
	{
		HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error), Color.red, 0f, 2f);
	}
}
