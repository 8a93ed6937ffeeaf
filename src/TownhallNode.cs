/*
 * Shows one clan member's village node on the war map and handles selecting it. Init stores the
 * member data, clan id, side and index, and registers the node with MeshNodeManager. It also
 * points the button at TownHallSelect on this object, clears the highlight and fills the labels.
 * The star count comes from TribeWarManager's best attack on this user.
 * UITribeWarMap.townHallNodeSelected holds the shared selection: selecting unhighlights the
 * previous node first.
 */
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// A member's village on the clan war map: its place, name, town hall and the stars of the best attack on it; a tap selects it.
public class TownhallNode : MonoBehaviour
{
	public BoxCollider boxCollider;
	public UIButtonMessage townhallBtn;

	JSONObject data;
	string clanId, userId;
	MeshNodeManager.Type type;
	int index;

	/// <summary>
	/// Gives null when the child is missing or has no UILabel, so each caller checks before
	/// writing.
	/// </summary>
	UILabel Label (string path)
	{
		Transform t = transform.Find (path);
		return t != null ? t.GetComponent<UILabel> () : null;
	}

	public void Init (JSONObject data, string clanId, MeshNodeManager.Type type, int index)
	{
		this.data = data;
		this.clanId = clanId;
		this.type = type;
		this.index = index;
		userId = data.GetString ("userId");
		if (boxCollider == null) boxCollider = GetComponent<BoxCollider> ();
		if (townhallBtn == null) townhallBtn = GetComponent<UIButtonMessage> ();
		if (townhallBtn != null) {
			townhallBtn.target = gameObject;
			townhallBtn.functionName = "TownHallSelect";
		}
		MeshNodeManager.Instance.Add (type, new MeshNodeClient { node = gameObject });
		TownHallUnselect ();
		UpdateUIByData ();
	}

	public bool IsThisUser (string id) { return userId == id; }

	public void UpdateUIByData ()
	{
		UILabel label = Label ("Name");
		if (label != null) label.text = Utils.ChatUnescape (data.GetString ("name"));
		label = Label ("Index");
		// Index counts from 0 but is shown from 1: index 0 shows "1".
		if (label != null) label.text = (index + 1).ToString ();
		Transform icon = transform.Find ("TownHall");
		if (icon != null) icon.GetComponent<UISprite> ().spriteName = "WarTownHall_" + data.GetInt ("townHallLevel");
		ISFSObject best = TribeWarManager.Instance.GetDefenderBestAttack (userId);
		// With no best attack, stars is 0 and all three star children are hidden; with 2 stars,
		// children 0 and 1 show.
		int stars = best != null ? best.GetInt ("bestStar") : 0;
		for (int i = 0; i < 3; i++) {
			Transform star = transform.Find ("Stars/" + i);
			if (star != null) NGUITools.SetActive (star.gameObject, i < stars);
		}
	}

	public void TownHallSelect ()
	{
		UITribeWarMap map = UITribeWarMap.Instance;
		if (map.townHallNodeSelected != null && map.townHallNodeSelected != this) map.townHallNodeSelected.TownHallUnselect ();
		map.townHallNodeSelected = this;
		if (type == MeshNodeManager.Type.Home) map.curIndexSelectedNodeHome = index; else map.curIndexSelectedNodeEnemy = index;
		Transform highlight = transform.Find ("Selected");
		if (highlight != null) NGUITools.SetActive (highlight.gameObject, true);
		UIPopupTribeSelectFriendly.Instance.Show (data, clanId, type == MeshNodeManager.Type.Enemy);
	}

	public void TownHallUnselect ()
	{
		Transform highlight = transform.Find ("Selected");
		if (highlight != null) NGUITools.SetActive (highlight.gameObject, false);
		// The field is cleared only while it points to this node, so the unselect run from Init
		// leaves another node's selection intact.
		if (UITribeWarMap.Instance != null && UITribeWarMap.Instance.townHallNodeSelected == this) UITribeWarMap.Instance.townHallNodeSelected = null;
	}
}
