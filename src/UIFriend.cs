/*
 * Declares the state of a friends popup built on Popup: a static instance, two fixed user-facing
 * messages, scene and button references, a JSON friends list, string lists for ids and avatars,
 * and the selected user and clan ids.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class UIFriend : Popup 
{
	public static UIFriend Instance;
	
	string[] msg = new string[] {
		"Facebook is not connected. Please login first",
			"No internet connection"
	};
	
	public GameObject friendPopup;
	UILabel title;
	public Transform disconnectPanel;
	public Transform friendItem;
	public Transform grid;

	UIDraggableCamera draggableCamera;
	
	JSONArray friendsList =  new JSONArray();
	
	UIButtonMessage btnConnect;
	UIButtonMessage btn;
	UIButtonMessage btnVisit;
	UIButtonMessage btnViewClan;

	Transform tipbox;
	Transform clanInfo;
	UISprite clanIcon;
	
	/// <summary>
	/// uidList and avatarList start empty, while facebookIdList starts null until it is assigned.
	/// </summary>
	List<string> uidList = new List<string>();
	List<string> facebookIdList;
	List<string> avatarList = new List<string>();

	/// <summary>
	/// The selected user and clan both start as empty strings.
	/// </summary>
	string currentUserId = string.Empty;
	string currentClanId = string.Empty;

	bool isOpening;

	Camera cameraTipBox;
}
