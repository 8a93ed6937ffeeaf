/*
 * Confirms buying a shield with gems, reusing UIPopupNotEnough's finish-now panel. Open reads the
 * resource type and price from popupData and chooses the title and label text by whether the
 * player can afford the price in gems. EventConfirm checks again: if affordable, it deducts the
 * gems, records the spend and has UIShopShield apply the shield. Otherwise it switches to the
 * treasure shop popup.
 */
using System;
using UnityEngine;

public class UIPopupPurchaseSheild : UIPopupNotEnough
{
    public UIPopupPurchaseSheild()
    {
    }

    public override void Open()
    {
        base.Open();
        // popupData[0] must be a HUDUser.UseResource and popupData[1] a boxed int. The
        // affordability checks here use GEM whatever resourceType holds.
        this.resourceType = (HUDUser.UseResource)this.popupData[0];
        this.price = (int)this.popupData[1];
        if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, this.price))
        {
            UIVariables.AddVar("name", Localization.instance.Get(UIShopShield.Instance.shieldInfo.type.ToString().ToUpper() + "_NAME", false));
            this.title.ProcessString("NotEnough_Title_PurchaseShield");
            this.finishNowLabel.ProcessString("NotEnough_Label_PurchaseShield");
        }
        else
        {
            UIVariables.AddVar("resourceType", HUDUser.Instance.GetResourceName(HUDUser.UseResource.GEM, false));
            // The title is processed while "resourceType" still holds the singular gem name. The
            // label's value below is re-added as plural when the price exceeds 1: a price of 1
            // gives the singular name, 5 gives the plural.
            this.title.ProcessString("NotEnough_Title_PurchaseResource");
            UIVariables.AddVar("quantity", this.price.ToString("N0"));
            UIVariables.AddVar("resourceType", (this.price <= 1) ? HUDUser.Instance.GetResourceName(HUDUser.UseResource.GEM, false) : HUDUser.Instance.GetResourceName(HUDUser.UseResource.GEM, true));
            this.finishNowLabel.ProcessString("NotEnough_Label_PurchaseResource");
        }
        this.finishNowBtnLabel.text = this.price.ToString();
        NGUITools.SetActive(this.openShopTreasure.gameObject, false);
        NGUITools.SetActive(this.finishNowPanel.gameObject, true);
    }

    public override void EventConfirm()
    {
        // Checked again at confirm time rather than relying on the result from Open.
        if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, this.price))
        {
            HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, this.price);
            // Tracking errors are only logged, so the shield is still granted after the gems have
            // been deducted.
            try
            {
                GemTracking.AddGemUsed(GemTracking.BUY_SHIELDS, this.price, HUDUser.Instance.GetGem(), string.Empty);
            }
            catch (ArgumentNullException e)
            {
                Debug.LogError("ArgumentNullException " + e.ToString());
            }
            catch (Exception e2)
            {
                Debug.LogError("Second ArgumentNullException " + e2.ToString());
            }
            UIShopShield.Instance.DoPurchaseShield();
            UIManager.Instance.HidePopup();
        }
        else
        {
            // Closes without animation before the treasure shop popup replaces it.
            this.CloseNoAnimation(false, true, false);
            UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE, null, null);
        }
    }
}
