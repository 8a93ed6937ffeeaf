/*
 * Holds references to the war scout panel's widgets, which are filled in through the Unity
 * inspector. The class has no behaviour of its own, so other code reads these fields and drives
 * the buttons, labels and star sprites directly.
 */
using UnityEngine;

public class WarScoutPanelScript : MonoBehaviour
{
    public UIButtonMessage btnReturnToWarMap;
    public UISprite clanIcon;
    public UILabel clanName;
    public UILabel username;
    public UIButtonMessage btnViewProfile;
    public UILabel enemyText;
    public UILabel villagePositionText;
    public UIButtonMessage btnPrevScout;
    public UIButtonMessage btnNextScout;
    public UIButtonMessage btnAttack;
    public UIButtonMessage btnReplayWar;
    public GameObject bottomRightSection;
    public UILabel usernameLabel;
    public UISprite star1;
    public UISprite star2;
    public UISprite star3;
    public GameObject backgroundBtnReplay;
    public UILabel labelBtnReplay;
    public UILabel labelPercent;
    public GameObject warWinBonus;
    public UILabel goldLabel;
    public UILabel waterLabel;
    public UILabel oilLabel;
}
