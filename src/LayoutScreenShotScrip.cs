/*
 * Drives one row in the village-layout editing popup: the layout's screenshot, the "active" label,
 * the selection background, the lock text and the warning icons. Init wires the button and sets up
 * the row. SetupDataAfterEditLayout recomputes the flags after an edit, and LoadScreenshot fills
 * in the picture. The copy-mode methods (SetMainCopyLayout, SetTargetCopyLayout, StopCopyAction)
 * temporarily restyle the row and then restore it from the shared flags. Those flags are isEmpty,
 * notAllBuildingPlaced and hasBuildingBlockedByObstacle, and CanSetActive and CanCopyLayout read
 * them to decide what the row allows.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handle the button & label in our selecting layout row
/// </summary>
public class LayoutScreenShotScrip : MonoBehaviour
{
    Color activeTextColor = new Color(249f / 255f, 1.0177778f, 114f / 255f);
    Color copyTextColor = new Color(39f / 255f, 148f / 255f, 1f);
	public UIButtonMessage btnMessage;
	public UILabel activeLabel;
    public GameObject selectedBackground;
	public UITexture screenShotTexture;
	public UILabel townHallRequireLabel;
	public GameObject allBuildingNotPlacedIcon;
	public GameObject blockedByObstacleIcon;
	public GameObject emptyLabel;
	public Texture2D emptyFloorImage;
	public GameObject hintArrow;
	public GameObject ScreenShot;
	public GameObject MeshBackground;
	[HideInInspector]
	public int index 
	{ 
		get{ return mIndex; } 
		// Any value above 6 wraps to 1, so 7 becomes 1; other values, including zero or negatives,
		// are stored unchanged.
		set{ if (value > 6) mIndex = 1; else mIndex = value; } 
	}
	private int mIndex;
	[HideInInspector]
	public int numbMoveableBuilding {
		get {
			// The count is stored XORed with BuildingReference.random and XORed back on read, so
			// the raw field never holds the plain value.
			return mNumbMoveableBuilding ^ BuildingReference.random;
		}
		set {
			mNumbMoveableBuilding = value ^ BuildingReference.random;
		}
	}
	private int mNumbMoveableBuilding;
	/// <summary>
	/// Filled as a side effect of AllBuildingExist; CheckAllBuildingPlacedAndBlockedObstacle reads
	/// it right after that call to decide emptiness.
	/// </summary>
	int buildingCount = 0;
    [HideInInspector]
	public bool notAllBuildingPlaced;
    [HideInInspector]
	public bool isEmpty;
    [HideInInspector]
	public bool hasBuildingBlockedByObstacle;

    private UIPopupEditVillage popupEditVillage;

	public void Init(UIPopupEditVillage popupEditVillage, bool isSelected, bool isEmpty, int index, int numbMoveableBuilding, bool hasBuildingBlockedByObstacle)
	{
		// The fields are assigned before PassLevelRequired and the placement check run, because
		// both read index, isEmpty and numbMoveableBuilding.
		this.isEmpty = isEmpty;
        this.popupEditVillage = popupEditVillage;
		this.index = index;
		this.numbMoveableBuilding = numbMoveableBuilding;
		this.hasBuildingBlockedByObstacle = hasBuildingBlockedByObstacle;
		// A click sends EventSelectThis to this row, so the lock check happens at click time as
		// well as here.
		btnMessage.target = gameObject;
		btnMessage.functionName = "EventSelectThis";
		if(PassLevelRequired())
		{
			NGUITools.SetActive(townHallRequireLabel.gameObject, false);
			CheckAllBuildingPlacedAndBlockedObstacle();
			SetNormalShaderAll();
		}
		else
		{
			SetLocked();
			
		}
        screenShotTexture.width = 265;
        screenShotTexture.height = 220;
		screenShotTexture.mainTexture = emptyFloorImage;
		NGUITools.SetActive(emptyLabel, false);
        // Selection styling is applied before SetEmpty, so an empty row can still show the
        // selected background.
        if (isSelected)
            SetSelected();
        else
            SetDeselected();

        if (this.isEmpty) {
            SetEmpty();
        }

        SetActive();
        activeLabel.text = IsActiveLayout() ? Localization.instance.Get("PopupEditLayout_ActiveText") : Localization.instance.Get("PopupEditLayout_ActiveWarText");

		hintArrow.SetActive (false);
	}

	void SetLocked()
	{
		isEmpty = false;
		NGUITools.SetActive(townHallRequireLabel.gameObject, true);
		NGUITools.SetActive(emptyLabel, false);
		NGUITools.SetActive(allBuildingNotPlacedIcon, false);
		NGUITools.SetActive(blockedByObstacleIcon, false);
		screenShotTexture.mainTexture = emptyFloorImage;
		// Reached only when PassLevelRequired is false, which requires the level table to be
		// longer than index - 1, so this lookup stays in range.
		townHallRequireLabel.text = StringProcessor.GetProcessString("PopupEditLayout_LayoutTownHallRequire", new string[]{"level"}, new string[]{GameConstants.LAYOUT_OPEN_BY_TOWN_HALL_LEVEL[index - 1] + ""});
		SetGrayScaleAll();
	}

	private Vector3 GetCenterPos(VillageLayout.BuildingPosition building)
	{
		// Averages the world positions of the footprint's first and last tiles; for example, a
		// 3-tile building at (10,4) averages tiles (10,4) and (12,6).
		return (Floor.Instance.TileToWorld(building.xPos,building.yPos) + Floor.Instance.TileToWorld(building.xPos + building.numbTiles - 1, building.yPos + building.numbTiles - 1))*.5f;
	}

	void SetGrayScaleAll()
	{
		Shader grayShader = Shader.Find("RGB -> Grey Texture/Alpha Blended");
		screenShotTexture.shader = grayShader;
		MeshBackground.GetComponent<Renderer>().material.shader = grayShader;
	}

	void SetNormalShaderAll()
	{
		Shader normalShader = Shader.Find("Unlit/Transparent Colored");
		screenShotTexture.shader = normalShader;
		MeshBackground.GetComponent<Renderer>().material.shader = normalShader;
	}

	public bool PassLevelRequired()
	{
		// Layout numbers beyond the length of the table are treated as unlocked. With 3 entries
		// and index 5, 3 > 4 fails and the method returns true.
		if(GameConstants.LAYOUT_OPEN_BY_TOWN_HALL_LEVEL.Length > index - 1)
			return HUDUser.Instance.GetTownHallLevel() >= GameConstants.LAYOUT_OPEN_BY_TOWN_HALL_LEVEL[index - 1];
		return true;
	}

	public bool CanSetActive()
	{
		// War layouts ignore the obstacle flag; the layout must also exist and contain at least
		// one entry.
		return (!notAllBuildingPlaced && !(EditVillageUI.IsWarLayout(index)? false: hasBuildingBlockedByObstacle) && UIPopupEditVillage.GetLayoutByIndex(index) != null && UIPopupEditVillage.GetLayoutByIndex(index).Count > 0);
	}

	public bool CanCopyLayout(int fromIndex, int toIndex)
	{
		// The obstacle error is dropped when the destination is a war layout, but the emptiness
		// checks still use this row's own layout.
		bool targetLayoutHasError = hasBuildingBlockedByObstacle;
		if(EditVillageUI.IsWarLayout(toIndex))
		{
			targetLayoutHasError = false;
		}

		return (!notAllBuildingPlaced && !targetLayoutHasError && UIPopupEditVillage.GetLayoutByIndex(index) != null && UIPopupEditVillage.GetLayoutByIndex(index).Count > 0);
	}

	public bool IsActiveLayout()
	{
		return index == HUDUser.Instance.layout;
	}

	public bool IsActiveWarLayout()
	{
		return index == HUDUser.Instance.warLayout;
	}

	bool AllBuildingExist(Dictionary<string, VillageLayout.BuildingPosition> tempLayout)
	{
		// The counter is reset even when the layout is null, so a missing layout leaves
		// buildingCount at 0.
		buildingCount = 0;
		if(tempLayout == null)
			return false;
		TileObject building;
		bool returnValue = true;
		for(int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
		{
			building = ObjectManager.Instance.tileObjects[i];

			// Only buildings movable in edit mode are checked; the loop keeps counting matches
			// after the first missing one, so buildingCount stays complete.
			if(building.CanMoveInEditMode())
			{
				if(!tempLayout.ContainsKey(building.uId))
				{
					returnValue = false;
				}
				else
				{
					buildingCount ++;
				}
			}
		}
		building = null;
		return returnValue;
	}

	void CheckAllBuildingPlacedAndBlockedObstacle()
	{
		// The layout currently in use is assumed valid, so its warnings are cleared without
		// inspecting its contents.
		if(IsActiveLayout())
		{
			NGUITools.SetActive(allBuildingNotPlacedIcon, false);
			NGUITools.SetActive(blockedByObstacleIcon, false);
			notAllBuildingPlaced = false;
			hasBuildingBlockedByObstacle = false;
			return;
		}
		if(!isEmpty)
		{
			Dictionary<string, VillageLayout.BuildingPosition> tempLayout = UIPopupEditVillage.GetLayoutByIndex(index);
			bool exist = AllBuildingExist(tempLayout);
			// The row is flagged when the layout is missing, when it holds fewer entries than the
			// expected movable-building count, or when any movable building is absent from it.
			if(tempLayout == null || numbMoveableBuilding > tempLayout.Count || !exist)
			{
				NGUITools.SetActive(allBuildingNotPlacedIcon,true);
				notAllBuildingPlaced = true;
			}
			else
			{
				NGUITools.SetActive(allBuildingNotPlacedIcon,false);
				notAllBuildingPlaced = false;
			}
			
			// A layout with no matching movable buildings counts as empty, even if it holds
			// entries whose ids match no current building.
			if(buildingCount == 0){
				isEmpty = true;
			}
			
			NGUITools.SetActive(blockedByObstacleIcon,EditVillageUI.IsWarLayout(index)? false: hasBuildingBlockedByObstacle);
		}
	}
	
	public void LoadScreenshot(Texture2D screenShot)
	{
		if(!isEmpty) {
			if(PassLevelRequired()) {
				if (screenShot != null) {
					screenShotTexture.mainTexture = screenShot;
				} else {
					// A null argument falls back to the cached screenshot for this slot; locked
					// and empty rows keep their placeholder image.
					screenShotTexture.mainTexture = UIPopupEditVillage.screenShots[index - 1];
				}
			}
		}
	}

	public void SetupDataAfterEditLayout()
	{
		Dictionary<string, VillageLayout.BuildingPosition> tempLayout = UIPopupEditVillage.GetLayoutByIndex(index);
		// Only an existing but empty layout counts as empty; a null layout sets isEmpty to false
		// and is then flagged by the placement check.
		if(tempLayout != null && tempLayout.Count == 0) {
			isEmpty = true;
		}
		else {
			isEmpty = false;
		}
		if(!EditVillageUI.IsWarLayout(index))
		{
			// Only non-war layouts recompute the obstacle-blocked flag, from LoadLayoutFromString's
			// result.
			hasBuildingBlockedByObstacle = UIPopupEditVillage.LoadLayoutFromString(index, tempLayout);
		}
		else
		{
			hasBuildingBlockedByObstacle = false;
		}
		// Must run after the flags above are set, because it reads isEmpty and
		// hasBuildingBlockedByObstacle to drive the icons.
		CheckAllBuildingPlacedAndBlockedObstacle();
		NGUITools.SetActive(emptyLabel, false);
		tempLayout = null;
	}

	void GetScreenShotCallback(Texture2D texture)
	{
			screenShotTexture.mainTexture = texture;
	}

	/// <summary>
	/// Raises the click select this event.
	/// </summary>
	private void EventSelectThis()
	{
		// Locked rows show a red fly text naming the required town hall level instead of selecting
		// the layout.
		if(PassLevelRequired())
			popupEditVillage.SetSelectedLayout(this);
		else
			HUDRoot.Instance.AddFlyText(Vector3.zero, 
			                            StringProcessor.GetProcessString("PopupInfo_UpgradeInfo_NoteLabel", new string[]{"name", "requiredLevel"}, new string[]{Localization.instance.Get("TOWN_HALL_NAME"), GameConstants.LAYOUT_OPEN_BY_TOWN_HALL_LEVEL[index-1] + ""}),
			                            Color.red, 0, 3);
	}

    /// <summary>
    /// Show the selected background.
    /// </summary>
    public void SetSelected()
    {
        NGUITools.SetActive(selectedBackground, true);
    }

    public void SetDeselected()
    {
        NGUITools.SetActive(selectedBackground, false);
    }

    public void SetEmpty()
    {
        NGUITools.SetActive(activeLabel.gameObject, false);
        NGUITools.SetActive(allBuildingNotPlacedIcon, false);
        NGUITools.SetActive(blockedByObstacleIcon, false);
        NGUITools.SetActive(emptyLabel, true);
        // Setting this makes CanSetActive and CanCopyLayout both refuse an empty row.
        notAllBuildingPlaced = true;
        screenShotTexture.mainTexture = emptyFloorImage;
        isEmpty = true;
    }

    public void SetMainCopyLayout()
    {
		NGUITools.SetActive(activeLabel.gameObject, true);
        activeLabel.text = Localization.instance.Get("PopupEditLayout_BtnCopyLayout");
        activeLabel.color = copyTextColor;
        NGUITools.SetActive(allBuildingNotPlacedIcon, false);
        NGUITools.SetActive(blockedByObstacleIcon, false);
        NGUITools.SetActive(emptyLabel, false);
		// The source row is grayed while copying; StopCopyAction restores the normal shader only
		// for unlocked rows.
		SetGrayScaleAll();
    }

    /// <summary>
    /// Mark this row as a target of the copy action.
    /// </summary>
    public void SetTargetCopyLayout()
    {
		// Locked rows never show the target arrow.
		if(PassLevelRequired()){
			hintArrow.SetActive(true);
	        NGUITools.SetActive(allBuildingNotPlacedIcon, false);
	        NGUITools.SetActive(blockedByObstacleIcon, false);
	        NGUITools.SetActive(emptyLabel, false);
		}
    }

    public void StopCopyAction(bool isMainCopy)
    {
        // The source row gets its label text and color back, and the label is hidden unless this
        // is the active or the active war layout.
        if (isMainCopy)
        {
            activeLabel.text = IsActiveLayout() ? Localization.instance.Get("PopupEditLayout_ActiveText") : Localization.instance.Get("PopupEditLayout_ActiveWarText");
            activeLabel.color = activeTextColor;
            if (!IsActiveLayout() && !IsActiveWarLayout())
                NGUITools.SetActive(activeLabel.gameObject, false);
        }
        else
            hintArrow.SetActive(false);

        if (IsActiveLayout() || IsActiveWarLayout())
        {
            activeLabel.text = IsActiveLayout() ? Localization.instance.Get("PopupEditLayout_ActiveText") : Localization.instance.Get("PopupEditLayout_ActiveWarText");
            activeLabel.color = activeTextColor;
        }

        // The warning icons are redrawn from the stored flags, because the copy-mode methods hid
        // them.
        if (isEmpty)
        {
            NGUITools.SetActive(emptyLabel, isEmpty);   
        }
        else
        {
            NGUITools.SetActive(allBuildingNotPlacedIcon, notAllBuildingPlaced);
            NGUITools.SetActive(blockedByObstacleIcon, EditVillageUI.IsWarLayout(index) ? false: hasBuildingBlockedByObstacle);
        }

		if(PassLevelRequired())
			SetNormalShaderAll();
    }

    public void SetActive()
    {
        // The label shows the normal text when this is the active layout; otherwise it shows the
        // war text, even when the label itself is hidden.
        NGUITools.SetActive(activeLabel.gameObject, IsActiveLayout() || IsActiveWarLayout());
        activeLabel.text = IsActiveLayout() ? Localization.instance.Get("PopupEditLayout_ActiveText") : Localization.instance.Get("PopupEditLayout_ActiveWarText");
        activeLabel.color = activeTextColor;
    }
	/// <summary>
	/// Destroy texture information
	/// </summary>
	public void Destroy()
	{
		// A texture named "EmptyFloor" is not destroyed; any other assigned texture is destroyed
		// before the reference is cleared.
		if (screenShotTexture.mainTexture != null && screenShotTexture.mainTexture.name != "EmptyFloor") {
			Destroy(screenShotTexture.mainTexture);
		}
		screenShotTexture.mainTexture = null;
	}
}
