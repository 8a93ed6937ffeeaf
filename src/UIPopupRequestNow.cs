/*
 * Pays gems to skip the wait before the next clan troop request. Open shows the price passed in
 * popupData[0]. EventConfirm recomputes the price from the remaining wait and, if it is
 * affordable, sends one server request guarded by isSendingData. On success it deducts the gems
 * the server reports, clears the request start time, saves, and opens the request-troops popup; on
 * failure it closes and shows the server error as red flying text.
 */
using System;
using UnityEngine;

public class UIPopupRequestNow : UIPopupNotEnough
{

    /// <summary>
    /// True while the server call is pending, so repeated taps do not send a second payment; both
    /// callbacks reset it.
    /// </summary>
    private bool isSendingData;

    public UIPopupRequestNow()
    {
    }

    public override void Open()
    {
        base.Open();
        this.price = (int)this.popupData[0];
        this.title.ProcessString("NotEnough_Title_RequestNow");
        this.finishNowLabel.ProcessString("NotEnough_Label_RequestNow");
        this.finishNowBtnLabel.text = this.price.ToString();
        NGUITools.SetActive(this.openShopTreasure.gameObject, false);
        NGUITools.SetActive(this.finishNowPanel.gameObject, true);
    }

    public override void EventConfirm()
    {
        // Recomputed because the remaining time shrinks while the popup is open; the price label
        // shown is not updated.
        this.price = UIShop.CalcTimeToGem(ClanCastle.GetRemainTimeToNextRequest());
        if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, this.price))
        {
            if (!this.isSendingData)
            {
                this.isSendingData = true;
                SFSConnector.Self.PayRequestClanTroopsNow(this.price, base.gameObject, "PayRequestSuccess", "PayRequestFail");
            }
        }
        else
        {
            this.CloseNoAnimation(false, true, false);
            UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE, null, null);
        }
    }

    private void PayRequestSuccess(int gem)
    {
        this.isSendingData = false;
        // Deducts the amount the server returned, not this.price. A result of zero or less skips
        // the deduction and the tracking.
        if (gem > 0)
        {
            HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, gem);
            try
            {
                GemTracking.AddGemUsed(GemTracking.REQUEST_TROOP_INSTANT, gem, HUDUser.Instance.GetGem(), string.Empty);
            }
            catch (ArgumentNullException e)
            {
                Debug.LogError("ArgumentNullException " + e.ToString());
            }
            catch (Exception e2)
            {
                Debug.LogError("Second ArgumentNullException " + e2.ToString());
            }
        }
        // Cleared before Save so the saved data no longer holds the request start time.
        ClanCastle.requestTroopStartTime = default(DateTime?);
        Manager.gameData.Save(true, false);
        this.CloseNoAnimation(false, true, false);
        UIPopup.Instance.SetContent(UIPopup.PopupType.REQUEST_TROOPS, null, null);
        // Refreshes the castle's buttons after the request state changes.
        ObjectManager.Instance.clanCastle.SetButtonsInfo();
    }

    private void PayRequestFail(int errorCode)
    {
        this.isSendingData = false;
        this.ClosePopup();
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(errorCode), Color.red, 0f, 3f, false, 1f, 0f, 0.5f, 0f, true);
    }
}
