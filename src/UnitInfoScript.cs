/*
 * Holds inspector-assigned references to the labels, buttons, sprites, tables and transforms of an
 * info screen; it declares no methods, so other code sets and reads them.
 */
using UnityEngine;

public class UnitInfoScript : MonoBehaviour
{
    // label
    public UILabel spellInfo;
    // button
    public UIButtonMessage btnBack;
    public UIButtonMessage btnUpgradeMsg;
    public Transform btnUpgrade;
    public UILabel btnUpgradeLabel;
    public UISprite btnUpgradeCurrencyIcon;

    public Transform noteInfo;
    public UISprite unitFullSprite;
    public UISprite spellFullSprite;
    public UILabel upgradeTimeLabel;
    public UITable infoBarTable;

    public Transform spellDetail;
    public Transform unitDetail;
    public UITable unitDetailTable;
    /// <summary>
    /// The Arab-suffixed fields mirror unitDetailTable, spellDetail and unitDetail by type; nothing
    /// in this class chooses between the two sets.
    /// </summary>
    public UITable unitDetailTableArab;
    public Transform spellDetailArab;
    public Transform unitDetailArab;
    public StringProcessor noteLabel;
	public UILabel noteText;
}
