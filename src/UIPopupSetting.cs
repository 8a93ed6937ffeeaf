/*
 * Runs the settings popup: News, Setting and More tabs, plus sub-views for language choice,
 * credits, account linking, email and password dialogs, sound toggles and Google Play sign-in.
 * Init points most buttons' target and functionName at this object, mirrors the sign-in layout for
 * non-English text and hides cheat panels outside cheat builds. Open and OpenNoAnimation then call
 * ReloadSetting, which returns to the Setting tab and rebuilds button states from AudioManager,
 * the notice counter and the current language. The News and More contents are created from
 * Resources only on first use, and contentNewsScript is usable only once mContentNews exists.
 * Email and password actions validate the input labels, show popups or fly text on bad input, and
 * pass handler names to SFSConnector for the server's reply. canClose is cleared while a Google
 * Play connect or disconnect is pending and set again by the disconnect event or the sign-in
 * polling coroutine.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Prime31;

using Boomlagoon.JSON;

public class UIPopupSetting : Popup 
{
    /// <summary>
    /// Pattern a typed address must match after it is trimmed and lower-cased. LoadAccountFromEmail
    /// and AddEmailToAccount test it with Regex.IsMatch, and a failed match opens InvalidEmailPopup
    /// instead of contacting the server.
    /// </summary>
    private const string emailformat = "^(?(\")(\"[^\"]+?\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9]{2,17}))$";

    /// <summary>
    /// Scratch references shared by ChangeContent, ReloadSetting, LoadFacebookLoginStatus and
    /// ChangeButtonStatus. Each method overwrites them before use, so they carry no state from one
    /// call to the next.
    /// </summary>
    private UILocalize localize;
    private UISprite spriteTmp;
    /// <summary>
    /// Close button, found by path in Init and wired to ClosePopup.
    /// </summary>
    private UIButtonMessage btn;

    public GameObject onLanguageSelectedHandler;
    public string onLanguageSelectedFunction;
    
    public UIFont arabicFont;
    public UIFont englishFont;
    public UIFont fontReference;
    
    public StringProcessor emailAddressLabel;
    
    public UILabel signInPanelText1;
    public UILabel signInPanelText2;
    public UISprite gameServiceIcon;
    
    //tab
    public UIButtonMessage btnClose;
    
    public UIButtonMessage btnMusic;
    public UIButtonMessage btnSound;
    public UIButtonMessage btnLinkDevice;
    public UIButtonMessage btnCurrentLanguage;
    public UILabel currentLanguageText;
    public UIButtonMessage btnReset;
    public UIButtonMessage btnHelpshift;
    public UILabel copyRightLabel;
    
    public UIButtonMessage tabNews;
    public UIButtonMessage tabSetting;
    public UIButtonMessage tabMore;
    
    public UIButtonMessage btnPolicy;
    public UIButtonMessage btnTermOfService;
    public UIButtonMessage btnCredits;
    
    /// <summary>
    /// Tab buttons recolored by ChangeTabButton. Each transform's name must be the integer value of
    /// its TabType (NEWS 0, SETTING 1, MORE 2), and each needs Label and Background children.
    /// </summary>
    public List<Transform> listTabs = new List<Transform>();
    /// <summary>
    /// Starts at TabType.NEWS, the enum default, so a request for NEWS is ignored until another tab
    /// has been shown. Init and Open call ReloadSetting first, which sets SETTING.
    /// </summary>
    private TabType currentTab;

    /// <summary>
    /// Backing fields for the lazily created News and More contents; each stays null until its
    /// property is read. Code that only hides them checks these fields so it does not create them
    /// by accident.
    /// </summary>
    private GameObject mContentMore;
    private GameObject mContentNews;

    /// <summary>
    /// The first read instantiates the ContentMore prefab from Resources as a child of this popup,
    /// renames it and runs its Init once. Later reads return the same instance.
    /// </summary>
    private GameObject contentMore
    {
        get
        {
            if (mContentMore == null)
            {
                mContentMore = NGUITools.AddChild(gameObject, Resources.Load(Global.uiPrefabPath + "Popup/PopupSetting/ContentMore", typeof(GameObject)) as GameObject);
                mContentMore.name = "ContentMore";
                ContentMore script = mContentMore.GetComponent<ContentMore>();
                script.Init();
            }
            return mContentMore;
        }
    }

    /// <summary>
    /// The first read instantiates the ContentNews prefab. This getter is the only place
    /// contentNewsScript is assigned, so that reference is valid only after the property has been
    /// read at least once.
    /// </summary>
    private GameObject contentNews
    {
        get
        {
            if (mContentNews == null)
            {
                mContentNews = NGUITools.AddChild(gameObject, Resources.Load(Global.uiPrefabPath + "Popup/PopupSetting/ContentNews", typeof(GameObject)) as GameObject);
                mContentNews.name = "ContentNews";
                contentNewsScript = mContentNews.GetComponent<ContentNews>();
            }
            return mContentNews;
        }
    }

    /// <summary>
    /// Tab identifiers; ChangeTabButton matches their integer values against the tab objects'
    /// names.
    /// </summary>
    public enum TabType
    { 
        NEWS,
        SETTING,
        MORE
    }

    public GameObject signInPanel;
    public GameObject contentSetting;
    
    /// <summary>
    /// Assigned only by the contentNews getter, so every caller checks mContentNews != null before
    /// using it.
    /// </summary>
    private ContentNews contentNewsScript;

    /// <summary>
    /// Filled from About_info by EventOpenCredits, which also resizes the label's collider to the
    /// text height.
    /// </summary>
    public UILabel creditContent;
    public GameObject creditPanel;

    public UIButtonMessage btnBack;

    /// <summary>
    /// Badge that shows the pending notice count while helpShiftNoticeNumb is above zero.
    /// </summary>
    public GameObject helpShiftNotice;
    public UILabel helpShiftNoticeLabel;

    /// <summary>
    /// When true, the next Open switches to the News tab and clears the flag.
    /// </summary>
    public bool openNews;
    
    public GameObject googlePlaySignInView;
    
    //language
    public GameObject languageContent;
    public UIButtonMessage btnEnglish;
    public UIButtonMessage btnArabic;
    public GameObject btnArabicSelected;
    public GameObject btnEnglishSelected;
    
    public UIButtonMessage btnChangeName;
    public UIButtonMessage btnLinkByEmail;
    public UIButtonMessage btnAccount;

    /// <summary>
    /// Static count of pending support notices, shared by every instance. Above zero, ReloadSetting
    /// shows the badge and EventShowHelpshift opens a conversation instead of the FAQ list.
    /// </summary>
    public static int helpShiftNoticeNumb = 0;

    /// <summary>
    /// Must run before Open. It caches thisTransform, which most other methods use for Find
    /// lookups, and sets each button's target and functionName so a click calls the named private
    /// method here. It ends by calling ReloadSetting, which relies on btnBack, creditPanel and the
    /// other serialized fields being assigned.
    /// </summary>
    public void Init()
    {
        thisTransform = transform;
        // The top banner texture comes from the shared AtlasManager instead of from the prefab.
        topMiddle = thisTransform.Find("BackgroundTop/TopMiddle").GetComponent<UITexture>();    
        topMiddle.mainTexture = AtlasManager.Instance.topMiddle;
        btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "ClosePopup";
        
        tabNews.target = gameObject;
        tabNews.functionName = "EventChangeTab";
        // The TabType travels in inputParams and is unpacked by EventChangeTab(UIButtonMessage).
        tabNews.inputParams = new object[]{ TabType.NEWS };

        tabSetting.target = gameObject;
        tabSetting.functionName = "EventChangeTab";
        tabSetting.inputParams = new object[]{ TabType.SETTING };

        tabMore.target = gameObject;
        tabMore.functionName = "EventChangeTab";
        tabMore.inputParams = new object[]{ TabType.MORE };

        btnPolicy.target = gameObject;
        btnPolicy.functionName = "EventOpenPolicy";

        btnTermOfService.target = gameObject;
        btnTermOfService.functionName = "EventOpenTermOfService";

        btnCredits.target = gameObject;
        btnCredits.functionName = "EventOpenCredits";
        
        
        btnMusic.target = gameObject;
        // Music and sound share one handler, which tells them apart by the clicked object's name.
        btnMusic.functionName = "ChangeButtonStatus";
        
        btnSound.target = gameObject;
        btnSound.functionName = "ChangeButtonStatus";
        
        ///link by email
        if (!Global.isProd)
        {
            // The link-by-email entry appears only in non-production builds. Production hides the
            // button and never wires it.
            NGUITools.SetActive(btnLinkByEmail.gameObject, true);
            btnLinkByEmail.target = gameObject;
            btnLinkByEmail.functionName = "OpenLinkDeviceByEmail";
        }
        else
        {
            NGUITools.SetActive(btnLinkByEmail.gameObject, false);
        }
        
        btnMusic.transform.Find("Label").localScale = new Vector3(0.58f, 0.58f, 0.58f);
        btnSound.transform.Find("Label").localScale = new Vector3(0.58f, 0.58f, 0.58f);
        
        btnChangeName.target = gameObject;
        btnChangeName.functionName = "OpenChangeNamePanel";

        // English lays the sign-in panel out left to right. Any other language mirrors it by
        // flipping the pivots and negating each x: the Google Play button moves from x 299 to -299
        // and the icon from -360 to 360.
        if (Localization.instance.currentLanguage == "English")
        {
            signInPanelText1.pivot = UIWidget.Pivot.Left;
            signInPanelText2.pivot = UIWidget.Pivot.Left;

            btnGooglePlayPrefab.transform.localPosition = new Vector3(299.0f, -165.0f, 0.0f);
            signInPanelText1.transform.localPosition = new Vector3(-301.0f, 26.0f, 0.0f);
            signInPanelText2.transform.localPosition = new Vector3(-301.0f, -17.0f, 0.0f);
            gameServiceIcon.transform.localPosition = new Vector3(-360.0f, 0.0f, 0.0f);
        }
        else
        {
            signInPanelText1.pivot = UIWidget.Pivot.Right;
            signInPanelText2.pivot = UIWidget.Pivot.Right;

            btnGooglePlayPrefab.transform.localPosition = new Vector3(-299.0f, -165.0f, 0.0f);
            signInPanelText1.transform.localPosition = new Vector3(301.0f, 26.0f, 0.0f);
            signInPanelText2.transform.localPosition = new Vector3(301.0f, -17.0f, 0.0f);
            gameServiceIcon.transform.localPosition = new Vector3(360.0f, 0.0f, 0.0f);
        }

        btnLinkDevice.target = gameObject;
        btnLinkDevice.functionName = "OpenPopupLinkDevice";

        btnCurrentLanguage.target = gameObject;
        btnCurrentLanguage.functionName = "OpenChooseLanguage";

        btnAccount.target = gameObject;
        btnAccount.functionName = "OpenLinkAccountByEmailPopup";

        // Toggles are refreshed and the Setting tab selected before the version text below is set.
        ReloadSetting();
        
        // The build number is registered as the 'info' variable before the GameVersion string is
        // processed, so it is in place when StringProcessor builds the text. Non-production builds
        // append '.dev'.
        UIVariables.AddVar("info", ServerConfig.Instance.GetBuildNumber());
        if (Global.isProd)
        {
            copyRightLabel.text  = StringProcessor.GetProcessString("GameVersion", false);
        }
        else
        {
            copyRightLabel.text  = StringProcessor.GetProcessString("GameVersion", false) + ".dev";
        }
        
        btnReset.target = gameObject;
        btnReset.functionName = "ResetGame";
        
        btnHelpshift.target = gameObject;
        btnHelpshift.functionName = "EventShowHelpshift";
        
        // Cheat panels and the reset button stay visible only when cheats are on in a
        // non-production build. In every other case they are deactivated by path.
        if (Global.isCheat && !Global.isProd)
        {
        }
        else
        {
            thisTransform.Find("ContentSetting/Cheat10MinusPanel").gameObject.SetActive(false);
            thisTransform.Find("ContentSetting/Cheat10Panel").gameObject.SetActive(false);
            thisTransform.Find("ContentSetting/CheatBuildingPanel").gameObject.SetActive(false);
            thisTransform.Find("ContentSetting/CheatMinusPanel").gameObject.SetActive(false);
            thisTransform.Find("ContentSetting/CheatPanel").gameObject.SetActive(false);
            thisTransform.Find("ContentSetting/BtnReset").gameObject.SetActive(false);
        }
        
        // Google Play button; GooglePlayAction toggles the connection.
        btnGooglePlay.target = gameObject;
        btnGooglePlay.functionName = "GooglePlayAction";
    }

    private void EventResetGameCenterAchievements()
    {	
    }

    /// <summary>
    /// Loading an account by email needs an active Google Play connection. Without one, a red fly
    /// text explains this and the popup stays open. With one, this popup closes without animation
    /// before the next popup opens, so the two are never shown together.
    /// </summary>
    private void OpenLinkAccountByEmailPopup()
    {
        if (MyGooglePlay.IsConnectedToGooglePlay())
        {
            CloseNoAnimation(false, true, false);
            UIPopup.Instance.SetContent(UIPopup.PopupType.LOAD_VILLAGE_BY_EMAIL, null, new object[] {true});
        }
        else
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_LoginToGooglePlayText", false), Color.red, 0f, 3f, false, 1f, 0f, 0.5f, 0f, true);     
        }
    }
    
    /// <summary>
    /// Opens the link-by-email popup on top of this one without closing it.
    /// </summary>
    private void OpenLinkDeviceByEmail()
    {
        UIPopup.Instance.SetContent(UIPopup.PopupType.LINK_DEVICE_BY_EMAIL, null, null);
    }

    /// <summary>
    /// Closes this popup without animation, then opens the change-name popup.
    /// </summary>
    private void OpenChangeNamePanel()
    {
        CloseNoAnimation(false, true, false);    
        UIPopup.Instance.SetContent(UIPopup.PopupType.CHANGE_NAME, null, null);
    }

    /// <summary>
    /// Swaps the settings view for the language list and points the back button at
    /// ShowContentSetting. Exactly one selection mark is shown: English when that is the current
    /// language, Arabic for any other.
    /// </summary>
    private void OpenChooseLanguage()
    {
        NGUITools.SetActive(languageContent, true);
        NGUITools.SetActive(contentSetting, false);
        NGUITools.SetActive(btnBack.gameObject, true);
        btnBack.target = gameObject;
        btnBack.functionName = "ShowContentSetting";
        
        NGUITools.SetActive(btnArabicSelected, Localization.instance.currentLanguage != "English");        
        NGUITools.SetActive(btnEnglishSelected, Localization.instance.currentLanguage == "English");        
        
        btnArabic.target = gameObject;
        btnArabic.functionName = "ChangeLanguage";
        
        btnEnglish.target = gameObject;
        btnEnglish.functionName = "ChangeLanguage";
    }
    
    
    /// <summary>
    /// Button entry point: the tab arrives in inputParams[0]. Reselecting the current tab does
    /// nothing, so its content is not rebuilt.
    /// </summary>
    private void EventChangeTab(UIButtonMessage button)
    {
        TabType type = (TabType)button.inputParams[0];
        if (type != currentTab)
        {
            ChangeTabButton(type);
            ChangeContent(type);
        }
    }

    /// <summary>
    /// Entry point for code such as Open and ReloadSetting, with the same same-tab guard.
    /// </summary>
    private void EventChangeTab(TabType type)
    {
        if (type != currentTab)
        {
            ChangeTabButton(type);
            ChangeContent(type);
        }
    }
    
    /// <summary>
    /// Sets currentTab and shows only the chosen content, hiding the back button and credits first.
    /// The News branch reads contentNews before calling contentNewsScript.Init, so the getter has
    /// already created the content and assigned the script. The other branches touch News or More
    /// only if they already exist.
    /// </summary>
    private void ChangeContent(TabType type)
    {
        NGUITools.SetActive(btnBack.gameObject, false);
        NGUITools.SetActive(creditPanel, false);
        currentTab = type;
        switch(type)
        {
            case TabType.NEWS:
                NGUITools.SetActive(contentNews, true);
                NGUITools.SetActive(contentSetting, false);
                NGUITools.SetActive(languageContent, false);
                if (mContentMore != null)
                {
                    NGUITools.SetActive(mContentMore, false);
                }
                contentNewsScript.Init();
                break;
            case TabType.SETTING:
                NGUITools.SetActive(contentSetting, true);
                // Toggle text and color follow AudioManager: a value of 0 shows Off on red, and
                // any other value shows On on green.
                localize = thisTransform.Find("ContentSetting/Sound/BtnMusic/Label").gameObject.GetComponent<UILocalize>();
                spriteTmp = thisTransform.Find("ContentSetting/Sound/BtnMusic/Background").gameObject.GetComponent<UISprite>();
                if (AudioManager.Instance.music == 0)
                {
                    localize.key = "Settings_BtnOff";
                    spriteTmp.spriteName = "Button_General_Red";
                }
                else
                {
                    localize.key = "Settings_BtnOn";
                    spriteTmp.spriteName = "Button_General_Green";
                }
                
                localize = thisTransform.Find("ContentSetting/Sound/BtnSound/Label").gameObject.GetComponent<UILocalize>();
                spriteTmp = thisTransform.Find("ContentSetting/Sound/BtnSound/Background").gameObject.GetComponent<UISprite>();
                if (AudioManager.Instance.sound == 0)
                {
                    localize.key = "Settings_BtnOff";
                    spriteTmp.spriteName = "Button_General_Red";
                }
                else
                {
                    localize.key = "Settings_BtnOn";
                    spriteTmp.spriteName = "Button_General_Green";
                }
                localize.Localize();
                
                if (mContentNews != null)
                {
                    // The news loading indicator is hidden before the content is deactivated.
                    contentNewsScript.HideLoading();
                    NGUITools.SetActive(mContentNews, false);
                }

                if (mContentMore != null)
                {
                    NGUITools.SetActive(mContentMore, false);
                }

                NGUITools.SetActive(languageContent, false);

                break;
            case TabType.MORE:
                NGUITools.SetActive(contentMore, true);
                NGUITools.SetActive(contentSetting, false);
                NGUITools.SetActive(languageContent, false);

                if (mContentNews != null)
                {
                    contentNewsScript.HideLoading();
                    NGUITools.SetActive(mContentNews, false);
                }
                break;
        }
    }
    
    /// <summary>
    /// Compares each tab's numeric name with the TabType value; for example, a tab named '2'
    /// becomes active for MORE. The active tab gets the active sprite and no outline, and the
    /// others get the inactive sprite with outline and shadow. A non-numeric name makes int.Parse
    /// throw.
    /// </summary>
    private void ChangeTabButton(TabType type)
    {
        foreach (Transform tab in listTabs)
        {
            UILabel label = tab.Find("Label").GetComponent<UILabel>();
            if (int.Parse(tab.name) == (int)type)
            {
                tab.Find("Background").GetComponent<UISprite>().spriteName = "MainPanel_Tab_Active";
                label.color = Color.white;
                label.effectStyle = UILabel.Effect.None;
            }
            else
            {
                tab.Find("Background").GetComponent<UISprite>().spriteName = "MainPanel_Tab_Inactive";
                label.color = Color.white;
                label.effectStyle = UILabel.Effect.OutlineAndShadow;
            }
        }
    }
    
    /// <summary>
    /// Opens the English policy link for English and the Arabic one for any other language, each
    /// resolved through Utils.GetLink.
    /// </summary>
    private void EventOpenPolicy()
    {
        if (Localization.instance.currentLanguage == "English")
        {
            Application.OpenURL(Utils.GetLink(GameConstants.EN_POLICY_LINK));
        }
        else
        {
            Application.OpenURL(Utils.GetLink(GameConstants.AR_POLICY_LINK));
        }
    }
    
    /// <summary>
    /// Chooses the terms link by language in the same way as EventOpenPolicy.
    /// </summary>
    private void EventOpenTermOfService()
    {
        if (Localization.instance.currentLanguage == "English")
        {
            Application.OpenURL(Utils.GetLink(GameConstants.EN_TERM_SERVICE_LINK));
        }
        else
        {
            Application.OpenURL(Utils.GetLink(GameConstants.AR_TERM_SERVICE_LINK));
        }
    }
    
    /// <summary>
    /// Shows credits in place of settings and fits the text's BoxCollider to the label. For a
    /// height of 600, the center becomes (0, -300, 0) and the y size 600, so the collider reaches
    /// from the label's origin down over the whole text. The x and z sizes are kept.
    /// </summary>
    private void EventOpenCredits()
    {
        NGUITools.SetActive(creditPanel, true);
        NGUITools.SetActive(contentSetting, false);
        NGUITools.SetActive(btnBack.gameObject, true);
        btnBack.target = gameObject;
        btnBack.functionName = "ShowContentSetting";
        
        creditContent.text = Localization.instance.Get("About_info", false);
        creditContent.gameObject.GetComponent<BoxCollider>().center = new Vector3(0, -(creditContent.height / 2), 0);
        creditContent.gameObject.GetComponent<BoxCollider>().size = new Vector3(creditContent.gameObject.GetComponent<BoxCollider>().size.x, creditContent.height, creditContent.gameObject.GetComponent<BoxCollider>().size.z);
    }
    
    /// <summary>
    /// Return path for the back button from both the credits and the language views;
    /// ClosePopupByBtnBack also calls it.
    /// </summary>
    private void ShowContentSetting()
    {
        NGUITools.SetActive(creditPanel, false);
        NGUITools.SetActive(contentSetting, true);
        NGUITools.SetActive(btnBack.gameObject, false);
        NGUITools.SetActive(languageContent.gameObject, false);
    }

    /// <summary>
    /// With notices pending, the conversation opens so they can be read; otherwise the FAQ list
    /// opens.
    /// </summary>
    private void EventShowHelpshift()
    {
        if (helpShiftNoticeNumb > 0)
        {
            MyHelpshift.Instance.ShowConversation();
        }
        else
        {
            MyHelpshift.Instance.ShowFAQs();    
        }    
    }
    
    private void EventCheatTownHall()
    {
    }
    
    private void EventClickButton()
    {
    }
    
    /// <summary>
    /// Hides only the load-email dialog; CloseSubPopUps also hides the add-email one.
    /// </summary>
    private void ClosePopupLoadEmail()
    {
        NGUITools.SetActive(thisTransform.Find("Email/Popup/LoadEmailPopUp").gameObject, false);
    }

    private void CheatReduce(UIButtonMessage button)
    {
    }
    
    private void CheatAdd10(UIButtonMessage button)
    {
    }
    
    private void CheatReduce10(UIButtonMessage button)
    {
    }
    
    private void CheatAllBuilding()
    {
    }
    
    private void CheatBuilding(UIButtonMessage button)
    {
    }
    
    private void CheatGold()
    {
    }
    
    private void CheatWater()
    {
    }
    
    private void CheatGem()
    {
    }
    
    private void CheatDarkWater()
    {
    }

    /// <summary>
    /// Refuses to close while canClose is false, which GooglePlayAction sets until the connection
    /// attempt resolves. The news loading indicator is hidden before the base close, but only if
    /// the news content exists.
    /// </summary>
    public override void ClosePopup()
    {
        if (!canClose)
        {
            return;
        }
        canClose = true;
        StopUpdateFbLoginStatus();
        if (mContentNews != null)
        {
            contentNewsScript.HideLoading();
        }
        base.ClosePopup();
    }

    /// <summary>
    /// canClose is reset so a leftover false from an earlier attempt cannot block closing.
    /// ReloadSetting runs before the News check, so currentTab is SETTING and the switch to NEWS is
    /// not skipped by the same-tab guard. The Google button shows Sign Out on green only when
    /// connected and the account's stored googleId equals the current Google Play ID; otherwise it
    /// shows Sign In on red.
    /// </summary>
    public override void Open()
    {
        canClose = true;
        base.Open();
        ReloadSetting();
        if (UIManager.Instance.newNewsNotices > 0 || openNews)
        {
            openNews = false;
            EventChangeTab(TabType.NEWS);
        }

        if (MyGooglePlay.IsConnectedToGooglePlay() && AccountManager.googleId == MyGooglePlay.GetGooglePlayID())
        {
            googlePlayBg.spriteName = "Button_General_Green";
            lblGooglePlay.text = Localization.instance.Get("GoogleAchivement_Sign_Out", false);
        }
        else
        {
            googlePlayBg.spriteName = "Button_General_Red";
            lblGooglePlay.text = Localization.instance.Get("GoogleAchivement_Sign_In", false);
        }
    }

    /// <summary>
    /// Same reset as Open but without the News switch or the Google button refresh, and settings
    /// are reloaded before the base call.
    /// </summary>
    public override void OpenNoAnimation()
    {
        canClose = true;
        ReloadSetting();
        base.OpenNoAnimation();
    }

    /// <summary>
    /// Closes this popup without animation before opening the link-device popup with false.
    /// </summary>
    private void OpenPopupLinkDevice()
    {
        CloseNoAnimation(false, true, false);
        UIPopup.Instance.OpenPopupLinkDevice(false);
    }

    /// <summary>
    /// Sets the input placeholders to the localized DefaultText_TypeHere, the same string the
    /// validators treat as empty, and hides the error label.
    /// </summary>
    private void OpenLoadEmailPopup()
    {
        thisTransform.Find("Email/Popup/LoadEmailPopUp/EmailInput").GetComponent<UIInput>().defaultText = Localization.instance.Get("DefaultText_TypeHere");
        thisTransform.Find("Email/Popup/LoadEmailPopUp/PasswordInput").GetComponent<UIInput>().defaultText = Localization.instance.Get("DefaultText_TypeHere");
        NGUITools.SetActive(thisTransform.Find("Email/Popup/LoadEmailPopUp/ErrorLabel").gameObject, false);
    }

    private void LoadAccountFromEmail()
    {
        string email = thisTransform.Find("Email/Popup/LoadEmailPopUp/EmailInput/Label").GetComponent<UILabel>().text;
        string password = thisTransform.Find("Email/Popup/LoadEmailPopUp/PasswordInput/Label").GetComponent<UILabel>().text;
        
        if (email.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            email = string.Empty;
        }
        
        if (password.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            password = string.Empty;
        }
                
        if (string.IsNullOrEmpty(email) || email.Trim().Length == 0)
        {
            UIPanel popup = thisTransform.Find("Email/Popup/EmailEmptyPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(popup.gameObject, true);
            popup.GetComponent<UITweener>().Play(true);
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(email.Trim().ToLower(), emailformat))
        {
            UIPanel popup = thisTransform.Find("Email/Popup/InvalidEmailPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(popup.gameObject, true);
            popup.GetComponent<UITweener>().Play(true);
        }
        else if (password == null || password.Trim().Length == 0)
        {
            UIPanel popup = thisTransform.Find("Email/Popup/PasswordEmptyPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(popup.gameObject, true);
            popup.GetComponent<UITweener>().Play(true);
        }
        else
        {
            SFSConnector.Self.LoadAccountFromEmail(
                email.Trim().ToLower(),
                password,
                gameObject,
                "AccountIDLoadedFromDatabase",
                "EmailDoesNotExistInDatabase");
        }
    }

    /// <summary>
    /// Hides the load-email and add-email dialogs; it is public so callers outside this class can
    /// use it.
    /// </summary>
    public void CloseSubPopUps()
    {
        NGUITools.SetActive(thisTransform.Find("Email/Popup/LoadEmailPopUp").gameObject, false);
        NGUITools.SetActive(thisTransform.Find("Email/Popup/AddEmailPopUp").gameObject, false);
    }

    /// <summary>
    /// Runs the same checks as LoadAccountFromEmail, plus a confirm field that must equal the
    /// password exactly, spaces included. A green fly text appears as the request is sent, before
    /// any reply. The reply arrives by name at EmailAddedInDatabase or EmailExistsInDatabase.
    /// </summary>
    private void AddEmailToAccount()
    {
        string email = thisTransform.Find("Email/Popup/AddEmailPopUp/EmailInput/Label").GetComponent<UILabel>().text;
        string password = thisTransform.Find("Email/Popup/AddEmailPopUp/PasswordInput/Label").GetComponent<UILabel>().text;
        string confirmPassword = thisTransform.Find("Email/Popup/AddEmailPopUp/ConfirmPasswordInput/Label").GetComponent<UILabel>().text;

        if (email.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            email = string.Empty;
        }

        if (password.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            password = string.Empty;
        }

        if (confirmPassword.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            confirmPassword = string.Empty;
        }
                
        if (string.IsNullOrEmpty(email) || email.Trim().Length == 0)
        {
            UIPanel popup = thisTransform.Find("Email/Popup/EmailEmptyPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(popup.gameObject, true);
            popup.GetComponent<UITweener>().Play(true);
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(email.Trim().ToLower(), emailformat))
        {
            UIPanel popup = thisTransform.Find("Email/Popup/InvalidEmailPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(popup.gameObject, true);
            popup.GetComponent<UITweener>().Play(true);
        }
        else if (password == null || password.Trim().Length == 0)
        {
            UIPanel popup = thisTransform.Find("Email/Popup/PasswordEmptyPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(popup.gameObject, true);
            popup.GetComponent<UITweener>().Play(true);
        }
        else if (password != confirmPassword)
        {
            UIPanel popup = thisTransform.Find("Email/Popup/PasswordsDontMatchPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(popup.gameObject, true);
            popup.GetComponent<UITweener>().Play(true);
        }
        else
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_AddEmail", false), Color.green, 1.5f, 0.5f, false, 1f, 0f, 0.5f, 0f, true);
            SFSConnector.Self.AddEmailToAccount(
                email.Trim().ToLower(),
                password, 
                gameObject,
                "EmailAddedInDatabase",
                "EmailExistsInDatabase");
        }
    }

    /// <summary>
    /// Failure callback of AddEmailToAccount. Only code 4 opens a popup here, AccountExistPopup.
    /// </summary>
    public void EmailExistsInDatabase(int error)
    {
        if (error == 5) // invalid email
        {
        }
        else if (error == 4) // existing email
        {
            UIPanel popup = thisTransform.Find("Email/Popup/AccountExistPopup").GetComponent<UIPanel>();
            NGUITools.SetActive(popup.gameObject, true);
            popup.GetComponent<UITweener>().Play(true);
        }
    }
    
    /// <summary>
    /// Stores the address as the 'email' variable before the label is reprocessed, so
    /// Settings_EmailLabel is built with it. Then it switches the button and dialog title to their
    /// change-email texts and plays the dialog's tween backwards, with HideAddedEmail as the finish
    /// callback.
    /// </summary>
    public void EmailAddedInDatabase(string email)
    {
        UIVariables.AddVar("email", email);
        emailAddressLabel.ProcessString("Settings_EmailLabel");
        thisTransform.Find("Email/BtnAddEmail/Label").GetComponent<UILocalize>().SetText("Settings_ChangeEmail");
        thisTransform.Find("Email/Popup/AddEmailPopUp/AddEmailTitle").GetComponent<UILocalize>().SetText("Settings_ChangeEmailTitle");

        UITweener tweener = thisTransform.Find("Email/Popup/AddEmailPopUp").GetComponent<UITweener>();
        tweener.eventReceiver = gameObject;
        tweener.callWhenFinished = "HideAddedEmail";
        tweener.Play(false);
    }
    
    /// <summary>
    /// Clears the finish callback first, so later plays of the same tweener (such as reopening the
    /// dialog) do not hide it again, then deactivates the dialog.
    /// </summary>
    private void HideAddedEmail()
    {
        UITweener tweener = thisTransform.Find("Email/Popup/AddEmailPopUp").GetComponent<UITweener>();
        tweener.callWhenFinished = string.Empty;

        NGUITools.SetActive(thisTransform.Find("Email/Popup/AddEmailPopUp").gameObject, false);
    }

    /// <summary>
    /// Load-by-email failure: the error code is not inspected, and InvalidLoadEmailPopup opens for
    /// every code.
    /// </summary>
    public void EmailDoesNotExistInDatabase(int error)
    {
        UIPanel popup = thisTransform.Find("Email/Popup/InvalidLoadEmailPopup").GetComponent<UIPanel>();
        NGUITools.SetActive(popup.gameObject, true);
        popup.GetComponent<UITweener>().Play(true);
    }

    /// <summary>
    /// Passes the user id the server matched to the email on to AccountManager, which loads that
    /// account.
    /// </summary>
    public void AccountIDLoadedFromDatabase(string userId)
    {
        AccountManager.Self.LoadAccountFromEmail(userId);
    }

    /// <summary>
    /// Connected shows green and disconnected shows red; Localize applies the new key to the label.
    /// </summary>
    private void LoadFacebookLoginStatus()
    {
        localize = thisTransform.Find("Facebook/BtnFacebook/Label").gameObject.GetComponent<UILocalize>();
        spriteTmp = thisTransform.Find("Facebook/BtnFacebook/Background").gameObject.GetComponent<UISprite>();

        if (CommonData.isFBLogin)
        {
            localize.key = "Settings_BtnConnected";
            spriteTmp.spriteName = "Button_General_Green";
        }
        else
        {
            localize.key = "Settings_BtnDisconnected";
            spriteTmp.spriteName = "Button_General_Red";
        }
        localize.Localize();
    }
    
    /// <summary>
    /// Brings the popup back to a known state: Setting tab selected, credits, back button and
    /// language list hidden, settings and Google Play views shown. It then rebuilds the sound
    /// toggles from AudioManager, the notice badge from helpShiftNoticeNumb and the language label
    /// from the current language.
    /// </summary>
    public void ReloadSetting()
    {
        EventChangeTab(TabType.SETTING);
        NGUITools.SetActive(creditPanel, false);
        NGUITools.SetActive(btnBack.gameObject, false);
        NGUITools.SetActive(languageContent, false);
        NGUITools.SetActive(contentSetting, true);
        NGUITools.SetActive(googlePlaySignInView, true);
        
        localize = thisTransform.Find("ContentSetting/Sound/BtnMusic/Label").gameObject.GetComponent<UILocalize>();
        spriteTmp = thisTransform.Find("ContentSetting/Sound/BtnMusic/Background").gameObject.GetComponent<UISprite>();
        if (AudioManager.Instance.music == 0)
        {
            localize.key = "Settings_BtnOff";
            spriteTmp.spriteName = "Button_General_Red";
        }
        else
        {
            localize.key = "Settings_BtnOn";
            spriteTmp.spriteName = "Button_General_Green";
        }
        
        localize = thisTransform.Find("ContentSetting/Sound/BtnSound/Label").gameObject.GetComponent<UILocalize>();
        spriteTmp = thisTransform.Find("ContentSetting/Sound/BtnSound/Background").gameObject.GetComponent<UISprite>();
        if (AudioManager.Instance.sound == 0)
        {
            localize.key = "Settings_BtnOff";
            spriteTmp.spriteName = "Button_General_Red";
        }
        else
        {
            localize.key = "Settings_BtnOn";
            spriteTmp.spriteName = "Button_General_Green";
        }
        localize.Localize();

        if (helpShiftNoticeNumb > 0)
        {
            ShowHelpShiftNotif();
        }
        else
        {
            ClearHelpShiftNotif();
        }

        if (Localization.instance.currentLanguage == "English")
        {
            currentLanguageText.text = Localization.instance.Get("Language_LabelEnglish");
        }
        else
        {
            currentLanguageText.text = Localization.instance.Get("Language_LabelArab");
        }
    }
    
    /// <summary>
    /// Opens the link-device popup with true and, unlike OpenPopupLinkDevice, leaves this popup
    /// open.
    /// </summary>
    private void EventOpenSignIn()
    {
        UIPopup.Instance.OpenPopupLinkDevice(true);    
    }

    /// <summary>
    /// Shows the badge and writes the current count into its label.
    /// </summary>
    public void ShowHelpShiftNotif()
    {
        NGUITools.SetActive(helpShiftNotice, true);
        helpShiftNoticeLabel.text = helpShiftNoticeNumb.ToString();
    }

    public void ClearHelpShiftNotif()
    {
        NGUITools.SetActive(helpShiftNotice, false);
    }

    /// <summary>
    /// Static. Captures the current sound and music volumes in a new JSONObject for the caller and
    /// also writes them to PlayerPrefs under 'sound' and 'music'.
    /// </summary>
    public static JSONObject Save()
    {
        JSONObject j = new JSONObject();
        j.Add("sound", AudioManager.Instance.GetSoundVolume());
        j.Add("music", AudioManager.Instance.GetMusicVolume());
        PlayerPrefs.SetFloat("sound", AudioManager.Instance.GetSoundVolume());
        PlayerPrefs.SetFloat("music", AudioManager.Instance.GetMusicVolume());
        return j;
    }

    /// <summary>
    /// Restores both volumes from PlayerPrefs, defaulting each to 1 when its key is missing, then
    /// applies them with SetMusic.
    /// </summary>
    public static void LoadData(JSONObject j)
    {
        if (PlayerPrefs.HasKey("sound"))
        {
            AudioManager.Instance.sound = PlayerPrefs.GetFloat("sound");
        }
        else
        {
            AudioManager.Instance.sound = 1;
        }
        if (PlayerPrefs.HasKey("music"))
        {
            AudioManager.Instance.music = PlayerPrefs.GetFloat("music");
        }
        else
        {
            AudioManager.Instance.music = 1;
        }

        AudioManager.Instance.SetMusic();
    }

    /// <summary>
    /// The label's current localization key is the toggle state, not the AudioManager value, so
    /// ChangeContent and ReloadSetting must keep the label in sync. On becomes 0 and Off becomes 1,
    /// in both AudioManager and PlayerPrefs; a key that is neither leaves the value unchanged.
    /// Cases match the clicked object's name, so renaming BtnMusic, BtnSound or BtnFacebook stops
    /// them from matching.
    /// </summary>
    private void ChangeButtonStatus(GameObject obj)
    {
        localize = obj.transform.Find("Label").gameObject.GetComponent<UILocalize>();
        UISprite background = obj.transform.Find("Background").gameObject.GetComponent<UISprite>();
        switch (obj.name)
        {
            case "BtnMusic":
                if (localize.key == "Settings_BtnOn")
                {
                    AudioManager.Instance.music = 0;
                    PlayerPrefs.SetFloat("music", 0);
                    localize.key = "Settings_BtnOff";
                    background.spriteName = "Button_General_Red"; 
                }
                else if (localize.key == "Settings_BtnOff")
                {
                    AudioManager.Instance.music = 1;
                    PlayerPrefs.SetFloat("music", 1);
                    localize.key = "Settings_BtnOn";
                    background.spriteName = "Button_General_Green"; 
                }
                // Music resumes through GameMusicManager when the new value is above 0 and is
                // stopped otherwise.
                AudioManager.Instance.SetMusic();
                if (AudioManager.Instance.music > 0)
                {
                    GameMusicManager.Instance.StartMusic();
                }
                else
                {
                    AudioManager.Instance.StopAllMusic();
                }
                break;
            case "BtnSound":
                if (localize.key == "Settings_BtnOn")
                {
                    AudioManager.Instance.sound = 0;
                    PlayerPrefs.SetFloat("sound", 0);
                    localize.key = "Settings_BtnOff";
                    background.spriteName = "Button_General_Red";
                }
                else if (localize.key == "Settings_BtnOff")
                {
                    AudioManager.Instance.sound = 1;
                    PlayerPrefs.SetFloat("sound", 1);
                    localize.key = "Settings_BtnOn";
                    background.spriteName = "Button_General_Green";
                }
                // Sound changes also go through SetMusic to apply the new value.
                AudioManager.Instance.SetMusic();
                break;
            case "BtnFacebook" :
                if (CommonData.isFBLogin)
                {
                    FacebookLogout();
                }
                else
                {
                    FacebookLogin();
                }
                break;
        }
        // Re-applies whatever key the clicked label now holds, for all three buttons.
        localize.Localize();
    }
    
    /// <summary>
    /// The clicked button's object name is compared with the current language name, so the language
    /// buttons must be named after their languages. Choosing the current language does nothing.
    /// Otherwise all popups close and a confirmation popup opens with the button as its parameter.
    /// </summary>
    private void ChangeLanguage(GameObject obj)
    {
        if (Localization.instance.currentLanguage != obj.name)
        {
            UIPopup.Instance.CloseAllNoAnimation();
            UIPopup.Instance.SetContent(UIPopup.PopupType.CHANGE_LANGUAGE_CONFIRM, null, new object[]{obj});
        }
    }
    
    /// <summary>
    /// Restarts through SFSConnector with the localized Yes text, then waits for the restart.
    /// </summary>
    public void SaveAndRestartCallback()
    {
        SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes", false));
        SFSConnector.Self.WaitForRestart();
    }
    
    private void OpenPopupAbout()
    {
        StopUpdateFbLoginStatus();
        UIPopup.Instance.OpenPopupAbout();
    }
    
    private void OpenPopupHelp()
    {
        StopUpdateFbLoginStatus();
        UIPopup.Instance.OpenPopupHelp();
    }
    
    /// <summary>
    /// Shows the reset confirmation panel and plays its tween forward.
    /// </summary>
    private void OpenPopupReset()
    {
        UIPanel popup = thisTransform.Find("Bottom/ResetConfirmPopup").GetComponent<UIPanel>();
        NGUITools.SetActive(popup.gameObject, true);
        popup.GetComponent<UITweener>().Play(true);
    }

    /// <summary>
    /// Saves the game first, then clears static state that would otherwise carry over into the
    /// reset session: shop new-building counters, the last troop request text, the league, the
    /// pool's init flag, the storage list and the chapter completion handler.
    /// AccountManager.ResetGame runs last, after this cleanup.
    /// </summary>
    private void ResetGame()
    {
        Manager.gameData.Save(true, false);
        ClanCastle.ResetStaticVars();
        
        UIShopResources.showNewBuilding = 0;
        UIShopDecorations.showNewBuilding = 0;
        UIShopArmy.showNewBuilding = 0;
        UIShopDefenses.showNewBuilding = 0;

        UIPopupRequestTroop.lastRequestMessage = string.Empty;
        
        HUDUser.Instance.currentLeague = 0;
        
        MyPoolManager.alreadyInit = false;
        
        // The storages list may be null when none was created, so it is cleared only when present.
        if (BaseStorage.storages != null)
        {
            BaseStorage.storages.Clear();
        }
        
        ChapterManager.onChapterCompleted = null;
        
        AccountManager.ResetGame(true);
    }

    private void FacebookLogin()
    {
    }

    private void LoginOk()
    {
        InitFacebookSession();
    }
    
    private void LoginFailed(string error)
    {
    }

    /// <summary>
    /// InitFacebookSession
    /// </summary>
    public void InitFacebookSession()
    {
        bool sessionHasBeenOpened = false;
        // Only Android and iOS players take this path.
        if (UnityEngine.Application.platform == RuntimePlatform.Android
            || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (sessionHasBeenOpened)
            {
                FacebookRequest();
            }
        }
    }
    
    public void FacebookRequest()
    {
    }

    /// <summary>
    /// Callback for a Facebook info request. A non-null error is logged. Otherwise the result must
    /// be a Dictionary&lt;string, object&gt; with an 'id' entry, which is stored as
    /// HUDUser.facebookId; another result type throws InvalidCastException and a missing 'id'
    /// throws KeyNotFoundException. A null result is ignored.
    /// </summary>
    public void HandleInfoRequest(string error, object result)
    {
        if (error != null)
        {
            Utils.Log("error= " + error);
        }
        else
        {
            if (result != null)
            {
                Prime31.Utils.logObject(result);

                Dictionary<string, object> dict = (Dictionary<string, object>)result;
                
                HUDUser.Instance.facebookId = dict["id"].ToString();
            }
        }
    }

    private void FacebookLogout()
    {
    }

    public void StartUpdateFbLoginStatus()
    {
    }
    
    public void StopUpdateFbLoginStatus()
    {
    }

    /// <summary>
    /// A blank or placeholder address shows a red fly text. Otherwise the request goes out with
    /// callbacks named by string and the code dialog closes at once, before the reply. The address
    /// is passed as the label holds it.
    /// </summary>
    public void ResetPassword()
    {
        string email = thisTransform.Find("Email/Popup/ResetCodePopup/EmailInput/Label").GetComponent<UILabel>().text;
        if (email.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            email = string.Empty;
        }
        
        if (string.IsNullOrEmpty(email) || email.Trim().Length == 0)
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_EmailEmptyPopup_Text"), Color.red, 1f, 2f, false, 1f, 0f, 0.5f, 0f, true);
        }
        else
        {
            SFSConnector.Self.RequestEmailPasswordReset(email, gameObject, "ResetPasswordSucceeded", "ResetPasswordFailed");
            NGUITools.SetActive(thisTransform.Find("Email/Popup/ResetCodePopup").gameObject, false);
        }
    }

    /// <summary>
    /// Shows the success popup with the address the server returned.
    /// </summary>
    public void ResetPasswordSucceeded(string email)
    {
        NGUITools.SetActive(thisTransform.Find("Email/Popup/ResetPasswordSucceededPopup").gameObject, true);
        thisTransform.Find("Email/Popup/ResetPasswordSucceededPopup/Email").GetComponent<UILabel>().text = email;
    }
    
    /// <summary>
    /// ServerError.ToString turns the code into the text of a red fly message.
    /// </summary>
    public void ResetPasswordFailed(int error)
    {
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
    }

    /// <summary>
    /// Checks in order: code present, password present, confirm equal to password. Each failure
    /// shows its own red fly text, and the checks stop at the first one. When all pass, the code
    /// dialog closes.
    /// </summary>
    public void ChangePassword()
    {
        string resetCode = thisTransform.Find("Email/Popup/EnterPasswordResetCodePopup/CodeInput/Label").GetComponent<UILabel>().text;
        string password = thisTransform.Find("Email/Popup/EnterPasswordResetCodePopup/PasswordInput/Label").GetComponent<UILabel>().text;
        string confirmPassword = thisTransform.Find("Email/Popup/EnterPasswordResetCodePopup/ConfirmPasswordInput/Label").GetComponent<UILabel>().text;
        
        if (resetCode.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            resetCode = string.Empty;
        }

        if (password.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            password = string.Empty;
        }

        if (confirmPassword.Trim() == Localization.instance.Get("DefaultText_TypeHere"))
        {
            confirmPassword = string.Empty;
        }
        
        if (string.IsNullOrEmpty(resetCode) || resetCode.Trim().Length == 0)
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_CodeEmpty"), Color.red, 1f, 2f, false, 1f, 0f, 0.5f, 0f, true);
        }
        else if (password == null || password.Trim().Length == 0)
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_PasswordEmptyPopup_Text"), Color.red, 1f, 2f, false, 1f, 0f, 0.5f, 0f, true);
        }
        else if (password != confirmPassword)
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("Settings_PasswordsDontMatchPopup_Text"), Color.red, 1f, 2f, false, 1f, 0f, 0.5f, 0f, true);
        }
        else
        {
            NGUITools.SetActive(thisTransform.Find("Email/Popup/EnterPasswordResetCodePopup").gameObject, false);
        }
    }
    
    public void ChangePasswordSucceeded()
    {
        NGUITools.SetActive(thisTransform.Find("Email/Popup/PasswordChangedPopup").gameObject, true);
    }
    
    public void ChangePasswordFailed(int error)
    {
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
    }

    /// <summary>
    /// Returns the popup to the pool instead of destroying it. thisTransform is set by Init, so an
    /// instance that was never initialized is left alone.
    /// </summary>
    public override void Destroy()
    {
        if (thisTransform != null)
        {
            MyPoolManager.Despawn(thisTransform, 0f);
        }    	
    }

    /// <summary>
    /// Blocks closing and the dim background while the connection changes. OnPlayerDisconnected or
    /// the end of CheckSignInState lifts both blocks.
    /// </summary>
    public void GooglePlayAction()
    {
        canClose = false;
        UIPopup.Instance.DisableDimFunction();
        Debug.Log("State : " + GooglePlayConnection.state); 
        if (MyGooglePlay.IsConnectedToGooglePlay())
        {
            MyGooglePlay.DisconnectedFromGoogle();
        }
        else
        {
            MyGooglePlay.ConnectToGooglePlay();
        }
    }

    /// <summary>
    /// Stopping by name before starting means only one polling coroutine runs when the event fires
    /// again.
    /// </summary>
    void OnPlayerConnected() 
    {
        Debug.Log(("On Player Connected"));
        StopCoroutine("CheckSignInState");
        StartCoroutine("CheckSignInState");
    }
    
    /// <summary>
    /// A disconnect shows Sign In on red and lifts the close and dim blocks set by
    /// GooglePlayAction.
    /// </summary>
    void OnPlayerDisconnected() 
    {
        Debug.Log("DISCONNECTED FROM GOOGLE");
        
        googlePlayBg.spriteName = "Button_General_Red";
        lblGooglePlay.text = Localization.instance.Get("GoogleAchivement_Sign_In");          
        
        canClose = true;
        UIPopup.Instance.EnableDimFunction();
    }

    /// <summary>
    /// Polls 8 times at 0.5-second intervals, about 4 seconds. On each tick while connected, the
    /// button shows Sign Out on green if the Play ID matches AccountManager.googleId, otherwise
    /// Sign In on red. If no connection appears, the button keeps its look. Closing and dimming are
    /// re-enabled after the loop either way.
    /// </summary>
    IEnumerator CheckSignInState()
    {
        for (int i = 0; i < 8; i++)
        {
            yield return new WaitForSeconds(0.5f);
            if (MyGooglePlay.IsConnectedToGooglePlay())
            {
                if (AccountManager.googleId == MyGooglePlay.GetGooglePlayID())
                {
                    googlePlayBg.spriteName = "Button_General_Green";
                    lblGooglePlay.text = Localization.instance.Get("GoogleAchivement_Sign_Out");    
                }
                else
                {
                    googlePlayBg.spriteName = "Button_General_Red";
                    lblGooglePlay.text = Localization.instance.Get("GoogleAchivement_Sign_In");           
                }
            }
        }    
        canClose = true;
        UIPopup.Instance.EnableDimFunction();
    }

    /// <summary>
    /// The connection events are static, so handlers are added on enable and removed on disable.
    /// Without the removal, a disabled or pooled popup would still receive them.
    /// </summary>
    void OnEnable()
    {
        GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
        GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
    }

    void OnDisable()
    {
        GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
        GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
    }

    /// <summary>
    /// The device back button first steps out of the language or credits view and closes the popup
    /// only from the main view.
    /// </summary>
    public override void ClosePopupByBtnBack()
    {
        if (languageContent.activeSelf)
        {
            ShowContentSetting();
        }
        else if (creditPanel.activeSelf)
        {
            ShowContentSetting();
        }
        else
        {
            ClosePopup();
        }
    }

    /// <summary>
    /// Google Play button parts. Open, OnPlayerDisconnected and CheckSignInState set them to Sign
    /// Out on green or Sign In on red.
    /// </summary>
    public UIButtonMessage btnGooglePlay;
    public UISprite googlePlayBg;
    public UILabel lblGooglePlay;
    
    
    
    /// <summary>
    /// Placed by Init on the left or right side according to the language.
    /// </summary>
    public GameObject btnGooglePlayPrefab;
    public UIAtlas UIReference;
    /// <summary>
    /// Cleared by GooglePlayAction; ClosePopup returns without closing while it is false.
    /// </summary>
    public bool canClose = true;
}
