/*
 * Shows an in-app purchase promotion success message with a quantity taken from the data. OK
 * closes it, and the close callback destroys the object and clears UIPopup's reference to it.
 */
using UnityEngine;

public class UIPopupPromoIAP : Popup
{
    public UIButtonMessage btnOK;

    public UILabel text;

    public UIPopupPromoIAP()
    {
    }

    public override void Init(object[] data)
    {
        this.thisTransform = base.transform;
        this.thisTransform.localPosition = new Vector3(15000f, -14.37197f, -6.66f);
        this.btnOK.target = base.gameObject;
        this.btnOK.functionName = "ClosePopup";
        // data[1] must be a boxed int, and data[0] is not read. "N0" adds group separators without
        // decimals, e.g. 12500 becomes "12,500" under an en-US culture.
        this.text.text = StringProcessor.GetProcessString("PromotionIAP_Success_Text", new string[]
        {
            "quantity"
        }, new string[]
        {
            ((int)data[1]).ToString("N0")
        });
        this.Open();
    }

    public override void Open()
    {
        base.Open();
    }

    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();
        UnityEngine.Object.Destroy(base.gameObject);
        UIPopup.Instance.popupPromoIAP = null;
    }
}
