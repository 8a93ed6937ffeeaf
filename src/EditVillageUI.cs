/*
 * Runs the edit screen where the player arranges the village's movable buildings into a numbered
 * layout. Init must run first, since it sets Instance, binds the buttons and loads the holder
 * prefab. Open loads the saved layout map. It then puts each movable building either on its saved
 * tile or into a holder in a scrollable tray grid. Taking a building from the tray goes through
 * MoveBuilding, after which Update follows the single touch and snaps the building until the
 * finger lifts. Two counters track how many movable buildings sit off the map; they drive the
 * remove-all and save buttons. Save and cancel both end in Close, which destroys the holders and
 * this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class EditVillageUI : MonoBehaviour
{

    /// <summary>
    /// Init routes each button's message to this object by method name, so EventSave, EventCancel,
    /// EventRemoveAll and EventSetEraseMode are reached even though they are private.
    /// </summary>
    public UIButtonMessage btnSave;
    /// <summary>
    /// Switches the save button caption between the BtnSave key and the
    /// EditVillageUI_BtnFinishLater key, depending on whether every building is placed.
    /// </summary>
    public UILocalize btnSaveLocalize;
    public UIButtonMessage btnCancel;
    public UIButtonMessage btnRemoveAll;
    public UIButtonMessage btnEraseMode;
    public UILabel eraseModeLabel;
    /// <summary>
    /// Highlight frame that is visible only while erase mode is on; SetEraseMode toggles it.
    /// </summary>
    public GameObject btnEraseModeActive;
    /// <summary>
    /// Tray of BuildingHolderScript children; listBuildings holds the same holders. When there are
    /// more holders than fit, the pivot switches to Left so the list can scroll; otherwise it is
    /// centered.
    /// </summary>
    public UIGrid buildingGrid;
    /// <summary>
    /// Re-initialised each time the grid pivot is switched to Left, so the scrolled row lines up
    /// with the panel edge.
    /// </summary>
    public UIAnchor buildingGridAnchor;
    public UIScrollView buildingScrollView;
    public UIWidget backgroundWidget;
    /// <summary>
    /// Shown while at least one building waits in the tray, hidden once all are placed.
    /// </summary>
    public GameObject dragInstruction;
    public UILabel title;

    [HideInInspector]
    public bool isDraggingBuilding = false;
    [HideInInspector]
    public bool shouldRemoveDraggingObject = false;
    [HideInInspector]
    public bool isEraseMode = false;

    /// <summary>
    /// Scratch references reused by several methods. Loops such as GetBuildingHolder and
    /// AddBuildingToList overwrite them, so their value means nothing between calls.
    /// </summary>
    private Transform tempTrans;
    private BuildingHolderScript tempBuildingHolderScript;
    private GameObject temBuildingHolderPrefab;
    private TileObject tempBuilding;

    /// <summary>
    /// Number of holder slots visible without scrolling. Open recomputes it as floor(panel width /
    /// itemWidth); for example, a 1000-wide panel gives floor(1000/120) = 8.
    /// </summary>
    private int maxEmptyItem = 8;
    private int itemWidth = 120;
    /// <summary>
    /// Set on the first AddBuildingToList call, including the calls Open makes during setup.
    /// Cleared only when RemoveFromBuildingList finds the tray empty. While it is set, saving an
    /// active layout is refused.
    /// </summary>
    private bool isFinishLater = false;
    /// <summary>
    /// Layouts with index 4 and above count as war layouts in IsWarLayout.
    /// </summary>
    private int layoutIndex;
    /// <summary>
    /// Marks the edit as changed. It decides whether cancel and save ask for confirmation, and
    /// whether SaveLayout sends the layout to the server.
    /// </summary>
    private bool shouldDisplayCancelPopup = false;
    /// <summary>
    /// Holders in grid order, including the empty filler holders that keep the tray row full.
    /// </summary>
    private List<BuildingHolderScript> listBuildings = new List<BuildingHolderScript>();
    private int currentFingerId = -1;
    /// <summary>
    /// Saved positions keyed by building uId. SaveLayout rebuilds it from the buildings that are on
    /// the map.
    /// </summary>
    private Dictionary<string, VillageLayout.BuildingPosition> layoutMap = new Dictionary<string, VillageLayout.BuildingPosition>();
    private EditingWallManager editingWallManager;

    /// <summary>
    /// Count of buildings with CanMoveInEditMode, tallied in SetUpBuildingsByLayout.
    /// currentUnplaceBuilding goes up in AddBuildingToList and down in MoveBuilding; when the two
    /// are equal, every movable building is in the tray.
    /// </summary>
    private int moveableBuildingCount = 0;
    private int currentUnplaceBuilding = 0;
    /// <summary>
    /// Cache the greyed state of the buttons, so the GrayScale calls run only when that state
    /// changes.
    /// </summary>
    private bool grayScaledRemoveAll = false;
    private bool grayScaleSaveButton = false;

    /// <summary>
    /// Building taken from the tray that is being dragged or has not yet been dropped on a valid
    /// tile; selectedBuildingHolder is the holder it came from.
    /// </summary>
    private TileObject selectedBuilding;
    private BuildingHolderScript selectedBuildingHolder;
    [HideInInspector]
    public bool currentObjectPlaced = true;

    /// <summary>
    /// Screen camera cached by MoveBuilding, so Update can convert the touch point to world space.
    /// </summary>
    private Camera cam;
    private Vector3 currentDraggingPosition;
    private Tile currentDraggingTile;

    public bool ShouldDisplayCancelPopup
    {
        get
        {
            return this.shouldDisplayCancelPopup;
        }
        set
        {
            this.shouldDisplayCancelPopup = value;
        }
    }

    /// <summary>
    /// Assigned in Init. The static RestoreBuildingsToActiveLayout reads it to learn whether the
    /// current layout is a war layout.
    /// </summary>
    public static EditVillageUI Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Sets up the singleton, the holder prefab and the button targets once. Open can then be
    /// called for a chosen layout.
    /// </summary>
    public void Init()
    {
        EditVillageUI.Instance = this;
        temBuildingHolderPrefab = Resources.Load("Prefabs/Screens/UI/EditVillageUI/BuildingHolder") as GameObject;

        btnSave.target = gameObject;
        btnSave.functionName = "EventSave";

        btnCancel.target = gameObject;
        btnCancel.functionName = "EventCancel";

        btnRemoveAll.target = gameObject;
        btnRemoveAll.functionName = "EventRemoveAll";

        btnEraseMode.target = gameObject;
        btnEraseMode.functionName = "EventSetEraseMode";

        // When Localization reports language code 1, the four buttons move to two rows at y 254
        // and 173, their sprites become 70 high and the erase frame becomes 76 high. Other
        // languages keep the prefab layout.
        if (Localization.GetLanguageCode() == 1)
        {
            btnSave.transform.localPosition = new Vector3(btnSave.transform.localPosition.x, 254, btnSave.transform.localPosition.z);
            btnSave.GetComponent<UISprite>().height = 70;

            btnCancel.transform.localPosition = new Vector3(btnCancel.transform.localPosition.x, 173, btnCancel.transform.localPosition.z);
            btnCancel.GetComponent<UISprite>().height = 70;

            btnRemoveAll.transform.localPosition = new Vector3(btnRemoveAll.transform.localPosition.x, 254, btnRemoveAll.transform.localPosition.z);
            btnRemoveAll.GetComponent<UISprite>().height = 70;

            btnEraseMode.transform.localPosition = new Vector3(btnEraseMode.transform.localPosition.x, 173, btnEraseMode.transform.localPosition.z);
            btnEraseMode.GetComponent<UISprite>().height = 70;

            btnEraseMode.transform.Find("ActiveFrame").GetComponent<UISprite>().height = 76;
        }

        listBuildings.Clear();
    }

    public void Open(int layoutIndex)
    {
        // Reset before setup, because SetUpBuildingsByLayout may set it again when it finds
        // blocked buildings.
        shouldDisplayCancelPopup = false;
        SetEraseMode(false);

        // Both counters restart at zero. SetUpBuildingsByLayout counts movable buildings and
        // AddBuildingToList increments the unplaced count as it fills the tray.
        moveableBuildingCount = 0;
        currentUnplaceBuilding = 0;

        //Layout
        this.layoutIndex = layoutIndex;
        layoutMap = UIPopupEditVillage.GetLayoutByIndex(this.layoutIndex);
        // No saved layout for this index gives an empty map, so every movable building goes to the
        // tray.
        if (layoutMap == null)
        {
            layoutMap = new Dictionary<string, VillageLayout.BuildingPosition>();
        }

        if (IsWarLayout(layoutIndex))
        {
            title.text = Localization.instance.Get("PopupMoveBlockedBuilding_Title_WarBase");
        }
        else
        {
            title.text = Localization.instance.Get("PopupMoveBlockedBuilding_Title");
        }

        //Unselect Current Object
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(false, false, false, false);
            ObjectManager.Instance.currentObject = null;
        }
        // Puts the object info panel into edit mode and hides it; Close switches it back with
        // InitForNormalMode.
        UIObjectInfo.Instance.InitForEditMode();
        UIObjectInfo.Instance.HideAll();

        UIManager.Instance.EnableChatPanel();

        //Setup UI
        backgroundWidget.ResetAndUpdateAnchors();
        buildingScrollView.panel.ResetAndUpdateAnchors();
        maxEmptyItem = Mathf.FloorToInt(buildingScrollView.panel.width / itemWidth);

        //Setup buildings
        SetUpBuildingsByLayout();
        // This counts holders, one per building type and level, not buildings; 3 cannons of one
        // level share one holder.
        int unPlacedBuildingLeft = buildingGrid.GetChildList().Count;
        // The drag hint is shown only if setup put at least one building in the tray.
        if (currentUnplaceBuilding == 0)
        {
            ShowHideDragInstruction(false);
        }
        else
        {
            ShowHideDragInstruction(true);
        }
        // Pads the tray with empty holders up to the visible slot count; for example, 3 holders
        // with 8 slots adds 5 empty ones.
        if (unPlacedBuildingLeft < maxEmptyItem)
        {
            unPlacedBuildingLeft = maxEmptyItem - unPlacedBuildingLeft;
            for (int i = 0; i < unPlacedBuildingLeft; i++)
            {
                tempTrans = NGUITools.AddChild(buildingGrid.gameObject, temBuildingHolderPrefab).transform;
                tempBuildingHolderScript = tempTrans.GetComponent<BuildingHolderScript>();
                tempBuildingHolderScript.InitEmpty();
                listBuildings.Add(tempBuildingHolderScript);
            }
        }
        // With more holders than slots the grid is left-pivoted for scrolling; otherwise it is
        // centered.
        if (listBuildings.Count > maxEmptyItem)
        {
            buildingGrid.pivot = UIWidget.Pivot.Left;
            buildingGrid.Reposition();
            buildingGridAnchor.Init();
        }
        else
        {
            buildingGrid.pivot = UIWidget.Pivot.Center;
            buildingGrid.Reposition();
        }
        // Drag start positions are cached only after Reposition, because they depend on the final
        // grid layout.
        UpdateGridChildCachePos();
        //Finish Setup UI
        HideObjectsForEditLayout();

        NGUITools.SetActive(btnEraseModeActive, false);

        Global.isEditMode = true;

        //Control, merge walls for editing
        GameObject tempObj = new GameObject("EditingWallManager", typeof(EditingWallManager));
        editingWallManager = tempObj.GetComponent<EditingWallManager>();
        editingWallManager.Init();

        Global.delayBetweenInitPrefab = 0f;

        ObjectManager.Instance.HighLightBlockPaths(true, true, 0.75f, 0.3f, 0.8f);

        // War layouts show the LEVEL5 background and others LEVEL1; RestoreBuildingsToActiveLayout
        // switches back to LEVEL1.
        if (IsWarLayout(layoutIndex))
        {
            Floor.Instance.SwitchBackground(Floor.BG_Type.LEVEL5);
        }
        else
        {
            Floor.Instance.SwitchBackground(Floor.BG_Type.LEVEL1);
        }
    }

    public void ShowHideDragInstruction(bool isActive)
    {
        NGUITools.SetActive(dragInstruction, isActive);
    }

    /// <summary>
    /// True when every movable building is in the tray.
    /// </summary>
    private bool IsAllBuildingRemoved()
    {
        return currentUnplaceBuilding == moveableBuildingCount;
    }

    /// <summary>
    /// Greys the remove-all button when nothing is left on the map to remove, and restores it
    /// otherwise. The cached flag avoids repeating the same GrayScale call.
    /// </summary>
    private void CheckAbleToRemoveAll()
    {
        if (currentUnplaceBuilding == moveableBuildingCount)
        {
            if (!grayScaledRemoveAll)
            {
                grayScaledRemoveAll = true;
                GrayScale.SetGrayScale(btnRemoveAll.gameObject, true);
            }
        }
        else
        {
            if (grayScaledRemoveAll)
            {
                grayScaledRemoveAll = false;
                GrayScaleNGUI.SetNormal(btnRemoveAll.gameObject, true);
            }
        }
    }

    /// <summary>
    /// Hides builders, civilians and trained units while editing; ShowObjectsAfterEditLayout undoes
    /// it in Close. The GameScreen cast is null on other screen types, which skips the unit step.
    /// </summary>
    private void HideObjectsForEditLayout()
    {
        if (Director.Instance.CurrentScreen.BuilderManager != null)
        {
            Director.Instance.CurrentScreen.BuilderManager.HideBuilderAndCivil(true);
        }

        GameScreen game = Director.Instance.CurrentScreen as GameScreen;
        if (game != null)
        {
            if (game.unitTrainingManager != null)
            {
                game.unitTrainingManager.HideUnit(true);
            }
        }
        game = null;
    }

    private void ShowObjectsAfterEditLayout()
    {
        if (Director.Instance.CurrentScreen.BuilderManager != null)
        {
            Director.Instance.CurrentScreen.BuilderManager.HideBuilderAndCivil(false);
        }

        GameScreen game = Director.Instance.CurrentScreen as GameScreen;
        if (game != null)
        {
            if (game.unitTrainingManager != null)
            {
                game.unitTrainingManager.HideUnit(false);
            }
        }
        game = null;
    }

    /// <summary>
    /// Counts holders that currently carry a building, skipping the filler holders.
    /// </summary>
    private int NumbBuildingHolderHasBuilding()
    {
        int num = 0;
        for (int i = 0; i < listBuildings.Count; i++)
        {
            if (!listBuildings[i].IsEmpty())
            {
                num++;
            }
        }
        return num;
    }

    /// <summary>
    /// Each holder stores its current grid position for dragging. Call this after any Reposition,
    /// or drags start from stale positions.
    /// </summary>
    private void UpdateGridChildCachePos()
    {
        for (int i = 0; i < listBuildings.Count; i++)
        {
            listBuildings[i].CachePositionForDrag();
        }
    }

    /// <summary>
    /// The layout being edited is the one the village currently uses; IsActiveWarLayout makes the
    /// same check against the war layout.
    /// </summary>
    public bool IsActiveLayout()
    {
        return layoutIndex == HUDUser.Instance.layout;
    }

    public bool IsActiveWarLayout()
    {
        return layoutIndex == HUDUser.Instance.warLayout;
    }

    /// <summary>
    /// Returns the first holder whose type and level match, or null when none does.
    /// </summary>
    public BuildingHolderScript GetBuildingHolder(TileObject.Type bType, int bLevel)
    {
        BuildingHolderScript bScript = null;
        for (int i = 0; i < listBuildings.Count; i++)
        {
            tempBuildingHolderScript = listBuildings[i];
            if (tempBuildingHolderScript.IsThisBuilding(bType, bLevel))
            {
                return tempBuildingHolderScript;
            }
        }
        return bScript;
    }

    /// <summary>
    /// Greys the save button and shows the finish-later caption. The flag makes repeated calls
    /// no-ops until something resets it.
    /// </summary>
    public void DisableSaveButton()
    {
        if (!grayScaleSaveButton)
        {
            grayScaleSaveButton = true;
            btnSaveLocalize.SetText("EditVillageUI_BtnFinishLater");
            GrayScale.SetGrayScale(btnSave.gameObject, true);
        }
    }

    /// <summary>
    /// For the active layout or active war layout, save is enabled only when the tray is empty. For
    /// other layouts save always stays enabled, and only the caption changes between save and
    /// finish later.
    /// </summary>
    public void CheckCanEnableSaveButton()
    {
        if (IsActiveLayout() || IsActiveWarLayout())
        {
            if (IsAllBuildingPlaced())
            {
                btnSaveLocalize.SetText("BtnSave");
                if (grayScaleSaveButton)
                {
                    grayScaleSaveButton = false;
                    GrayScaleNGUI.SetNormal(btnSave.gameObject, true);
                }
            }
            else
            {
                DisableSaveButton();
            }
        }
        else
        {
            if (IsAllBuildingPlaced())
            {
                btnSaveLocalize.SetText("BtnSave");
            }
            else
            {
                btnSaveLocalize.SetText("EditVillageUI_BtnFinishLater");
            }

            if (grayScaleSaveButton)
            {
                grayScaleSaveButton = false;
                GrayScaleNGUI.SetNormal(btnSave.gameObject, true);
            }
        }
    }

    /// <summary>
    /// Moves one building off the map into the tray. The holder is chosen in this order: a holder
    /// with the same type and level, whose quantity is updated; the first empty holder; or a new
    /// holder appended to the grid. isInit marks setup calls from Open, which neither flag a change
    /// nor move the building with a visible reposition.
    /// </summary>
    public void AddBuildingToList(TileObject building, int quantity, bool repositionNow = true, bool isInit = false, bool isRemoveAll = false, bool isFromUI = false, bool isRemoveMultiples = false)
    {
        if (!isInit)
        {
            shouldDisplayCancelPopup = true;
        }

        // The first call of a session switches the caption to finish later, and greys save only
        // for active layouts. Inactive layouts may be saved unfinished.
        if (!isFinishLater)
        {
            isFinishLater = true;
            btnSaveLocalize.SetText("EditVillageUI_BtnFinishLater");

            if (IsActiveLayout() || IsActiveWarLayout())
            {
                grayScaleSaveButton = true;
                GrayScale.SetGrayScale(btnSave.gameObject, true);
            }
        }

        // If the building being returned is the selected map object, it is unselected first. When
        // the call comes from the UI and it is also the dragged building, that reference is
        // dropped so it is not unselected twice below.
        if (ObjectManager.Instance.currentObject != null)
        {
            if (ObjectManager.Instance.currentObject == building)
            {
                ObjectManager.Instance.currentObject.UnSelect(false, false, false, true);

                if (isFromUI)
                {
                    if (selectedBuilding != null)
                    {
                        if (selectedBuilding == ObjectManager.Instance.currentObject)
                        {
                            selectedBuilding = null;
                        }
                    }
                }

                ObjectManager.Instance.currentObject = null;
            }
        }

        // A UI-driven return also drops whatever building was being dragged.
        if (isFromUI)
        {
            if (selectedBuilding != null)
            {
                selectedBuilding.UnSelect(false, false, false, true);
                selectedBuilding = null;
            }
        }

        currentUnplaceBuilding++;

        // Remove-all and setup add many buildings in a row, so their callers run
        // CheckAbleToRemoveAll once at the end instead of per building.
        if (!isRemoveAll && !isInit)
        {
            CheckAbleToRemoveAll();
        }

        BuildingHolderScript emptyHolder = null;
        for (int i = 0; i < listBuildings.Count; i++)
        {
            tempBuildingHolderScript = listBuildings[i];
            if (tempBuildingHolderScript.IsThisBuilding(building.type, building.level))
            {
                tempBuildingHolderScript.UpdateQuantity(building, quantity);
                // The third argument is true only when this addition leaves every movable building
                // in the tray; for example, with 5 movable buildings, it is true on the fifth.
                building.MoveOutOfViewForEditMode((repositionNow && !isInit), isInit, (currentUnplaceBuilding == moveableBuildingCount), isRemoveMultiples);
                // Stacking onto an existing holder needs no grid change, so this path returns
                // before the reposition and drag-hint steps.
                return;
            }
            else
            {
                if (emptyHolder == null && tempBuildingHolderScript.IsEmpty())
                {
                    emptyHolder = tempBuildingHolderScript;
                }
            }
        }

        if (emptyHolder != null)
        {
            emptyHolder.Init(building, quantity, isRemoveAll);

            if (!isRemoveAll)
            {
                // Holders filled by a single return get a millisecond-timestamp name; holders
                // filled during remove-all keep their names and are ordered later by
                // UpdateOrderInList.
                emptyHolder.transform.name = "E_" + Utils.UTCNowMilliseconds().ToString();
            }

            building.MoveOutOfViewForEditMode((repositionNow && !isInit), isInit, (currentUnplaceBuilding == moveableBuildingCount), isRemoveMultiples);

            if (repositionNow)
            {
                buildingGrid.Reposition();
                UpdateGridChildCachePos();
            }
        }
        else
        {
            // No empty slot remains, so a new holder is added to the grid, which may make the tray
            // scrollable.
            tempTrans = NGUITools.AddChild(buildingGrid.gameObject, temBuildingHolderPrefab).transform;

            if (!isRemoveAll)
            {
                tempTrans.name = "E_" + Utils.UTCNowMilliseconds().ToString();
            }

            tempBuildingHolderScript = tempTrans.GetComponent<BuildingHolderScript>();
            tempBuildingHolderScript.Init(building, quantity, isRemoveAll);
            listBuildings.Add(tempBuildingHolderScript);

            building.MoveOutOfViewForEditMode((repositionNow && !isInit), isInit, (currentUnplaceBuilding == moveableBuildingCount), isRemoveMultiples);

            //Set scroll if there are more buildings than empty slots
            if (repositionNow)
            {
                // Crossing the slot count switches to a left pivot and re-inits the anchor only
                // once. Later additions just reposition.
                if (listBuildings.Count > maxEmptyItem)
                {
                    if (buildingGrid.pivot != UIWidget.Pivot.Left)
                    {
                        buildingGrid.pivot = UIWidget.Pivot.Left;
                        buildingGrid.Reposition();
                        buildingGridAnchor.Init();
                    }
                    else
                    {
                        buildingGrid.Reposition();
                    }
                }
                else
                {
                    buildingGrid.pivot = UIWidget.Pivot.Center;
                    buildingGrid.Reposition();
                }
                UpdateGridChildCachePos();
            }
        }

        // Any building in the tray shows the drag hint.
        if (currentUnplaceBuilding != 0)
        {
            ShowHideDragInstruction(true);
        }
    }

    /// <summary>
    /// Called when a holder runs out of buildings. With more holders than slots, the holder is
    /// destroyed and the scroll is clamped; otherwise it becomes an empty filler, so the row stays
    /// full. For example, 9 holders with 8 slots drops back to 8.
    /// </summary>
    public void RemoveFromBuildingList(BuildingHolderScript bHolder)
    {
        if (listBuildings.Count > maxEmptyItem)
        {
            listBuildings.Remove(bHolder);
            bHolder.Destroy();
            buildingGrid.Reposition();
            UpdateGridChildCachePos();
            Global.shouldUpdateTouch = true;
            buildingScrollView.RestrictWithinBounds(false);
        }
        else
        {
            bHolder.InitEmpty();
        }

        // Once everything fits again, the scroll offset and grid position are reset and the grid
        // re-centered.
        if (listBuildings.Count <= maxEmptyItem)
        {
            if (buildingGrid.pivot != UIWidget.Pivot.Center)
            {
                buildingScrollView.ResetPosition();
                buildingGrid.pivot = UIWidget.Pivot.Center;
                buildingGrid.transform.localPosition = Vector3.zero;
            }

            buildingGrid.Reposition();
            UpdateGridChildCachePos();
        }

        // An empty tray clears the finish-later state and re-enables save, whatever layout is
        // being edited.
        if (IsAllBuildingPlaced())
        {
            isFinishLater = false;
            btnSaveLocalize.SetText("BtnSave");
            grayScaleSaveButton = false;
            GrayScaleNGUI.SetNormal(btnSave.gameObject, true);
            ShowHideDragInstruction(false);
        }
    }

    /// <summary>
    /// Starts dragging a building out of the tray: clears map selection and erase mode, marks the
    /// building as moving and lowers the unplaced count.
    /// </summary>
    public void MoveBuilding(TileObject selectBuilding, BuildingHolderScript selectedBuildingHolder)
    {
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(false, false, false, false);
            ObjectManager.Instance.ResetCurrentObject();
        }

        SetEraseMode(false);

        isDraggingBuilding = true;
        currentObjectPlaced = false;

        // A different building still held from an earlier pick goes back to the tray first.
        // Global.canBackToPosition is lowered only around that call.
        if (selectedBuilding != null)
        {
            if (selectedBuilding.uId != selectBuilding.uId)
            {
                Global.canBackToPosition = false;
                AddBuildingToList(selectedBuilding, 1, true, false, false, true);
                Global.canBackToPosition = true;
            }
        }
        shouldDisplayCancelPopup = true;
        this.selectedBuildingHolder = selectedBuildingHolder;
        selectedBuilding = selectBuilding;
        selectedBuilding.ShowEditMode(true);
        selectedBuilding.SetState(TileObject.State.MOVING);
        selectedBuilding.SetShadowTempStatic();
        cam = Director.Instance.currentScreen.screenCamera;
        // The count is lowered here and raised again if the building returns through
        // AddBuildingToList.
        currentUnplaceBuilding--;
        CheckAbleToRemoveAll();

        // Records the finger that started the drag.
        currentFingerId = TouchController.Instance.GetFirstTouch().fingerId;
    }

    /// <summary>
    /// Adds quantity to the unplaced count directly, without touching any holder or button.
    /// </summary>
    public void UpdateCurrentUnplacedBuilding(int quantity)
    {
        currentUnplaceBuilding += quantity;
    }

    /// <summary>
    /// More holders than slots means there are real buildings beyond the fillers, so it returns
    /// false at once. Otherwise it is true only when every holder is empty.
    /// </summary>
    public bool IsAllBuildingPlaced()
    {
        if (listBuildings.Count > maxEmptyItem)
        {
            return false;
        }

        bool isPlaced = true;
        for (int i = 0; i < listBuildings.Count; i++)
        {
            if (!listBuildings[i].IsEmpty())
            {
                isPlaced = false;
            }
        }
        return isPlaced;
    }

    /// <summary>
    /// Ends a drag without placing the building: the flags are reset, the held building returns to
    /// the tray as a UI-driven return and the save button is rechecked.
    /// </summary>
    public void UnselectObject()
    {
        Global.canBackToPosition = false;
        shouldRemoveDraggingObject = false;
        isDraggingBuilding = false;
        currentObjectPlaced = true;
        if (selectedBuilding != null)
        {
            AddBuildingToList(selectedBuilding, 1, true, false, false, true);
            selectedBuilding = null;
        }
        Global.canBackToPosition = true;
        CheckCanEnableSaveButton();
    }

    void Update()
    {
        // Nothing to do unless a building is being dragged or waits unplaced.
        if ((!isDraggingBuilding && currentObjectPlaced) || selectedBuilding == null)
        {
            return;
        }

        // Exactly one touch means the building follows the finger; any other count ends the drag.
        if (TouchController.Instance.ActiveTouches.Count == 1)
        {
            //Update position of building when dragging
            currentDraggingPosition = TouchController.Instance.ActiveTouches[0].position;
            // The camera's world y is used as the depth for ScreenToWorldPoint, and the tile is
            // then looked up from world x and z.
            currentDraggingPosition = cam.ScreenToWorldPoint(new Vector3(currentDraggingPosition.x, currentDraggingPosition.y, cam.transform.position.y));
            currentDraggingTile = Floor.Instance.WorldToTile(currentDraggingPosition.x, currentDraggingPosition.z);
            // Shifts the anchor tile so the finger holds the building's far corner; for a 3-tile
            // building, yPos drops by 2.
            currentDraggingTile.yPos -= selectedBuilding.numTilesOneSideOccupied - 1;

            // Snaps only when the tile under the finger changes, and never on the frame the touch
            // ends.
            if (!selectedBuilding.IsSamePosition(currentDraggingTile))
            {
                if (isDraggingBuilding && TouchController.Instance.GetFirstTouch().phase != TouchPhase.Ended)
                {
                    selectedBuilding.SetStartTile(currentDraggingTile);
                    selectedBuilding.SnapToWorld();
                    selectedBuilding.SetShadowTempStatic();
                }
            }

            shouldDisplayCancelPopup = true;
        }
        else
        {
            //Reset all when there is no finger left
            if (selectedBuilding.isValidPosition)
            {
                if (selectedBuilding.IsWall())
                {
                    WallManager.Add(selectedBuilding as Wall);
                }

                if (selectedBuilding.addToTileBlock)
                {
                    selectedBuilding.shouldRecalculatePath = true;
                    selectedBuilding.isNew = true;
                    ObjectManager.Instance.AddToSurroundBlocks(selectedBuilding);
                }

                // With no fingers left the building stays selected; with two or more it goes to
                // FINISH_MOVING.
                if (TouchController.Instance.ActiveTouches.Count == 0)
                {
                    selectedBuilding.SetState(TileObject.State.SELECTING);
                }
                else
                {
                    selectedBuilding.SetState(TileObject.State.FINISH_MOVING);
                }
                selectedBuilding.SettedInEditMode = true;

                // Buildings that hold units, are under construction or are the town hall move
                // their units, but only when editing the active layout.
                if (selectedBuilding.IsContainUnitBuilding() || selectedBuilding.IsInConstruction ||  selectedBuilding.IsTownHall())
                {
                    if (IsActiveLayout())
                    {
                        selectedBuilding.ReupdatePositionForUnit();
                    }
                }
                currentObjectPlaced = true;
                selectedBuilding = null;
                selectedBuildingHolder = null;
            }
            else
            {
                // Invalid tile with no fingers: the building stays in MOVING at its last tile for
                // another try. Invalid with several fingers: it goes back to the tray.
                if (TouchController.Instance.ActiveTouches.Count == 0)
                {
                    if (!selectedBuilding.IsSamePosition(currentDraggingTile))
                    {
                        if (isDraggingBuilding)
                        {
                            selectedBuilding.SetState(TileObject.State.MOVING);
                        }
                    }
                }
                else
                {
                    UnselectObject();
                }
            }
            Global.isDraggingInEditMode = false;
            isDraggingBuilding = false;
        }
    }

    /// <summary>
    /// Save button handler. It returns early while a chat request move or a popup or chat panel
    /// animation is running.
    /// </summary>
    private void EventSave()
    {
        if (UIClanChat.Instance != null && UIClanChat.Instance.isMovingToRequest)
        {
            return;
        }

        if (Global.isAnimatingPopup || UIDraggableChatPanel.Instance.isAnimating)
        {
            return;
        }

        // Active layouts cannot be saved while buildings remain in the tray.
        if ((IsActiveWarLayout() || IsActiveLayout()) && isFinishLater)
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("EditVillageUI_ActiveVillageCantFinishLater"), Color.red, 0f, 3f, false, 1f, 0f, 0.5f, 0f);
            return;
        }

        // Saving is also refused while the selected object sits on an invalid tile, or a dragged
        // building has not been placed.
        if ((ObjectManager.Instance.currentObject != null && !ObjectManager.Instance.currentObject.IsInValidTile())
            || (selectedBuilding != null && !currentObjectPlaced))
        {
            //Show fly text to announce no can do saving
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("EditVillageUI_ActiveVillageCantFinishLater"), Color.red, 0f, 3f, false, 1f, 0f, 0.5f, 0f);
            return;
        }

        //Unselect Current object
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.HideNameAndRangerCircleImmediate();
            ObjectManager.Instance.currentObject.UnSelect(false, false, false, false);
            ObjectManager.Instance.currentObject = null;
        }

        if (selectedBuilding != null)
        {
            selectedBuilding.HideNameAndRangerCircleImmediate();
            selectedBuilding.UnSelect(false, false, false, false);
            selectedBuilding = null;
            selectedBuildingHolder = null;
        }

        // Saving the active layout with changes asks for confirmation; every other case saves at
        // once.
        if (IsActiveLayout() && ShouldDisplayCancelPopup)
        {
            if (!Global.isAnimatingPopup)
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.SAVE_ACTIVE_LAYOUT);
            }
        }
        else
        {
            DoSaveLayout();
        }
    }

    /// <summary>
    /// False if any movable building has -1 in either start tile coordinate, meaning it has no
    /// position on the map.
    /// </summary>
    private bool IsAllBuildingInCorrectPos()
    {
        bool isInCorrectPos = true;

        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];
            if (tempBuilding.CanMoveInEditMode())
            {
                if (tempBuilding.startTile.xPos == -1 || tempBuilding.startTile.yPos == -1)
                {
                    isInCorrectPos = false;
                }
            }
        }
        return isInCorrectPos;
    }

    /// <summary>
    /// Repeats the active-layout guard and additionally requires every movable building to have a
    /// real start tile before SaveLayout runs.
    /// </summary>
    public void DoSaveLayout()
    {
        //Saving layout
        if (IsActiveWarLayout() || IsActiveLayout())
        {
            if (isFinishLater || !IsAllBuildingInCorrectPos())
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("EditVillage_ActiveVillageCantFinishLater"), Color.red, 0f, 3f, false, 1f, 0f, 0.5f, 0f);
                return;
            }
        }
        bool isEmptyLayout = SaveLayout();
        EventSaveCallback(layoutIndex, isEmptyLayout);
    }

    /// <summary>
    /// When a non-active layout was edited, the map is put back to the active arrangement before
    /// closing, so the village shows the layout in use.
    /// </summary>
    private void EventSaveCallback(int layoutIndex, bool isEmpty)
    {
        if (!IsActiveLayout())
        {
            RestoreBuildingsToActiveLayout();
        }

        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("EditVillageUI_SavedMessage"), Color.white, 0f);

        UIPopupEditVillage.Instance.ShowPopup(layoutIndex, isEmpty);
        Close();
    }

    /// <summary>
    /// Rebuilds layoutMap from movable buildings placed in edit mode and stores it with the wall
    /// references. It sends the layout to the server only when changes were flagged. The return
    /// value is true when no building was placed.
    /// </summary>
    private bool SaveLayout()
    {
        layoutMap.Clear();
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];
            if (tempBuilding.CanMoveInEditMode())
            {
                if (tempBuilding.IsPlacedInEdit())
                {
                    layoutMap.Add(tempBuilding.uId, new VillageLayout.BuildingPosition((int)tempBuilding.type, tempBuilding.uId, tempBuilding.level, tempBuilding.startTile.xPos, tempBuilding.startTile.yPos, tempBuilding.NumTiles));
                }
            }
        }

        int[] wallReferences = Utils.JSONArrayToIntArray(WallManager.references);
        UIPopupEditVillage.SetLayoutByIndex(layoutIndex, layoutMap, wallReferences);

        if (ShouldDisplayCancelPopup)
        {
            VillageLayout.LayoutMap newLayout = new VillageLayout.LayoutMap();
            newLayout.layoutMap = layoutMap;
            newLayout.index = layoutIndex;
            newLayout.updatedAt = Utils.UTCNowMilliseconds();
            newLayout.walls = wallReferences;
            SFSConnector.Self.SaveLayouts(UIManager.Instance.gameObject, layoutIndex, ProtoVillageLayoutLoader.serializeProtoObject<VillageLayout.LayoutMap>(newLayout), "SaveLayoutCallbackSuccess", "SaveLayoutCallbackError");
        }
        return layoutMap.Count == 0;
    }

    /// <summary>
    /// Frees the floor cells of every movable building, so they can be placed again in a new
    /// arrangement without overlapping their old cells.
    /// </summary>
    public static void ClearFloorMapToEmpty()
    {
        TileObject tempBuilding;
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];
            if (tempBuilding.CanMoveInEditMode())
            {
                tempBuilding.ReleaseFloorPlaceForEditMode();
            }
        }
    }

    /// <summary>
    /// Index 3 is a normal layout; indexes 4 and up are war layouts.
    /// </summary>
    public static bool IsWarLayout(int mIndex)
    {
        return mIndex >= 4;
    }

    public bool IsWarLayout()
    {
        return layoutIndex >= 4;
    }
    /// <summary>
    /// War obstacles hidden during setup, keyed by uId joined to the start x and y as text. For uId
    /// "a7" at tile (3,12) the key is "a7312". It is static so the static restore method can read
    /// it.
    /// </summary>
    static Dictionary<string, VillageLayout.BuildingPosition> obstaclePositions = new Dictionary<string, VillageLayout.BuildingPosition>();
    /// <summary>
    /// For each movable building: count it and enter edit mode. A saved position on a free tile
    /// places it; an obstacle tile (outside war layouts) or a -1 coordinate sends it to the tray
    /// and flags it; a missing entry sends it to the tray silently. On war layouts, non-movable
    /// buildings marked for removal are recorded and taken off the map.
    /// </summary>
    private void SetUpBuildingsByLayout()
    {
        ObjectManager.Instance.RemoveAllBlockPath();
        WallManager.ResetInEditMode();
        bool isAtLeastOneBuildingNotSaved = false;
        VillageLayout.BuildingPosition bPos;
        ClearFloorMapToEmpty();
        obstaclePositions = new Dictionary<string, VillageLayout.BuildingPosition>();
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];
            if (tempBuilding.CanMoveInEditMode())
            {
                moveableBuildingCount++;
                tempBuilding.EnterEditMode();
                if (layoutMap.ContainsKey(tempBuilding.uId))
                {
                    bPos = layoutMap[tempBuilding.uId];
                    if (Director.Instance.currentScreen.floor.IsObstacleTile(bPos.xPos, bPos.yPos, bPos.numbTiles) && IsWarLayout(layoutIndex) == false)
                    {
                        AddBuildingToList(tempBuilding, 1, false, true);
                        isAtLeastOneBuildingNotSaved = true;
                    }
                    else
                    {
                        if (bPos.xPos != -1 && bPos.yPos != -1)
                        {
                            tempBuilding.ShowEditMode(true);
                            tempBuilding.SetStartTileEditMode(new Tile(bPos.xPos, bPos.yPos));
                            tempBuilding.SetState(TileObject.State.PLACED);

                            tempBuilding.SettedInEditMode = true;
                            tempBuilding.ResetToDefaultLayoutInEditMode();
                        }
                        else 
                        {
                            AddBuildingToList(tempBuilding, 1, false, true);
                            isAtLeastOneBuildingNotSaved = true;
                        }
     
                    }
                }
                else
                {
                    AddBuildingToList(tempBuilding, 1, false, true);
                }
            }
            else if (IsWarLayout(layoutIndex) && tempBuilding.ShouldRemoveInWar() && obstaclePositions.ContainsKey(tempBuilding.uId + tempBuilding.startTile.xPos + tempBuilding.startTile.yPos) == false)
            {
                obstaclePositions.Add(tempBuilding.uId + tempBuilding.startTile.xPos + tempBuilding.startTile.yPos, new VillageLayout.BuildingPosition((int)tempBuilding.type, tempBuilding.uId, tempBuilding.level, tempBuilding.startTile.xPos, tempBuilding.startTile.yPos, tempBuilding.NumTiles));
                tempBuilding.MoveOutOfViewForEditMode(true, false, false);
                tempBuilding.ReleaseFloorPlaceForEditMode();
            }
        }
        // Surrounding blocks are recalculated once, after every building has its final position.
        ObjectManager.Instance.CalculateSurroundBlocksEditMode();
        CheckAbleToRemoveAll();

        // Buildings that lost their saved spot trigger the blocked-building popup and count as a
        // change.
        if (isAtLeastOneBuildingNotSaved && !Global.isAnimatingPopup)
        {
            shouldDisplayCancelPopup = true;
            UIPopup.Instance.SetContent(UIPopup.PopupType.MOVE_BLOCKED_BUILDING);
        }
    }

    /// <summary>
    /// Static variant that shows a layout without the tray. Buildings with a usable saved tile are
    /// placed with SetStartTileScreenShot; all others are hidden. It does not touch counters,
    /// holders or the drag state.
    /// </summary>
    public static void SetUpBuildingsByLayout(Dictionary<string, VillageLayout.BuildingPosition> tempLayoutMap)
    {
        WallManager.ResetInEditMode();
        VillageLayout.BuildingPosition bPos;
        TileObject tempBuilding;
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];
            if (tempBuilding.CanMoveInEditMode())
            {
                tempBuilding.EnterEditMode();
                if (tempLayoutMap.ContainsKey(tempBuilding.uId))
                {
                    bPos = tempLayoutMap[tempBuilding.uId];
                    if (Director.Instance.currentScreen.floor.IsObstacleTile(bPos.xPos, bPos.yPos, bPos.numbTiles) == false && bPos.xPos != -1 && bPos.yPos != -1)
                    {
                        tempBuilding.ShowEditMode(true);
                        tempBuilding.SetStartTileScreenShot(new Tile(bPos.xPos, bPos.yPos));
                        tempBuilding.ResetToDefaultLayoutInEditMode();
                    }
                    else
                    {
                        tempBuilding.HideEditMode(false);
                    }
                }
                else
                {
                    tempBuilding.HideEditMode(false);
                }
            }
        }
    }

    /// <summary>
    /// A null layout gives false. Otherwise it is true when every movable building's uId appears in
    /// the layout, even if the stored coordinates are -1.
    /// </summary>
    public static bool AllBuildingPlaced(Dictionary<string, VillageLayout.BuildingPosition> tempLayout)
    {
        bool hasUnplacedBuilding = false;
        if (tempLayout == null)
        {
            return false;
        }

        TileObject tempBuilding;
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];
            if (tempBuilding.CanMoveInEditMode() && !tempLayout.ContainsKey(tempBuilding.uId))
            {
                hasUnplacedBuilding = true;
                break;
            }
        }

        return (!hasUnplacedBuilding);
    }

    /// <summary>
    /// Cancel button handler, with the same chat and animation guards as save. Unsaved changes ask
    /// for confirmation first.
    /// </summary>
    public void EventCancel()
    {
        //Safe check if there is object saving in UIClanChat
        if (UIClanChat.Instance != null && UIClanChat.Instance.isMovingToRequest)
        {
            return;
        }

        if (Global.isAnimatingPopup || UIDraggableChatPanel.Instance.isAnimating)
        {
            return;
        }

        if (shouldDisplayCancelPopup)
        {
            if (!Global.isAnimatingPopup)
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.CANCEL_EDIT_LAYOUT);
            }
        }
        else
        {
            DoCancel();
        }
    }

    /// <summary>
    /// Drops both selections, puts the map back to the active layout, reopens the layout popup and
    /// closes this screen.
    /// </summary>
    public void DoCancel()
    {
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(false, false, false, false);
            ObjectManager.Instance.currentObject = null;
        }

        if (selectedBuilding != null)
        {
            selectedBuilding.UnSelect(false, false, false, false);
            selectedBuilding = null;
            selectedBuildingHolder = null;
        }

        RestoreBuildingsToActiveLayout();
        UIPopupEditVillage.Instance.ShowPopup();
        Close();
    }

    /// <summary>
    /// Static so it can run after this screen is gone. Every movable building leaves edit mode and,
    /// if listed in the active layout, moves to its stored tile; buildings missing from that layout
    /// are not repositioned. The floor and walls are reset first, and surrounding blocks are
    /// recomputed at the end.
    /// </summary>
    public static void RestoreBuildingsToActiveLayout()
    {
        ObjectManager.Instance.RemoveAllBlockPath();
        WallManager.ResetInEditMode();
        VillageLayout.BuildingPosition bPos;
        Dictionary<string, VillageLayout.BuildingPosition> activeLayout = UIPopupEditVillage.GetActiveLayout();
        ClearFloorMapToEmpty();
        TileObject tempBuilding;
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];
            if (tempBuilding.CanMoveInEditMode())
            {
                tempBuilding.ExitEditMode();

                //change startTile pos if needed
                if (activeLayout.ContainsKey(tempBuilding.uId))
                {
                    bPos = activeLayout[tempBuilding.uId];
                    tempBuilding.ShowEditMode(true);
                    // Only buildings that actually moved re-place their units, reset to PLACED and
                    // refresh the wall sprite layer.
                    if (tempBuilding.startTile.xPos != bPos.xPos || tempBuilding.startTile.yPos != bPos.yPos)
                    {
                        tempBuilding.SetStartTileEditMode(new Tile(bPos.xPos, bPos.yPos));

                        if (tempBuilding.IsContainUnitBuilding() || tempBuilding.IsInConstruction || tempBuilding.IsTownHall())
                        {
                            tempBuilding.ReupdatePositionForUnit();
                        }

                        tempBuilding.SetState(TileObject.State.PLACED);
                        if (tempBuilding.IsWall())
                        {
                            tempBuilding.wallSprite.UpdateLayerWallEditMode(tempBuilding.trans.position.y);
                        }
                    }
                    else
                    {
                        tempBuilding.SetStartTileEditMode(new Tile(bPos.xPos, bPos.yPos));
                    }
                    tempBuilding.ResetToDefaultLayoutInEditMode();
                }
            }
            else //reset status to placed incase war obstacles
            {
                // War obstacles hidden by SetUpBuildingsByLayout are restored from their recorded
                // tile, but only while an instance exists and it is editing a war layout.
                if (Instance != null && IsWarLayout(Instance.layoutIndex) && tempBuilding.ShouldRemoveInWar() && obstaclePositions.ContainsKey(tempBuilding.uId + tempBuilding.startTile.xPos + tempBuilding.startTile.yPos))
                {
                    bPos = obstaclePositions[tempBuilding.uId + tempBuilding.startTile.xPos + tempBuilding.startTile.yPos];
                    tempBuilding.SetStartTileEditMode(new Tile(bPos.xPos, bPos.yPos));
                    tempBuilding.SetState(TileObject.State.PLACED);
                    tempBuilding.Show(false);
                    
                }
            }
        }

        ObjectManager.Instance.CalculateSurroundBlocks();

        // The background always returns to LEVEL1, whatever layout was edited.
        Floor.Instance.SwitchBackground(Floor.BG_Type.LEVEL1);
    }

    /// <summary>
    /// Remove-all handler. It does nothing when the tray already holds everything, asks for
    /// confirmation when some buildings are already in the tray, and otherwise removes at once.
    /// </summary>
    void EventRemoveAll()
    {
        if (IsAllBuildingRemoved())
        {
            return;
        }

        if (currentUnplaceBuilding > 0)
        {
            if (!Global.isAnimatingPopup)
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.CONFIRM_REMOVE_ALL);
            }
        }
        else
        {
            DoRemoveAll();
        }
        ShowHideDragInstruction(true);
    }

    /// <summary>
    /// Sends every placed movable building to the tray in one pass, with per-building repositioning
    /// suppressed. It then orders the holders, lays out the grid once, and clears block paths and
    /// walls, since nothing remains on the map.
    /// </summary>
    public void DoRemoveAll()
    {
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(false, false, false, false);
            ObjectManager.Instance.currentObject = null;
        }
        ClearFloorMapToEmpty();
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];
            if (tempBuilding.CanMoveInEditMode())
            {
                if (tempBuilding.IsPlacedInEdit())
                {
                    AddBuildingToList(tempBuilding, 1, false, false, true);
                }
            }
        }
        tempBuilding = null;
        // Holders filled during remove-all are given their list order here, after all buildings
        // are in.
        for (int i = 0; i < listBuildings.Count; i++)
        {
            listBuildings[i].UpdateOrderInList();
        }

        if (listBuildings.Count > maxEmptyItem)
        {
            buildingGrid.pivot = UIWidget.Pivot.Left;
            buildingGrid.Reposition();
            buildingGridAnchor.Init();
            UpdateGridChildCachePos();
        }
        else
        {
            buildingGrid.Reposition();
            UpdateGridChildCachePos();
        }

        ObjectManager.Instance.RemoveAllBlockPath();
        WallManager.ResetInEditMode();
        CheckAbleToRemoveAll();
    }

    void EventSetEraseMode()
    {
        SetEraseMode(!isEraseMode);
    }

    /// <summary>
    /// Entering erase mode drops the current selection. The label shows the localized on or off
    /// word inserted into the EditVillageUI_BtnErase text.
    /// </summary>
    public void SetEraseMode(bool isEraseMode)
    {
        if (isEraseMode)
        {
            if (ObjectManager.Instance.currentObject != null)
            {
                ObjectManager.Instance.currentObject.UnSelect(false, false, false, false);
                ObjectManager.Instance.currentObject = null;
            }
        }

        this.isEraseMode = isEraseMode;
        eraseModeLabel.text = StringProcessor.GetProcessString("EditVillageUI_BtnErase", new string[1] { "state" }, new string[1] { Localization.instance.Get(isEraseMode ? "Settings_BtnOn" : "Settings_BtnOff") });

        NGUITools.SetActive(btnEraseModeActive, isEraseMode);
    }

    /// <summary>
    /// Clears only the two global edit flags, without touching any instance.
    /// </summary>
    public static void Reset()
    {
        Global.isEditMode = false;
        Global.isDraggingInEditMode = false;
    }

    /// <summary>
    /// Tears the screen down: closes chat, resets counters and flags, destroys the wall manager and
    /// every holder, and shows builders and units again. It ends by destroying this GameObject and
    /// clearing the UIManager reference. Callers restore or save the map before calling it.
    /// </summary>
    public void Close()
    {
        if (UIDraggableChatPanel.Instance != null)
        {
            UIDraggableChatPanel.Instance.CloseChatPanel();
        }

        grayScaledRemoveAll = false;
        grayScaleSaveButton = false;
        moveableBuildingCount = 0;
        currentUnplaceBuilding = 0;

        if (editingWallManager != null)
        {
            editingWallManager.Destroy();
        }

        Global.isEditMode = false;
        Global.isDraggingInEditMode = false;

        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(false, false, false, false);
            ObjectManager.Instance.currentObject = null;
        }

        if (selectedBuilding != null)
        {
            selectedBuilding.UnSelect(false, false, false, false);
            selectedBuilding = null;
            selectedBuildingHolder = null;
        }

        UIObjectInfo.Instance.InitForNormalMode();

        if (listBuildings != null && listBuildings.Count > 0)
        {
            for (int i = 0; i < listBuildings.Count; i++)
            {
                listBuildings[i].Destroy();
            }
        }
        listBuildings.Clear();

        tempTrans = null;
        tempBuildingHolderScript = null;

        ShowObjectsAfterEditLayout();

        this.isEraseMode = false;

        ObjectManager.Instance.DespawnBlockPaths();

        Destroy(gameObject);
        UIManager.Instance.editVillageUI = null;
    }
}
