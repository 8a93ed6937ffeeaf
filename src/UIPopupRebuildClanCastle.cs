/*
 * Offers to rebuild the clan castle for gold. The static selectedTile must be set before
 * SetContent, which writes nextLevelReference.buildCostGold on the rebuild button, opens the popup
 * and sets the price color by whether the player has enough gold. Init wires the close button to
 * CloseAll and the rebuild button to Rebuild through the one btn field, and scales the title by
 * language.
 */
using UnityEngine;

public class UIPopupRebuildClanCastle : Popup
{
    /// <summary>
    /// Static, so every instance shares it. It is read by both SetContent and Rebuild.
    /// </summary>
    public static TileObject selectedTile;

    private UIButtonMessage btn;

    private UILabel titleLabel;

    public UIPopupRebuildClanCastle()
    {
    }

    public override void Init()
    {
        this.thisTransform = base.transform;
        topMiddle = thisTransform.Find("BackgroundTop/TopMiddle").GetComponent<UITexture>();
        topMiddle.mainTexture = AtlasManager.Instance.topMiddle;
        this.btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
        this.btn.target = base.gameObject;
        this.btn.functionName = "CloseAll";
        // btn is reassigned here; the close button keeps the target and function name it was given
        // above.
        this.btn = thisTransform.Find("ButtonRebuild").GetComponent<UIButtonMessage>();
        this.btn.target = base.gameObject;
        this.btn.functionName = "Rebuild";
        this.titleLabel = thisTransform.Find("Title").gameObject.GetComponent<UILabel>();
        this.titleLabel.autoFontSize = false;
        // Korean text gets a 0.3 scale with z 1, and all other languages a uniform 0.5.
        if (Localization.GetLanguageCode() != Localization.LanguageCode.KR)
        {
            this.titleLabel.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        }
        else
        {
            this.titleLabel.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
        }
    }

    public void CloseAll()
    {
        UIPopup.Instance.CloseAll();
    }

    public void SetContent()
    {
        // Concatenating with an empty string turns the int cost into label text.
        this.thisTransform.Find("ButtonRebuild/Price").GetComponent<UILabel>().text = string.Empty + selectedTile.nextLevelReference.buildCostGold;
        base.Open();
        // The color is set on every call, so it returns to white once the gold is enough.
        if (HUDUser.Instance.GetGold() < selectedTile.nextLevelReference.buildCostGold)
        {
            this.thisTransform.Find("ButtonRebuild/Price").GetComponent<UILabel>().color = new Color(0.98039216f, 0.47058824f, 0.47058824f);
        }
        else
        {
            this.thisTransform.Find("ButtonRebuild/Price").GetComponent<UILabel>().color = Color.white;
        }
    }

    private void Rebuild()
    {
        // Rebuild does not close the popup itself.
        selectedTile.UpgradeBuilding(true);
    }

    public override void ClosePopup()
    {
        base.ClosePopup();
    }
}
