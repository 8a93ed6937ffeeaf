/*
 * Shows a scrollable table of blocked members and a tip box of actions for the row the user taps.
 * Init must run first: it finds the table and drag camera under this object and routes the
 * camera's drag event to OnDragReleased. Rows are built from a JSON array, and each row's button
 * carries its index and user name. EventClickRow uses these to toggle the tip box and place it
 * beside the tapped row. Starting a drag hides the box, and Destroy returns the object to the
 * pool.
 */
using UnityEngine;
using System.Collections.Generic;
using BattleData;
using Boomlagoon.JSON;

public class UIBlockMemberList : MonoBehaviour
{
	private Transform thisTransform;
	private UIDraggableCamera draggableCamera;
	private UITable uiTable;
	private Transform child;
	private UIButtonMessage btn;
	private bool isLoaded;
	private List<Transform> listRowObjects = new List<Transform>();
	private List<bool> listRowVisibles = new List<bool>();
	private Camera cam;

	private Vector2 pos;
	private ViewClanRowScript viewClanRowScript;
	
	public Camera cameraTipBox;
	public Transform tipBox;
	public UITable actionUiTable;
	public GameObject btnViewProfile;
	public GameObject btnVisit;
	public GameObject btnPromoteLeader;
	public GameObject btnPromoteElder;
	public GameObject btnDemote;
	public GameObject btnKickOut;
	public GameObject btnInvite;
	public UIAnchor backgroundAnchor;
	public UIStretch backgroundStretch;
	public UILabel nameLabel;

	/// <summary>
	/// World-space offset added to the list camera's y when placing the tip-box camera.
	/// </summary>
	private float cameraGap = -0.05f;
	/// <summary>
	/// Index of the row whose tip box is open, -1 before any click.
	/// </summary>
	private int currentIndex = -1;
	
	public void Init()
	{
		thisTransform = transform;
		uiTable = thisTransform.Find("DragContent").gameObject.GetComponent<UITable>();
		draggableCamera = thisTransform.Find("Camera").GetComponent<UIDraggableCamera>();
		draggableCamera.eventHandler = gameObject;
		draggableCamera.eventName = "OnDragReleased";
		cam = thisTransform.Find("Camera").GetComponent<Camera>();
		isLoaded = false;
	}
	
	/// <summary>
	/// Starting a drag hides the tip box, so it does not stay beside a row that scrolls away.
	/// </summary>
	private void OnDragReleased(bool dragStarted)
	{
		if(dragStarted)
		{
			HideTipbox();
		}
	}

	/// <summary>
	/// Fills the table from a one-entry JSON array built in place, then shows only the Visit and
	/// Invite actions.
	/// </summary>
	public void Open()
	{
		JSONObject jroot = new JSONObject();
		jroot.Add("userId", "abc");
		jroot.Add("userName", "con co trang");
		JSONArray jdata = new JSONArray(jroot.ToString());
		DisplayBlockMembers(jdata);

		NGUITools.SetActive(btnVisit, true);
		NGUITools.SetActive(btnInvite, true);
		NGUITools.SetActive(btnViewProfile, false);
		NGUITools.SetActive(btnPromoteLeader, false);
		NGUITools.SetActive(btnPromoteElder, false);
		NGUITools.SetActive(btnDemote, false);
		NGUITools.SetActive(btnKickOut, false);
	}
	
	public void ResetAll()
	{
		// Clearing the lists restarts row indices at 0 for the next AddClanRow.
		listRowObjects.Clear();
		listRowVisibles.Clear();
		
		ClearTableContent();
	}

	public void ClearTableContent()
	{
		foreach (Transform child in uiTable.children)
		{
			if (child != null && child.gameObject != null)
			{
				// DestroyImmediate removes rows at once, so the Reposition below and any rows
				// added in the same frame are laid out without them.
				DestroyImmediate(child.gameObject);
			}
		}

		uiTable.Reposition();
	}

	void DisplayBlockMembers(JSONArray results)
	{
		ClearTableContent();

		for (int i = 0, imax = results.Length; i < imax; i++)
		{
			AddClanRow(results[i].Obj);
		}

		uiTable.Reposition();
	}

	public void LoadBlockMembersCallback(JSONArray results)
	{	
		DisplayBlockMembers(results);
	}

	public void LoadBlockMembersErrorCallback(int  error)
	{
		// Shows the server error as red floating text on the HUD.
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error),Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
	}

	public void AddClanRow(JSONObject blockMember)
	{
		// AddChildNoInstantiate parents the already created instance instead of cloning it again.
		child = (Instantiate(Resources.Load("Prefabs/Screens/UI/Clans/BlockMemberRow")) as GameObject).transform;
		NGUITools.AddChildNoInstantiate(uiTable.gameObject,child.gameObject,false);
		child.name = blockMember.GetString("userName");
		
		btn = child.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventClickRow";
		
		// Dragging on a row scrolls this list's camera.
		child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;

		viewClanRowScript = child.GetComponent<ViewClanRowScript>();
		viewClanRowScript.lblClan.text = blockMember.GetString("userName");
		viewClanRowScript.nameTable.Reposition();
		// First parameter is the row index EventClickRow reads; each row gets its own.
		viewClanRowScript.btnRow.inputParams = new object[]{listRowObjects.Count ,blockMember.GetString("userName")};

		viewClanRowScript.btnRow.functionName = "EventClickRow";

		child.parent = uiTable.transform;
		child.localScale = new Vector3(1f, 1f, 1f);

		// listRowObjects.Count also serves as the next row's index, so after a ResetAll the rows
		// get 0, 1 and 2.
		listRowObjects.Add(child.Find("Child"));
		listRowVisibles.Add(true);
	}
	
	private void EventClickRow(UIButtonMessage button)
	{
		int index = (int)button.inputParams[0];
		
		// Tapping the row whose tip box is open closes it, and tapping another row moves the box
		// to that row.
		if(tipBox.gameObject.active && currentIndex == index)
		{
			HideTipbox();
			return;
		}
		NGUITools.SetActive(tipBox.gameObject,true);

		currentIndex = (int)button.inputParams[0];

		nameLabel.text = button.inputParams[1].ToString();
		actionUiTable.Reposition();
		// The tip-box camera follows the list camera's scroll, offset by cameraGap, and the box
		// takes the tapped row's world y.
		cameraTipBox.transform.position = new Vector3(cameraTipBox.transform.position.x,cam.transform.position.y + cameraGap,cameraTipBox.transform.position.z);
		Utils.SetPositionY(tipBox, button.gameObject.transform.position.y);

		// Anchor and stretch are reset so the background refits the repositioned action table.
		backgroundAnchor.Reset();
		backgroundStretch.Reset();
	}
	
	private void HideTipbox()
	{
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	public void Destroy()
	{
		// Skipped when Init never ran, because thisTransform is only set there.
		if (thisTransform != null)
		{
			MyPoolManager.Despawn(thisTransform, 0f);
		}
	}

}
