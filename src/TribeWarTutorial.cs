/*
 * Drives a step-by-step tutorial over the tribe war map screen. Init finds the map's buttons and
 * records each one's original target and function name. It blocks town hall nodes and chat, clones
 * the return button into a full-screen "next step" catcher, and starts the first step. Each step
 * is one case of PlayTutorial. currentTutorialStep is an int that is incremented and cast to
 * TribeWarTutorialSteps, so that enum's declaration order is the sequence. Interaction steps point
 * a real button at this component. EnableUIWarMap puts the recorded targets back. The static
 * completion flag is persisted through the Load and Save methods.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using System;

/// <summary>
/// Tribe war tutorial.
/// </summary>
public class TribeWarTutorial : MonoBehaviour {

    #region private var

    // GUI
    [SerializeField]
    public GameObject TextBubble;
    /// <summary>
    /// Cached in Awake from TextBubble and used to play the bubble's open and close clips.
    /// </summary>
    private Animation TextBubbleAnimation;
    [SerializeField]
    public UILabel TextBubbleMessage;
    [SerializeField]
    public GameObject TeacherAvatar;
    /// <summary>
    /// Cached in Awake from TeacherAvatar.
    /// </summary>
    private Animation TeacherAnimation;
    [SerializeField]
    public GameObject HintArrow;

    // State
    private int _currentTutorialStep = 0;


    /// <summary>
    /// Static, so it is shared by every instance and readable before Instance is created; it is
    /// written by FinishTutorial and LoadTribeWarTutorialData.
    /// </summary>
    public static bool isTutorialCompleted = false;
    #endregion

    #region inspector

    /// <summary>
    /// The dim background.
    /// </summary>
    [SerializeField]
    private GameObject DimBackground;
    /// <summary>
    /// The button return home.
    /// </summary>
    [SerializeField]
    private UIButtonMessage ButtonReturnHome;

    /// <summary>
    /// The button enemy base.
    /// </summary>
    [SerializeField]
    private UIButtonMessage ButtonEnemyBase;

    /// <summary>
    /// The button home base.
    /// </summary>
    [SerializeField]
    private UIButtonMessage ButtonHomeBase;

    /// <summary>
    /// The button info.
    /// </summary>
    [SerializeField]
    private UIButtonMessage ButtonInfo;

    /// <summary>
    /// The button chat.
    /// </summary>
    [SerializeField]
    private UIButtonMessage ButtonChat;

    /// <summary>
    /// The tribe war map draggable camera.
    /// </summary>
    [SerializeField]
    private UIDraggableCamera TribeWarMapDraggableCamera;

    /// <summary>
    /// The tribe war map.
    /// </summary>
    [SerializeField]
    private UITribeWarMap TribeWarMap;

    /// <summary>
    /// The button next step.
    /// </summary>
    [SerializeField]
    private UIButtonMessage ButtonNextStep;

    #endregion

    #region resetting value

    /// <summary>
    /// The button enemy target.
    /// </summary>
    private GameObject ButtonEnemyTarget;

    /// <summary>
    /// The button enemy function name.
    /// </summary>
    private string ButtonEnemyFunctionName;

    /// <summary>
    /// The button home target.
    /// </summary>
    private GameObject ButtonHomeTarget;

    /// <summary>
    /// The button home function name.
    /// </summary>
    private string ButtonHomeFunctionName;

    /// <summary>
    /// The button info target.
    /// </summary>
    private GameObject ButtonInfoTarget;

    /// <summary>
    /// The button info function name.
    /// </summary>
    private string ButtonInfoFunctionName;

    #endregion

    #region publice
    /// <summary>
    /// When it has a Renderer, Init replaces the main texture of its shared material, so every
    /// renderer using that material changes too.
    /// </summary>
    public GameObject characterObject;
    /// <summary>
    /// Static flag set true in Init and cleared by FinishTutorial and EnableUIWarMap.
    /// </summary>
    public static bool isRunning = false;

    #endregion

    #region static

    private static TribeWarTutorial _instance = null;

    /// <summary>
    /// Lazily creates the single instance: it loads the prefab named TribeWarTutorial from
    /// Resources and clones it. A missing prefab leaves obj null, and the next line then throws.
    /// </summary>
    public static TribeWarTutorial Instance {
        get {
            if (_instance == null) {
                GameObject obj = Resources.Load("TribeWarTutorial") as GameObject;
                TribeWarTutorial original = obj.gameObject.GetComponent<TribeWarTutorial>();
                // Instantiating the component clones its whole GameObject and returns the clone's
                // component. Awake runs on the clone, not on the prefab.
                original = GameObject.Instantiate(original) as TribeWarTutorial;
                _instance = original;
            }
            return _instance;
        }
    }

    /// <summary>
    /// Gets the current tutorial step.
    /// </summary>
    /// <value>The current tutorial step.</value>
    public int currentTutorialStep { get; private set; }

    #endregion
    #region public api

    /// <summary>
    /// Init tutorial.
    /// </summary>
    public void Init() {
        // The texture swap is skipped when there is no character object or renderer; the rest of
        // Init runs either way.
        if( ( characterObject != null ) && ( characterObject.GetComponent<Renderer>() != null ) ){
            Material m = characterObject.GetComponent<Renderer>().sharedMaterial;
            if( ( m != null ) )
            {
                m.mainTexture = Resources.Load("Prefabs/TileObjects/Misc/Tutorial/TalkingCharacter/atlas0") as Texture2D;
                
            }
        }

        // Let the game logic knows tutorial is running
        isRunning = true;

        // Find buttons
        FindReturnHomeButton();
        // Order matters: FindReturnHomeButton also assigns ButtonInfo by path without recording
        // its target. FindInfoButton then replaces it and saves the target and function name that
        // EnableUIWarMap restores. These finds must run before any step retargets the buttons, or
        // this component would be recorded as the original.
        FindInfoButton();
        FindEnemyButton();
        FindHomeButton();

        // Find camera and main map
        FindWarMapDraggableCamera();
        FindTribeWarMap();

        // Disable townhall interactions
        DisableTownHallNodeInteraction();

        // Play tutorial stage
        currentTutorialStep = (int)TribeWarTutorialSteps.MESSAGE_FRIENDLY_1;
        // The int overload casts to TribeWarTutorialSteps. The first case runs up to its
        // end-of-frame wait before this call returns.
        StartCoroutine(PlayTutorial(currentTutorialStep));

        // Init next step button
        ButtonNextStep = GameObject.Instantiate(ButtonReturnHome) as UIButtonMessage;
        ButtonNextStep.target = gameObject;
        ButtonNextStep.functionName = "PlayNextTutorialStep";
        // A 5000 by 5000 collider covers the whole screen, so a tap anywhere calls
        // PlayNextTutorialStep while this button is active.
        ButtonNextStep.gameObject.GetComponent<BoxCollider>().size = new Vector3( 5000, 5000, 1 );
        // Parented to the tutorial so it moves and is destroyed with it.
        ButtonNextStep.transform.parent = transform;

        // Disable Chat function - Tutorial purpose only
        ButtonChat = UIManager.Instance.uiClanChat.btnOpenChat;
        // Chat stays unclickable until EnableUIWarMap turns the collider back on.
        ButtonChat.GetComponent<BoxCollider>().enabled = false;
    }
    /// <summary>
    /// Awake
    /// </summary>
    private void Awake() {
        // TextBubble and TeacherAvatar must be set in the inspector and carry Animation
        // components.
        TextBubbleAnimation = TextBubble.gameObject.GetComponent<Animation>();
        TeacherAnimation = TeacherAvatar.gameObject.GetComponent<Animation>();
        // Any inspector value is replaced by a fresh instance. It sits at the scene root until a
        // step positions it.
        HintArrow = (GameObject)Instantiate(Resources.Load("Prefabs/TileObjects/Misc/Tutorial/HintArrow"));
        HintArrow.name = "HintArrow";
        HintArrow.transform.position = Vector3.zero;
        HintArrow.transform.localRotation = Quaternion.Euler( Vector3.zero );
        HideHintArrow();
        // Every instance starts at START; Init moves it to the first message step.
        currentTutorialStep = (int)TribeWarTutorialSteps.START;
    }

    /// <summary>
    /// Play the tutorial.
    /// </summary>
    public IEnumerator PlayTutorial(int steps) {
        // Starts the enum overload as its own coroutine and yields once. An int outside the enum,
        // such as one past END, falls to the default case and does nothing.
        TribeWarTutorialSteps _steps = (TribeWarTutorialSteps)steps;
        StartCoroutine(PlayTutorial(_steps));

        yield return null;
    }

    /// <summary>
    /// Play the tutorial.
    /// </summary>
    /// <param name="steps">Steps.</param>
    public IEnumerator PlayTutorial(TribeWarTutorialSteps steps = TribeWarTutorialSteps.START) {
        // Each case sets up one screen. Cases that yield finish the rest of their work in a later
        // frame, after the caller has returned.
        switch (steps) {
            case TribeWarTutorialSteps.START:
                CloseTeacherAnimation();
                CloseTextBubble();
                break;
            // Message from user's tribe 
            case TribeWarTutorialSteps.MESSAGE_FRIENDLY_1:
                OpenTeacherAnimation();
                OpenTextAnimation();
                TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text01");
                EnableDim();
                // The buttons below are hidden only at end of frame, after Init has finished
                // cloning ButtonReturnHome.
                yield return new WaitForEndOfFrame();
                NGUITools.SetActive( ButtonInfo.gameObject, false );
                NGUITools.SetActive( ButtonEnemyBase.gameObject, false );
                NGUITools.SetActive( ButtonHomeBase.gameObject, false );
                NGUITools.SetActive( ButtonReturnHome.gameObject, false );
                break;
            case TribeWarTutorialSteps.MESSAGE_FRIENDLY_2:
                OpenTextAnimation();
                TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text02");
                break;
            case TribeWarTutorialSteps.MESSAGE_FRIENDLY_3:
                OpenTextAnimation();
                TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text03");
                break;
            // Control passes to the real enemy button. It is pointed at SwitchMap and the
            // next-step catcher is disabled, so only that button advances the tutorial.
            case TribeWarTutorialSteps.MESSAGE_FRIENDLY_4:
                CloseTeacherAnimation();
                CloseTextBubble();
                DisableDim();
                ShowHintArrow();
                NGUITools.SetActive( ButtonEnemyBase.gameObject, true );
                NGUITools.SetActive( ButtonHomeBase.gameObject, false );
                ButtonEnemyBase.target = gameObject;
                ButtonEnemyBase.functionName = "SwitchMap";
                DisableNextStepButton();
                // The arrow is first parented to the button at zero local position to take the
                // button's position. It is then reparented to the tutorial, which keeps that world
                // position, and turned 180 degrees around Y. Finally it is raised 70 units and
                // doubled in size in the tutorial's local space.
                HintArrow.gameObject.transform.parent = ButtonEnemyBase.transform;
                HintArrow.transform.localPosition = Vector3.zero;
                HintArrow.transform.rotation = Quaternion.Euler( Vector3.zero );
                HintArrow.transform.localScale = Vector3.one;
                HintArrow.transform.parent = transform;
                HintArrow.transform.rotation = Quaternion.Euler( new Vector3(0, 180, 0) );
                HintArrow.transform.localPosition += new Vector3(0f, 70f, 0f);
                HintArrow.transform.localScale = Vector3.one * 2f;
                break;
            // Reached through SwitchMap after the enemy map is shown. The 0.75 second wait runs
            // before the message and the next-step catcher return.
            case TribeWarTutorialSteps.MESSAGE_ENEMY_1:
                NGUITools.SetActive( ButtonEnemyBase.gameObject, false );
                HideHintArrow();
                NGUITools.SetActive( ButtonHomeBase.gameObject, false );
                yield return new WaitForSeconds( 0.75f );
                TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text04");
                OpenTextAnimation();
                OpenTeacherAnimation();
                EnableDim();
                EnableNextStepButton();
                break;
            case TribeWarTutorialSteps.MESSAGE_ENEMY_2:
                TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text05");
                OpenTextAnimation();
                break;
            case TribeWarTutorialSteps.ENEMY_MAP_INTERACTION:
                TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text06");
                OpenTextAnimation();
                break;
            // Same handover as the enemy step, but through the home button, so the next SwitchMap
            // returns to the home map and advances.
            case TribeWarTutorialSteps.ENEMY_MAP_INTERACTION_2:
                DisableDim();
                CloseTeacherAnimation();
                CloseTextBubble();
                NGUITools.SetActive( ButtonHomeBase.gameObject, true );
                ButtonHomeBase.target = gameObject;
                ButtonHomeBase.functionName = "SwitchMap";
                DisableNextStepButton();
                ShowHintArrow();
                HintArrow.gameObject.transform.parent = ButtonHomeBase.transform;
                HintArrow.transform.localPosition = Vector3.zero;
                HintArrow.transform.rotation = Quaternion.Euler( Vector3.zero );
                HintArrow.transform.localScale = Vector3.one;
                HintArrow.transform.parent = transform;
                HintArrow.transform.rotation = Quaternion.Euler( new Vector3(0, 180, 0) );
                HintArrow.transform.localPosition += new Vector3(0f, 70f, 0f);
                HintArrow.transform.localScale = Vector3.one * 2f;
                break;
            // Reached through SwitchMap after returning home. The message appears after a 0.5
            // second wait.
            case TribeWarTutorialSteps.MESSAGE_FRIENDLY_5:
                NGUITools.SetActive( ButtonEnemyBase.gameObject, false );
                NGUITools.SetActive( ButtonHomeBase.gameObject, false );
                HideHintArrow();
                yield return new WaitForSeconds( 0.5f );
                EnableNextStepButton();
                OpenTeacherAnimation();
                OpenTextAnimation();
                TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text07");
                EnableDim();
                break;
            case TribeWarTutorialSteps.MESSAGE_FRIENDLY_6:
                OpenTextAnimation();
                TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text08");
                break;
            case TribeWarTutorialSteps.MESSAGE_FRIENDLY_7:
                OpenTextAnimation();
                TextBubbleMessage.text = Localization.instance.Get("TribeWar_Tutorial_Text09");
                break;
            // Info button
            case TribeWarTutorialSteps.INFO_BUTTON_INTERACTION:
                DisableDim();
                DisableNextStepButton();
                CloseTeacherAnimation();
                CloseTextBubble();
                // A fresh lookup also records whatever target the button has at that moment as the
                // one to restore.
                if( ButtonInfo == null ) {
                    FindInfoButton();
                }
                NGUITools.SetActive( ButtonInfo.gameObject, true );
                ButtonInfo.target = gameObject;
                ButtonInfo.functionName = "OnClosePopupOverview";
                ShowHintArrow();

                HintArrow.gameObject.transform.parent = ButtonInfo.transform;
                HintArrow.transform.localPosition = Vector3.zero;
                HintArrow.transform.rotation = Quaternion.Euler( Vector3.zero );
                HintArrow.transform.localScale = Vector3.one;
                HintArrow.transform.parent = transform;
                HintArrow.transform.rotation = Quaternion.Euler( new Vector3(0, 180, 0) );
                HintArrow.transform.localPosition += new Vector3(0f, 70f, 0f);
                HintArrow.transform.localScale = Vector3.one * 2f;
                break;
            // Only the arrow is placed and the other buttons hidden. The return button keeps its
            // own handler, and the next-step catcher stays off from the previous step.
            case TribeWarTutorialSteps.HOME_BUTTON:
                ShowHintArrow();
                HintArrow.gameObject.transform.parent = ButtonReturnHome.transform;
                HintArrow.transform.localPosition = Vector3.zero;
                HintArrow.transform.rotation = Quaternion.Euler( Vector3.zero );
                HintArrow.transform.localScale = Vector3.one;
                HintArrow.transform.parent = transform;
                HintArrow.transform.rotation = Quaternion.Euler( new Vector3(0, 180, 0) );
                HintArrow.transform.localPosition += new Vector3(0f, 70f, 0f);
                HintArrow.transform.localScale = Vector3.one * 2f;
                NGUITools.SetActive( ButtonHomeBase.gameObject, false );
                NGUITools.SetActive( ButtonEnemyBase.gameObject, false );
                NGUITools.SetActive( ButtonInfo.gameObject, false  );
                break;
            // Sets nothing up; cleanup is done by FinishTutorial or EnableUIWarMap.
            case TribeWarTutorialSteps.END:
                break;
            default:
                break;
        }

        yield return null;
    }

    /// <summary>
    /// Closes the popup info.
    /// </summary>
    public void ClosePopupInfo() {
        // Public way to advance one step, the same as a tap on the next-step catcher.
        PlayNextTutorialStep();
    }

    #endregion
   
    /// <summary>
    /// Enables the next step button.
    /// </summary>
    private void EnableNextStepButton() {
        NGUITools.SetActive(ButtonNextStep.gameObject, true);
    }

    /// <summary>
    /// Disables the next step button.
    /// </summary>
    private void DisableNextStepButton() {
        NGUITools.SetActive(ButtonNextStep.gameObject, false);
    }

    /// <summary>
    /// Switchs the map.
    /// </summary>
    private void SwitchMap() {
        // Invoked by name through the enemy or home button. The map switches before the step
        // advances, so the next case runs on the newly shown map.
        TribeWarMap.SwitchMap();
        ++currentTutorialStep;
        StartCoroutine(PlayTutorial(currentTutorialStep));
    }

    /// <summary>
    /// Called when [close popup overview].
    /// </summary>
    private void OnClosePopupOverview() {
        // Puts the info button's recorded handler back before forwarding the click, so later
        // clicks skip the tutorial. This does not advance the step.
        HideHintArrow();
        NGUITools.SetActive(ButtonReturnHome.gameObject, true);
        ButtonInfo.target = ButtonInfoTarget;
        ButtonInfo.functionName = ButtonInfoFunctionName;

        // Play original ButtonInfo event
        ButtonInfoTarget.SendMessage(ButtonInfoFunctionName);
    }

    /// <summary>
    /// Finishs the tutorial.
    /// </summary>
    public void FinishTutorial() {
        // Completion is set before Manager.gameData.Save, so a save that reads it through
        // SaveTribeWarTutorialData records the tutorial as done.
        HideHintArrow();
        isRunning = false;
        isTutorialCompleted = true;
        Manager.gameData.Save(true, false);
        EnableUIWarMap();
    }

    /// <summary>
    /// Enables the user interface.
    /// </summary>
    public void EnableUIWarMap( bool destroyHintArrow = false ) {

        // DestroyImmediate removes the arrow at once, so no step that shows or hides it may run
        // afterwards.
        if( destroyHintArrow ) {
            DestroyHintArrow();
        }

        if( DimBackground.gameObject.activeSelf ) {
            DisableDim();
        }

        isRunning = false;
        EnableTownHallNodeInteraction();
        NGUITools.SetActive( ButtonInfo.gameObject, true );
        // Shows only the switch button for the map not on screen: enemy while at home, home
        // otherwise.
        if( UITribeWarMap.Instance.IsHome() ) {
            NGUITools.SetActive( ButtonEnemyBase.gameObject, true );
        } else {
            
            NGUITools.SetActive( ButtonHomeBase.gameObject, true );
        }
        NGUITools.SetActive( ButtonReturnHome.gameObject, true );
        ButtonChat.GetComponent<BoxCollider>().enabled = true;
        // Restores the targets recorded by the Find methods in Init. If Init never ran, these are
        // null.
        ButtonEnemyBase.target = ButtonEnemyTarget;
        ButtonEnemyBase.functionName = ButtonEnemyFunctionName;
        ButtonHomeBase.target = ButtonHomeTarget;
        ButtonHomeBase.functionName = ButtonHomeFunctionName;
        ButtonInfo.target = ButtonInfoTarget;
        ButtonInfo.functionName = ButtonInfoFunctionName;
    }

    /// <summary>
    /// A zero scale stops the map camera from being dragged while the dim layer is up.
    /// </summary>
    private void EnableDim() {
        NGUITools.SetActive(DimBackground.gameObject, true);
        if( TribeWarMapDraggableCamera == null ) {
            FindWarMapDraggableCamera();
        }
        TribeWarMapDraggableCamera.scale = Vector2.zero;
    }

    private void DisableDim() {
        NGUITools.SetActive(DimBackground.gameObject, false);
        if( TribeWarMapDraggableCamera == null ) {
            FindWarMapDraggableCamera();
        }
        // Scale (0, 1) allows vertical dragging only.
        TribeWarMapDraggableCamera.scale = new Vector2( 0f, 1f );
    }

    private void DisableTownHallNodeInteraction() {
        // Exceptions are logged, not rethrown, so Init carries on. A failure stops the loop at the
        // failing node, and later nodes keep their previous state.
        try {
            if( TribeWarMap == null ) {
                FindTribeWarMap();
            }
            foreach( TownhallNode townhallNode in TribeWarMap.listTownHallHome ) {
                townhallNode.townhallBtn.enabled = false;
                townhallNode.boxCollider.enabled = false;
            }
            foreach( TownhallNode townhallNode in TribeWarMap.listTownHallEnemy ) {
                townhallNode.townhallBtn.enabled = false;
                townhallNode.boxCollider.enabled = false;
            }
        }
        catch(ArgumentNullException ex) {
            Debug.LogError("ArgumentNullException " + ex.ToString() );
        }
        catch(Exception exx) {
            Debug.LogError("Second ArgumentNullException " + exx.ToString() );
        }
    }

    /// <summary>
    /// Mirror of DisableTownHallNodeInteraction. It turns both the button and the collider back on
    /// for home and enemy nodes.
    /// </summary>
    private void EnableTownHallNodeInteraction() {
        try {
            if( TribeWarMap == null ) {
                FindTribeWarMap();
            }
            foreach( TownhallNode townhallNode in TribeWarMap.listTownHallHome ) {
                townhallNode.townhallBtn.enabled = true;
                townhallNode.boxCollider.enabled = true;
            }
            foreach( TownhallNode townhallNode in TribeWarMap.listTownHallEnemy ) {
                townhallNode.townhallBtn.enabled = true;
                townhallNode.boxCollider.enabled = true;
            }
        }
        catch(ArgumentNullException ex) {
            Debug.LogError("ArgumentNullException " + ex.ToString() );
        }
        catch(Exception exx) {
            Debug.LogError("Second ArgumentNullException " + exx.ToString() );
        }
    }

    /// <summary>
    /// Shows the hint arrow.
    /// </summary>
    private void ShowHintArrow() {
        NGUITools.SetActive(HintArrow.gameObject, true);
    }

    /// <summary>
    /// Hides the hint arrow.
    /// </summary>
    private void HideHintArrow() {
        NGUITools.SetActive(HintArrow.gameObject, false);
    }

    /// <summary>
    /// Destroies the hint arrow.
    /// </summary>
    private void DestroyHintArrow() {
        // Must be the last use of the arrow; it is not recreated, and later show or hide calls
        // would touch a destroyed object.
        if( ( HintArrow.gameObject ) != null ) {
            DestroyImmediate( HintArrow.gameObject );
        }
    }

    /// <summary>
    /// Opens the teacher animation.
    /// </summary>
    private void OpenTeacherAnimation() {
        // The clip names must exist on the Animation components cached in Awake.
        TeacherAnimation.Play("BackdropLeft_anim");
    }

    /// <summary>
    /// Closes the teacher animation.
    /// </summary>
    private void CloseTeacherAnimation() {
        TeacherAnimation.Play("BackdropLeft_anim_MoveOut");
    }

    /// <summary>
    /// Opens the text animation.
    /// </summary>
    private void OpenTextAnimation() {
        TextBubbleAnimation.Play("BubbleLeft_anim");
    }

    /// <summary>
    /// Closes the text bubble.
    /// </summary>
    private void CloseTextBubble() {
        TextBubbleAnimation.Play("BubbleLeft_anim_Close");
    }

    /// <summary>
    /// Finds the tribe war map.
    /// </summary>
    private void FindTribeWarMap() {
        // Depends on this exact scene path. GameObject.Find returns null for a missing or inactive
        // object, and GetComponent then throws.
        TribeWarMap = GameObject.Find( "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UITribeWar" ).GetComponent<UITribeWarMap>();
    }

    /// <summary>
    /// Finds the home button.
    /// </summary>
    private void FindHomeButton() {
        // Records the button's current target and function so EnableUIWarMap can restore them
        // after the tutorial retargets the button.
        ButtonHomeBase = UITribeWarMap.Instance.btnHome;
        ButtonHomeTarget = ButtonHomeBase.target;
        ButtonHomeFunctionName = ButtonHomeBase.functionName;
    }

    /// <summary>
    /// Finds the enemy button.
    /// </summary>
    private void FindEnemyButton() {
        ButtonEnemyBase = UITribeWarMap.Instance.btnEnemy;
        ButtonEnemyTarget = ButtonEnemyBase.target;
        ButtonEnemyFunctionName = ButtonEnemyBase.functionName;
    }

    /// <summary>
    /// Finds the info button.
    /// </summary>
    private void FindInfoButton() {
        // Same recording as FindHomeButton, for the info button under the map's bottom-left
        // container.
        ButtonInfo = UITribeWarMap.Instance.bottomLeft.transform.Find( "ButtonInfo" ).GetComponent<UIButtonMessage>();
        ButtonInfoTarget = ButtonInfo.target;
        ButtonInfoFunctionName = ButtonInfo.functionName;
    }

    /// <summary>
    /// Finds the return home button.
    /// </summary>
    private void FindReturnHomeButton() {
        // Only ButtonReturnHome is kept from this method, because Init calls FindInfoButton next
        // and that replaces ButtonInfo.
        ButtonInfo = GameObject.Find( "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UITribeWar/MainUI/BottomLeft/ButtonInfo" ).GetComponent<UIButtonMessage>();
        ButtonReturnHome = UITribeWarMap.Instance.bottomLeft.transform.Find( "ButtonReturnHome" ).GetComponent<UIButtonMessage>();
    }

    /// <summary>
    /// Finds the tribe war map draggable camera.
    /// </summary>
    private void FindWarMapDraggableCamera() {
        TribeWarMapDraggableCamera = GameObject.Find( "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UITribeWar/MapCamera" ).GetComponent<UIDraggableCamera>();
    }

    #region tutorial logic

    /// <summary>
    /// play the next tutorial step
    /// </summary>
    private void PlayNextTutorialStep() {
        // Called by name from the next-step catcher and from ClosePopupInfo. There is no upper
        // bound, so steps past END reach the default case.
        currentTutorialStep++;
        StartCoroutine(PlayTutorial(currentTutorialStep));
    }

    #endregion

    #region serialization

    /// <summary>
    /// Loads the tribe war tutorial data.
    /// </summary>
    /// <param name="data">Data.</param>
    public static void LoadTribeWarTutorialData(JSONObject data) {
        // Null data leaves the current completion flag unchanged.
        if (null != data) {
            isTutorialCompleted = data.GetBoolean("isCompleted");
        }
    }

    /// <summary>
    /// Saves the tribe war tutorial data.
    /// </summary>
    public static JSONObject SaveTribeWarTutorialData() {
        // Writes only the completion flag under "isCompleted", the same key
        // LoadTribeWarTutorialData reads.
        JSONObject json = new JSONObject ();
        json.Add("isCompleted",  isTutorialCompleted);
        return json;
    }
    #endregion
}
