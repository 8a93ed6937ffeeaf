/*
 * Builds a comic reader from the "PageNN" entries of CurrentActionParams and plays the exit
 * animations of dialogue actions, with small data and helper classes alongside. The first
 * _LoadComic call, with id 0 and an empty comic panel, creates every comic and text page, lays
 * them out from the reader's camera size, and places the cameras, skip button and progress bar.
 * Every call then loads the texture for one page, and the id 0 call also starts loading page 1,
 * plays the welcome tweens, music and character. _DoSkipAction closes the bubble and moves out the
 * character named by the current action's exit state, then calls FinishedAction. The supporting
 * classes hold page and text data, limit story-text dragging to one direction, carry load-progress
 * values, fade and despawn a floating message, and keep a list of segments without duplicates.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed partial class ChapterManager : MonoBehaviour
{
    #region Functions

    /// <summary>
    /// A call with comicid 0 while the comic panel has no children builds all pages once; later
    /// calls only fill in that page's texture. For comicid 3 it looks for "03_ComicPage" and reads
    /// the "Page03" entry.
    /// </summary>
    private IEnumerator _LoadComic(int comicid)
    {
        // Without a "reader" entry the coroutine does nothing and ends at once.
        if (CurrentActionParams.ContainsKey("reader"))
        {
            // Load comic pack
            if (CurrentActionParams.ContainsKey("pack-name"))
            {
                string packname = (string)CurrentActionParams["pack-name"];
                // Waits for the bundle before going on, so that BundleManager.Load further down
                // can find the page textures in it.
                yield return BundleManager.LoadBundle(packname, ThreadPriority.Normal);
                Handheld.StopActivityIndicator();
            }

            string readername = (string)CurrentActionParams["reader"];
            GameObject reader = Find(readername);
            if (reader != null)
            {
                Transform trans = null;
                Transform comicparent = ComicPanel;
                Transform textparent = TextPanel;

                GameObject prefab = null;
                ComicInfor comicinfor = null;

                // The childCount test keeps a repeat request for page 0 from building a second set
                // of pages.
                if (comicid == 0 && comicparent.childCount == 0)
                {
                    // Disable MainCamera to optimization performance when comic running
                    MainCamera = GameObject.Find("MiscObjects/Director/Container/GameScreen/MainCamera");
                    if (MainCamera != null && MainCamera.GetComponent<Camera>() != null)
                    {
                        MainCamera.GetComponent<Camera>().enabled = false;
                    }

                    // Prefix joined to each page's Texture name when the texture is loaded from
                    // the bundle.
                    ComicBasePath = "Comic/UHD/";

                    // Cache objects
                    ComicCamera = reader.transform.Find("Comic/Camera");
                    TextCamera = reader.transform.Find("Text/Camera");
                    // May be null when the text camera has no UIDraggableCamera; text pages assign
                    // it to their drag component.
                    DraggableTextCamera = TextCamera != null ? TextCamera.GetComponent<UIDraggableCamera>() : null;

                    // Get camera size
                    trans = reader.transform.Find("Comic/Background");
                    // The width and height of this background widget become the camera size that
                    // every position and scale below is derived from.
                    UIWidget widget = trans.GetComponent<UIWidget>();
                    CameraWidth = widget.width;
                    CameraHeight = widget.height;
                    // Hide comic background
                    trans.gameObject.SetActive(false);

                    // Calculate size images to fit with camera size
                    ImageWidth = CameraWidth;
                    // Keeps a 1024 by 576 image ratio scaled to the camera width. For a 1136 by
                    // 640 camera: 576 * 1136 / 1024 = 639, so HeadSize = (640 - 639) / 2 = 0 in
                    // integer division.
                    ImageHeight = (int)(576f * ((float)CameraWidth / 1024.0f));
                    // Calculate head size to fit with camera size with the welcome image
                    HeadSize = (CameraHeight - ImageHeight) / 2;
                    // border keeps the unclamped gap, so showTextBar is true only when the real
                    // space under the image is under 10 units; in the 1136 by 640 case it is 0,
                    // giving a text bar and a raised image.
                    float border = HeadSize;
                    bool showTextBar = border < 10;
                    //check if comic photo height has fit for a middle position
                    bool isMoveImageUp = (HeadSize <= 70);
                    // HeadSize and border are then raised to at least 100, so head and text always
                    // get a 100-unit strip even when the image leaves almost none.
                    if (HeadSize <= 100)
                    {
                        HeadSize = 100;
                    }
                    if (border < 100)
                    {
                        border = 100;
                    }

                    if (Director.Instance.IsGameScreen())
                    {
                        AtlasManager.Instance.UnloadUI();
                    }

                    // Every key starting with "Page" counts as a page; the dictionary's key order
                    // does not matter because the UITable reposition below sets the final order.
                    var pagenames = CurrentActionParams.Keys.Where(key => key.StartsWith("Page")).ToList();
                    foreach (var pagename in pagenames)
                    {
                        // Strips the "Page" prefix, so "Page03" gives "03", which names the page
                        // objects so later Find calls by "NN_ComicPage" locate them.
                        var pageindex = pagename.Remove(0, 4);
                        // Init comic page
                        prefab = NGUITools.AddChild(comicparent.gameObject, Resources.Load("Comic/ComicPage") as GameObject);
                        prefab.name = pageindex + "_ComicPage";

                        // Stretch transparent background
                        trans = prefab.transform.Find("TransparentBg");
                        if (trans != null)
                        {
                            trans.GetComponent<UIStretch>().Reset();
                        }

                        // Change image position
                        trans = prefab.transform.Find("Background");
                        if (trans != null)
                        {

                            // When the gap is 70 or less the image is lifted by half the gap so
                            // the bottom strip stays free for the head and text.
                            trans.localPosition = isMoveImageUp ? new Vector3(0, ((CameraHeight - ImageHeight) / 2), 0) : Vector3.zero;
                        }
                        trans = prefab.transform.Find("TextBar");
                        if (trans != null)
                        {
                            trans.gameObject.SetActive(showTextBar);
                            // Centres the bar in the bottom border: with CameraHeight 640 and
                            // border 100, y = -320 + 50 + 3 = -267 and its height scale is 106.
                            trans.transform.localPosition = new Vector3(trans.transform.localPosition.x, -CameraHeight / 2.0f + border / 2.0f + 3, trans.transform.localPosition.z);
                            trans.transform.localScale = new Vector3(CameraWidth, border + 6, 0);
                        }

                        // The cast uses as, so an entry that is not a ComicInfor gets no text
                        // pages.
                        comicinfor = CurrentActionParams[pagename] as ComicInfor;
                        if (comicinfor != null && comicinfor.Texts != null && comicinfor.Texts.Count > 0)
                        {
                            int c = comicinfor.Texts.Count;
                            for (int i = 0; i < c; i++)
                            {
                                TextInfor textinfor = comicinfor.Texts[i];

                                string text = textinfor.Text;
                                // Init text page
                                prefab = NGUITools.AddChild(textparent.gameObject, Resources.Load("Comic/TextPage") as GameObject);
                                // Names look like "03.01_TextPage"; the two-digit index keeps name
                                // order equal to text order for up to 100 texts per page.
                                prefab.name = pageindex + "." + i.ToString("00") + "_TextPage";

                                // Set size fit camera
                                trans = prefab.transform.Find("Background");
                                trans.GetComponent<UIStretch>().Reset();
                                BoxCollider collider = trans != null ? trans.GetComponent<BoxCollider>() : null;
                                if (collider != null)
                                {
                                    // The collider covers the whole camera, so a touch anywhere on
                                    // a text page reaches its drag and forward components.
                                    collider.size = new Vector3(CameraWidth, CameraHeight, 1);
                                }

                                // Drag Storytext by touching
                                UIDragCamera dragcamera = trans != null ? trans.GetComponent<UIDragCamera>() : null;
                                if (dragcamera != null)
                                {
                                    dragcamera.draggableCamera = DraggableTextCamera;
                                    // The zero y component of the drag scale removes vertical
                                    // drag, so the text camera only moves sideways.
                                    DraggableTextCamera.scale = new Vector2(uiRoot.pixelSizeAdjustment, 0);

                                }
                                UIForwardEvents forward = trans != null ? trans.GetComponent<UIForwardEvents>() : null;
                                if (forward != null)
                                {
                                    // Events on the text page are forwarded to this manager's
                                    // object.
                                    forward.target = base.gameObject;
                                }

                                trans = prefab.transform.Find("BottomPanel/Head");
                                if (trans != null)
                                {
                                    // The head texture is loaded from Resources by the text's Head
                                    // path; a missing asset falls back to the transparent texture
                                    // so no stale image shows.
                                    trans.GetComponent<Renderer>().material.mainTexture = Resources.Load(textinfor.Head) as Texture2D;
                                    if (trans.GetComponent<Renderer>().material.mainTexture == null)
                                    {
                                        trans.GetComponent<Renderer>().material.mainTexture = Resources.Load("Comic/transparent") as Texture2D;
                                    }
                                    if (IsReversedText)
                                    {
                                        // The head sits 7/16 of the width from centre on the side
                                        // that matches the reading direction; with width 1136 that
                                        // is x = 497 here and -497 below, and y is centred in the
                                        // head strip.
                                        trans.transform.localPosition = new Vector3(CameraWidth * 7.0f / 16 , -CameraHeight / 2.0f + HeadSize / 2 + 3, trans.transform.localPosition.z);
                                    }
                                    else
                                    {
                                        trans.transform.localPosition = new Vector3(-(float)CameraWidth * 7.0f / 16, -CameraHeight / 2.0f + HeadSize / 2 + 3, trans.transform.localPosition.z);
                                    }
                                }
                                trans = prefab.transform.Find("BottomPanel/Text");
                              
                                if (trans != null)
                                {
									if (Global.isTablet)
									{
							            // Reversed text gets a slightly larger scale on both
							            // tablets and other devices.
							            trans.localScale =  IsReversedText ? new Vector3(0.55f, 0.55f,1f) : new Vector3(0.45f,0.45f,1f);
									}
									else
									{
							            trans.localScale =  IsReversedText ? new Vector3(0.6f, 0.6f,1f) : new Vector3(0.5f,0.5f,1f);
									}
                                    // An empty Text or "comic_blank" in any letter case gives an
                                    // empty line; any other value is a localization key whose
                                    // result then goes through ProcessEnvironmentParams.
                                    if (string.IsNullOrEmpty(textinfor.Text) || string.Compare(textinfor.Text,"comic_blank",true)==0)
                                    {
                                        text = string.Empty;
                                    }
                                    else
                                    {
                                        text = Localization.instance.Get(textinfor.Text);
                                        text = ProcessEnvironmentParams(text);
                                    }
                                }
                                // Page "00" without a texture is the welcome page, whose text is
                                // centred instead of placed in the bottom strip.
                                if (pageindex == "00" && string.IsNullOrEmpty(comicinfor.Texture))
                                {
                                    // Welcome page -> text at middle
                                    trans.localPosition = Vector3.zero;
                                    // Add tutorial swipe on first page
                                    if (i == 0)
                                    {
                                        // The swipe hint points the way the pages advance, chosen
                                        // by IsReversedText.
                                        GameObject swipe = Instantiate(Resources.Load(IsReversedText ? "Prefabs/TileObjects/Misc/Tutorial/Swipe_Right" : "Prefabs/TileObjects/Misc/Tutorial/Swipe_Left")) as GameObject;
                                        Transform transmat = swipe.transform.Find("Swipe/Swipe");
                                        if (transmat != null && transmat.GetComponent<Renderer>() != null)
                                        {
                                            // Setting the texture on sharedMaterial changes it for
                                            // every renderer that uses that material, not only
                                            // this swipe.
                                            Material mat = transmat.GetComponent<Renderer>().sharedMaterial;
                                            if (mat != null)
                                            {
                                                mat.mainTexture = Resources.Load("Prefabs/TileObjects/Misc/Tutorial/TalkingCharacter/atlas0") as Texture2D;
                                            }
                                        }
                                        swipe.name = "Swipe";
                                        swipe.transform.parent = prefab.transform.Find("BottomPanel");
                                        // in case tutorial swipe text doesn't exist, use another swipe position
                                        string swipetext = Localization.instance != null ? Localization.instance.Get("Tutorial_swipe") : null;
                                        // The hint moves to another spot when the "Tutorial_swipe"
                                        // text is empty or Localization has no instance.
                                        if (string.IsNullOrEmpty(swipetext))
                                        {
                                            swipe.transform.localPosition = new Vector3(IsReversedText ? -30 : 25, -CameraHeight / 2.0f + HeadSize / 2 + 20, 0);
                                        }
                                        else
                                        {
                                            swipe.transform.localPosition = new Vector3(IsReversedText ? 50 : -70, -CameraHeight / 2.0f + HeadSize / 2 + 20, 0);
                                        }
                                        swipe.transform.localScale = new Vector3(1f, 1f, 1f);
                                        SpriteManager.ColorTo(swipe, new Color(0, 0, 0, 1), 0f);
                                        SpriteManager.ColorTo(swipe, new Color(1, 1, 1, 1), 2f);
                                    }
                                }
                                else
                                {
                                    // Set position of text
                                    if (IsReversedText == true)
                                        trans.transform.localPosition = new Vector3(trans.transform.localPosition.x, -CameraHeight / 2.0f + (border / 2.0f) + 3, trans.transform.localPosition.z);
                                    else
                                        trans.transform.localPosition = new Vector3(trans.transform.localPosition.x, -CameraHeight / 2.0f + (border / 2.0f) + 3, trans.transform.localPosition.z);
                                }
                                int textwidth = 0;
                                int textheight = 0;
                                // Check if the current device is tablet or Iphone
                                if (Global.isTablet)
                                {
                                    // Text area width as a share of the camera width: a phone with
                                    // width 1136 and normal text gets (int)(1136 * 6.3 / 8 * 1.95)
                                    // = 1744; the height is 150 in every case.
                                    textwidth = IsReversedText ? (int)(CameraWidth * 6.5f / 8 * 1.95f) : (int)(CameraWidth * 7f / 8 * 1.95f);
                                    textheight = 150;
                                }
                                else
                                {
                                    textwidth = IsReversedText ? (int)(CameraWidth * 5.2f / 8 * 1.95f) : (int)(CameraWidth * 6.3f / 8 * 1.95f);
                                    textheight = 150;
                                }

                                // Hands the page's background, bottom panel, final text, size and
                                // parsed colour to VisibleManager.
                                VisibleManager.Instance.AddComic(prefab.transform, prefab.transform.Find("Background").gameObject, prefab.transform.Find("BottomPanel").gameObject, text, textwidth, textheight, ColorFromString(textinfor.Color), true);
                            }
                        }
                    }

                    UITable table = comicparent.GetComponent<UITable>();
                    if (table != null)
                    {
                        // Both tables use the same order so comic pages and text pages line up
                        // page for page in either reading direction.
                        table.order = IsReversedText ? UITable.Order.Ascending : UITable.Order.Descending;
                        table.Reposition();
                    }

                    table = textparent.GetComponent<UITable>();
                    if (table != null)
                    {
                        table.order = IsReversedText ? UITable.Order.Ascending : UITable.Order.Descending;
                        table.Reposition();
                    }

                    // Calculate differences between first page and second page
                    Transform page00 = reader.transform.Find("Comic/Anchor/Container/Panel/00_ComicPage");
                    Transform text00 = reader.transform.Find("Text/Anchor/Container/Panel/00.00_TextPage");

                    // ComicDistance is the horizontal spacing between pages 00 and 01 after
                    // repositioning, so pages 00, 01 and text 00.00 must exist for setup to
                    // finish.
                    ComicDistance = System.Math.Abs(page00.position.x - reader.transform.Find("Comic/Anchor/Container/Panel/01_ComicPage").position.x);

                    // Start with the first child
                    ComicCamera.position = new Vector3(page00.position.x, page00.position.y, page00.position.z);
                    TextCamera.position = new Vector3(text00.position.x, text00.position.y, text00.position.z);

                    // Update TextCount
                    trans = reader.transform.Find("Text/Anchor/Container/Panel");
                    if (trans != null)
                    {
                        // TextCount is the number of text pages over all comic pages, the
                        // denominator of the progress bar.
                        TextCount = trans.childCount;
                    }

                    // Button Skip
                    trans = reader.transform.Find("Text/Camera/BtnSkip");
                    if (trans != null)
                    {
                        btnSkip = trans.gameObject;
                        // Set position of button
                        trans.localPosition = new Vector3(CameraWidth / 2 - border / 2, CameraHeight / 2 - border / 2, 0.0f);
                        UIButtonMessage closecomic = trans.GetComponent<UIButtonMessage>();
                        if (closecomic != null)
                        {
                            closecomic.target = base.gameObject;
                            closecomic.functionName = "CloseComic";
                        }
                        // The skip button is hidden while CurrentChapter.ComicIndex is 1.
                        trans.gameObject.SetActive(CurrentChapter.ComicIndex != 1);
                    }

                    // Progress Bar
                    trans = reader.transform.Find("Text/Camera/ProgressBar");
                    if (trans != null)
                    {
                        // Set position of progress bar
                        trans.localPosition = new Vector3(-CameraWidth / 2 + border / 2, CameraHeight / 2 - border / 2, 0.0f);
                        trans.gameObject.SetActive(true);
                    }
                    trans = reader.transform.Find("Text/Camera/ProgressBar/Foreground");
                    if (trans != null)
                    {
                        ComicProgressBar = trans.GetComponent<UISprite>();
                    }

                    // Set fillAmount
                    OverallTextIndex = 1;
                    if (ComicProgressBar != null && TextCount > 0)
                    {
                        // The TextCount > 0 test avoids a division by zero; with 8 text pages the
                        // bar starts at 1 / 8 = 0.125.
                        ComicProgressBar.fillAmount = (float)OverallTextIndex / TextCount;
                    }
                }

                // Load comic pic
                trans = reader.transform.Find("Comic/Anchor/Container/Panel/" + comicid.ToString("00") + "_ComicPage");
                String pagename2 = "Page" + comicid.ToString("00");
                comicinfor = CurrentActionParams.ContainsKey(pagename2) ? CurrentActionParams[pagename2] as ComicInfor : null;
                if (trans != null)
                {
                    prefab = trans.gameObject;
                    trans = prefab.transform.Find("Background");
                    // An empty or missing Texture name shows the transparent texture; otherwise
                    // the image comes from the loaded bundle under ComicBasePath.
                    if (string.IsNullOrEmpty(comicinfor.Texture))
                    {
                        trans.GetComponent<Renderer>().material.mainTexture = Resources.Load("Comic/transparent") as Texture2D;
                    }
                    else
                    {
                        trans.GetComponent<Renderer>().material.mainTexture = BundleManager.Load(ComicBasePath + comicinfor.Texture) as Texture2D;
                    }
                    // Every page image is scaled to the same ImageWidth by ImageHeight computed
                    // during setup.
                    trans.localScale = new Vector3(ImageWidth, ImageHeight, 1);
                }

                // Only the page 0 call starts the next load and the welcome effects; calls for
                // other ids stop after their texture.
                if (comicid == 0)
                {
                    // Load next page
                    StartCoroutine(_LoadComic(1));

                    // Play welcome text animation
                    trans = reader.transform.Find("Text/Anchor/Container/Panel/00.00_TextPage");
                    if (trans != null)
                    {
                        trans.GetComponent<UIPlayTween>().Play(true);
                    }

                    // Play welcome comic animation
                    trans = reader.transform.Find("Comic/Anchor/Container/Panel/00_ComicPage");
                    if (trans != null)
                    {
                        trans.GetComponent<UIPlayTween>().Play(true);
                    }
				 	
                    // Music comes from the first text of page 0, and CurrentMusic records the text
                    // index at which it started.
                    if (comicinfor != null && comicinfor.Texts != null && comicinfor.Texts.Count > 0 && !string.IsNullOrEmpty(comicinfor.Texts[0].Music))
                    {
                        StartCoroutine(_SwitchMusic(comicinfor.Texts[0].Music, true, comicinfor.Texts[0].Transition));
                        CurrentMusic = OverallTextIndex;
                    }
                    // Show character image
                    if (comicinfor != null && !string.IsNullOrEmpty(comicinfor.Character))
                    {
                        IsCharacter = true;
                        StartCoroutine(_ShowComicCharacter(true));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays the close animations for whatever the current action's ExitState names, then finishes
    /// the action; playingAnimation stays true for the whole sequence.
    /// </summary>
    private IEnumerator _DoSkipAction()
    {
        lock (this)
        {
            // The left and right objects are found once and cached, using leftCharacter being null
            // as the sign that the cache is empty.
            if (leftCharacter == null)
            {
                leftCharacter = Find("Left/Character");
                leftCharacter2 = Find("Left/Character2");
                leftBubble = Find("Left/Bubble");
                leftBubbleTall = Find("Left/BubbleTall");
                rightCharacter = Find("Right/Character");
                rightBubble = Find("Right/Bubble");
                rightBubbleTall = Find("Right/BubbleTall");
            }


            playingAnimation = true;

            // CancelInvoke stops every pending Invoke on this MonoBehaviour before the exit
            // animations start.
            CancelInvoke();
            GameObject character = null;
            GameObject bubble = null;
            string characterAnim = string.Empty;
            string bubbleAnim = string.Empty;
            // For each key the later assignment wins, so after the loop character, bubble and the
            // animation names come from the last key that matched.
            foreach (string key in Actions[CurrentAction].ExitState.Keys)
            {
                if (key.Contains("Left"))
                {
                    // "Character2" is tested before "Character" because the shorter name is also
                    // contained in the longer one.
                    if (key.Contains("Character2"))
                    {
                        character = leftCharacter2;

                    }
                    else if (key.Contains("Character"))
                    {
                        character = leftCharacter;

                    }

                    if (key.Contains("Bubble"))
                        bubble = leftBubble;

                    // A key with "BubbleTall" also contains "Bubble", so this later test replaces
                    // the normal bubble with the tall one.
                    if (key.Contains("BubbleTall"))
                        bubble = leftBubbleTall;

                    bubbleAnim = "BubbleLeft_anim_Close";
                    characterAnim = "BackdropLeft_anim_MoveOut";
                }
                else
                {
                    if (key.Contains("Character"))
                        character = rightCharacter;

                    if (key.Contains("Bubble"))
                        bubble = rightBubble;

                    if (key.Contains("BubbleTall"))
                        bubble = rightBubbleTall;

                    bubbleAnim = "BubbleLeft_anim_Close";
                    characterAnim = "BackdropRight_anim_MoveOut";
                }
            }
            if (bubble != null)
            {
                waitTime = bubble.GetComponent<Animation>()[bubbleAnim].length;
                bubble.gameObject.GetComponent<Animation>().Play(bubbleAnim, PlayMode.StopAll);
                // Waits 0.05 seconds less than the bubble clip, so the character move-out starts
                // just before the bubble finishes closing.
                yield return new WaitForSeconds(waitTime - 0.05f);
            }

            if (character != null)
            {
                waitTime = character.GetComponent<Animation>()[characterAnim].length;
                character.GetComponent<Animation>().Play(characterAnim, PlayMode.StopAll);
                yield return new WaitForSeconds(waitTime);
            }

            // FinishedAction runs only after both waits, and the flag is cleared after it.
            FinishedAction();
            playingAnimation = false;
        }
    }

    /// <summary>
    /// Waits half a second, then asks UIManager to show the barrack arrow; DontRequireReceiver
    /// means no error when nothing handles the message.
    /// </summary>
    private IEnumerator _ShowBarrackHighlightArrow()
    {
        if (UIManager.Instance != null)
        {
            yield return new WaitForSeconds(0.5f);
            UIManager.Instance.SendMessage("ShowBarrackHighlightArrow", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Removes the cached object under the name; an unknown name does nothing.
    /// </summary>
    public void RemoveArrow(string name)
    {
        if (GOCached.ContainsKey(name))
        {
            GOCached.Remove(name);
        }
    }

    /// <summary>
    /// Ends the current action first when one is running, then asks AccountManager to confirm
    /// remote notifications.
    /// </summary>
    private void ShowRemoteNotificationPopup()
    {
        
        if ( IsRunning )
		{
			FinishedAction();
		}
		
		AccountManager.Self.ConfirmRemoteNotifications();
    }

    #endregion
}

#region -- Supporting classes --

/// <summary>
/// One comic page: an empty Texture makes the page show the transparent texture, Texts become its
/// text pages, and a non-empty Character shows the character on the welcome page.
/// </summary>
public class ComicInfor
{
    public string Texture;
    public List<TextInfor> Texts;
    public string Character;

    public ComicInfor() { }

    public ComicInfor(string texture, List<TextInfor> texts)
    {
        this.Texture = texture;
        this.Texts = texts;
    }
}

/// <summary>
/// Camera for story text that moves only in the reading direction after a press.
/// </summary>
public class DraggableCameraStoryText : UIDraggableCamera
{
    public bool canDrag;

    public DraggableCameraStoryText()
        : base()
    {
    }

    /// <summary>
    /// A press sets canDrag before passing the event on, so drags that follow it can move the
    /// camera.
    /// </summary>
    public override void Press(bool isPressed)
    {
        if (isPressed)
        {
            canDrag = true;
        }
        base.Press(isPressed);
    }

    public override void Drag(Vector2 delta)
    {
        if (!canDrag)
            return;

        // With language code 1 the text runs reversed and negative x drags are dropped; with any
        // other code positive x drags are dropped, so the camera only moves one way.
        if ((Localization.GetLanguageCode() != 1 && delta.x > 0)     // un-reverse text
            || (Localization.GetLanguageCode() == 1 && delta.x < 0)) //reverse text
            return;

        base.Drag(delta);
    }

}

/// <summary>
/// Progress values for a package load; all fields are readonly and set once in the constructor.
/// </summary>
public class EventProgressArg : EventArgs
{
    public readonly string PackageName;
    public readonly float OverallProgress;
    public readonly float Progress;
    public readonly int Index;
    public readonly int Total;
    public readonly bool LoadCached;
    public readonly long Size;
    public readonly bool Error;
    public readonly string ErrorMessage;

    public EventProgressArg(string package, float overall, float progress, int index, int total,
        bool loadcached, long size, bool error, string errormessage)
    {
        this.PackageName = package;
        this.OverallProgress = overall;
        this.Progress = progress;
        this.Index = index;
        this.Total = total;
        this.LoadCached = loadcached;
        this.Size = size;
        this.Error = error;
        this.ErrorMessage = errormessage;
    }
}

/// <summary>
/// One line of comic text with its colour, head image, and optional music and transition; Music and
/// Transition are set only by field assignment, not through either constructor.
/// </summary>
public class TextInfor
{
    public string Text;
    public string Color;
    public string Head;
    public string Music;
    public string Transition;

    public TextInfor() { }

    public TextInfor(string text, string color, string head)
    {
        this.Text = text;
        this.Color = color;
        this.Head = head;
    }
}

/// <summary>
/// Floating message that fades out, drifts along z and returns itself to the pool after a fixed
/// time.
/// </summary>
public class TextMessage : MonoBehaviour
{
    /// <summary>
    /// Seconds the message lives before it is despawned.
    /// </summary>
    private float existTime = 0.7f;         // time before despawn
    /// <summary>
    /// Despite its name this holds the time at which the message ends, Init time plus existTime.
    /// </summary>
    private float startTime;
    private Transform thisTransform;
    private bool isDespawn;

    public void Init()
    {
        // Init must run before Update, because Update uses thisTransform and this end time.
        startTime = Time.time + existTime;
        isDespawn = false;
        thisTransform = base.transform;

        // Starts a 0.6 second fade to alpha 0, finishing before the 0.7 second lifetime ends.
        TweenAlpha.Begin(base.gameObject, 0.6f, 0);
    }

    public void Update()
    {
        if (Time.time > startTime)
        {
            // isDespawn makes Despawn run once even though Update keeps running after the time is
            // up.
            if (!isDespawn)
            {
                isDespawn = true;
                Despawn();
            }
        }
        else
        {
            // Moves 1.2 units along z each frame, so the distance covered depends on the frame
            // rate.
            thisTransform.position += new Vector3(0, 0, 1.2f);
        }
    }

    public void Despawn()
    {
        MyPoolManager.Despawn(thisTransform, 0.0f);
        // Sets the alpha back to 1 at once so the pooled object is opaque when it is used again.
        TweenAlpha.Begin(base.gameObject, 0.0f, 1);
    }
}

/// <summary>
/// List of path segments where Add skips any segment that IsEqual reports as matching one already
/// stored.
/// </summary>
public class SegmentGroup
{
    public List<PathSegment> segments;
    public SegmentGroup()
    {
        segments = new List<PathSegment>();
    }
    /// <summary>
    /// Compares against every stored segment in turn, so each Add costs time proportional to the
    /// list length.
    /// </summary>
    public void Add(PathSegment segment)
    {
        int count = segments.Count;
        for (int i = 0; i < count; i++)
        {
            if (segment.IsEqual(segments[i]))
            {
                return;
            }
        }
        segments.Add(segment);
    }

    public void Clear()
    {
        segments.Clear();
    }
}
#endregion
