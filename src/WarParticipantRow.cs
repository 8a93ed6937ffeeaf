/*
 * Shows one clan member row in the war participant picker and lets the user move that member in or
 * out of the war. Init connects the row to the list's scroll view and stores the parent popup.
 * UpdateRowData then fills the labels from a JSON record and chooses which button is shown. The
 * row keeps that same JSON object. EventIn and EventOut write its "inClanWar" flag, redraw the row
 * through UpdateRowData, then ask the parent popup to check the war size again.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class WarParticipantRow : MonoBehaviour {
    public UIDragScrollView dragScrollView;
    public UILabel memberName;
    public UILabel index;
    public UILabel leagueLabel;		// league tier text on league sprite
    public UISprite leagueSprite;
    public UILabel level;
    public UIButtonMessage btnIn;
    public UIButtonMessage btnOut;
    public UISprite dimBackground;
    public UISprite userBackground;	// highlight player
    public UISprite disableBackground;	// indicates war timer for particular player
    public UILabel clanStatusLabel;     // indicates clan role of a particular member

    private GameObject parent;
    private string userId;
    private bool status;
    private int league;
    private int timeWarRemain;
    private JSONObject rowData;
    private int rowUserIndex;

    /// <summary>
    /// Must run before a timer row is updated or any button is pressed, because those paths call
    /// GetComponent on parent. The disable overlay starts hidden and is shown only for timer rows.
    /// </summary>
    public void Init(UIScrollView scrollView, GameObject parent)
    {
        this.dragScrollView.scrollView = scrollView;
        this.parent = parent;
        NGUITools.SetActive(this.disableBackground.gameObject, false);
    }

    /// <summary>
    /// The JSON object is kept, not copied, so the flag written here and in the button events is
    /// the one the parent popup works with.
    /// </summary>
    public void UpdateRowData(JSONObject data, int userIndex)
    {
        this.rowData = data;
        this.rowUserIndex = userIndex;
        this.timeWarRemain = (int)data.GetInt("timeWarRemain");
        this.userId = data.GetString("userId");
        this.memberName.text = data.GetString("name");
        this.index.text = this.rowUserIndex.ToString();        
        this.level.text = data.GetInt("level").ToString();
        this.league = data.GetInt("leagueLevel");
        int clanRole = (int)data.GetInt("clanRole");  // clan role of the listed member
        // Any role other than Leader, Elder or Member, including an unknown value, gets the
        // co-leader text.
        if (clanRole == (int)JSONClanRole.Leader)
        {
            this.clanStatusLabel.text = Localization.instance.Get("PopupClan_ClanContent_MemberType_Leader", false);
        }
        else if (clanRole == (int)JSONClanRole.Elder)
        {
            this.clanStatusLabel.text = Localization.instance.Get("PopupClan_ClanContent_MemberType_Elder", false);
        }
        else if (clanRole == (int)JSONClanRole.Member)
        {
            this.clanStatusLabel.text = Localization.instance.Get("PopupClan_ClanContent_MemberType_Member", false);
        }
        else
        {
            this.clanStatusLabel.text = Localization.instance.Get("PopupClan_ClanContent_MemberType_CoLeader", false);
        }
        // Only the row whose userId matches the signed-in account gets the highlight.
        if (this.userId == AccountManager.userId)
        {
            NGUITools.SetActive(this.userBackground.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(this.userBackground.gameObject, false);
        }
        // A league of 0 or less shows the blank badge with no tier text. A positive league picks
        // its sprite through its league type.
        if (this.league > 0)
		{
	        this.leagueSprite.spriteName = UIMyLeagueContent.leagueSpriteNames[(int)HUDUser.Instance.GetLeagueType(this.league)];
	        this.leagueLabel.text = HUDUser.Instance.GetLeagueLevelString(this.league);
		}
        else
        {
            this.leagueSprite.spriteName = "LeagueBadge_Blank";
            this.leagueLabel.text = string.Empty;
        }
        // A member with war time left can't be picked. The In button is grayed and only shows a
        // message. The shared flag is forced to false, and the parent re-checks the war size so
        // that member isn't counted.
        if (this.timeWarRemain > 0)
        {
            this.status = false;
            NGUITools.SetActive(this.disableBackground.gameObject, true);
            NGUITools.SetActive(this.btnIn.gameObject, true);
            GrayScale.SetGrayScale(this.btnIn.gameObject, true);
            NGUITools.SetActive(this.btnOut.gameObject, false);
            this.btnIn.target = this.gameObject;
            this.btnIn.functionName = "EventNotEligibleWar";
            this.rowData.Add("inClanWar", false);
            this.parent.GetComponent<UIPopupTribeWarSelectParticipant>().CheckWarSize(this.parent.GetComponent<UIPopupTribeWarSelectParticipant>().GetWarSize());
        }
        else
        {
            NGUITools.SetActive(this.disableBackground.gameObject, false);
            // Undoes any grayscale that an earlier timer state may have left on the In button.
            GrayScale.SetNormal(this.btnIn.gameObject, true);
            this.status = data.GetBoolean("inClanWar");
            // A member who is not in the war gets the In button and the dim overlay. A member who
            // is in gets the Out button with no dim.
            if (this.status == false)
            {
                NGUITools.SetActive(this.btnIn.gameObject, true);
                NGUITools.SetActive(this.btnOut.gameObject, false);
                NGUITools.SetActive(this.dimBackground.gameObject, true);
                this.btnIn.target = this.gameObject;
                this.btnIn.functionName = "EventIn";
            }
            else
            {
                NGUITools.SetActive(this.btnIn.gameObject, false);
                NGUITools.SetActive(this.btnOut.gameObject, true);
                NGUITools.SetActive(this.dimBackground.gameObject, false);
                this.btnOut.target = this.gameObject;
                this.btnOut.functionName = "EventOut";
            }
        }
    }

    /// <summary>
    /// Called by name from btnIn's message, so renaming it breaks the button. Setting the flag
    /// before the redraw is what swaps the In button for the Out button.
    /// </summary>
    void EventIn()
    {
        this.rowData.Add("inClanWar", true);
        this.UpdateRowData(this.rowData, this.rowUserIndex);
        this.parent.GetComponent<UIPopupTribeWarSelectParticipant>().CheckWarSize(this.parent.GetComponent<UIPopupTribeWarSelectParticipant>().GetWarSize());
    }

    /// <summary>
    /// Mirrors EventIn: it clears the flag, shows the In button and dim overlay again, then the
    /// parent re-checks the war size.
    /// </summary>
    void EventOut()
    {
        this.rowData.Add("inClanWar", false);
        this.UpdateRowData(this.rowData, this.rowUserIndex);
        this.parent.GetComponent<UIPopupTribeWarSelectParticipant>().CheckWarSize(this.parent.GetComponent<UIPopupTribeWarSelectParticipant>().GetWarSize());
    }

    /// <summary>
    /// Reached only from the grayed In button of a timer row. It shows a red message and changes no
    /// data.
    /// </summary>
    void EventNotEligibleWar()
    {
        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_This_Player_Is_Not_Yet_Eligible_For_War", false), Color.red, 2f, 1.5f, false, 1f, 0f, 0.5f, 0f, true);
    }
}
