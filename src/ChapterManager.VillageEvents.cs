/*
 * Drives tutorial-chapter reactions to village events: opening the shops, naming the player,
 * buying, building and upgrading tile objects, training barbarians, using achievements, and paging
 * through comics. Most handlers do nothing unless IsRunning is true, then read the "player-action"
 * entry of CurrentActionParams to see whether the event matches the step the chapter is waiting
 * for. A matching event usually sets isPurchased, clears the object selection and buttonFilter,
 * adjusts the highlight arrow and calls FinishedAction to advance the chapter. When no chapter
 * runs, the shop handlers restore the exit buttons and the build-finished handler starts comic or
 * dialogue sequences by town hall level.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public sealed partial class ChapterManager : MonoBehaviour
{
  /// <summary>
  /// While a chapter runs, the shop's back and close buttons are hidden through absolute scene
  /// paths so the player stays in the shop, and the arrow points at the item named by the pending
  /// "buy-*" action; any other action gets no arrow. Otherwise sender is expected to be the shop
  /// Transform, the same buttons are found relative to it and shown again, and a sender of any
  /// other type changes nothing.
  /// </summary>
  void OnOpenShopResources(object sender)
  {
    if (IsRunning)
    {
      EnableShopRequirement(false);
      GameObject obj = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/UICamera/Anchor/Panel/TopPanel/BtnBack");
      if (obj != null)
      {
        UISetActive(obj, false);
      }
      obj = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/UICamera/Anchor/Panel/TopPanel/BtnClose");
      if (obj != null)
      {
        UISetActive(obj, false);
      }
      var args = CurrentActionParams;
      if (args.ContainsKey("player-action"))
      {
        string action = (string)args["player-action"];
        switch (action)
        {
          case "buy-well":
            ShowHighlightArrow("well", true, null, true);
            break;
          case "buy-carpenter-shop":
            ShowHighlightArrow("carpenter-shop", true, null, true);
            break;
          case "buy-water-jug":
            ShowHighlightArrow("water-jug", true, null, true);
            break;
          case "buy-gold-chest":
            ShowHighlightArrow("gold-chest", true, null, true);
            break;
        }
      }
    }
    else
    {
      Transform shopTransform = sender as Transform;
      if (shopTransform != null)
      {
        Transform obj = shopTransform.Find("UICamera/Anchor/Panel/TopPanel/BtnBack");
        if (obj != null)
        {
          UISetActive(obj.gameObject, true);
        }
        obj = shopTransform.Find("UICamera/Anchor/Panel/TopPanel/BtnClose");
        if (obj != null)
        {
          UISetActive(obj.gameObject, true);
        }
      }
    }
  }

  /// <summary>
  /// Follows the same pattern as OnOpenShopResources for the defenses shop, except that the arrow
  /// always targets "javelin" without looking at the pending action.
  /// </summary>
  void OnOpenShopDefenses(object sender)
  {
    if (IsRunning)
    {
      EnableShopRequirement(false);

      ShowHighlightArrow("javelin", true, null, true);

      // These absolute paths must match the scene hierarchy; if a Find returns null that button is
      // simply left as it is.
      GameObject obj = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopDefenses/UICamera/Anchor/Panel/TopPanel/BtnBack");
      if (obj != null)
      {
        UISetActive(obj, false);
      }
      obj = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopDefenses/UICamera/Anchor/Panel/TopPanel/BtnClose");
      if (obj != null)
      {
        UISetActive(obj, false);
      }
    }
    else
    {
      // Restores the exit buttons when no chapter runs, so a shop opened outside the tutorial can
      // be left normally.
      Transform shopTransform = sender as Transform;
      if (shopTransform != null)
      {
        Transform obj = shopTransform.Find("UICamera/Anchor/Panel/TopPanel/BtnBack");
        if (obj != null)
        {
          UISetActive(obj.gameObject, true);
        }
        obj = shopTransform.Find("UICamera/Anchor/Panel/TopPanel/BtnClose");
        if (obj != null)
        {
          UISetActive(obj.gameObject, true);
        }
      }
    }
  }

  /// <summary>
  /// Both continue callbacks on the first-start popup, the handler and the function, are cleared
  /// before the step finishes, so later continue presses do not reach this chapter again.
  /// </summary>
  void OnSetUsername(object sender)
  {
    if (!IsRunning) { return; }
    UIPopup.Instance.popup1stStart
      .GetComponent<UIPopup1stStart>().onContinueClickedHandler = null;
    UIPopup.Instance.popup1stStart.GetComponent<UIPopup1stStart>()
      .onContinueClickedFunction = null;
    // The username is stored first, and only then is the localized "Tutorial_villagename" text
    // passed through ProcessEnvironmentParams to produce the village name.
    this.Environments["username"] = AccountManager.username;
    this.Environments["villagename"] = this.ProcessEnvironmentParams(Localization.instance.Get("Tutorial_villagename"));
    this.FinishedAction();
  }

  /// <summary>
  /// Completes "upgrade-diwan" only when the upgraded object is the town hall. isPurchased is set
  /// as soon as the action matches, even if obj is another type or not a TileObject, in which case
  /// the step stays open.
  /// </summary>
  void OnTileObjectDoUpgrade(object obj)
  {
    TileObject tileObject = obj as TileObject;
    if (!IsRunning) { return; }
    var args = CurrentActionParams;
    if (args.ContainsKey("player-action"))
    {
      string action = (string)args["player-action"];
      switch (action)
      {
        case "upgrade-diwan":
          isPurchased = true;
          if (tileObject != null && tileObject.type == TileObject.Type.TOWN_HALL)
          {
            ObjectManager.Instance.currentObject = null;
            buttonFilter = null;
            tileObject.UnSelect();
            FinishedAction();
          }
          break;
      }
    }
  }

  /// <summary>
  /// Runs from the screen-dim callback. It unsubscribes itself first so a later dim does not save
  /// again, then saves game data with HUDUser's object named as the receiver of
  /// "SaveAndRestartCallback" for both outcomes.
  /// </summary>
  void SaveAndRestart(string data)
  {
    Director.Instance.screenDim.callbackEvent -= this.SaveAndRestart;
    Manager.gameData.SaveWithCallback(HUDUser.Instance.gameObject, "SaveAndRestartCallback", "SaveAndRestartCallback");
  }

  /// <summary>
  /// With no chapter running, this reacts to story milestones when a building completes; with a
  /// chapter running, it completes the "finish-*" step whose expected building type matches the
  /// finished object.
  /// </summary>
  void OnTileObjectFinishBuilding(object obj)
  {
    TileObject tileObject = obj as TileObject;
    if (!IsRunning)
    {
      // Only town hall completions after the screen has loaded count. For example level 3 with
      // comic 4 not completed takes the first branch, level 4 or higher with dialogue 08 not
      // completed takes the second, and levels 1 and 2 do nothing here.
      if (Global.isScreenLoaded && tileObject.type == TileObject.Type.TOWN_HALL)
      {
        if (tileObject.level == 3 && !IsComic04Completed)
        {
          Global.shouldPlayComic = true;
          ShowComic04 = true;
          SplashScreen.SkipDortefenScreen = true;
          // Subscribed before FadeIn starts so SaveAndRestart is already attached when screenDim
          // raises callbackEvent.
          Director.Instance.screenDim.callbackEvent += this.SaveAndRestart;
          Director.Instance.screenDim.FadeIn(true);
          GameMusicManager.Instance.StopMusic();
        }
        else if (tileObject.level >= 4 && !IsDialogue08Completed)
        {
          // Without a colonial fort win, Dialogue08 is not started here; IsShowDialogue0608 is
          // left true instead.
          if (IsColonialFortWin)
          {
            // Any open popup is closed before Init starts the Dialogue08 chapter, and the
            // deferred-dialogue flag is then cleared.
            this.ClosePopup();
            this.Init("Dialogue08");
            IsShowDialogue0608 = false;
          }
          else IsShowDialogue0608 = true;
        }
      }
      // The clan castle flag is set on any clan castle completion after the screen loads, whatever
      // its level.
      if (Global.isScreenLoaded && tileObject.type == TileObject.Type.CLAN_CASTLE) IsClanCastleRebuilded = true;
      return;
    }
    var args = CurrentActionParams;
    if (args.ContainsKey("player-action"))
    {
      string action = (string)args["player-action"];
      switch (action)
      {
        // Every finish case follows the same order: mark purchased, clear both the general arrow
        // and the arrow keyed by the action, close the not-enough popup unless
        // UIPopupFinishNow.isEventConfirm is set, then finish only if the object type matches. The
        // cast to Cannon throws InvalidCastException if the predefined army object is not a
        // Cannon.
        case "finish-javelin":
          isPurchased = true;
          ShowHighlightArrow(null, false, null, true);
          ShowHighlightArrow(action, false, null, true);
          if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
          {
            UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup",
                                  SendMessageOptions.DontRequireReceiver);
          }
          if (tileObject != null && tileObject.type == TileObject.Type.PREDEFINED_ARMY)
          {
            ObjectManager.Instance.currentObject = null;
            buttonFilter = null;
            tileObject.UnSelect();
            tileObject.ShowBuildingHintArrow(false);
            ((Cannon)tileObject).StartRotate();
            FinishedAction();
          }
          break;
        case "finish-well":
          isPurchased = true;
          ShowHighlightArrow(null, false, null, true);
          ShowHighlightArrow(action, false, null, true);
          if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
          {
            UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup",
                                  SendMessageOptions.DontRequireReceiver);
          }
          if (tileObject != null && tileObject.type == TileObject.Type.ELIXIR_COLLECTOR)
          {
            ObjectManager.Instance.currentObject = null;
            buttonFilter = null;
            tileObject.UnSelect();
            tileObject.ShowBuildingHintArrow(false);
            FinishedAction();
          }
          break;
        case "finish-water-jug":
          isPurchased = true;
          ShowHighlightArrow(null, false, null, true);
          ShowHighlightArrow(action, false, null, true);
          if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
          {
            UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup",
                                  SendMessageOptions.DontRequireReceiver);
          }
          // Water is filled through a coroutine one frame later, while the gold cases below add
          // gold immediately; the fill happens even if the finished object is not the water jug.
          StartCoroutine(AddFullWater());
          if (tileObject != null && tileObject.type == TileObject.Type.ELIXIR_STORAGE)
          {
            ObjectManager.Instance.currentObject = null;
            buttonFilter = null;
            tileObject.UnSelect();
            tileObject.ShowBuildingHintArrow(false);
            FinishedAction();
          }
          break;
        case "finish-gold-chest":
          isPurchased = true;
          ShowHighlightArrow(null, false, null, true);
          ShowHighlightArrow(action, false, null, true);
          if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
          {
            UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup",
                                  SendMessageOptions.DontRequireReceiver);
          }
          // Adds gold equal to the maximum gold capacity, so storage is full whatever the amount
          // held before.
          HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, HUDUser.Instance.GetMaxGoldCapacity());
          if (tileObject != null && tileObject.type == TileObject.Type.GOLD_STORAGE)
          {
            ObjectManager.Instance.currentObject = null;
            buttonFilter = null;
            tileObject.UnSelect();
            tileObject.ShowBuildingHintArrow(false);
            FinishedAction();
          }
          break;
        case "finish-training-grounds":
          isPurchased = true;
          ShowHighlightArrow(null, false, null, true);
          ShowHighlightArrow(action, false, null, true);
          if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
          {
            UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup",
                                  SendMessageOptions.DontRequireReceiver);
          }
          if (tileObject != null && tileObject.type == TileObject.Type.BARRACK)
          {
            ObjectManager.Instance.currentObject = null;
            buttonFilter = null;
            tileObject.UnSelect();
            tileObject.ShowBuildingHintArrow(false);
            FinishedAction();
          }
          break;
        case "finish-upgrading-diwan":
          isPurchased = true;
          ShowHighlightArrow(null, false, null, true);
          ShowHighlightArrow(action, false, null, true);
          if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
          {
            UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup",
                                  SendMessageOptions.DontRequireReceiver);
          }
          HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, HUDUser.Instance.GetMaxGoldCapacity());
          if (tileObject != null && tileObject.type == TileObject.Type.TOWN_HALL)
          {
            ObjectManager.Instance.currentObject = null;
            buttonFilter = null;
            tileObject.UnSelect();
            tileObject.ShowBuildingHintArrow(false);
            FinishedAction();
          }
          break;
      }
    }
  }

  /// <summary>
  /// Waits one frame with yield return null, then adds water equal to the maximum water capacity.
  /// </summary>
  IEnumerator AddFullWater()
  {
    yield return null;
    HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, HUDUser.Instance.GetMaxWaterCapacity());
  }

  /// <summary>
  /// For each "buy-*" step, the placed object is locked in place (canMove false), set to SELECTING
  /// and then unselected, the camera zooms to it, and the step finishes. Only javelin, carpenter
  /// shop and training grounds clear the arrow here, and only javelin shows the Google Play button.
  /// If the object is missing or of another type, isPurchased is still set and objects stay
  /// disabled, but the step does not finish.
  /// </summary>
  void OnTileObjectPurchase(object obj)
  {
    if (!IsRunning) { return; }
    var args = CurrentActionParams;
    if (args.ContainsKey("player-action"))
    {
      string action = (string)args["player-action"];
      switch (action)
      {
        case "buy-javelin":
          ShowGooglePlayButton();
          isPurchased = true;
          EnableObject(false);
          ShowHighlightArrow(null, false, null, true);
          TileObject PredefinedArmy = obj as TileObject;
          if (PredefinedArmy != null && PredefinedArmy.type == TileObject.Type.PREDEFINED_ARMY)
          {
            ObjectManager.Instance.currentObject = null;
            ZoomIn(PredefinedArmy.transform.position, 200);
            PredefinedArmy.canMove = false;
            PredefinedArmy.SetState(TileObject.State.SELECTING);
            PredefinedArmy.UnSelect();
            FinishedAction();
          }
          break;
        case "buy-carpenter-shop":
          isPurchased = true;
          EnableObject(false);
          ShowHighlightArrow(null, false, null, true);
          TileObject Huts = obj as TileObject;
          if (Huts != null && Huts.type == TileObject.Type.BUILDERS_HUT)
          {
            ZoomIn(Huts.transform.position, 200);
            ObjectManager.Instance.currentObject = null;
            Huts.canMove = false;
            Huts.SetState(TileObject.State.SELECTING);
            Huts.UnSelect();
            FinishedAction();
          }
          break;
        case "buy-well":
          isPurchased = true;
          EnableObject(false);
          TileObject well = obj as TileObject;
          if (well != null && well.type == TileObject.Type.ELIXIR_COLLECTOR)
          {
            ZoomIn(well.transform.position, 200);
            well.canMove = false;
            well.SetState(TileObject.State.SELECTING);
            well.UnSelect();
            ObjectManager.Instance.currentObject = null;
            FinishedAction();
          }
          break;
        case "buy-water-jug":
          isPurchased = true;
          EnableObject(false);
          TileObject waterJug = obj as TileObject;
          if (waterJug != null && waterJug.type == TileObject.Type.ELIXIR_STORAGE)
          {
            ZoomIn(waterJug.transform.position, 200);
            waterJug.canMove = false;
            waterJug.SetState(TileObject.State.SELECTING);
            waterJug.UnSelect();
            ObjectManager.Instance.currentObject = null;
            FinishedAction();
          }
          break;
        case "buy-gold-chest":
          isPurchased = true;
          EnableObject(false);
          TileObject goldChest = obj as TileObject;
          if (goldChest != null && goldChest.type == TileObject.Type.GOLD_STORAGE)
          {
            ZoomIn(goldChest.transform.position, 200);
            goldChest.canMove = false;
            goldChest.SetState(TileObject.State.SELECTING);
            goldChest.UnSelect();
            ObjectManager.Instance.currentObject = null;
            FinishedAction();
          }
          break;
        case "buy-training-grounds":
          isPurchased = true;
          EnableObject(false);
          ShowHighlightArrow(null, false, null, true);
          TileObject BarracksObj = obj as TileObject;
          if (BarracksObj != null && BarracksObj.type == TileObject.Type.BARRACK)
          {
            ObjectManager.Instance.currentObject = null;
            ZoomIn(BarracksObj.transform.position, 200);
            BarracksObj.canMove = false;
            BarracksObj.SetState(TileObject.State.SELECTING);
            BarracksObj.UnSelect();
            FinishedAction();
          }
          break;
      }
    }
  }

  /// <summary>
  /// "train-barbarian" finishes once TotalUnit reaches 20: queuing with TotalUnit at 19 leaves the
  /// step open, and at 20 the tutorial hint label is hidden and the arrow moves to the
  /// finish-training button.
  /// </summary>
  void OnBarrackAddUnitToQueue(object obj)
  {
    if (!IsRunning) { return; }
    var args = CurrentActionParams;
    if (args.ContainsKey("player-action"))
    {
      string action = (string)args["player-action"];
      switch (action)
      {
        case "train-barbarian":
          if (TotalUnit >= 20)
          {
            if (UIPopup.Instance.popupTrainTroops != null)
            {
              Transform tutLabel = UIPopup.Instance.popupTrainTroops.transform
                .Find("CreateUnitPanel/Bottom/TutorialHintLabel");
              if (tutLabel != null) tutLabel.gameObject.SetActive(false);
            }
            ShowHighlightArrow("finish-training-barbarian", true, null, true);
            buttonFilter = null;
            FinishedAction();
          }
          break;
      }
    }
  }

  /// <summary>
  /// Both TotalUnit and TrainedUnit must be at least 20. The first barracks returned by
  /// GetTileObjectByType is unselected, so at least one must exist or indexing [0] throws.
  /// FinishedAction runs before the train-troops popup is asked to close.
  /// </summary>
  void OnBarrackFinishTraining(object obj)
  {
    if (!IsRunning) { return; }
    var args = CurrentActionParams;
    if (args.ContainsKey("player-action"))
    {
      string action = (string)args["player-action"];
      switch (action)
      {
        case "finish-training-barbarian":
          if (TotalUnit >= 20 && TrainedUnit >= 20)
          {
            ShowHighlightArrow("finish-training-barbarian", false, null, true);
            List<TileObject> BarracksObj = GetTileObjectByType(TileObject.Type.BARRACK);
            BarracksObj[0].UnSelect();
            BarracksObj[0].ShowBuildingHintArrow(false);
            buttonFilter = null;
            FinishedAction();
            if (UIPopup.Instance.popupTrainTroops != null)
            {
              UIPopup.Instance.popupTrainTroops.SendMessage("ClosePopup",
                                      SendMessageOptions.DontRequireReceiver);
            }
          }
          else if (UIPopup.Instance.popupTrainTroops == null)
          {
            ShowHighlightArrow("attack", true, null, true);
          }
          break;
      }
    }
  }

  /// <summary>
  /// obj is cast directly to Transform, so any other type throws. objects are disabled for any
  /// pending action, even ones not listed below. The popupTrainTroops variable is reused for the
  /// hint label found under it, so after Find it no longer refers to the popup.
  /// </summary>
  void OnOpenUIPopupTrainTroops(object obj)
  {
    if (!IsRunning) { return; }
    Transform popupTrainTroops = (Transform)obj;
    var args = CurrentActionParams;
    if (args.ContainsKey("player-action"))
    {
      EnableObject(false);
      string action = (string)args["player-action"];
      switch (action)
      {
        case "train-barbarian":
          popupTrainTroops = popupTrainTroops.Find("CreateUnitPanel/Bottom/TutorialHintLabel");
          if (popupTrainTroops != null)
          {
            popupTrainTroops.gameObject.SetActive(true);
          }
          ShowHighlightArrow(action, true, null, true);
          break;
        case "finish-training-barbarian":
          popupTrainTroops = popupTrainTroops.Find("CreateUnitPanel/Bottom/TutorialHintLabel");
          if (popupTrainTroops != null)
          {
            popupTrainTroops.gameObject.SetActive(false);
          }
          ShowHighlightArrow(action, true, null, true);
          break;
        // For the fort and revenge steps the popup only clears the arrow.
        case "show-colonial-fort":
        case "show-revenge":
          ShowHighlightArrow(null, false, null, true);
          break;
      }
    }
  }

  /// <summary>
  /// Returning from the unit info view shows the training arrow again;
  /// OnShowInforUIPopupTrainTroops hides it when the view opens.
  /// </summary>
  void OnBackFromUnitInfor()
  {
    if (!IsRunning) { return; }
    var args = CurrentActionParams;
    if (args.ContainsKey("player-action"))
    {
      EnableObject(false);
      string action = (string)args["player-action"];
      switch (action)
      {
        case "train-barbarian":
        case "finish-training-barbarian":
          ShowHighlightArrow(action, true, null, true);
          break;
      }
    }
  }

  void OnShowInforUIPopupTrainTroops()
  {
    if (!IsRunning) { return; }
    var args = CurrentActionParams;
    if (args.ContainsKey("player-action"))
    {
      string action = (string)args["player-action"];
      switch (action)
      {
        case "train-barbarian":
        case "finish-training-barbarian":
          EnableObject(false);
          ShowHighlightArrow(action, false, null, true);
          break;
      }
    }
  }

  /// <summary>
  /// Sets up the main UI for the achievements step: the cup, mail, settings and edit-village
  /// buttons and both bottom groups are shown, while attack and shop stay hidden. Each child path
  /// must exist under MainUI, because a missing one makes .gameObject throw.
  /// </summary>
  void OnOpenUIAchievements()
  {
    if (!IsRunning) { return; }
    ShowHighlightArrow(null, false, null, true);
    EnableObject(false);
    GameObject mainUI = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
    if (mainUI != null)
    {
      UISetActive(mainUI.transform.Find("BottomLeft/BtnCup").gameObject, true);
      UISetActive(mainUI.transform.Find("BottomLeft/BtnMail").gameObject, true);
      UISetActive(mainUI.transform.Find("BottomLeft/BtnAttack").gameObject, false);
      UISetActive(mainUI.transform.Find("BottomLeft").gameObject, true);
      UISetActive(mainUI.transform.Find("BottomRight/BtnSetting").gameObject, true);
      UISetActive(mainUI.transform.Find("BottomRight/BtnEditVillage").gameObject, true);
      UISetActive(mainUI.transform.Find("BottomRight/BtnShop").gameObject, false);
      UISetActive(mainUI.transform.Find("BottomRight").gameObject, true);
    }
    GameObject chatPanel = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
    if (chatPanel != null)
    {
      UISetActive(chatPanel, true);
    }
  }

  /// <summary>
  /// Closing achievements completes the current step without checking the pending action.
  /// </summary>
  void OnCloseUIAchievements()
  {
    if (!IsRunning) { return; }
    FinishedAction();
  }

  /// <summary>
  /// Works only when both panels exist. Page objects are named "NN_ComicPage" and "NN.MM_TextPage",
  /// with NN the comic and MM the text, each padded to two digits. The next page stays in the same
  /// comic if the following text exists, otherwise it moves to text 0 of the next comic. Any Find
  /// that matches nothing leaves that page null.
  /// </summary>
  void ComputeComicPage()
  {
    if (ComicPanel != null && TextPanel != null)
    {
      // The camera x positions are captured first, before any page lookup changes which pages are
      // current.
      BeginTextCameraX = TextCamera.localPosition.x;
      BeginComicCameraX = ComicCamera.localPosition.x;

      CurrentComicPage = ComicPanel.Find(CurrentComic.ToString("00") + "_ComicPage");
      CurrentTextPage = TextPanel.Find(CurrentComic.ToString("00")
                                       + "." + CurrentText.ToString("00") + "_TextPage");

      NextComic = CurrentComic;
      NextText = CurrentText + 1;
      NextTextPage = TextPanel.Find(NextComic.ToString("00")
                                    + "." + NextText.ToString("00") + "_TextPage");
      // Example: at comic 2 text 1, "02.02_TextPage" is tried; if it is missing, the next pages
      // become "03_ComicPage" and "03.00_TextPage".
      if (NextTextPage == null)
      {
        NextComic = CurrentComic + 1;
        NextText = 0;
      }
      NextComicPage = ComicPanel.Find(NextComic.ToString("00") + "_ComicPage");
      NextTextPage = TextPanel.Find(NextComic.ToString("00")
                                    + "." + NextText.ToString("00") + "_TextPage");

      // At text 0 of a later comic, the previous page is the last text of the earlier comic, taken
      // from the "PageNN" ComicInfor in the action params. For example, if Page02 has 3 texts,
      // going back from comic 3 lands on "02.02_TextPage". If that entry is missing or has one
      // text or fewer, text 0 is used.
      if (CurrentText > 0)
      {
        PreviousText = CurrentText - 1;
        PreviousComic = CurrentComic;
      }
      else if (CurrentComic > 0)
      {
        PreviousComic = CurrentComic - 1;
        PreviousText = 0;
        string previousPage = "Page" + PreviousComic.ToString("00");
        var args = CurrentActionParams;
        ComicInfor previousComicInfor = args.ContainsKey(previousPage) ? args[previousPage] as ComicInfor : null;
        if (previousComicInfor != null && previousComicInfor.Texts != null && previousComicInfor.Texts.Count > 1)
        {
          PreviousText = previousComicInfor.Texts.Count - 1;
        }
      }
      else
      {
        PreviousComic = 0;
        PreviousText = 0;
      }
      PreviousComicPage = ComicPanel.Find(PreviousComic.ToString("00") + "_ComicPage");
      PreviousTextPage = TextPanel.Find(PreviousComic.ToString("00")
                                        + "." + PreviousText.ToString("00") + "_TextPage");
    }
  }
}
