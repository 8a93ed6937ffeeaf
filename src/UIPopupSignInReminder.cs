/*
 * Sets up a sign-in reminder popup whose buttons call this object's methods by name: sign-in
 * starts a Google Play connection and closes all popups, and text alignment follows the current
 * language.
 */
using UnityEngine;

public class UIPopupSignInReminder : Popup 
{
	public UIButtonMessage btnSignIn;
	public UIButtonMessage btnCancel;
	public UIButtonMessage btnClose;
	public UILabel content;
	
    public UIPopupSignInReminder()
    {}

    public override void Init()
    {
    	btnSignIn.target = gameObject;
    	// These names must match method names on this object.
    	btnSignIn.functionName = "SignInToGoogle";
        btnClose.target = gameObject;
        btnClose.functionName = "ClosePopup";
        btnCancel.target = gameObject;
        btnCancel.functionName = "ClosePopup";
        
        // Only the exact value "English" keeps text top-left; any other language anchors it
        // top-right.
        if (Localization.instance.currentLanguage == "English")
        {
        	content.pivot = UIWidget.Pivot.TopLeft;
        }
        else
        {
        	content.pivot = UIWidget.Pivot.TopRight;
        }

        base.Init();
    }

    private void SignInToGoogle()
    {
        MyGooglePlay.ConnectToGooglePlay();
        CloseAll(false);
	}
}
