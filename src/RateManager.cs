/*
 * Shows the rating prompt through a helper on iOS and Android and handles the reply from a custom
 * alert. OK opens the store page and stops listening for alert clicks; any other answer goes to
 * remote notification confirmation.
 */
using UnityEngine;

public class RateManager : UnityEngine.MonoBehaviour
{
	public static RateManager Instance { get; private set; }
	private string title = string.Empty;
	private string content = string.Empty;
	public static string ASKED_FOR_REVIEW = "askedForPushNotification";

	void Start ()
	{
		// Only the first instance to start becomes Instance.
		if (Instance == null) {
			Instance = this;
		}
	}
	
	public void ShowRatePopup ()
	{
		if(Application.platform == RuntimePlatform.IPhonePlayer){
			MyHelpshift.Instance.ShowRatePopup();
		}
		if(Application.platform == RuntimePlatform.Android){
			MyHelpshift.Instance.ShowRatePopup();
		}
	}
	
	public void ShowRatePopupConfirm (string confirm)
	{
		if (confirm == Localization.instance.Get ("Settings_BtnOk")) {
			CustomAlertManager.alertButtonClickedEvent -= ShowRatePopupConfirm;
			Application.OpenURL (ServerConfig.Instance.GetAppStoreUrl ());
		} else {
			AccountManager.Self.ConfirmRemoteNotifications ();
		}
	}
}
