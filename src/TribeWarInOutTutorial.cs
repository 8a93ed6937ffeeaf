/*
 * Runs a short guided tutorial that leads the player from the info button to the profile popup and
 * on to its tribe war button. Init places a fake button over the real info button, hides the real
 * one and points a hint arrow at it. Tapping the fake calls ViewUserProfile, which opens the
 * profile and starts a coroutine that waits for the popup, then moves a second fake button and the
 * arrow over the popup's tribe war button. Tapping that calls TribeWarButtonPressed, which opens
 * the preference popup, marks the tutorial done, saves, and destroys the object shortly after.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class TribeWarInOutTutorial : MonoBehaviour 
{
    [SerializeField]
    public GameObject TextBubble;
    private Animation TextBubbleAnimation;
    [SerializeField]
    public UILabel TextBubbleMessage;
    [SerializeField]
    private BoxCollider BlockingCollider;
    [SerializeField]
    public GameObject TeacherAvatar;
    private Animation TeacherAnimation;

    public GameObject InfoButton;
    public GameObject TribeWarButton;
    public GameObject HintArrow;
    public UIButtonMessage FakeInfoButton;
    public UIButtonMessage FakeTribeWarButton;

    public GameObject characterObject;
    public Material mat;

    //Tutorial status flags
    public static bool isTutorial2Completed = false;

    /// <summary>
    /// True from Init until the tribe war button step finishes.
    /// </summary>
    public static bool isRunning = false;

    private static TribeWarInOutTutorial _instance = null;
    /// <summary>
    /// Returns an instance already in the scene, or else loads the prefab under UIManager's panel
    /// and sets its root object to layer 19.
    /// </summary>
    public static TribeWarInOutTutorial Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (TribeWarInOutTutorial)FindObjectOfType(typeof(TribeWarInOutTutorial));
                if (_instance == null)
                {
                    GameObject go = (GameObject)Resources.Load("Prefabs/Screens/UI/ClanWar/TribeWarInOutTutorial");
                    GameObject tutorialmanager = NGUITools.AddChild(UIManager.Instance.uiPanel, go);
                    tutorialmanager.transform.position = Vector3.zero;
                    tutorialmanager.layer = 19;
                    _instance = tutorialmanager.GetComponent<TribeWarInOutTutorial>();
                }
            }
            return _instance;
        }
    }

    //Call this to start the tutorial sequence
    public void StartTribeWarInOutTutorial()
    {
        Init();
    }

    /// <summary>
    /// The order matters: the real info button must be found and the hint arrow must exist before
    /// PointHintArrowToInfoButton uses them.
    /// </summary>
    public void Init()
    {
        // Puts the talking character texture on the shared material, which affects every renderer
        // that uses it; EndTutorial unloads it again.
        if (characterObject != null)
        {
            if (characterObject.GetComponent<Renderer>() != null)
            {
                mat = characterObject.GetComponent<Renderer>().sharedMaterial;
                if (mat != null)
                {
                    mat.mainTexture = Resources.Load("Prefabs/TileObjects/Misc/Tutorial/TalkingCharacter/atlas0") as Texture2D;
                }
            }
        }
        isRunning = true;
        TextBubbleAnimation = TextBubble.gameObject.GetComponent<Animation>();
        TeacherAnimation = TeacherAvatar.gameObject.GetComponent<Animation>();
        UIPopup.Instance.CloseAll();

        InfoButton = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/TopLeft/Level/BtnInfo");
        if (HintArrow == null)
        {
            HintArrow = (GameObject)Instantiate(Resources.Load("Prefabs/TileObjects/Misc/Tutorial/HintArrow"));
            HintArrow.name = "HintArrow";
        }
        //Pointing at Info Button
        PointHintArrowToInfoButton();
        NGUITools.SetActive(FakeTribeWarButton.gameObject, false);
        NGUITools.SetActive(FakeInfoButton.gameObject, true);
        // Parenting to the real button and zeroing the local transform snaps the fake button onto
        // it. Reparenting to this object then keeps that world placement, since setting
        // Transform.parent preserves the world pose.
        FakeInfoButton.transform.parent = InfoButton.transform;
        FakeInfoButton.transform.localScale = Vector3.one;
        FakeInfoButton.transform.localPosition = Vector3.zero;
        FakeInfoButton.transform.localRotation = Quaternion.Euler(Vector3.zero);
        FakeInfoButton.transform.parent = this.transform;

        //Set fake button to self
        FakeInfoButton.target = this.gameObject;
        FakeInfoButton.functionName = "ViewUserProfile";

        //Set stating text
        TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text10");

        // The real button is hidden so taps land on the fake one.
        InfoButton.gameObject.SetActive(false);
    }

    private void PointHintArrowToInfoButton()
    {
        HintArrow.gameObject.SetActive(true);
        HintArrow.transform.parent = InfoButton.transform;
        // Places the arrow 75 units below the button in the button's local space, doubles its size
        // and turns it 180 degrees. It is then moved under this object with that world pose kept.
        HintArrow.transform.localPosition = new Vector3(0, -75f, 0);
        HintArrow.transform.localScale = new Vector3(2f, 2f, 2f);
        HintArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180f));
        HintArrow.transform.parent = this.transform;
        HintArrow.layer = 19;

        //Assigned layer = 19 (TutorialUI)
        Transform[] children;
        // Passing true includes inactive children, so every part of the arrow gets layer 19.
        children = HintArrow.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in children)
        {
            child.gameObject.layer = 19;
        }
    }

    /// <summary>
    /// Reached by name from the fake info button.
    /// </summary>
    private void ViewUserProfile()
    {
        NGUITools.SetActive(FakeInfoButton.gameObject, false);
        InfoButton.gameObject.SetActive(true);
        UIManager.Instance.EvenViewProfile(AccountManager.userId, UIManager.Instance.gameObject);
        StartCoroutine(PointArrowToTribeWarButton());
    }

    //This coroutine will "wait" for view profile popup to appear
    private IEnumerator PointArrowToTribeWarButton()
    {
        //Disable the arrow for a while
        NGUITools.SetActive(HintArrow.gameObject, false);
        
        OpenTextAnimation();
        TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text11");

        while (UIViewProfile.Instance == null || !UIViewProfile.Instance.gameObject.activeSelf || Global.isAnimatingPopup) yield return null;
        // The wait loop above yields one frame at a time until the profile popup exists, is active
        // and no popup is animating, so this lookup runs only after the popup is in place.
        TribeWarButton = UIViewProfile.Instance.transform.Find("ViewProfileContent/Top/BtnTribeWar").gameObject;

        //Fake TribeWarButton click here
        NGUITools.SetActive(FakeTribeWarButton.gameObject, true);
        FakeTribeWarButton.transform.parent = TribeWarButton.transform;
        FakeTribeWarButton.transform.localPosition = Vector3.zero;
        FakeTribeWarButton.transform.localScale = Vector3.one;
        FakeTribeWarButton.transform.localRotation = Quaternion.Euler(Vector3.zero);
        FakeTribeWarButton.transform.parent = this.transform;
        FakeTribeWarButton.target = this.gameObject;
        FakeTribeWarButton.functionName = "TribeWarButtonPressed";

        NGUITools.SetActive(HintArrow.gameObject, true);
        HintArrow.transform.parent = FakeTribeWarButton.transform;
        // This time the arrow sits 75 units above the button and is not rotated.
        HintArrow.transform.localPosition = new Vector3(0, 75f, 0);
        HintArrow.transform.localScale = new Vector3(2f, 2f, 2f);
        HintArrow.transform.localRotation = Quaternion.Euler(Vector3.zero);
        HintArrow.transform.parent = this.transform;

        // Hides the real button so the fake one takes the tap; TribeWarButtonPressed turns it back
        // on.
        NGUITools.SetActiveSelf(TribeWarButton, false);
    }

    private void TribeWarButtonPressed()
    {
        NGUITools.SetActiveSelf(TribeWarButton, true);
        NGUITools.SetActive(FakeTribeWarButton.gameObject, false);
        HideHintArrow();
        UIPopup.Instance.SetContent(UIPopup.PopupType.TRIBE_WAR_PREFERENCE, null, new object[] { false });
        GrayScale.SetGrayScale(TribeWarButton.gameObject, true);
        CloseTeacherAnimation();
        CloseTextBubble();

        isTutorial2Completed = true;
        isRunning = false;

        //Save
        Manager.gameData.Save(true, false);

        //During WelcomeBack in VillageScreen, after END, Tutorial Object still exist for like 2 seconds? so lets destroy this later
        this.Invoke("EndTutorial", .5f);
    }

    /// <summary>
    /// Runs 0.5 s after TribeWarButtonPressed. It unloads the texture loaded in Init and clears it
    /// from the shared material, then destroys the tutorial object.
    /// </summary>
    private void EndTutorial()
    {
        //Unload texture when we are done
        if (mat != null && mat.HasProperty("_MainTex"))
        {
            Resources.UnloadAsset(mat.GetTexture("_MainTex"));
            mat.mainTexture = null;
        }
        GameObject.Destroy(this.gameObject);
    }

    private void HideHintArrow()
    {
        HintArrow.gameObject.SetActive(false);
    }

    private void OpenTeacherAnimation()
    {
        TeacherAnimation.Play("BackdropLeft_anim");
    }

    private void CloseTeacherAnimation()
    {
        TeacherAnimation.Play("BackdropLeft_anim_MoveOut");
    }

    private void OpenTextAnimation()
    {
        TextBubbleAnimation.Play("BubbleLeft_anim");
    }

    private void CloseTextBubble()
    {
        TextBubbleAnimation.Play("BubbleLeft_anim_Close");
    }

    /// <summary>
    /// Null data leaves isTutorial2Completed unchanged.
    /// </summary>
    public static void LoadTribeWarTutorialData(JSONObject data)
    {
        if (data != null)
        {
            isTutorial2Completed = data.GetBoolean("isCompleted");
        }
    }

    /// <summary>
    /// Writes the flag under "isCompleted", the key that LoadTribeWarTutorialData reads.
    /// </summary>
    public static JSONObject SaveTribeWarTutorialData()
    {
        JSONObject data = new JSONObject();
        data.Add("isCompleted", isTutorial2Completed);
        return data;
    }

    /// <summary>
    /// Disables both fake buttons' colliders and the blocking collider so the tutorial takes no
    /// taps; Resume turns the same three back on.
    /// </summary>
    public void Stop()
    {
        FakeInfoButton.GetComponent<BoxCollider>().enabled = false;
        FakeTribeWarButton.GetComponent<BoxCollider>().enabled = false;
        BlockingCollider.enabled = false;
    }

    public void Resume()
    {
        FakeInfoButton.GetComponent<BoxCollider>().enabled = true;
        FakeTribeWarButton.GetComponent<BoxCollider>().enabled = true;
        BlockingCollider.enabled = true;
    }
}
