/*
 * Tells the player their game version differs from what an interaction needs. UPDATE_GAME shows
 * the higher-version text and an update button that opens the store URL from ServerConfig.
 * NOT_UPDATE_GAME hides that button and shows the lower-version text. Init reads the type from
 * data[0] before calling Open, which depends on it.
 */
using UnityEngine;

public class UIPopupUpdateGame : Popup
{

    private UIPopupUpdateGame.Type eventType;

    private UIButtonMessage btn;
    
    public UIButtonMessage btnUpdate;
    public UILocalize contentLabel;

    public UIPopupUpdateGame()
    {
    }

    public override void Init(object[] data)
    {
        this.thisTransform = base.transform;
        this.thisTransform.localPosition = new Vector3(15000f, -14.37197f, -6.66f);
        topMiddle = thisTransform.Find("Camera/BackgroundTop/TopMiddle").GetComponent<UITexture>();
        topMiddle.mainTexture = AtlasManager.Instance.topMiddle;
        this.btn = thisTransform.Find("Camera/BtnClose").GetComponent<UIButtonMessage>();
        this.btn.target = base.gameObject;
        this.btn.functionName = "ClosePopup";
        // data[0] must be a boxed UIPopupUpdateGame.Type.
        this.eventType = (UIPopupUpdateGame.Type)data[0];
        this.Open();
    }

    public override void Open()
    {
        base.Open();
        if (this.eventType == Type.UPDATE_GAME)
        {
            this.contentLabel.SetText("NotEnough_Label_Interact_Higher_Version");
            this.btnUpdate.gameObject.SetActive(true);
            // Wired only for UPDATE_GAME, since in the other case the button is hidden.
            this.btnUpdate.target = base.gameObject;
            this.btnUpdate.functionName = "EventConfirm";
        }
        else
        {
            this.btnUpdate.gameObject.SetActive(false);
            this.contentLabel.SetText("NotEnough_Label_Interact_Lower_Version");
        }
    }

    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();
        UnityEngine.Object.Destroy(base.gameObject);
        UIPopup.Instance.popupUpdateGame = null;
    }

    public void EventConfirm()
    {
        Application.OpenURL(ServerConfig.Instance.GetAppStoreUrl());
        // Closing after opening the store URL leads to HandleClosePopupCallback, which destroys
        // this object.
        this.ClosePopup();
    }

    public enum Type
    {
        UPDATE_GAME,
        NOT_UPDATE_GAME
    }
}
