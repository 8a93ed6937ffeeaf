/*
 * Drives the scripted tutorial steps of the chapter system, run one at a time from the parameters
 * of the current action in CurrentActionParams. PlayerAction first lets Tween set up the step's
 * caption and button target. It then either leaves the step open, with shopFilter, buttonFilter or
 * tileFilter narrowing what the player may touch, or calls FinishedAction when the goal is already
 * met. Helpers resolve UI objects through Find, look up tiles by type, toggle shop and map UI,
 * steer the camera, substitute ~key~ tokens from Environments, and wrap shared-preference storage
 * and the static ChapterManagerData used by Save and Load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;

public sealed partial class ChapterManager : MonoBehaviour
{
    /// <summary>
    /// Runs the step named by the "player-action" parameter. Each case either returns, leaving the
    /// step open so the player must act within the filters it set, or breaks to FinishedAction at
    /// the end. An action name that matches no case also reaches FinishedAction at once. When the
    /// key is missing, nothing runs at all, not even Tween.
    /// </summary>
    private void PlayerAction()
    {
        lock (this)
        {
            if (CurrentActionParams.ContainsKey("player-action"))
            {
                var playerAction = (string)CurrentActionParams["player-action"];
                List<TileObject> tileObjs = new List<TileObject>();
                isPurchased = false;

                // Tween runs before the switch, so the step's caption and button wiring are
                // applied even when a case finishes the step straight away.
                Tween();

                switch (playerAction)
                {
                    // If a cannon already exists, the purchase counts as done and the step
                    // finishes after the button is hidden. Otherwise the shop is enabled, its
                    // arrow is shown and it is filtered to cannons, and the step stays open.
                    case "buy-javelin":
                        List<TileObject> tileCan = GetTileObjectByType(TileObject.Type.CANNON);
                        if (tileCan.Count > 0)
                        {
                            HideGooglePlayButton();
                            break;
                        }
                        DisableShop = false;
                        ShowHighlightArrow("shop", true, null, true);
                        shopFilter = TileObject.Type.CANNON;
                        return;

                    // The step finishes only when at least one cannon exists and none of them is
                    // isInConstruction. For example, with two cannons of which one is still
                    // building, numBuilding is 1 and the step stays open. FINISH_NOW becomes the
                    // allowed button and the first cannon is selected as tileFilter. With no
                    // cannons the button filter is set but no tile is selected.
                    case "finish-javelin":
                        List<TileObject> listCan = GetTileObjectByType(TileObject.Type.CANNON);
                        if (listCan.Count > 0)
                        {
                            int numBuilding = listCan.Where(obj => obj.isInConstruction).Count();
                            if (numBuilding == 0)
                            {
                                break;
                            }
                        }
                        buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;

                        if (listCan != null && listCan.Count > 0)
                        {
                            listCan[0].SetState(TileObject.State.SELECTING);
                            tileFilter = listCan[0];
                        }
                        return;

                    // Outside the game screen this returns without finishing, so the step stays
                    // pending. The first time, while IsLevel01Played is false, it switches to the
                    // step's music, stops battle music, turns on the tutorial hand and loads
                    // campaign 1, still without finishing. Once level one has been played, it
                    // clears buttonFilter and finishes.
                    case "destroy-outpost":
                        if (!Director.Instance.IsGameScreen())
                        {
                            return;
                        }

                        if (IsLevel01Played == false)
                        {
                            if (CurrentActionParams.ContainsKey("music"))
                            {
                                var music = (string)CurrentActionParams["music"];
                                if (!string.IsNullOrEmpty(music))
                                {
                                    StartCoroutine(_SwitchMusic(music, true));
                                }
                            }

                            AudioManager.Instance.StopBattleMusic();

                            IsShowTutorialHand = true;

                            UnitTrainingManager.SetUnit(6, 5);
                            UIManager.Instance.LoadCampaign(1);
                            return;
                        }
                        buttonFilter = null;
                        break;

                    // Unlike the other buy cases there is no check for an existing building here.
                    // The step always stays open, with the shop filtered to builder's huts.
                    case "buy-carpenter-shop":
                        DisableShop = false;
                        ShowHighlightArrow("shop", true, null, true);
                        shopFilter = TileObject.Type.BUILDERS_HUT;
                        return;
                    // Follows the buy-javelin pattern for elixir collectors: an existing collector
                    // finishes the step, otherwise the shop is opened and filtered to that type.
                    case "buy-well":
                        var listWell = GetTileObjectByType(TileObject.Type.ELIXIR_COLLECTOR);
                        if (listWell.Count > 0)
                        {
                            break;
                        }
                        DisableShop = false;
                        ShowHighlightArrow("shop", true, null, true);
                        shopFilter = TileObject.Type.ELIXIR_COLLECTOR;
                        return;

                    // Uses the same completion rule as finish-javelin, applied to elixir
                    // collectors.
                    case "finish-well":
                        List<TileObject> listWell1 = GetTileObjectByType(TileObject.Type.ELIXIR_COLLECTOR);
                        if (listWell1.Count > 0)
                        {
                            int numBuilding = listWell1.Where(obj => obj.isInConstruction).Count();
                            if (numBuilding == 0)
                            {
                                break;
                            }
                        }
                        buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;

                        if (listWell1 != null && listWell1.Count > 0)
                        {
                            listWell1[0].SetState(TileObject.State.SELECTING);
                            tileFilter = listWell1[0];
                        }
                        return;
                    // Follows the buy pattern for elixir storage.
                    case "buy-water-jug":
                        var listJug = GetTileObjectByType(TileObject.Type.ELIXIR_STORAGE);
                        if (listJug.Count > 0)
                        {
                            break;
                        }

                        DisableShop = false;
                        ShowHighlightArrow("shop", true, null, true);
                        shopFilter = TileObject.Type.ELIXIR_STORAGE;
                        return;

                    // Uses the finish rule for elixir storage: it is done only once none of them
                    // is still under construction.
                    case "finish-water-jug":
                        List<TileObject> listJug1 = GetTileObjectByType(TileObject.Type.ELIXIR_STORAGE);
                        if (listJug1.Count > 0)
                        {
                            int numBuilding = listJug1.Where(obj => obj.isInConstruction).Count();
                            if (numBuilding == 0)
                            {
                                break;
                            }
                        }
                        buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;

                        if (listJug1 != null && listJug1.Count > 0)
                        {
                            listJug1[0].SetState(TileObject.State.SELECTING);
                            tileFilter = listJug1[0];
                        }
                        return;

                    // Follows the buy pattern for gold storage.
                    case "buy-gold-chest":
                        var listChest = GetTileObjectByType(TileObject.Type.GOLD_STORAGE);
                        if (listChest.Count > 0)
                        {
                            break;
                        }

                        DisableShop = false;
                        ShowHighlightArrow("shop", true, null, true);
                        shopFilter = TileObject.Type.GOLD_STORAGE;
                        return;

                    // Uses the finish rule for gold storage.
                    case "finish-gold-chest":
                        List<TileObject> listChest1 = GetTileObjectByType(TileObject.Type.GOLD_STORAGE);
                        if (listChest1.Count > 0)
                        {
                            int numBuilding = listChest1.Where(obj => obj.isInConstruction).Count();
                            if (numBuilding == 0)
                            {
                                break;
                            }
                        }
                        buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;

                        if (listChest1 != null && listChest1.Count > 0)
                        {
                            listChest1[0].SetState(TileObject.State.SELECTING);
                            tileFilter = listChest1[0];
                        }
                        return;

                    // Follows the buy pattern for barracks.
                    case "buy-training-grounds":
                        var listTrainingGround = GetTileObjectByType(TileObject.Type.BARRACK);
                        if (listTrainingGround.Count > 0)
                        {
                            break;
                        }

                        DisableShop = false;
                        ShowHighlightArrow("shop", true, null, true);
                        shopFilter = TileObject.Type.BARRACK;
                        return;

                    // Uses the finish rule for barracks.
                    case "finish-training-grounds":
                        List<TileObject> listTrainingGround1 = GetTileObjectByType(TileObject.Type.BARRACK);
                        if (listTrainingGround1.Count > 0)
                        {
                            // A barrack also counts as still building while GetBuildTimeLeftInt is
                            // above zero, even if isInConstruction is false. Either condition
                            // keeps the step open.
                            int numBuilding = listTrainingGround1.Where(obj => obj.isInConstruction || obj.GetBuildTimeLeftInt() > 0).Count();
                            if (numBuilding == 0)
                            {
                                break;
                            }
                        }
                        buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;

                        if (listTrainingGround1 != null && listTrainingGround1.Count > 0)
                        {
                            listTrainingGround1[0].SetState(TileObject.State.SELECTING);
                            tileFilter = listTrainingGround1[0];
                        }
                        return;

                    // While TotalUnit is below 20, the step stays open with TRAIN_TROOPS as the
                    // allowed button and the first barrack selected. At 20 or more it finishes.
                    case "train-barbarian":
                        if (TotalUnit < 20)
                        {
                            buttonFilter = UIObjectInfo.ButtonType.TRAIN_TROOPS;

                            List<TileObject> list = GetTileObjectByType(TileObject.Type.BARRACK);
                            if (list != null && list.Count > 0)
                            {
                                list[0].SetState(TileObject.State.SELECTING);
                                tileFilter = list[0];
                            }
                            return;
                        }
                        break;

                    case "finish-training-barbarian":
                        // Both counts must reach 20. With TotalUnit 20 and TrainedUnit 12, the
                        // step stays open.
                        if (TotalUnit < 20 || TrainedUnit < 20)
                        {
                            buttonFilter = UIObjectInfo.ButtonType.TRAIN_TROOPS;

                            List<TileObject> list = GetTileObjectByType(TileObject.Type.BARRACK);
                            if (list != null && list.Count > 0)
                            {
                                // The barrack is re-selected only when no popup is open, so an
                                // open popup is not disturbed. tileFilter is still set either way.
                                if (UIPopup.listOpeningPopup.Count == 0)
                                {
                                    list[0].SetState(TileObject.State.SELECTING);
                                }
                                tileFilter = list[0];
                            }
                            return;
                        }
                        break;

                    case "destroy-army-camp":
                        if (!Director.Instance.IsGameScreen())
                        {
                            return;
                        }
                        
                        // Hides the object named by the step's "clear-screen" parameter, if any.
                        EnableObject(false);

                        // The lookup result is used without a null check, so this MainUI path must
                        // exist in the scene whenever the case runs.
                        GameObject mainUI = GameObject.Find(
                            string.Format("{0}/{1}/{2}/{3}/{4}/{5}",
                                "GameScreen",
                                "GameScreenUI",
                                "Camera",
                                "Anchor",
                                "Panel",
                                "MainUI")
                            );

                        Transform mainUIRoot = mainUI.transform;

                        // First run: the bottom-left group is shown with its cup, mail and clan
                        // war buttons hidden. Until 20 troops are both queued and trained, the
                        // player is steered to the barrack's TRAIN_TROOPS button with the arrow
                        // hidden. After that the arrow points at attack. The step stays open in
                        // both branches.
                        if (IsLevel02Played == false)
                        {
                            UISetActive(mainUIRoot.Find("BottomLeft").gameObject, true);

                            UISetActive(mainUIRoot.Find("BottomLeft/BtnCup").gameObject, false);
                            UISetActive(mainUIRoot.Find("BottomLeft/BtnMail").gameObject, false);
                            UISetActive(mainUIRoot.Find("BottomLeft/BtnClanWar").gameObject, false);

                            if (CurrentActionParams.ContainsKey("music"))
                            {
                                var music = (string)CurrentActionParams["music"];
                                if (!string.IsNullOrEmpty(music))
                                {
                                    StartCoroutine(_SwitchMusic(music, true));
                                }
                            }

                            if (TotalUnit < 20 || TrainedUnit < 20)
                            {
                                buttonFilter = UIObjectInfo.ButtonType.TRAIN_TROOPS;

                                List<TileObject> list = GetTileObjectByType(TileObject.Type.BARRACK);
                                if (list != null && list.Count > 0)
                                {
                                    list[0].SetState(TileObject.State.SELECTING);
                                    tileFilter = list[0];
                                }

                                ShowHighlightArrow(null, false, null, true);
                            }
                            else
                            {
                                ShowHighlightArrow("attack", true, null, true);
                            }

                            IsShowTutorialHand = true;
                            return;
                        }
                        else
                        {
                            // After level two has been played, the bottom-left group and its
                            // attack, cup and mail buttons are hidden, then the filter is cleared
                            // and the step finishes.
                            UISetActive(mainUIRoot.Find("BottomLeft").gameObject, false);
                            UISetActive(mainUIRoot.Find("BottomLeft/BtnAttack").gameObject, false);

                            UISetActive(mainUIRoot.Find("BottomLeft/BtnCup").gameObject, false);
                            UISetActive(mainUIRoot.Find("BottomLeft/BtnMail").gameObject, false);
                        }

                        buttonFilter = null;
                        break;

                    // Opens the first-start popup with input off and routes its continue action by
                    // name to OnSetUsername on this object. The step stays open.
                    case "enter-username":
                        UIPopup.Instance.SetContent(UIPopup.PopupType.FIRST_START_SCREEN, null, null);
                        UIPopup1stStart popUp1StStart = UIPopup.Instance.popup1stStart.GetComponent<UIPopup1stStart>();
                        popUp1StStart.SetInput(false);
                        popUp1StStart.onContinueClickedHandler = this.gameObject;
                        popUp1StStart.onContinueClickedFunction = "OnSetUsername";
                        return;

                    // Puts a hint arrow on every town hall and zooms to the first one, then
                    // finishes at once. buttonFilter is cleared only when at least one town hall
                    // exists.
                    case "highlight-diwan":
                        {
                            tileObjs = GetTileObjectByType(TileObject.Type.TOWN_HALL);
                            for (int j = 0; j < tileObjs.Count; j++)
                            {
                                tileObjs[j].ShowBuildingHintArrow(true);

                                if (j == 0)
                                {
                                    ZoomIn(tileObjs[j].transform.position, 200);
                                    buttonFilter = null;
                                }
                            }
                            break;
                        }


                    // Removes the hint arrow from every town hall and finishes.
                    case "unhighlight-diwan":
                        {
                            tileObjs = GetTileObjectByType(TileObject.Type.TOWN_HALL);
                            for (int j = 0; j < tileObjs.Count; j++)
                            {
                                tileObjs[j].ShowBuildingHintArrow(false);
                            }
                            break;
                        }


                    // Restricts input to UPGRADE_GOLD on the first town hall and always stays
                    // open. No completion check is made here.
                    case "upgrade-diwan":
                        buttonFilter = UIObjectInfo.ButtonType.UPGRADE_GOLD;

                        List<TileObject> list11 = GetTileObjectByType(TileObject.Type.TOWN_HALL);
                        if (list11 != null && list11.Count > 0)
                        {
                            tileFilter = list11[0];
                            list11[0].ShowBuildingHintArrow(true);
                        }
                        return;

                    // The step finishes once the first town hall is level 2 or higher and not
                    // upgrading. For example, a level 1 hall that is upgrading is selected and the
                    // step stays open, while a level 2 hall that is idle breaks to FinishedAction.
                    // With no town hall the step stays open.
                    case "finish-upgrading-diwan":
                        buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;

                        List<TileObject> list12 = GetTileObjectByType(TileObject.Type.TOWN_HALL);
                        if (list12 != null && list12.Count > 0)
                        {
                            if (list12[0].level >= 2 && !list12[0].isUpgrading)
                            {
                                break;
                            }

                            list12[0].SetState(TileObject.State.SELECTING);
                            tileFilter = list12[0];
                        }
                        return;


                    // Hides both bottom corner groups of MainUI and points the arrow at the
                    // achievements target. The step stays open.
                    case "highlight-achievements":
                        GameObject mainUI1 = GameObject.Find(
                          string.Format("{0}/{1}/{2}/{3}/{4}/{5}",
                              "GameScreen",
                              "GameScreenUI",
                              "Camera",
                              "Anchor",
                              "Panel",
                              "MainUI")
                          );

                        UISetActive(mainUI1.transform.Find("BottomLeft").gameObject, false);
                        UISetActive(mainUI1.transform.Find("BottomRight").gameObject, false);

                        ShowHighlightArrow("highlight-achievements", true, null, true);
                        return;

                    // Turns off the train-troops hint, points at attack and unlocks the given
                    // campaign map. The step stays open.
                    case "show-colonial-fort":
                        ShowTrainTroopsHintArrow = false;
                        ShowHighlightArrow("attack", true, null, true);
                        CampaignManager.UnlockMap(11);
                        buttonFilter = null;
                        return;
                    // Same as show-colonial-fort, but unlocks a different map index.
                    case "show-revenge":
                        ShowTrainTroopsHintArrow = false;
                        ShowHighlightArrow("attack", true, null, true);
                        CampaignManager.UnlockMap(20);
                        buttonFilter = null;
                        return;
                }

                // Reached only through a break, that is, when the goal is already met or the
                // action needs no player input.
                FinishedAction();
            }
        }
    }

    /// <summary>
    /// Opens the comic confirm popup, passing a one-element object array whose element is null.
    /// </summary>
    private void ConfimMessage()
    {
        UIPopup.Instance.SetContent(UIPopup.PopupType.COMIC_CONFIRM, null, new object[1]);
    }

    /// <summary>
    /// numUnit is both the count of tutorial units still alive and the index into units. After the
    /// decrement, the launcher aims at units[numUnit]. With three units, the first death aims at
    /// units[2], the second at units[1], and the third ends the fight.
    /// </summary>
    public void UnitDie()
    {
        numUnit--;
        if (numUnit <= 0)
        {
            // End of fight: stops the cannon tutorial, finishes the step, zooms back to the town
            // hall, tells the screen the tutorial fight is over and stops camera following.
            javelineLauncher.EndShootTutorial();
            FinishedAction();

            List<TileObject> list = GetTileObjectByType(TileObject.Type.TOWN_HALL);
            if (list != null && list.Count > 0)
            {
                ZoomIn(list[0].transform.position, 200);
            }

            Director.Instance.currentScreen.FinishTutorialFight();

            GameScreen gameScreen = Director.Instance.currentScreen as GameScreen;
            if (gameScreen != null)
            {
                gameScreen.gameCamera.StopFollowObject();
            }
        }
        else
        {
            StartCoroutine(javelineLauncher.SetTargetSoldier(units[numUnit], 0f));
        }
    }

    /// <summary>
    /// Sets up the scripted first fight. The music is swapped to battle music and the startup music
    /// flag is set. The first cannon becomes the launcher, so at least one cannon must exist. Then
    /// numUnit soldiers are spawned and stored in units, which must hold at least numUnit entries.
    /// _WaitSoldier is started last, after every unit is in place.
    /// </summary>
    private void StartFirstBattle()
    {
        lock (this)
        {
            AudioManager.Instance.StopAllMusic();
            AudioManager.Instance.ReleaseThemes();
            AudioManager.Instance.PlayBattleMusic("start_battle");

            GameMusicManager.skipStartupMusic = true;

            javelineLauncher = GetTileObjectByType(TileObject.Type.CANNON)[0] as Cannon;
            javelineLauncher.StartTutorial();

            Vector3 spawnPoint = Director.Instance.CurrentScreen.GetUnitTutorialPos();

            // Prepare units attack
            for (int i = 0; i < numUnit; ++i)
            {
                // The same index 35 selects both the pooled prefab and the character Init, so the
                // two must stay in step.
                Transform trans = MyPoolManager.Spawn(SoldierReference.prefabNames[35], false, true);
                trans.gameObject.AddComponent<UIPanel>();
                DortefenCharacter character = trans.GetComponent<DortefenCharacter>();
                character.Init(35, 1);

                UnitTutorial unit1st = trans.gameObject.AddComponent<UnitTutorial>();
                trans.parent = Director.Instance.currentScreen.gameObject.transform;

                // Each unit is offset by 5 on x and z from the tutorial spawn point. For example,
                // i = 2 gives (x + 10, y, z + 10), forming a diagonal line.
                unit1st.Init(new Vector3(spawnPoint.x + i * 5, spawnPoint.y, spawnPoint.z + i * 5), javelineLauncher, character, this,1);

                units[i] = unit1st;
            }
            Director.Instance.currentScreen.RunBackVillager();

            StartCoroutine(_WaitSoldier());
        }
    }

    /// <summary>
    /// Applies the current step's display parameters. The target object comes from "button-target",
    /// or else from "tween-target". The text object comes from "text-target". The caption is the
    /// raw "text" unless a localized text id is present, which overrides it. A delay between 1 and
    /// 60 seconds schedules FinishedTween.
    /// </summary>
    private void Tween()
    {
        lock (this)
        {
            GameObject go = null;
            GameObject goText = null;
            string text = null;
            string textID = null;
            int delay = 0;

            if (CurrentActionParams.ContainsKey("button-target"))
            {
                string uiTarget = (string)CurrentActionParams["button-target"];
                go = Find(uiTarget);
            }
            else if (CurrentActionParams.ContainsKey("tween-target"))
            {
                string uiTarget = (string)CurrentActionParams["tween-target"];
                go = Find(uiTarget);
            }

            if (CurrentActionParams.ContainsKey("text-target"))
            {
                string textTarget = (string)CurrentActionParams["text-target"];
                goText = Find(textTarget);
            }

            if (CurrentActionParams.ContainsKey("text"))
            {
                text = (string)CurrentActionParams["text"];
            }

            // Tween2 makes this one call read "text-id2" instead of "text-id", then resets itself,
            // so the next call goes back to "text-id".
            if (Tween2)
            {
                if (CurrentActionParams.ContainsKey("text-id2"))
                {
                    textID = (string)CurrentActionParams["text-id2"];
                }
                Tween2 = false;
            }
            else
            { 
            if (CurrentActionParams.ContainsKey("text-id"))
            {
                textID = (string)CurrentActionParams["text-id"];
            }
            }
            if (CurrentActionParams.ContainsKey("delay"))
            {
                // JSON numbers are read as long, so the value is unboxed as long before narrowing
                // to int. Values outside 0 to 60 become 0. For example, a delay of 90 schedules
                // nothing, and the step waits for another trigger.
                delay = (int)(long)CurrentActionParams["delay"];
                if (delay < 0 || delay > 60)
                {
                    delay = 0;
                }
            }

            if (go != null)
            {
                
                BoxCollider boxCollider = go.GetComponent<BoxCollider>();
                if (boxCollider != null)
                {
                    // The target's collider is enabled only when the current action is named
                    // "Tween". For any other action the collider is switched off.
                    boxCollider.enabled = (CurrentActionName == "Tween");
                }

                UIButtonMessage uiButtonMsg = go.GetComponent<UIButtonMessage>();
                if (uiButtonMsg != null)
                {
                    // A click on the target is routed by name to SkipAction on this object.
                    uiButtonMsg.target = this.gameObject;
                    uiButtonMsg.functionName = "SkipAction";

                    // With "button-id" set, the collider is resized to 50 by 15 on non-tablet
                    // devices. The target must have a "Label" child, because its Transform is used
                    // without a null check. Its text comes from localization, at font size 40 for
                    // "Arab" and 50 otherwise.
                    if (CurrentActionParams.ContainsKey("button-id"))
                    {
                        boxCollider = uiButtonMsg.GetComponent<BoxCollider>();
                        if (boxCollider != null && !Global.isTablet)
                        {
                            boxCollider.size = new Vector3(50f, 15f);
                        }

                        UILabel label = go.transform.Find("Label").GetComponent<UILabel>();
                        if (label != null)
                        {
                            label.text = Localization.instance.Get((string)CurrentActionParams["button-id"]);
                            if (Localization.instance.currentLanguage == "Arab")
                            {
                                label.fontSize = 40;
                            }
                            else
                            {
                                label.fontSize = 50;
                            }
                        }
                    }
                }
            }
            if (goText != null)
            {
               
                // A localized textID replaces any raw "text" and gets its ~key~ tokens substituted
                // here. The label assignment below substitutes again, which also covers raw text.
                if (!string.IsNullOrEmpty(textID))
                {
                    text = Localization.instance.Get(textID);
                    text = ProcessEnvironmentParams(text);
                }
                if (!string.IsNullOrEmpty(text))
                {
                    // Reversed text is drawn slightly larger: 0.07 against 0.06 on tablets, and
                    // 0.075 against 0.065 on other devices.
                    if (Global.isTablet)
                    {
                        goText.transform.localScale = IsReversedText ? new Vector3(0.07f, 0.07f, 1) : new Vector3(0.06f, 0.06f, 1);
                    }
                    else
                    {
                        goText.transform.localScale = IsReversedText ? new Vector3(0.075f, 0.075f, 1) : new Vector3(0.065f, 0.065f, 1);
                    }

                    UILabel label = goText.GetComponent<UILabel>();
                    if (label != null)
                    {
                        label.text = ProcessEnvironmentParams(text);
                        if (Localization.instance.currentLanguage == "Arab")
                        {
                            label.fontSize = 40;
                        }
                        else
                        {
                            label.fontSize = 50;
                        }
                    }
                    // Refreshes this object's UIPanel, when it has one, after the label text and
                    // scale change.
                    UIPanel panel = this.gameObject.GetComponent<UIPanel>();
                    if (panel != null)
                    {
                        panel.Refresh();
                    }
                }
            }
            // With delay 0, the step is not finished by timer. Invoke calls FinishedTween by name
            // after the delay in seconds.
            if (delay > 0)
            {
                Invoke("FinishedTween", delay);
            }
        }
    }

    /// <summary>
    /// Shows or hides the object named by "clear-screen". It does nothing when the key or the
    /// object is missing.
    /// </summary>
    private void EnableObject(bool state)
    {
        lock (this)
        {
            if (CurrentActionParams.ContainsKey("clear-screen"))
            {
                string target = (string)CurrentActionParams["clear-screen"];
                GameObject go = Find(target);
                if (go != null)
                {
                    go.SetActive(state);
                }
            }
        }
    }

    /// <summary>
    /// Called by name from Tween's Invoke. It resets the UITweener on "tween-target", not on
    /// "button-target", then finishes the step.
    /// </summary>
    private void FinishedTween()
    {
        lock (this)
        {
            if (CurrentActionParams.ContainsKey("tween-target"))
            {
                string uiTarget = (string)CurrentActionParams["tween-target"];
                GameObject go = Find(uiTarget);
                if (go != null)
                {
                    UITweener uiTween = go.GetComponent<UITweener>();
                    if (uiTween != null)
                    {
                        uiTween.Reset();
                    }
                }
            }
            FinishedAction();
        }
    }

    /// <summary>
    /// Starts the music switch when a non-empty "music" value is present. It finishes the step
    /// immediately, without waiting for the coroutine.
    /// </summary>
    private void PlayMusic()
    {
        lock (this)
        {
            if (CurrentActionParams.ContainsKey("music"))
            {
                string music = (string)CurrentActionParams["music"];
                if (!string.IsNullOrEmpty(music))
                {
                    StartCoroutine(_SwitchMusic(music, false));
                }
            }
            FinishedAction();
        }
    }

    /// <summary>
    /// Resolves a slash-separated path first under this object and then under ChapterGameObject. It
    /// returns null when neither has it, or when ChapterGameObject is null.
    /// </summary>
    private GameObject Find(string name)
    {
        Transform trans = transform.Find(name);
        if (trans != null)
        {
            return trans.gameObject;
        }
        else
        {
            if (ChapterGameObject != null)
            {
                trans = ChapterGameObject.transform.Find(name);
                return trans != null ? trans.gameObject : null;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a new list every time: the tiles from ObjectManager whose type matches, or an empty
    /// list when there are none. Callers can test Count without a null check.
    /// ObjectManager.Instance must already exist.
    /// </summary>
    public static List<TileObject> GetTileObjectByType(TileObject.Type type)
    {
        List<TileObject> tileObjects = ObjectManager.Instance.GetTileObjects;

        if (tileObjects != null && tileObjects.Count > 0)
        {
            return tileObjects.Where(tile => (tile.type == type)).ToList<TileObject>();
        }

        return new List<TileObject>();
    }

    /// <summary>
    /// Replaces every ~key~ token with its value from Environments. For example, with gold mapped
    /// to "500", "You have ~gold~" becomes "You have 500". Tokens with no matching key are left as
    /// they are.
    /// </summary>
    private string ProcessEnvironmentParams(string str)
    {
        foreach (string key in Environments.Keys)
        {
            str = str.Replace(string.Format("~{0}~", key), Environments[key]);
        }

        return str;
    }

    /// <summary>
    /// A null preference value is returned as an empty string.
    /// </summary>
    public static string ReadKeyString(string key)
    {
        string str = MyAndroidPlugins.SharedPreferencesGetString(key);
        return str == null ? string.Empty : str;
    }

    public static void WriteKeyString(string key, string value)
    {
        MyAndroidPlugins.SharedPreferencesSet(key, value);
    }

    /// <summary>
    /// An empty stored value counts as absent, which matches RemoveKeyString writing an empty
    /// string instead of deleting the key.
    /// </summary>
    public static bool ExistKeyString(string key)
    {
        return !string.IsNullOrEmpty(MyAndroidPlugins.SharedPreferencesGetString(key));
    }

    public static void RemoveKeyString(string key)
    {
        MyAndroidPlugins.SharedPreferencesSet(key, string.Empty);
    }

    /// <summary>
    /// If ObjectManager is not ready yet, it calls itself again after NextActionInvoked seconds,
    /// retrying until the manager exists. Then it locks every movable tile.
    /// </summary>
    private void DisableMoveTile()
    {
        lock (this)
        {
            if (ObjectManager.Instance == null)
            {
                Invoke("DisableMoveTile", NextActionInvoked);
                return;
            }
            EnableMoveTile(false);
        }
    }

    /// <summary>
    /// With state true, it disables the select button of every campaign level from 1 to 50 except
    /// current, greying it and muting its message. With state false, it re-enables all of them,
    /// current included. Levels above 50 and missing nodes are left untouched.
    /// </summary>
    private void SaveLevelState(bool state, Transform uiCampaign, int current)
    {
        string selectButtonPath = "Right/MapPosition/SingleMap/MapNodes/Level_{0}/CampaignNode/Unlocked/Selected/Button";
        if (state)
        {
            for (int i = 1; i <= 50; i++)
            {
                if (i == current)
                {
                    continue;
                }

                Transform go = uiCampaign.Find(string.Format(selectButtonPath, i));
                if (go != null)
                {
                    UIButton btn = go.GetComponent<UIButton>();
                    if (btn != null)
                    {
                        btn.isEnabled = false;
                        btn.disabledColor = Color.gray;
                    }
                    UIButtonMessage btnMsg = go.GetComponent<UIButtonMessage>();
                    if (btnMsg != null)
                    {
                        btnMsg.enabled = false;
                    }
                }
            }
        }
        else
        {
            for (int i = 1; i <= 50; i++)
            {
                Transform go = uiCampaign.Find(string.Format(selectButtonPath, i));
                if (go != null)
                {
                    UIButton btn = go.GetComponent<UIButton>();
                    if (btn != null)
                    {
                        btn.isEnabled = true;
                        btn.disabledColor = Color.gray;
                    }
                    UIButtonMessage btnMsg = go.GetComponent<UIButtonMessage>();
                    if (btnMsg != null)
                    {
                        btnMsg.enabled = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the material colour to white with alpha `from` immediately, then uses LeanTween to fade
    /// alpha to `to` over `time` seconds. When a complete callback is given, it is passed as
    /// onComplete in the argument hashtable. The object must have a Renderer, and reading
    /// Renderer.material gives that renderer its own material instance.
    /// </summary>
    public static void TweenAlpha(GameObject go, float from, float to, float time = 1, System.Action complete = null)
    {
        Material material = go.GetComponent<Renderer>().material;
        material.SetColor("_Color", new UnityEngine.Color(1, 1, 1, from));
        if (complete != null)
        {
            Hashtable arg = new Hashtable();
            arg.Add("onComplete", complete);
            LeanTween.alpha(go, to, time, arg);
        }
        else
        {
            LeanTween.alpha(go, to, time);
        }
    }

    /// <summary>
    /// Obstacles, graves, and clan castles at level 0 or below are always made immovable, whatever
    /// the state. Every other tile takes the state.
    /// </summary>
    private void EnableMoveTile(bool state)
    {
        lock (this)
        {
            List<TileObject> tileObjects = ObjectManager.Instance.GetTileObjects;

            if (tileObjects != null && tileObjects.Count > 0)
            {
                for (int i = 0; i < tileObjects.Count; i++)
                {
                    if (tileObjects[i].IsObstacle() || tileObjects[i].IsGrave() || (tileObjects[i].type == TileObject.Type.CLAN_CASTLE && tileObjects[i].level <= 0))
                    {
                        tileObjects[i].canMove = false;
                        continue;
                    }

                    tileObjects[i].canMove = state;
                }
            }
        }
    }

    /// <summary>
    /// Toggles the flying-text camera and, in each of the resources, defenses and army shop panels,
    /// the NotMatchRequire marker on every item. GameObject.Find returns only active objects, so
    /// any inactive panel is skipped.
    /// </summary>
    private void EnableShopRequirement(bool state)
    {
        lock (this)
        {
            GameObject go = GameObject.Find(string.Format("{0}/{1}/{2}",
                "GameScreen",
                "GameScreenUI",
                "HUDFlyingTextCamera")
                );

            if (go != null)
            {
                go.SetActive(state);
            }

            go = GameObject.Find(string.Format("{0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}/{8}",
                "GameScreen",
                "GameScreenUI",
                "Camera",
                "Anchor",
                "Panel",
                "UIShopResources",
                "Anchor",
                "Container",
                "Panel")
                );

            if (go != null)
            {
                for (int i = 0; i < go.transform.childCount; i++)
                {
                    Transform tb = go.transform.GetChild(i).Find(string.Format("{0}/{1}/{2}", "Display", "FrontDisplay", "NotMatchRequire"));
                    if (tb != null)
                    {
                        tb.gameObject.SetActive(state);
                    }
                }
            }

            go = GameObject.Find(string.Format("{0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}/{8}",
                "GameScreen",
                "GameScreenUI",
                "Camera",
                "Anchor",
                "Panel",
                "UIShopDefenses",
                "Anchor",
                "Container",
                "Panel")
                );

            if (go != null)
            {
                for (int i = 0; i < go.transform.childCount; i++)
                {
                    Transform tb = go.transform.GetChild(i).Find(string.Format("{0}/{1}/{2}", "Display", "FrontDisplay", "NotMatchRequire"));
                    if (tb != null)
                    {
                        tb.gameObject.SetActive(state);
                    }
                }
            }

            go = GameObject.Find(string.Format("{0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}/{8}",
                "GameScreen",
                "GameScreenUI",
                "Camera",
                "Anchor",
                "Panel",
                "UIShopArmy",
                "Anchor",
                "Container",
                "Panel")
                );

            if (go != null)
            {
                for (int i = 0; i < go.transform.childCount; i++)
                {
                    Transform tb = go.transform.GetChild(i).Find(string.Format("{0}/{1}/{2}", "Display", "FrontDisplay", "NotMatchRequire"));
                    if (tb != null)
                    {
                        tb.gameObject.SetActive(state);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Looks up "BtnSkip" only while nothing is cached. Once found, it is stored in btnSkipAction
    /// and its click is routed by name to SkipAll. Later calls only toggle its visibility. When the
    /// button is not found, the call returns and the lookup is tried again next time.
    /// </summary>
    private void EnableSkip(bool state)
    {
        lock (this)
        {
            if (btnSkipAction == null)
            {
                GameObject go = Find("BtnSkip");
                btnSkipAction = go != null ? go : null;

                if (btnSkipAction == null)
                {
                    return;
                }

                UIButtonMessage btnMsg = btnSkipAction.GetComponent<UIButtonMessage>();
                if (btnMsg != null)
                {
                    btnMsg.target = this.gameObject;
                    btnMsg.functionName = "SkipAll";
                }
            }

            if (btnSkipAction != null)
            {
                UISetActive(btnSkipAction, state);
            }
        }
    }

    /// <summary>
    /// Maps object paths to the active state each should get. Paths that Find cannot resolve are
    /// skipped.
    /// </summary>
    private void ResetState(Dictionary<string, bool> states)
    {
        lock (this)
        {
            foreach (string stateKey in states.Keys)
            {
                GameObject go = Find(stateKey);
                if (go)
                {
                    go.SetActive(states[stateKey]);
                }
            }
        }
    }

    /// <summary>
    /// Works only when the current screen is a GameScreen. The camera moves on the ground plane
    /// using x and z, and y is ignored.
    /// </summary>
    private void ZoomIn(Vector3 position, float size = 200)
    {
        lock (this)
        {
            GameScreen gameScreen = Director.Instance.currentScreen as GameScreen;
            if (gameScreen != null)
            {
                gameScreen.gameCamera.ImpulseTo(position.x, position.z, size);
            }
        }
    }

    /// <summary>
    /// Makes the GameScreen camera follow the transform with size 200. It does nothing on other
    /// screens.
    /// </summary>
    private void Follow(Transform trans)
    {
        lock (this)
        {
            GameScreen gameScreen = Director.Instance.currentScreen as GameScreen;
            if (gameScreen != null)
            {
                gameScreen.gameCamera.FollowObject(trans, 200,true);
            }
        }
    }

    /// <summary>
    /// Locks on the type object, the same lock Load takes, so a save never reads ChapterManagerData
    /// halfway through a load.
    /// </summary>
    public static JSONObject Save()
    {
        lock(typeof(ChapterManager))
        {
            return ChapterManagerData;
        }
    }

    /// <summary>
    /// A pending ChapterManagerTemp takes precedence over the loaded data. It is applied once and
    /// then cleared, so the next Load uses its own data.
    /// </summary>
    public static void Load(JSONObject data)
    {
        lock(typeof(ChapterManager))
        {
            ChapterManagerData = data;
            if(ChapterManagerTemp != null)
            {
                ChapterManagerData = ChapterManagerTemp;
                ChapterManagerTemp = null;
            }
        }
    }
}
