/*
 * Holds inspector-assigned references for one unit icon: its button components, icon sprite, level
 * and requirement markers, star table, unlock price and level labels, and unlock panels.
 */
using UnityEngine;

public class UpgradeUnitIconScript : MonoBehaviour {
    // status
    public bool isGrayScaled;
    /// <summary>
    /// Both gray-scale flags are plain public bools that nothing here sets or reads.
    /// </summary>
    public bool isGrayScaledUnlockedPanel;

    public UIButtonMessage itemBtnMessage;
    public UIButtonScale itemBtnScale;

    // unit icon
    public UISprite unitIcon;
    public GameObject maxLevel;
    public GameObject matchRequire;
    public GameObject notMatchRequire;
    public UITable starIcons;

    // unlock state
    public Transform unlocked;
    public Transform notUnlocked;
    public UILabel priceLabel;
    public UILabel levelReqLabel;
    public UIDragCamera dragCamera;

    // unlock panel
    public GameObject unlockedPanel;
    public GameObject notUnlockedPanel;
}
