/*
 * Binds one global chat message, held as JSON, to a row of a draggable list. Init stores the row
 * data, reads the message type and server timestamp once, and starts a repeating timer that
 * refreshes the relative time label. UpdateRowData gets the UIClanChatData component from the
 * row's child object. It fills in sender, clan, message text and league badge, chooses the chat or
 * default layout, and sizes the visibility sprite from the row's collider. Timer ticks only write
 * to the label after UpdateRowData has set clanChatDataScript, and OnDestroy stops the timer.
 */
using System;
using Boomlagoon.JSON;
using UnityEngine;

public class DragRowGlobalChatExtend : DragRowPanelExtend
{
    /// <summary>
    /// Null until UpdateRowData runs; UpdateChatTime checks this before touching the label.
    /// </summary>
    private UIClanChatData clanChatDataScript;
    public JSONObject rowData;

    private ClanMessage.Type msgType;
    private Type chatType;
    /// <summary>
    /// Holds the last computed message age in seconds and is overwritten on every call.
    /// </summary>
    private int tempSeconds;
    private DateTime chatServerTime;

    private int textColorIndex = -1;

    public enum Type
    {
        CHAT,
        REQUEST_TROOPS,
        ASK_TO_JOIN,
        DEFAULT_MESSAGE
    }

    private Color[] colorsArr =
    {
        new Color(250 / 255f, 120 / 255f, 120 / 255f),
        new Color(100 / 255f, 1f, 100 / 255f)
    };

    public override void Init(DraggablePanelExtend draggablePanelExtend, JSONObject rowData)
    {
        base.Init(draggablePanelExtend, rowData);
        this.rowData = rowData;
        // The integer "type" is cast straight to the enum, so any value other than CHAT takes the
        // default branches below.
        msgType = (ClanMessage.Type) rowData.GetInt("type");
        // Parsed once per Init; every later refresh measures age against this fixed timestamp.
        chatServerTime = (DateTime) Utils.ConvertStringToTime(rowData.GetString("serverTime"));
        // Cancelling first means a row that is initialized again does not run two timers. The
        // first tick comes after 5 seconds, then one every 30 seconds.
        CancelInvoke("UpdateChatTime");
        InvokeRepeating("UpdateChatTime", 5f, 30f);
    }

    void OnDestroy()
    {
        CancelInvoke("UpdateChatTime");
    }

    private void UpdateChatTime()
    {
        // Ticks before UpdateRowData has run do nothing, and non-chat rows never refresh the
        // label.
        if (child != null && clanChatDataScript != null && msgType == ClanMessage.Type.CHAT)
            clanChatDataScript.timeLineLabel.text = GetMessageTimeString(chatServerTime);
    }

    /// <summary>
    /// Only CHAT is told apart from every other type; the league badge is set in both cases.
    /// </summary>
    private void DisplayCorrectPart(Type type)
    {
        switch (type)
        {
            case Type.CHAT:
                clanChatDataScript.globalNormalMessage.SetActive(true);
                clanChatDataScript.globalDefaultMessage.SetActive(false);
                clanChatDataScript.bottomWidgetsChat.Init();
                clanChatDataScript.timeLineLabel.text = GetMessageTimeString(chatServerTime);
                break;
            default:
                clanChatDataScript.globalNormalMessage.SetActive(false);
                clanChatDataScript.globalDefaultMessage.SetActive(true);
                break;
        }
        // A missing "cL" key and a value of 0 or less both show the blank badge with no level
        // text.
        if (rowData.ContainsKey("cL"))
        {
            int chatLeague = rowData.GetInt("cL");
            if (chatLeague > 0)
            {
                clanChatDataScript.leagueIcon.spriteName =
                    UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(chatLeague)];
                clanChatDataScript.leagueLevelLabel.text =
                    HUDUser.Instance.GetLeagueLevelString(chatLeague);
            }
            else
            {
                clanChatDataScript.leagueIcon.spriteName = "LeagueBadge_Blank";
                clanChatDataScript.leagueLevelLabel.text = string.Empty;
            }
        }
        else
        {
            clanChatDataScript.leagueIcon.spriteName = "LeagueBadge_Blank";
            clanChatDataScript.leagueLevelLabel.text = string.Empty;
        }
    }

    public override void UpdateRowData(int rowIndex, GameObject parent, bool atRealTime = true)
    {
        // The component is looked up on each call, so child must already be assigned.
        clanChatDataScript = child.GetComponent<UIClanChatData>();
        clanChatDataScript.Init(rowData);
        clanChatDataScript.messageLabel.text = rowData.GetString("text");
        // For the user's own messages, the localized "you" string replaces the sender name,
        // decided by comparing senderId with the current user id.
        clanChatDataScript.username.text = (Utils.ChatUnescape(FilterUsername(rowData.GetString("senderId"), rowData.GetString("senderName"))));

        clanChatDataScript.clanPosition.text = string.Empty;
        // Rows with a clan id show the clan name and flag and move the message label down to y
        // -52; otherwise it sits at -22.
        if (!string.IsNullOrEmpty(rowData.GetString("clanId")))
        {
            clanChatDataScript.rowClanName.SetActive(true);
            clanChatDataScript.rowClanIcon.SetActive(true);
            clanChatDataScript.clanName.text = Utils.ChatUnescape(rowData.GetString("clanName"));
            clanChatDataScript.clanSymbol.spriteName =
                UIClanContent.GetFlagSpriteName(rowData.GetInt("clanSymbol"));

            clanChatDataScript.messageLabel.transform.localPosition = new Vector3(
                clanChatDataScript.messageLabel.transform.localPosition.x,
                -52f,
                clanChatDataScript.messageLabel.transform.localPosition.z);
        }
        else
        {
            clanChatDataScript.messageLabel.transform.localPosition = new Vector3(
                clanChatDataScript.messageLabel.transform.localPosition.x,
                -22f,
                clanChatDataScript.messageLabel.transform.localPosition.z);
            clanChatDataScript.rowClanName.SetActive(false);
            clanChatDataScript.rowClanIcon.SetActive(false);
        }

        switch (msgType)
        {
            case ClanMessage.Type.CHAT:
                DisplayCorrectPart(Type.CHAT);
                // Tapping a chat message calls ShowTipbox on the panel's parent with sender id,
                // name, server time and clan id.
                clanChatDataScript.rowBtnMessage.target = draggablePanelExtend.parent;
                clanChatDataScript.rowBtnMessage.functionName = "ShowTipbox";
                clanChatDataScript.rowBtnMessage.inputParams = new object[]
                {
                    rowData.GetString("senderId"), rowData.GetString("senderName"), rowData.GetString("serverTime"),
                    rowData.GetString("clanId")
                };
                break;
            default:
                DisplayCorrectPart(Type.DEFAULT_MESSAGE);
                break;
        }

        // The collider is refreshed after content and layout change so that its height, copied to
        // visibleCheckSprite, matches the new text.
        NGUITools.UpdateWidgetCollider(child.gameObject);
        visibleCheckSprite.height = (int) clanChatDataScript.boxCollider.size.y;

        // The info button is hidden on the user's own messages and grayed out during a replay on
        // the fight screen.
        if (rowData.GetString("senderId") != AccountManager.userId)
        {
            clanChatDataScript.btnInfo.SetActive(true);
            if (Global.isOnFightScreen && FightScreen.isReplay)
                GrayScale.SetGrayScale(clanChatDataScript.btnInfo, true);
        }
        else
        {
            clanChatDataScript.btnInfo.SetActive(false);
        }
        clanChatDataScript.userInfoTable.Reset();
        // Names containing Arabic characters sit 5 units higher, at -7 instead of -12.
        if (clanChatDataScript.username.hasArabicChar)
            clanChatDataScript.username.transform.localPosition = new Vector3(clanChatDataScript.username.transform.localPosition.x, -7f, 0);
        else
            clanChatDataScript.username.transform.localPosition = new Vector3(clanChatDataScript.username.transform.localPosition.x, -12f, 0);


        // When the global chat is the current chat, the row ends its update by calling Disable.
        if (UIClanChat.Instance.currentChat == UIClanChat.ChatType.GLOBAL)
        {   
            Disable();
        }
    }

    private string FilterUsername(string userId, string username)
    {
        return userId == AccountManager.userId ? Localization.instance.Get("ChatPanel_You", false) : username;
    }

    private string GetMessageTimeString(DateTime timeFromServer)
    {
        // Age is the server's current time minus the message time, truncated to whole seconds, so
        // 95.8 seconds becomes 95 before Utils.GetChatTime formats it.
        tempSeconds = (int) (SFSConnector.GetCurrentServerTime() - timeFromServer).TotalSeconds;
        return Utils.GetChatTime(tempSeconds);
    }
}
