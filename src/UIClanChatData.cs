using Boomlagoon.JSON;
using UnityEngine;

// The widgets of one chat message row, set in the row prefab; DragRowGlobalChatExtend fills them.
public class UIClanChatData : MonoBehaviour
{
	public UILabel username, clanName, clanPosition, messageLabel, timeLineLabel, leagueLevelLabel;
	public UISprite clanSymbol, leagueIcon;
	public GameObject btnInfo, globalNormalMessage, globalDefaultMessage, rowClanName, rowClanIcon;
	public UIButtonMessage rowBtnMessage;
	public UITable userInfoTable;
	public UIAnchor bottomWidgetsChat;
	public BoxCollider boxCollider;
	[System.NonSerialized] public JSONObject rowData;

	public void Init (JSONObject data) { rowData = data; }
}
