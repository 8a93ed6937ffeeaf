/*
 * Shows a localized success message for a decoration promotion. OK closes the popup, and closing
 * it also opens the decoration shop through OpenShopDecorationNotFromMain(true). When closing
 * finishes, the object is destroyed and UIPopup's reference to it is cleared.
 */
using UnityEngine;

public class UIPopupPromoDecorationAndroid : Popup
{
    public UIButtonMessage btnOK;

    public UILabel text;

    public UIPopupPromoDecorationAndroid()
    {
    }

    public override void Init()
    {
        this.thisTransform = base.transform;
        this.thisTransform.localPosition = new Vector3(15000f, -14.37197f, -6.66f);
        this.btnOK.target = base.gameObject;
        this.btnOK.functionName = "ClosePopup";
        this.text.text = Localization.instance.Get("PromotionDecorationAndroid_Success_Text", false);
        this.Open();
    }

    public override void Open()
    {
        base.Open();
    }

    public override void ClosePopup()
    {
        base.ClosePopup();
        // Runs after the base close has started, so every path that closes this popup leads into
        // the shop.
        this.OpenShopTutorial();
    }

    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();
        UnityEngine.Object.Destroy(base.gameObject);
        UIPopup.Instance.popupPromoDecorationAndroid = null;
    }

    private void OpenShopTutorial()
    {
        UIManager.Instance.OpenShopDecorationNotFromMain(true);
    }
}
