/*
 * Displays one tribe war battle log entry as a two-sided row. The home side is the clan whose
 * members are in homeUserId; the matched clan is on the enemy side. Init wires the row to a scroll
 * view and hides the result widgets. UpdateRowData then reads one server log object, uses
 * AttackerIsHome to decide which side attacked, and fills in names, outcome icons, backgrounds,
 * percent and crescent sprites, with percent and crescents shown only for the attacking side. The
 * replay button is wired by name to EventReplay, and EnableWarStartedRow switches the same row to
 * its alternate layout.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

public class TribeWarEventRow : MonoBehaviour {

	public UIDragScrollView dragScrollView;
    public GameObject battleLogRow, startWarRow;
    public UILabel homeName, enemyName;
    public UISprite spriteMyTribeFlag, spriteEnemyTribeFlag;
    public UIGrid homeStars, enemyStars;
    public UISprite homeBattleIcon, enemyBattleIcon;
    public UILabel homeDefeatLbl, homeDefendedLbl, enemyDefeatLbl, enemyDefendedLbl, homePercentLbl, enemyPercentLbl;
    public UISprite[] homeStarsSprite, enemyStarsSprite;
    public UIButtonMessage replayBtn;
    public GameObject buttonReplay, lblReplayNotAvailable;
    public UILabel lblTime;
    public UISprite homeBackground, enemyBackground;

    private string attackerId, defenderId;
    private int starsNumb;
    private long replayId;
    /// <summary>
    /// A light green used for a name label when it shows the logged-in user.
    /// </summary>
    private Color youColor = new Color(0.3529412f, 1f, 0.3019608f);
    private float battleDuration;
    private string fightTimeStr;

    private GameObject parent;

    /// <summary>
    /// Must run before UpdateRowData. It hides every result widget, so only the ones UpdateRowData
    /// turns back on are shown.
    /// </summary>
    public void Init(UIScrollView scrollView, GameObject parent)
    {
        dragScrollView.scrollView = scrollView;
        this.parent = parent;

        NGUITools.SetActive(homeStars.gameObject, false);
        NGUITools.SetActive(enemyStars.gameObject, false);
        NGUITools.SetActive(homeDefeatLbl.gameObject, false);
        NGUITools.SetActive(homeDefendedLbl.gameObject, false);
        NGUITools.SetActive(enemyDefeatLbl.gameObject, false);
        NGUITools.SetActive(enemyDefendedLbl.gameObject, false);
        NGUITools.SetActive(homePercentLbl.gameObject, false);
        NGUITools.SetActive(enemyPercentLbl.gameObject, false);
    }

    public void UpdateRowData(Sfs2X.Entities.Data.ISFSObject data)
    {
        // UIButtonMessage calls EventReplay by name on this object, so the private method is still
        // reached.
        replayBtn.target = this.gameObject;
        replayBtn.functionName = "EventReplay";
        // Kept for CalculateTimeUtilEndWar, which returns null when this is null.
        fightTimeStr = data.GetUtfString("fightTime");
        NGUITools.SetActive(battleLogRow, true);
        NGUITools.SetActive(startWarRow, false);
        spriteMyTribeFlag.spriteName = UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol);
        spriteEnemyTribeFlag.spriteName = UIClanContent.GetFlagSpriteName(TribeWarManager.Instance.matched_clan_symbol);
        attackerId = data.GetUtfString("attacker");
        defenderId = data.GetUtfString("defender");
        starsNumb = data.GetInt("star");
        replayId = data.GetLong("replayId");
        // A replayId of -1 means no replay is stored, so the not-available label replaces the
        // button.
        if (replayId == -1)
        {
            NGUITools.SetActive(buttonReplay, false);
            NGUITools.SetActive(lblReplayNotAvailable, true);
        }
        else
        {
            NGUITools.SetActive(buttonReplay, true);
            NGUITools.SetActive(lblReplayNotAvailable, false);
        }

        // If the attacker is in the home clan, the home column shows the attacker and the enemy
        // column the defender; otherwise the columns swap. Either name becomes the localized "You"
        // text in green when it matches the logged-in account.
        if (AttackerIsHome())
        {
            //Set name
            if (IsYou(attackerId))
            {
                homeName.text = Localization.instance.Get("ChatPanel_You");
                homeName.color = youColor;
            }
            else
            {
                homeName.text = data.GetUtfString("attackerName");
                homeName.color = Color.white;
            }

            if (IsYou(defenderId))
            {
                enemyName.text = Localization.instance.Get("ChatPanel_You");
                enemyName.color = youColor;
            }
            else
            {
                enemyName.text = data.GetUtfString("defenderName");
                enemyName.color = Color.white;
            }

            //Set stars, defeat/defended, sprites
            NGUITools.SetActive(homeStars.gameObject, true);
            NGUITools.SetActive(homeDefendedLbl.gameObject, false);
            NGUITools.SetActive(homeDefeatLbl.gameObject, false);
            NGUITools.SetActive(homePercentLbl.gameObject, true);
            NGUITools.SetActive(enemyPercentLbl.gameObject, false);
            // Percent and crescents appear only on the attacking side; the defending side shows a
            // Defeat or Defended label instead.
            homePercentLbl.text = data.GetInt("percent") + "%";
            // Zero stars means the attack failed. Here the home attacker lost, so both backgrounds
            // go dark and every crescent is an empty slot; the home crescent grid stays visible.
            if (starsNumb == 0)
            {
                homeBattleIcon.spriteName = "Icon_War_AttackLost";
                enemyBattleIcon.spriteName = "Icon_War_DefenseWon";
                homeBackground.spriteName = "MainPanel_Subpanel_dark";
                enemyBackground.spriteName = "MainPanel_Subpanel_dark";
                NGUITools.SetActive(enemyDefendedLbl.gameObject, true);
                NGUITools.SetActive(enemyDefeatLbl.gameObject, false);
                NGUITools.SetActive(enemyStars.gameObject, false);
                for (int i = 0; i < homeStarsSprite.Length; i++)
                {
                    homeStarsSprite[i].spriteName = "BattleEnd_Cresent_Slot";
                }
            }
            else
            {
                homeBattleIcon.spriteName = "Icon_War_AttackWon";
                enemyBattleIcon.spriteName = "Icon_War_DefenseLost";
                homeBackground.spriteName = "MainPanel_Subpanel";
                enemyBackground.spriteName = "MainPanel_Subpanel";
                // Fills the first starsNumb crescents. For example, 2 stars on three sprites gives
                // two filled crescents and one empty slot; a value at or above the sprite count
                // fills them all.
                for (int i = 0; i < homeStarsSprite.Length; i++)
                {
                    if (i + 1 <= starsNumb)
                    {
                        homeStarsSprite[i].spriteName = "BattleEnd_Cresent";
                    }
                    else
                    {
                        homeStarsSprite[i].spriteName = "BattleEnd_Cresent_Slot";
                    }
                }
                NGUITools.SetActive(enemyDefeatLbl.gameObject, true);
                NGUITools.SetActive(enemyDefendedLbl.gameObject, false);
                NGUITools.SetActive(enemyStars.gameObject, false);
            }
        }
        else
        {
            //Set name
            if (IsYou(defenderId))
            {
                homeName.text = Localization.instance.Get("ChatPanel_You");
                homeName.color = youColor;
            }
            else
            {
                homeName.text = data.GetUtfString("defenderName");
                homeName.color = Color.white;
            }

            if (IsYou(attackerId))
            {
                enemyName.text = Localization.instance.Get("ChatPanel_You");
                enemyName.color = youColor;
            }
            else
            {
                enemyName.text = data.GetUtfString("attackerName");
                enemyName.color = Color.white;
            }
            
            //Set stars, defeat/defended, sprites
            NGUITools.SetActive(enemyStars.gameObject, true);
            NGUITools.SetActive(enemyPercentLbl.gameObject, true);
            NGUITools.SetActive(enemyDefeatLbl.gameObject, false);
            NGUITools.SetActive(enemyDefendedLbl.gameObject, false);
            NGUITools.SetActive(homePercentLbl.gameObject, false);
            enemyPercentLbl.text = data.GetInt("percent") + "%";
            // An enemy attack with zero stars means the home side defended, so normal backgrounds
            // are used, and a won enemy attack darkens them. In both branches a dark background
            // marks a battle the home clan lost.
            if (starsNumb == 0)
            {
                homeBattleIcon.spriteName = "Icon_War_DefenseWon";
                enemyBattleIcon.spriteName = "Icon_War_AttackLost";
                homeBackground.spriteName = "MainPanel_Subpanel";
                enemyBackground.spriteName = "MainPanel_Subpanel";
                NGUITools.SetActive(homeDefendedLbl.gameObject, true);
                NGUITools.SetActive(homeDefeatLbl.gameObject, false);
                NGUITools.SetActive(homeStars.gameObject, false);
                for (int i = 0; i < enemyStarsSprite.Length; i++)
                {
                    enemyStarsSprite[i].spriteName = "BattleEnd_Cresent_Slot";
                }
            }
            else
            {
                homeBattleIcon.spriteName = "Icon_War_DefenseLost";
                enemyBattleIcon.spriteName = "Icon_War_AttackWon";
                homeBackground.spriteName = "MainPanel_Subpanel_dark";
                enemyBackground.spriteName = "MainPanel_Subpanel_dark";
                for (int i = 0; i < enemyStarsSprite.Length; i++)
                {
                    if (i + 1 <= starsNumb)
                    {
                        enemyStarsSprite[i].spriteName = "BattleEnd_Cresent";
                    }
                    else
                    {
                        enemyStarsSprite[i].spriteName = "BattleEnd_Cresent_Slot";
                    }
                }
                NGUITools.SetActive(homeDefeatLbl.gameObject, true);
                NGUITools.SetActive(homeDefendedLbl.gameObject, false);
                NGUITools.SetActive(homeStars.gameObject, false);
            }
        }
    }

    /// <summary>
    /// True only when the id equals the logged-in account's user id.
    /// </summary>
    private bool IsYou(string userId)
    {
        if (userId == AccountManager.userId)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Scans the home clan's user ids in order. It reads attackerId, so it must run after
    /// UpdateRowData assigns that field.
    /// </summary>
    private bool AttackerIsHome()
    {
        for (int i = 0; i < TribeWarManager.Instance.homeUserId.Count; i++)
        {
            if (attackerId == TribeWarManager.Instance.homeUserId[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts the seconds from the stored fight time to the war end and passes them to
    /// Utils.GetTime with 2 as the second argument; for example, a fight 3600 s before the end
    /// passes 3600. Returns null when no fight time was stored.
    /// </summary>
    private string CalculateTimeUtilEndWar()
    {
        int dur;
        DateTime time;
        DateTime end = TribeWarManager.Instance.GetWarEndDateTime();
        if (fightTimeStr != null)
        {
            time = (DateTime)Utils.ConvertStringToTime(fightTimeStr);
            dur = (int)end.Subtract(time).TotalSeconds;
            return Utils.GetTime(dur, 2);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Target of the replay button. It asks UIManager to play the replay stored in replayId.
    /// </summary>
    private void EventReplay()
    {
        Debug.Log("ReplayId: " + replayId);
        UIManager.Instance.EventReplayWarBattle(replayId);
    }

    /// <summary>
    /// Shows startWarRow in place of battleLogRow; a later UpdateRowData call switches back.
    /// </summary>
    public void EnableWarStartedRow()
    {
        NGUITools.SetActive(battleLogRow, false);
        NGUITools.SetActive(startWarRow, true);
    }

}
