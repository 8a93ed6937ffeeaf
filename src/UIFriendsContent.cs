/*
 * Shows the player's friends as a leaderboard tab, with a pop-up tip box of actions for the chosen
 * friend. Init must run after UILeaderboard.Init, because it borrows that popup's camera. Clicking
 * a row stores the friend in currentUser, and the tip box buttons then act on that record to view
 * the profile, visit, or open the clan tab.
 */
using UnityEngine;
using System.Text;
using System;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class UIFriendsContent : MonoBehaviour {

	private Transform thisTransform;
	private UIButtonMessage btn;
	
	public GameObject notconnectedContent;
	public GameObject connectedContent;
	public UIButtonMessage btnConnectFb;
	public UIViewport cameraViewport;
	public UIViewport cameraTipBoxViewport;
	public Camera cameraTipBox;
	public Camera cam;
	public UIDraggableCamera draggableCamera;
	public UIGrid uiGrid;

	public DraggableCameraExtend draggableCameraExtend;
	
	public List<JSONObject> friendsList;
	public Transform tipbox;
	public string currentIndex = string.Empty;

	public JSONObject currentUser;

	public void Init()
	{
		thisTransform = transform;
		
		cameraViewport.sourceCamera = UILeaderboard.Instance.camera;
		cameraTipBoxViewport.sourceCamera = UILeaderboard.Instance.camera;

		// Lines the tip box camera up vertically with the list camera.
		Utils.SetPositionY(cameraTipBox.transform, cam.transform.position.y);
		
		draggableCamera.eventHandler = gameObject;
		draggableCamera.eventName = "OnDragReleased";

		friendsList = new List<JSONObject>();

		// The same btn field is reused to wire each of the three tip box buttons, each found by
		// its child path.
		btn = tipbox.Find ("Table/00_BtnViewProfile").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventViewProfile";
		
		// Language code 1 gets a smaller label on the profile button.
		if(Localization.GetLanguageCode() == 1)
		{
			btn.transform.Find("Label").transform.localScale = new Vector3(0.38f,0.38f,0.38f);
		}
		
		btn = tipbox.Find ("Table/01_BtnVisit").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventVisit";
		
		btn = tipbox.Find ("Table/02_BtnViewClan").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventViewClan";
	}
	
	public void Open() {
		HideTipbox();
	}
	
	/// <summary>
	/// The draggable camera calls this by the name set in Init, and any drag that actually starts
	/// closes the tip box.
	/// </summary>
	void OnDragReleased(bool dragStarted) {
		if (dragStarted) {
			HideTipbox();
		}
	}
	
	private void EventConnectFb()
	{
	}
	
	public void DisplayFriendContents()
	{
		Debug.Log ("####### " + friendsList.Count);
		NGUITools.SetActive (notconnectedContent, false);
		NGUITools.SetActive (connectedContent, true);
		// friendsList must be filled before this call, because its count and contents are handed
		// on as they are.
		draggableCameraExtend.Init (friendsList.Count, friendsList, gameObject);
	}
	
	public void EventClickRow (JSONObject data, Vector3 position)
	{	
		currentUser = data;
		string userId = data.GetString ("userId");
		// && binds tighter than ||, so the box closes when the same friend is clicked again while
		// it is open, or whenever the row is the player's own.
		if (tipbox.gameObject.active && currentIndex == userId || userId == AccountManager.userId) {
			HideTipbox ();
			return;
		}
		currentIndex = userId;
		tipbox.gameObject.SetActive(true);
		tipbox.Find("Label").GetComponent<UILabel>().text = Utils.ChatUnescape(data.GetString ("name"));
		cameraTipBox.transform.position = new Vector3 (cameraTipBox.transform.position.x, cam.transform.position.y - 0.2f, cameraTipBox.transform.position.z);

		Utils.SetPositionY (tipbox, position.y - 0f);
		// View Clan is offered only for friends with a non-empty clanId.
		if (string.IsNullOrEmpty (data.GetString ("clanId"))) {
			tipbox.Find("Table/02_BtnViewClan").gameObject.SetActive(false);
		}
		else {
			tipbox.Find("Table/02_BtnViewClan").gameObject.SetActive(true);
		}
	}
	
	void HideTipbox()
	{
		tipbox.gameObject.SetActive(false);
	}
	
	void EventViewProfile ()
	{
		HideTipbox ();
		// Hides this list and makes the owning popup show its profile view. Passing this object
		// lets the back button reactivate the list afterwards.
		Utils.SetActive (thisTransform.gameObject, false);
		
		// Uses the leaderboard when this content is its direct child, and the clan popup
		// otherwise.
		if( UILeaderboard.Instance != null && transform.parent == UILeaderboard.Instance.transform)
		{
			UILeaderboard.Instance.ShowBtnBackWhenViewProfile(gameObject);
			Utils.SetActive(UILeaderboard.Instance.viewProfile.gameObject, true);
		}
		else 
		{
			UIClan.Instance.ShowBtnBackWhenViewProfile(gameObject);
			Utils.SetActive(UIClan.Instance.ccViewProfile.gameObject, true);
		}
		
		UIManager.Instance.EvenViewProfile (currentUser.GetString("userId"), UIManager.Instance.gameObject);
	}
	
	void EventVisit ()
	{
		UIManager.Instance.EvenVisit (currentUser.GetString("userId"));
	}
	
	void EventViewClan ()
	{
		Clan.viewClanId = currentUser.GetString("clanId");
		// FRIENDS is passed as the origin, so the back button on the clan view returns here.
		UIPopup.Instance.popupLeaderboard.ChangeContent(UILeaderboard.TabType.VIEW_CLAN ,UILeaderboard.TabType.FRIENDS);
	}
}
