/*
 * Runs the clan war map screen, where two maps of town hall nodes, home and enemy, sit side by
 * side and one draggable camera shows one map at a time. Open takes the server's war data, stores
 * the war state in TribeWarManager, builds both node lists from the JSON "warMap" string and
 * places the maps. After a short delay the StartOpen coroutine picks popups and buttons by war
 * status. SwitchMap, MoveToNode and the next/previous handlers move the camera with LeanTween,
 * while isHome records the visible side and isChangingMap blocks overlapping switches. The tween
 * callback FinishSwitchAnimation hides the map that left the view and restores the drag bounds.
 * Init must run once before Open, because it caches the cameras, map corners and button targets
 * that the later methods use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;

/// <summary>
/// Screen controller for the war map. Init publishes it through the static Instance, and other code
/// reaches it there.
/// </summary>
public class UITribeWarMap : MonoBehaviour
{
    public enum TribeWarDayType
    {
        PREPARATION = 0,
        BATTLE = 1,
        END = 2,
    }

    public Transform MapPosition;
    public GameObject clanwarPopup;
    public bool passedTutorial = true;
    public Transform userMap;
    public Transform enemyMap;
    public MeshNodeClient townHallNode = new MeshNodeClient();
    public Transform userMapBound;
    public Transform enemyMapBound;
    public GameObject btnCurrentWar;
    public UIAnchor rightMain;
    public UIAnchor leftMain;
    public UIAnchor bottomLeft;
    public Transform bottomRightAnchor;
    private Transform thisTransform;
    public UISprite dimBG;
    public GameObject leftTutorial;
    public GameObject character;
    public GameObject bubble;
    public UILabel bubbleText;
    public UIButtonMessage btnFinishAction;
    public UIDragCamera backgroundDragCamera;
    public GameObject hintArrow;
    public GameObject dragCamera;
    public UIButtonMessage btnEnemy;
    public UIButtonMessage btnHome;
    public GameObject uiWarStatusChange;
    public UILabel lblWarStatus;
    public GameObject bottomRight;
    public UIButtonMessage btnEditWarBase;
    public GameObject btnEditWarBaseNotice;
    /// <summary>
    /// Right and left limits for the bottom-right anchor when the chat panel slides.
    /// UpdateMapPosition sets them the first time it runs, while they are still zero.
    /// </summary>
    public Vector3 bottomRightMaxPosition;
    public Vector3 bottomRightMinPosition;
    /// <summary>
    /// Filled by LoadTownHalls in the order of the server array, so entry i is parented under
    /// userNodeList[i] and has index i.
    /// </summary>
    public List<TownhallNode> listTownHallHome = new List<TownhallNode>();
    public List<TownhallNode> listTownHallEnemy = new List<TownhallNode>();
    /// <summary>
    /// Parent slots for the spawned nodes, in map order. LoadTownHalls indexes them by entry index,
    /// so there must be at least as many slots as entries in each array.
    /// </summary>
    public List<GameObject> userNodeList;
    public List<GameObject> enemyNodeList;
    private TownhallNode tempNode;
    private UISprite LeftBg;
    private Camera cameraForDrag;
    private int currentStep;
    private UIDraggableCamera draggableCamera;
    public UISprite dimBackground;
    private UIButtonMessage btn;
    private UIAnchor tempAnchor;
    private Transform tempTHPrefab;
    public Transform homeBottomBound;
    public Transform enemyBottomBound;
    private Transform userCornerLeft;
    private Transform userCornerRight;
    private Transform enemyCornerLeft;
    private Transform enemyCornerRight;

    private float percent;
    /// <summary>
    /// Camera y on each map, saved when SwitchMap leaves that map and restored when it returns.
    /// ClosePopup resets both to 0.
    /// </summary>
    private float homeCachePos;
    private float enemyCachePos;

    /// <summary>
    /// Duration in seconds of every camera tween started by MoveCameraTween.
    /// </summary>
    private float switchMapTime = 0.6f;
    /// <summary>
    /// True from the start of SwitchMap until FinishSwitchAnimation runs. SwitchMap,
    /// OpenEditWarBase and ClosePopup do nothing while it is set.
    /// </summary>
    public bool isChangingMap;
    private float startSize;
    private float scale = 1.2f;
    private float maxScale = 1.3f;
    private float duration = 0.08f;
    /// <summary>
    /// Which map the camera is showing. SwitchMap flips it at the start of a switch, before the
    /// tween ends.
    /// </summary>
    private bool isHome = true;
    /// <summary>
    /// Collider on the dim background. It is turned off during a switch so a drag can't fight the
    /// tween, and turned back on in FinishSwitchAnimation.
    /// </summary>
    private BoxCollider dragCollider;
    public Transform crtSelectTownhall;
    public UITribeWarInfo tribeWarInfo;

    public UIPopupTribeSelectFriendly uiTribeWarSelectFriendly;

    public UIPopupTribeSelectFriendly selectedUITribeWarSelectFriendly;
    /// <summary>
    /// Parsed arrays that are held only while LoadTownHalls runs and are set to null at its end.
    /// </summary>
    private JSONArray home;
    private JSONArray enemy;

    /// <summary>
    /// Zero-based index of the selected node on each map. NextTownHall and PreviousTownHall read it
    /// to pick the neighbour node and decide how to move the camera.
    /// </summary>
    public int curIndexSelectedNodeHome = 0;
    public int curIndexSelectedNodeEnemy = 0;

    public TownhallNode townHallNodeSelected;
    /// <summary>
    /// Entry counts from the last LoadTownHalls call, used to place the bottom drag bounds.
    /// </summary>
    int tmpEnemyLength = 0;
    int tmpHomeLength = 0;

    public static UITribeWarMap Instance { get; private set; }

    /// <summary>
    /// Parallel to textures, so names[i] is the name of textures[i].
    /// </summary>
    public string[] names;

    public Sprite[] textures;

    private bool hasWarMapData = false;

    private Material diwanMaterial;
    private Material mapMaterial;
    public MeshRenderer enemyMapRender;

    /// <summary>
    /// Camera that MoveReturnHomeToHigherCamera anchors the bottom-left buttons to.
    /// </summary>
    public Camera tutorialCamera;

    public void Init(GameObject obj)
    {
        // Set before anything else so that static callers, including StartOpen, can reach this
        // screen.
        Instance = this;

        clanwarPopup = obj;
        thisTransform = clanwarPopup.transform;
        // The drag camera is limited to the home map at first. SwitchMap and FinishSwitchAnimation
        // swap this root later.
        dragCamera.GetComponent<UIDraggableCamera>().rootForBounds = userMapBound;
        draggableCamera = dragCamera.GetComponent<UIDraggableCamera>();
        dragCollider = dimBackground.gameObject.GetComponent<BoxCollider>();

        // The corner transforms are found by path under each map. UpdateMapPosition uses them to
        // place and space the maps, and CalculateBound uses their renderers to clamp the camera.
        userCornerLeft = userMap.Find("Map/Map_Edge_Corner_TopLeft");
        userCornerRight = userMap.Find("Map/Map_Edge_Corner_BottomRight");

        enemyCornerLeft = enemyMap.Find("Map/Map_Edge_Corner_TopLeft");
        enemyCornerRight = enemyMap.Find("Map/Map_Edge_Corner_BottomRight");

        backgroundDragCamera = dimBackground.gameObject.GetComponent<UIDragCamera>();
        // Dragging the background is left unlinked until UpdateMapPosition connects it to the map
        // camera. ClosePopup unlinks it again.
        backgroundDragCamera.draggableCamera = null;
        // The collider is sized to the sprite, so a drag that starts anywhere on the dim
        // background is caught.
        dimBackground.transform.GetComponent<BoxCollider>().size = new Vector3(dimBackground.width, dimBackground.height, 0);
        dragCamera.GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;

        LeftBg = dimBackground;

        // Buttons call their handlers through UIButtonMessage by method name string. Renaming
        // ClosePopup, SwitchMap, NextTownHall, PreviousTownHall or OpenPopupTribeWarInfo silently
        // breaks these buttons.
        btn = thisTransform.Find("MainUI/BottomLeft/ButtonReturnHome").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "ClosePopup";

        btn = thisTransform.Find("MainUI/Left/ButtonHome").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        // The home and enemy buttons both call SwitchMap, which checks isHome to decide the
        // direction.
        btn.functionName = "SwitchMap";

        btn = thisTransform.Find("MainUI/Right/ButtonEnemy").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "SwitchMap";

        btn = thisTransform.Find("PopupTribeSelectFriendly/BtnNext").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "NextTownHall";

        btn = thisTransform.Find("PopupTribeSelectFriendly/BtnPrevious").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "PreviousTownHall";

        btn = thisTransform.Find("MainUI/BottomLeft/ButtonInfo").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "OpenPopupTribeWarInfo";

        // CalculateBound uses this camera to turn corners of its viewport rect into world points.
        cameraForDrag = draggableCamera.GetComponent<Camera>();

        // These anchors are bound to the game screen camera and re-initialised so they lay out
        // against it.
        tempAnchor = thisTransform.Find("ViewPort/BottomRight").GetComponent<UIAnchor>();
        tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
        tempAnchor.Init();

        tempAnchor = thisTransform.Find("ViewPort/Top").GetComponent<UIAnchor>();
        tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
        tempAnchor.Init();

        mapMaterial = Resources.Load("Atlas/TribeWarMap_SC Data/atlas0 red material", typeof(Material)) as Material;

        // The enemy map is drawn with the red atlas material, which sets it apart from the home
        // map.
        enemyMapRender.material = mapMaterial;

        diwanMaterial = Resources.Load("Images/Misc/Materials/WarDiwan", typeof (Material)) as Material;
        diwanMaterial.mainTexture = BundleManager.Load("WarDiwan_UI", typeof (Texture2D)) as Texture2D;
        textures = BundleManager.LoadWithSubAssets("WarDiwan_UI");

        // Builds a name for each loaded texture, at the same index as the texture.
        names = new string[textures.Length];
        for (int i = 0; i < names.Length; i++)
        {
            names[i] = textures[i].name;
        }

        // The friendly-selection popup is initialised once, then hidden with its isActive flag
        // cleared, so both agree from the start.
        uiTribeWarSelectFriendly.Init();
        NGUITools.SetActive(uiTribeWarSelectFriendly.gameObject, false);
        uiTribeWarSelectFriendly.isActive = false;

        NGUITools.SetActive(uiWarStatusChange, false);
    }

    public bool IsOpen()
    {
        // Checks activeSelf, the object's own flag, not whether its parents are active.
        return gameObject.activeSelf;
    }

    public void MoveReturnHomeToHigherCamera()
    {
        // Puts the bottom-left anchor on the tutorial camera so its buttons draw above layers on
        // the game screen camera. The lower variant moves it back.
        if (bottomLeft != null)
        {
            bottomLeft.uiCamera = tutorialCamera;
            bottomLeft.Init();
        }
    }

    public void MoveReturnHomeToLowerCamera()
    {
        if (bottomLeft != null)
        {
            bottomLeft.uiCamera = UIManager.Instance.gameScreenCamera;
            bottomLeft.Init();
        }
    }

    /// <summary>
    /// Builds both node lists from a JSON string holding "home" and "enemy" arrays of user objects.
    /// Each array entry becomes one pooled TownhallNode, and the user ids are copied into
    /// TribeWarManager.
    /// </summary>
    public void LoadTownHalls(string data)
    {
        ShowMap();

        // Each map is activated before MeshNodeManager clears its nodes. The enemy map is then
        // hidden again, so the home map stays the visible side.
        NGUITools.SetActive(userMap.gameObject, true);
        MeshNodeManager.Instance.ClearMap(MeshNodeManager.Type.Home);
        listTownHallHome.Clear();

        NGUITools.SetActive(enemyMap.gameObject, true);
        MeshNodeManager.Instance.ClearMap(MeshNodeManager.Type.Enemy);
        listTownHallEnemy.Clear();

        NGUITools.SetActive(enemyMap.gameObject, false);

        // The home side is fully processed before "enemy" is read.
        JSONObject obj = JSONObject.Parse(data);
        home = obj.GetArray("home");

        tmpHomeLength = home.Length;
        TribeWarManager.Instance.SetHomeData(home);

        if (listTownHallHome.Count == 0)
        {
            // Each entry spawns a pooled node. The node gets the shared draggable camera, so a
            // drag that starts on a node still scrolls the map. It is parented under the slot at
            // the same index and initialised with the player's clan id, the Home type and its
            // index.
            for (int i = 0; i < tmpHomeLength; i++)
            {
                tempTHPrefab = MyPoolManager.Spawn("TownhallNode");

                tempTHPrefab.gameObject.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
                NGUITools.AddChildNoInstantiate(userNodeList[i], tempTHPrefab.gameObject, false);

                tempNode = tempTHPrefab.gameObject.GetComponent<TownhallNode>();
                tempNode.Init(home[i].Obj, AccountManager.clanId, MeshNodeManager.Type.Home, i);

                listTownHallHome.Add(tempNode);
            }
        }
        else
        {
            for (int i = 0; i < listTownHallHome.Count; i++)
            {
                tempNode = listTownHallHome[i];
                tempNode.Init(home[i].Obj, AccountManager.clanId, MeshNodeManager.Type.Home, i);
            }
        }

        // Rebuilt in array order on every load. IsSpectator searches this list.
        TribeWarManager.Instance.homeUserId.Clear();
        for (int i = 0; i < tmpHomeLength; i++)
        {
            TribeWarManager.Instance.homeUserId.Add(home[i].Obj.GetString("userId"));
        }

        // Moves the lower drag bound to the map's content. With 1 to 47 entries, the bound takes
        // the world y of the last used slot and is then dropped 400 local units, so for 10 entries
        // it sits 400 below userNodeList[9]. With 0 or more than 47 entries it takes the y of the
        // bottom-right map corner.
        if(tmpHomeLength > 0 && tmpHomeLength <= 47)
            {
                homeBottomBound.position = new Vector3(homeBottomBound.position.x , userNodeList[tmpHomeLength - 1].transform.position.y, homeBottomBound.position.z);
                homeBottomBound.localPosition = new Vector3(homeBottomBound.localPosition.x, homeBottomBound.localPosition.y - 400, homeBottomBound.localPosition.z);
            }else{
                homeBottomBound.localPosition = new Vector3(homeBottomBound.localPosition.x, userCornerRight.localPosition.y, homeBottomBound.localPosition.z);
            }
    

        // The enemy side follows the same steps, using the matched clan id and the Enemy type.
        enemy = obj.GetArray("enemy");
        tmpEnemyLength = enemy.Length;

        TribeWarManager.Instance.SetEnemyData(enemy);

        if (listTownHallEnemy.Count == 0)
        {
            for (int i = 0; i < tmpEnemyLength; i++)
            {
                tempTHPrefab = MyPoolManager.Spawn("TownhallNode");

                // As on the home side, every node forwards drags to the same map camera.
                tempTHPrefab.gameObject.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;

                NGUITools.AddChildNoInstantiate(enemyNodeList[i], tempTHPrefab.gameObject, false);

                tempNode = tempTHPrefab.gameObject.GetComponent<TownhallNode>();
                tempNode.Init(enemy[i].Obj, TribeWarManager.Instance.matched_clan_id, MeshNodeManager.Type.Enemy, i);

                listTownHallEnemy.Add(tempNode);
            }
        }
        else
        {
            for (int i = 0; i < listTownHallEnemy.Count; i++)
            {
                tempNode = listTownHallEnemy[i];
                tempNode.Init(enemy[i].Obj, TribeWarManager.Instance.matched_clan_id, MeshNodeManager.Type.Enemy, i);
            }
        }

        // Enemy user ids are kept in array order, alongside the home list.
        TribeWarManager.Instance.enemyUserId.Clear();
        for (int i = 0; i < tmpEnemyLength; i++)
        {
            TribeWarManager.Instance.enemyUserId.Add(enemy[i].Obj.GetString("userId"));
        }

         // Same placement rule as the home bound: the last used enemy slot minus 400 for 1 to 47
         // entries, otherwise the corner's local y.
         if(tmpEnemyLength > 0 && tmpEnemyLength <= 47)
            {
                enemyBottomBound.position = new Vector3(enemyBottomBound.position.x, enemyNodeList[tmpEnemyLength - 1].transform.position.y, enemyBottomBound.position.z);
                enemyBottomBound.localPosition = new Vector3(enemyBottomBound.localPosition.x, enemyBottomBound.localPosition.y - 400, enemyBottomBound.localPosition.z);
            }else{
                enemyBottomBound.localPosition = new Vector3(homeBottomBound.localPosition.x, enemyCornerRight.localPosition.y, homeBottomBound.localPosition.z);
            }

        // The parsed arrays are dropped once the nodes and id lists hold the data.
        home = null;
        enemy = null;
    }

    public static bool IsSpectator()
    {
        // Linear search of the home ids for the current account. It also returns true when the
        // list is empty, for example before any map has loaded.
        for (int i = 0; i < TribeWarManager.Instance.homeUserId.Count; i++)
        {
            if (TribeWarManager.Instance.homeUserId[i] == AccountManager.userId)
            {
                return false;
            }
        }
        return true;
    }

    //Start TH selection
    void NextTownHall()
    {
        // Moves to the node after the current one on the visible map, and does nothing at the last
        // node. From index 46 up, or 45 up on non-tablets, it only selects the node. For index 0
        // or 1 it moves the camera with CalculateBound against the top-left corner, so the view
        // does not pass above the map. Otherwise it centres vertically on the next slot and keeps
        // x. The camera tween starts before the node is selected.
        Vector3 pointToMove = Vector3.zero;
        if (isHome)
        {
            if (curIndexSelectedNodeHome < listTownHallHome.Count - 1)
            {
                if (curIndexSelectedNodeHome >= 46 || (!Utils.IsTablet() && curIndexSelectedNodeHome >= 45))
                {
                    //When index of next townhall is greater than max camera movement bound, focus townhall will automatically move camera to bound limit
                    listTownHallHome[curIndexSelectedNodeHome + 1].TownHallSelect();
                    return;
                }
                else if(curIndexSelectedNodeHome >= 0 && curIndexSelectedNodeHome <= 1)
                    {
                        // Example: from index 1 the target is slot 2, but if the viewport top is
                        // already at or below the corner, the camera rises by that gap instead.
                        pointToMove = CalculateBound(true, userCornerLeft.GetComponent<Renderer>().bounds.max.y, userNodeList[curIndexSelectedNodeHome + 1].transform.position.y);
                    }else{
                        pointToMove = new Vector3(
                            dragCamera.transform.position.x ,
                            userNodeList[curIndexSelectedNodeHome + 1].transform.position.y ,
                            dragCamera.transform.position.z);
                    }
                   
                    MoveCameraTween(pointToMove);
                    listTownHallHome[curIndexSelectedNodeHome + 1].TownHallSelect();
            }
        }
        else
        {
            // The enemy branch mirrors the home branch, with the enemy list, slots and corner.
            if (curIndexSelectedNodeEnemy < listTownHallEnemy.Count - 1)
            {
                if (curIndexSelectedNodeEnemy >= 46 || (!Utils.IsTablet() && curIndexSelectedNodeEnemy >= 45))
                {
                    //When index of next townhall is greater than max camera movement bound, focus townhall will automatically move camera to bound limit
                    listTownHallEnemy[curIndexSelectedNodeEnemy + 1].TownHallSelect();
                    return;
                }
                else if(curIndexSelectedNodeEnemy >= 0 && curIndexSelectedNodeEnemy <= 1)
                    {
                        pointToMove = CalculateBound(true, enemyCornerLeft.GetComponent<Renderer>().bounds.max.y, enemyNodeList[curIndexSelectedNodeEnemy + 1].transform.position.y);
                    }else{
                        pointToMove = new Vector3(
                            dragCamera.transform.position.x ,
                            enemyNodeList[curIndexSelectedNodeEnemy + 1].transform.position.y  ,
                            dragCamera.transform.position.z);
                    }
                    MoveCameraTween(pointToMove);
                    listTownHallEnemy[curIndexSelectedNodeEnemy + 1].TownHallSelect();
            }
        }
    }

    void PreviousTownHall()
    {
        // Moves to the node before the current one, and does nothing at index 0. A current index
        // of 2 or less (target 0 or 1) uses the top-corner clamp. From 47 up, or 45 up on
        // non-tablets, it only selects the node. Otherwise it centres on the previous slot's y.
        Vector3 pointToMove = Vector3.zero;

        if (isHome)
        {
            if (curIndexSelectedNodeHome > 0)
            {
                if(curIndexSelectedNodeHome <= 2)
                {
                    pointToMove = CalculateBound(true, userCornerLeft.GetComponent<Renderer>().bounds.max.y, userNodeList[curIndexSelectedNodeHome - 1].transform.position.y);
                }else{
   
                    // This check runs only for indices above 2, so the top clamp wins for the
                    // first nodes.
                    if (curIndexSelectedNodeHome >= 47 || (!Utils.IsTablet() && curIndexSelectedNodeHome >= 45))
                    {
                        //When index of next townhall is greater than max camera movement bound, focus townhall will automatically move camera to bound limit
                        listTownHallHome[curIndexSelectedNodeHome - 1].TownHallSelect();
                        return;
                    }else{
                        pointToMove = new Vector3(
                        dragCamera.transform.position.x ,
                        userNodeList[curIndexSelectedNodeHome - 1].transform.position.y,
                         dragCamera.transform.position.z);
                    }
                }
               
                MoveCameraTween(pointToMove);
                listTownHallHome[curIndexSelectedNodeHome - 1].TownHallSelect();
            }

        }
        else
        {
            // Enemy version of the same steps.
            if (curIndexSelectedNodeEnemy > 0)
            {
                if(curIndexSelectedNodeEnemy <= 2)
                {
                    pointToMove = CalculateBound(true, enemyCornerLeft.GetComponent<Renderer>().bounds.max.y, enemyNodeList[curIndexSelectedNodeEnemy - 1].transform.position.y);
                }else{
                
                    if (curIndexSelectedNodeEnemy >= 47 || (!Utils.IsTablet() && curIndexSelectedNodeEnemy >= 45))
                    {
                        //When index of next townhall is greater than max camera movement bound, focus townhall will automatically move camera to bound limit
                        listTownHallEnemy[curIndexSelectedNodeEnemy - 1].TownHallSelect();
                        return;
                    }else{
                        pointToMove = new Vector3(
                        dragCamera.transform.position.x,
                        enemyNodeList[curIndexSelectedNodeEnemy - 1].transform.position.y,
                        dragCamera.transform.position.z);
                    }  
                }
               
                    MoveCameraTween(pointToMove);
                    listTownHallEnemy[curIndexSelectedNodeEnemy - 1].TownHallSelect();
            }
        }
            
    }

    /// <summary>
    /// Selects a node by one-based nodeIndex and moves the camera to it, on the home map or the
    /// enemy map. If the other map is visible, it first jumps the camera sideways by the distance
    /// between the maps, with no tween, and flips isHome.
    /// </summary>
    public void MoveToNode(bool homeMap, int nodeIndex)
    {
        Vector3 pointToMove = Vector3.zero;

        if (!homeMap && isHome)
        {
            NGUITools.SetActive(btnEnemy.gameObject, false);

            NGUITools.SetActive(enemyMap.gameObject, true);

            // Example: with maps 20 units apart and the camera at x 3, the camera jumps to x 23
            // over the enemy map.
            dragCamera.transform.position = new Vector3(dragCamera.transform.position.x + Mathf.Abs(userMap.position.x - enemyMap.position.x), dragCamera.transform.position.y, dragCamera.transform.position.z);

            isHome = false;
        }
        else if (homeMap && !isHome)
        {
            NGUITools.SetActive(btnHome.gameObject, false);
            NGUITools.SetActive(userMap.gameObject, true);

            dragCamera.transform.position = new Vector3(dragCamera.transform.position.x - Mathf.Abs(userMap.position.x - enemyMap.position.x), dragCamera.transform.position.y, dragCamera.transform.position.z);

            isHome = true;
        }

        // The node is selected before the camera target is found. nodeIndex 48 or more, or more
        // than 45 on non-tablets, clamps to the bottom-right corner. nodeIndex 2 or less clamps to
        // the top-left corner. Any other value centres on slot nodeIndex - 1.
        if (homeMap)
        {
            listTownHallHome[nodeIndex - 1].TownHallSelect();

            if (nodeIndex >= 48 || (!Utils.IsTablet() && nodeIndex > 45))
            {
                pointToMove = CalculateBound(false,userCornerRight.GetComponent<Renderer>().bounds.max.y ,userNodeList[nodeIndex - 1].transform.position.y);
            }else if(nodeIndex <= 2)
            {
                pointToMove = CalculateBound(true, userCornerLeft.GetComponent<Renderer>().bounds.max.y, userNodeList[nodeIndex - 1].transform.position.y);
               
            }else{
                pointToMove = new Vector3(
                dragCamera.transform.position.x ,
                userNodeList[nodeIndex - 1].transform.position.y ,
                dragCamera.transform.position.z);
            }

           // MoveCameraTween ends in FinishSwitchAnimation, which hides whichever map isHome says
           // is off screen and resets the drag bounds.
           MoveCameraTween(pointToMove);
        }
        else
        {
            // Same three ranges on the enemy map.
            listTownHallEnemy[nodeIndex - 1].TownHallSelect();

            if (nodeIndex >= 48 || (!Utils.IsTablet() && nodeIndex > 45))
            {
                pointToMove =  CalculateBound(false, enemyCornerRight.GetComponent<Renderer>().bounds.max.y, enemyNodeList[nodeIndex - 1].transform.position.y);
            }else if(nodeIndex <= 2)
            {
                pointToMove = CalculateBound(true, enemyCornerLeft.GetComponent<Renderer>().bounds.max.y, enemyNodeList[nodeIndex - 1].transform.position.y);
            }else{
                 pointToMove = new Vector3(
                dragCamera.transform.position.x ,
                enemyNodeList[nodeIndex - 1].transform.position.y  ,
                dragCamera.transform.position.z);
            }
          
           MoveCameraTween(pointToMove);
        }
    }

    /// <summary>
    /// Returns a camera target at the node's y, with x and z taken from the drag camera. It is
    /// pulled back when the map edge is already in view. positionCorner is the top y of a corner
    /// renderer's bounds. The viewport rect is scaled to pixels with the global screen size, then
    /// turned into a world point.
    /// </summary>
    public Vector3 CalculateBound(bool isTop, float positionCorner, float positionYNode)
    {
        Vector3 pointToMove = Vector3.zero;
        if (isTop)
        {
            // Top case: the viewport's top-left corner is projected into the world.
            pointToMove = new Vector3(dragCamera.transform.position.x ,positionYNode, dragCamera.transform.position.z);
            Vector3 spot = new Vector3(cameraForDrag.rect.xMin * Global.cameraScreenWidth,cameraForDrag.rect.yMax * Global.cameraScreenHeight, 0);
            spot = cameraForDrag.ScreenToWorldPoint(spot);
            // If that world y is at or below the corner, the target becomes the current camera y
            // raised by the gap, so the top edge lands on the corner. Example: corner 5 and edge
            // 4.2 give camera y + 0.8, and the node's y is not used.
            if(spot.y <= positionCorner)
            {
                pointToMove = new Vector3(
                dragCamera.transform.position.x ,
                dragCamera.transform.position.y + (positionCorner - spot.y),
                dragCamera.transform.position.z);
            }
        }else{
            // Bottom case: the bottom-right viewport corner is used the same way.
            pointToMove = new Vector3(dragCamera.transform.position.x ,positionYNode,dragCamera.transform.position.z);
            Vector3 spot = new Vector3(cameraForDrag.rect.xMax * Global.cameraScreenWidth ,cameraForDrag.rect.yMin * Global.cameraScreenHeight, 0);
            spot = cameraForDrag.ScreenToWorldPoint(spot);
            // If that edge is at or above the corner, the added gap is zero or negative, so the
            // camera moves down by it.
            if(spot.y >= positionCorner)
            {
                pointToMove = new Vector3(
                dragCamera.transform.position.x ,
                dragCamera.transform.position.y + (positionCorner - spot.y),
                dragCamera.transform.position.z);
            }
        }
        return pointToMove;
    }

    void OpenPopupTribeWarInfo()
    {
        // Wired to the info button in Init.
        UIPopup.Instance.SetContent(UIPopup.PopupType.TRIBE_WAR_OVERVIEW);
    }

    /// <summary>
    /// Shows the result popup and hides the info panel and both switch buttons, so the map can't be
    /// switched behind the result. It also clears any selected node.
    /// </summary>
    public void ShowWarResult()
    {
        UIPopup.Instance.SetContent(UIPopup.PopupType.TRIBE_WAR_RESULT);
        NGUITools.SetActive(tribeWarInfo.gameObject, false);

        NGUITools.SetActive(btnEnemy.gameObject, false);
        NGUITools.SetActive(btnHome.gameObject, false);

        if (townHallNodeSelected != null)
        {
            townHallNodeSelected.TownHallUnselect();
        }
    }

    /// <summary>
    /// Runs after Open returns and sets up popups for the current status.
    /// </summary>
    private IEnumerator StartOpen()
    {
        // The 0.1 s wait lets the synchronous work in Open, including UpdateMapPosition, finish
        // before popups are changed.
        yield return new WaitForSeconds(0.1f);

        // Other popups are closed without animation unless a human-confirm or play-long-time popup
        // is open. Those are left open.
        if (!UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.HUMAN_CONFIRM) &&
            !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME))
        {
            UIPopup.Instance.CloseAllNoAnimation();
            UIPopup.Instance.HideDim();
        }

        NGUITools.SetActive(clanwarPopup, true);

        Global.openingPopup = true;
        tribeWarInfo.HandlePlayerStatusLabel();

        bool shouldFadeOutCloud = true;
        bool shouldMoveReturnHomeLower = true;

        // Each listed status sets the result button, the edit-war-base button and its own popup.
        // Any status not listed here runs none of these and keeps both flags true.
        switch (TribeWarManager.Instance.warStatus)
        {
            case -1:
                NGUITools.SetActive(tribeWarInfo.btnWarResult.gameObject, false);
                ShowHideBtnEditWarBase(false);
                UIPopup.Instance.SetContent(UIPopup.PopupType.START_WAR);
                shouldMoveReturnHomeLower = false;
                break;
            case 0:
                HideMap();
                NGUITools.SetActive(tribeWarInfo.btnWarResult.gameObject, false);
                ShowHideBtnEditWarBase(false);
                // The search popup gets false and nextScanSeconds, the value Open read from
                // "nextScanDuration".
                UIPopup.Instance.SetContent(UIPopup.PopupType.TRIBE_WAR_SEARCH, null, new object[] { false, nextScanSeconds });
                shouldMoveReturnHomeLower = false;
                break;
            case 5:
                NGUITools.SetActive(tribeWarInfo.btnWarResult.gameObject, true);
                ShowHideBtnEditWarBase(false);
                ShowMap();
                ShowWarResult();
                ChangeWarStatusAnim();
                // The fade is skipped because ChangeWarStatusAnim already fades the scene back in
                // when it hides, one second later.
                shouldFadeOutCloud = false;
                shouldMoveReturnHomeLower = false;
                break;
            case 3:
                NGUITools.SetActive(tribeWarInfo.btnWarResult.gameObject, false);
                // The edit button shows only for participants who have finished the war tutorial.
                // A spectator gets the spectator popup until sawSpectatorPopup is set. A
                // participant who has not finished the tutorial starts it instead.
                ShowHideBtnEditWarBase(!IsSpectator() && TribeWarTutorial.isTutorialCompleted);
                if (IsSpectator() && !HUDUser.Instance.sawSpectatorPopup)
                {
                    UIPopup.Instance.SetContent(UIPopup.PopupType.SPECTATOR_MODE);
                }
                else if (!IsSpectator() && !TribeWarTutorial.isTutorialCompleted)
                {
                    TribeWarTutorial.Instance.Init();
                }
                break;
            case 4:
                NGUITools.SetActive(tribeWarInfo.btnWarResult.gameObject, false);
                ShowHideBtnEditWarBase(false);
                if (IsSpectator() && !HUDUser.Instance.sawSpectatorPopup)
                {
                    UIPopup.Instance.SetContent(UIPopup.PopupType.SPECTATOR_MODE);
                }
                break;
        }

        if (shouldFadeOutCloud)
        {
            LoadingTransition.Instance.FadeInNoImpulseCamera();
        }

        if (shouldMoveReturnHomeLower)
        {
            UITribeWarMap.Instance.MoveReturnHomeToLowerCamera();
        }
    }

    public void ShowHideBtnEditWarBase(bool showButton, bool showNotice = false)
    {
        // Showing the button also retargets it to OpenEditWarBase. The notice shows when the war
        // layout picked by HUDUser.Instance.warLayout does not have all its buildings placed.
        if (showButton)
        {
            NGUITools.SetActive(bottomRight.gameObject, true);
            btnEditWarBase.target = gameObject;
            btnEditWarBase.functionName = "OpenEditWarBase";

            // Any exception from the layout lookup is logged, and the notice keeps its previous
            // state.
            try
            {
                NGUITools.SetActive(btnEditWarBaseNotice, !EditVillageUI.AllBuildingPlaced(UIPopupEditVillage.GetLayoutByIndex(HUDUser.Instance.warLayout)));
            }
            catch (System.ArgumentNullException e)
            {
                Debug.LogError("ArgumentNullException " + e.ToString());
            }
            catch (System.Exception e)
            {
                Debug.LogError("Second ArgumentNullException " + e.ToString());
            }

        }
        else
        {
            // The whole bottom-right group is hidden, not just the button.
            NGUITools.SetActive(bottomRight.gameObject, false);
        }
    }

    void OpenEditWarBase()
    {
        // Ignored during a map switch, a popup animation or an opponent load.
        if (isChangingMap || Global.isAnimatingPopup)
        {
            return;
        }
        if (Global.loadingOpponent)
        {
            return;
        }

        // Clears the shop, camp and popup flags that Open set, so the edit-village screen starts
        // from a normal UI state.
        Global.openingShopOrCampaign = false;
        UIManager.Instance.isShopOpening = false;
        UIManager.Instance.isUICampOpen = false;
        Global.openingPopup = false;
        if (UIDraggableChatPanel.Instance != null)
            UIDraggableChatPanel.Instance.CloseChatPanel();
        // The home map is reactivated and the selection cleared before the war screen hides, so
        // the map is in its home state when the screen reopens.
        NGUITools.SetActive(userMap.gameObject, true);
        UnselectAll();
        if (UIPopupTribeSelectFriendly.Instance != null)
        {
            if (UIPopupTribeSelectFriendly.Instance.isActive)
            {
                UIPopupTribeSelectFriendly.Instance.CloseUI();
            }
        }
        // The camera is reset and its popup hidden, then all popups are closed before this object
        // is deactivated and the village editor opens.
        draggableCamera.Reset();
        draggableCamera.HidePopup();
        UIPopup.Instance.CloseAll();
        UIManager.Instance.HidePopup();
        HideWarMap();
        UIManager.Instance.OpenEditVillage(true);
    }

    private void HideWarMap()
    {
        // Only toggles the object. The node lists and war state stay as they are.
        NGUITools.SetActive(gameObject, false);
    }

    public void ShowWarMap()
    {
        NGUITools.SetActive(gameObject, true);
    }

    /// <summary>
    /// Seconds until the next scan, read in Open and passed to the search popup in StartOpen.
    /// </summary>
    int nextScanSeconds;

    [HideInInspector]
    public bool stopActionWaitForServer;

    /// <summary>
    /// Entry point with server data. It stores war state, resets the view to the home map, loads
    /// nodes when a "warMap" string is present, starts StartOpen and places the maps.
    /// </summary>
    public void Open(ISFSObject warMapData)
    {
        stopActionWaitForServer = false;
        if (townHallNodeSelected != null)
        {
            townHallNodeSelected.TownHallUnselect();
        }
        // The status is stored before anything else, because StartOpen, UpdateMapPosition and
        // ChangeWarStatusAnim all read it from TribeWarManager.
        TribeWarManager.Instance.warStatus = warMapData.GetInt("warStatus");
        nextScanSeconds = warMapData.GetInt("nextScanDuration");
        Debug.Log("!!!TribeWarManager.Instance.warStatus " + TribeWarManager.Instance.warStatus);

        // For statuses -1 and 0 no war details are read, so the match fields keep whatever values
        // they had.
        if (TribeWarManager.Instance.warStatus != -1 &&
            TribeWarManager.Instance.warStatus != 0)
        {
            TribeWarManager.Instance.warSize = warMapData.GetInt("size");
            TribeWarManager.Instance.matched_clan_id = warMapData.GetUtfString("enemyClanId");
            TribeWarManager.Instance.warId = warMapData.GetInt("warId");

            TribeWarManager.Instance.warResultLogs = warMapData.GetSFSObject("resultLogs");
            TribeWarManager.Instance.SetBattleLogs(warMapData.GetSFSArray("battleLogs"));
            // The total times arrive as longs and are cast to int.
            TribeWarManager.Instance.totalPrepareTime = (int)warMapData.GetLong("totalTimePreparation");
            TribeWarManager.Instance.totalBattleDayTime = (int)warMapData.GetLong("totalTimeBattleDay");

            Debug.Log("!!!!!!!!!!!!!!!! " + TribeWarManager.Instance.warStatus + " " + TribeWarManager.Instance.matched_clan_id + " " + warMapData.GetInt("warId"));
        }

        if (UIClanChat.Instance != null)
            UIClanChat.Instance.HideTipbox();
        if (ObjectManager.Instance.currentObject != null)
        {
            UIObjectInfo.Instance.HideImmediately(ObjectManager.Instance.currentObject);
        }

        // The object is activated before the UI flags are set and the main UI disabled, with the
        // chat panel enabled again on top.
        NGUITools.SetActive(gameObject, true);
        UIManager.Instance.isShopOpening = true;
        UIManager.Instance.isUICampOpen = true;

        Global.openingPopup = true;

        UIManager.Instance.DisableUI();
        UIManager.Instance.EnableChatPanel();

        // Every open starts on the home map: bounds on the home root, enemy map hidden, home map
        // at the local origin, camera reset and only the enemy button visible.
        dragCamera.GetComponent<UIDraggableCamera>().rootForBounds = userMapBound;

        NGUITools.SetActive(enemyMap.gameObject, false);

        userMap.localPosition = Vector3.zero;

        draggableCamera.Reset();

        NGUITools.SetActive(btnHome.gameObject, false);
        NGUITools.SetActive(btnEnemy.gameObject, true);

        isHome = true;

        // With no "warMap" string, nothing is loaded, and the info panel and both switch buttons
        // stay hidden.
        if (warMapData.GetUtfString("warMap") == null)
        {
            NGUITools.SetActive(tribeWarInfo.gameObject, false);
            NGUITools.SetActive(btnHome.gameObject, false);
            NGUITools.SetActive(btnEnemy.gameObject, false);
        }
        else
        {
            TribeWarManager.Instance.matched_clan_name = warMapData.GetUtfString("enemyClanName");
            TribeWarManager.Instance.matched_clan_symbol = warMapData.GetInt("enemySymbol");
            TribeWarManager.Instance.matched_server_time = Utils.ConvertStringToTime(warMapData.GetUtfString("matchedTime"));

            NGUITools.SetActive(tribeWarInfo.gameObject, true);

            // The enemy clan fields are stored before LoadTownHalls so the nodes can read them,
            // and tribeWarInfo.Open runs after the nodes exist.
            LoadTownHalls(warMapData.GetUtfString("warMap"));

            tribeWarInfo.Open();
        }

        //Move return home to lower
        StartCoroutine(StartOpen());
        // StartCoroutine returns at the first wait, so UpdateMapPosition runs right away, before
        // the status handling in StartOpen.
        UpdateMapPosition();

        if (AccountManager.HasWarNotice())
        {
            UIManager.Instance.MarkNotices(UIInbox.NoticeType.CLANWAR);
        }

        if (UIManager.Instance.IsShowingWarNotice())
        {
            // The remaining-attacks counter is hidden when the used count is -1 or has reached
            // GameConstants.AVAILABLE_WAR_ATTACKS.
            if (AccountManager.warAttackUsed == -1 || AccountManager.warAttackUsed >= GameConstants.AVAILABLE_WAR_ATTACKS)
            {
                UIManager.Instance.HideRemainingWarAttacksNumber();
            }
        }
    }

    public void ClosePopup()
    {
        // Ignored during a switch or while a war is starting.
        if (isChangingMap || UIPopupTribeWarSelectParticipant.isStartWar)
        {
            return;
        }
        // A running tutorial is finished and its object destroyed before anything else.
        if (TribeWarTutorial.isRunning)
        {
            TribeWarTutorial.Instance.FinishTutorial();
            DestroyImmediate(TribeWarTutorial.Instance.gameObject);
        }
        // The friend popup is hidden before the loading check, so it closes even when that check
        // returns early.
        HideUISelectFriend();
        if (Global.loadingOpponent)
        {
            return;
        }

        if (tribeWarInfo != null)
        {
            tribeWarInfo.Destroy();
        }
        
        // Clearing the cached camera heights makes the first switch after the next open land at y
        // 0 on the other map.
        homeCachePos = 0;
        enemyCachePos = 0;

        UIManager.Instance.EnableUI(false);

        Global.openingShopOrCampaign = false;
        UIManager.Instance.isShopOpening = false;
        UIManager.Instance.isUICampOpen = false;
        Global.openingPopup = false;

        draggableCamera.Reset();
        // Uses the same activate-clear-hide order as LoadTownHalls for each map. Both maps end up
        // hidden, with their node lists empty.
        NGUITools.SetActive(userMap.gameObject, true);
        MeshNodeManager.Instance.ClearMap(MeshNodeManager.Type.Home);
        listTownHallHome.Clear();

        NGUITools.SetActive(userMap.gameObject, false);

        NGUITools.SetActive(enemyMap.gameObject, true);
        MeshNodeManager.Instance.ClearMap(MeshNodeManager.Type.Enemy);
        listTownHallEnemy.Clear();

        NGUITools.SetActive(enemyMap.gameObject, false);

        // The close is reported through SendMessage, which raises no error if no receiver exists.
        ChapterManager.Instance.SendMessage("OnClosePopup", gameObject, SendMessageOptions.DontRequireReceiver);

        if (Director.Instance.IsGameScreen())
        {
            // The HUD flying-text camera is turned back on only when the current screen is the
            // game screen and the child is found.
            Transform hUDFlyingTextCamera = Director.Instance.currentScreen.transform.Find("GameScreenUI/HUDFlyingTextCamera");
            if (hUDFlyingTextCamera != null)
                hUDFlyingTextCamera.gameObject.SetActive(true);
        }
        draggableCamera.HidePopup();
        // Stops background drags from moving the map camera while the screen is closed.
        backgroundDragCamera.draggableCamera = null;

        UIPopup.Instance.CloseAll();
        UIManager.Instance.HidePopup();

        // Starts the second war tutorial once the first is complete and the second is not.
        if (TribeWarTutorial.isTutorialCompleted && !TribeWarInOutTutorial.isTutorial2Completed)
        {
            TribeWarInOutTutorial.Instance.Init();
        }

        if (Global.isEditMode)
        {
            UIManager.Instance.CloseWarMapInEditMode();
        }
    }

    public void HideMap()
    {
        // Hides the nodes through MeshNodeManager, the switch buttons, the info panel and the
        // friend popup.
        MeshNodeManager.Instance.HideMap();

        NGUITools.SetActive(btnHome.gameObject, false);
        NGUITools.SetActive(btnEnemy.gameObject, false);
        NGUITools.SetActive(tribeWarInfo.gameObject, false);
        HideUISelectFriend();
    }

    public void ShowMap()
    {
        MeshNodeManager.Instance.ShowMap();

        // The enemy button stays hidden while the result popup is open, the same way ShowWarResult
        // leaves it.
        if (UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.TRIBE_WAR_RESULT) != null)
        {
            NGUITools.SetActive(btnEnemy.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(btnEnemy.gameObject, true);
        }

        NGUITools.SetActive(tribeWarInfo.gameObject, true);
    }

    public void UnselectAll()
    {
        if (townHallNodeSelected != null)
        {
            townHallNodeSelected.TownHallUnselect();
        }
    }

    /// <summary>
    /// Switches the camera to the other map by tweening its x by the distance between the maps. The
    /// two maps stay active until the tween's callback hides the old one.
    /// </summary>
    public void SwitchMap()
    {
        if (isChangingMap)
        {
            return;
        }

        isChangingMap = true;
        // The camera's own drag motion is stopped, and any running tween on it is cancelled below,
        // so only the new move drives the camera.
        dragCamera.GetComponent<UIDraggableCamera>().StopMove();

        Hashtable tweenParam = new Hashtable();
        tweenParam.Add("onComplete", "FinishOpenAnimation");
        tweenParam.Add("onCompleteTarget", gameObject);
        tweenParam.Add("ease", LeanTweenType.easeOutCubic);

        dragCollider.enabled = false;
        LeanTween.cancel(dragCamera);
        if (townHallNodeSelected != null)
        {
            townHallNodeSelected.TownHallUnselect();
        }

        if (isHome)
        {
            // Home to enemy: the home y is saved, then the camera jumps to the saved enemy y and
            // slides right. Example: maps 20 apart and camera x 3 tween to x 23. On the first
            // switch the y is 0.
            isHome = false;

            NGUITools.SetActive(btnEnemy.gameObject, false);

            NGUITools.SetActive(enemyMap.gameObject, true);

            homeCachePos = dragCamera.transform.position.y;

            // While the drag root is cleared, the bound clamp does not act during the tween.
            // FinishSwitchAnimation sets the enemy root afterwards.
            dragCamera.GetComponent<UIDraggableCamera>().rootForBounds = null;

            dragCamera.transform.position = new Vector3(dragCamera.transform.position.x, enemyCachePos, dragCamera.transform.position.z);
            Vector3 pointToMove = new Vector3(dragCamera.transform.position.x + Mathf.Abs(userMap.position.x - enemyMap.position.x), enemyCachePos, dragCamera.transform.position.z);

            MoveCameraTween(pointToMove);
        }
        else
        {
            // Enemy to home is the reverse: the enemy y is saved, the home y restored and the
            // camera slides left.
            isHome = true;
            NGUITools.SetActive(btnHome.gameObject, false);
            NGUITools.SetActive(userMap.gameObject, true);

            enemyCachePos = dragCamera.transform.position.y;

            dragCamera.transform.position = new Vector3(dragCamera.transform.position.x, homeCachePos, dragCamera.transform.position.z);

            //remove rootForBounds to prevent unnecessary calculation
            dragCamera.GetComponent<UIDraggableCamera>().rootForBounds = null;
            Vector3 pointToMove = new Vector3(dragCamera.transform.position.x - Mathf.Abs(userMap.position.x - enemyMap.position.x), homeCachePos, dragCamera.transform.position.z);

            MoveCameraTween(pointToMove);
        }

        // An open friend popup is closed as the map changes.
        if (UIPopupTribeSelectFriendly.Instance.isActive)
        {
            UIPopupTribeSelectFriendly.Instance.ClickOutEvent();
        }
    }

    /// <summary>
    /// Moves the map camera to newPos over switchMapTime with easeInOutQuart. The callback is
    /// FinishSwitchAnimation, called by name on this object, so it runs after node-focus moves as
    /// well as after map switches.
    /// </summary>
    public void MoveCameraTween(Vector3 newPos)
    {
        Hashtable tweenParam = new Hashtable();
        tweenParam.Add("onComplete", "FinishSwitchAnimation");
        tweenParam.Add("onCompleteTarget", gameObject);
        tweenParam.Add("ease", LeanTweenType.easeInOutQuart);
        LeanTween.move(dragCamera, newPos, switchMapTime, tweenParam);
    }

    /// <summary>
    /// Completes a camera move: it hides the map that isHome says is off screen, sets that side's
    /// drag root, clears isChangingMap and enables the collider again.
    /// </summary>
    void FinishSwitchAnimation()
    {
        if (isHome)
        {
            NGUITools.SetActive(enemyMap.gameObject, false);
            dragCamera.GetComponent<UIDraggableCamera>().rootForBounds = userMapBound;
            isChangingMap = false;
            // During the tutorial the button back to the other map stays hidden.
            if (!TribeWarTutorial.isRunning)
                NGUITools.SetActive(btnEnemy.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(userMap.gameObject, false);
            dragCamera.GetComponent<UIDraggableCamera>().rootForBounds = enemyMapBound;
            isChangingMap = false;
            if (!TribeWarTutorial.isRunning)
                NGUITools.SetActive(btnHome.gameObject, true);
        }
        dragCollider.enabled = true;
        isChangingMap = false;
    }

    /// <summary>
    /// Scales both maps to the screen's aspect ratio and pins the home map's top-left corner to the
    /// top-left of the game screen view. It then places the enemy map directly to its right.
    /// </summary>
    private void UpdateMapPosition()
    {
        float size = 768 * Global.cameraScreenWidth / Global.cameraScreenHeight;

        // Example: at 1920x1080, size = 768 × 1920 / 1080 ≈ 1365.33, so scaleX ≈ 1365.33 × 1.008 /
        // 1024 ≈ 1.344. At 4:3, size is 1024 and scaleX is 1.008.
        float scaleX = size * 1.008f / 1024;

        NGUITools.SetActive(userMap.gameObject, true);
        NGUITools.SetActive(enemyMap.gameObject, false);

        userMap.localScale = new Vector3(scaleX, scaleX, userMap.localScale.z);
        enemyMap.localScale = new Vector3(scaleX, scaleX, enemyMap.localScale.z);

        // The offset from the map pivot to its top-left corner is measured after scaling, so it
        // matches the new size.
        Vector3 controlPointLocalDistance = new Vector3(Mathf.Abs(userCornerLeft.position.x - userMap.position.x), Mathf.Abs(userCornerLeft.position.y - userMap.position.y), userMap.position.z);

        // The pivot is put at the top-left of the game camera's view and shifted so that the
        // corner sits there. It is then moved left by the x distance between the game camera and
        // the drag camera, which puts the map in the drag camera's view.
        userMap.position = UIManager.Instance.gameScreenCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));
        userMap.position = new Vector3(userMap.position.x + controlPointLocalDistance.x, userMap.position.y - controlPointLocalDistance.y, userMap.position.z);
        userMap.position = new Vector3(userMap.position.x - Mathf.Abs(UIManager.Instance.gameScreenCamera.transform.position.x - draggableCamera.transform.position.x), userMap.position.y, userMap.position.z);

        //Distance between x Corner Left and Corner Right
        enemyMap.position = new Vector3(userMap.position.x + Mathf.Abs(userCornerLeft.position.x - userCornerRight.position.x), userMap.position.y, userMap.position.z);

        // A zero vector counts as "not yet captured", so the anchor's position is recorded only on
        // the first call, and the left limit is 308 units left of it.
        if (bottomRightMaxPosition == Vector3.zero)
        {
            bottomRightMaxPosition = bottomRightAnchor.localPosition;
        }

        if (bottomRightMinPosition == Vector3.zero)
        {
            bottomRightMinPosition = bottomRightMaxPosition + Vector3.right * -308.0f;
        }

       // Background drags now move the map camera, until ClosePopup unlinks them.
       backgroundDragCamera.draggableCamera = draggableCamera;

        if (UIDraggableChatPanel.Instance != null)
            UIDraggableChatPanel.Instance.CloseChatPanel();

        // For status 4 the screen opens on the enemy map. The camera jumps by the map distance at
        // once, with bounds and buttons set for the enemy side.
        if (TribeWarManager.Instance.warStatus == 4)
        {
            isHome = false;
            NGUITools.SetActive(btnEnemy.gameObject, false);
            NGUITools.SetActive(btnHome.gameObject, true);

            NGUITools.SetActive(enemyMap.gameObject, true);
            NGUITools.SetActive(userMap.gameObject, false);

            dragCamera.GetComponent<UIDraggableCamera>().rootForBounds = enemyMapBound;
            dragCamera.transform.position = new Vector3(dragCamera.transform.position.x, dragCamera.transform.position.y, dragCamera.transform.position.z);
            Vector3 pointToMove = new Vector3(dragCamera.transform.position.x + Mathf.Abs(userMap.position.x - enemyMap.position.x), dragCamera.transform.position.y, dragCamera.transform.position.z);

            dragCamera.transform.position = pointToMove;
        }
    }

    /// <summary>
    /// Slides the bottom-right anchor horizontally with a chat panel drag. Only delta.x is used,
    /// scaled by pixelSizeAdjustment and clamped between the min and max x. Example: min -308, max
    /// 0, anchor -100, delta.x -150 and adjustment 2 give -400, which clamps to -308.
    /// </summary>
    public void MovingChatPanel(Vector3 delta, float pixelSizeAdjustment)
    {
        Vector3 tempPosition = delta;
        tempPosition.Set(tempPosition.x * pixelSizeAdjustment, 0.0f, 0.0f);
        tempPosition += bottomRightAnchor.localPosition;
        tempPosition.Set(Mathf.Clamp(tempPosition.x, bottomRightMinPosition.x, bottomRightMaxPosition.x), tempPosition.y, tempPosition.z);
        bottomRightAnchor.localPosition = tempPosition;

        // The drag is passed on to the friend popup and the info panel only while this screen is
        // active.
        if (gameObject.activeSelf)
        {
            if (UIPopupTribeSelectFriendly.Instance != null)
            {
                UIPopupTribeSelectFriendly.Instance.MovingChatPanel(delta, pixelSizeAdjustment);
            }
            if (UITribeWarInfo.Instance != null)
            {
                UITribeWarInfo.Instance.MovingChatPanel(delta, pixelSizeAdjustment);
            }
        }
    }

    public void MoveInstanlyChatpanel(bool isMax, float timeToOpen)
    {
        // Tweens the anchor to the max or min position over timeToOpen seconds, and skips the
        // tween when the anchor's x is already there.
        if (isMax)
        {
            if (bottomRightAnchor.localPosition.x != bottomRightMaxPosition.x)
            {
                LeanTween.moveLocal(bottomRightAnchor.gameObject, bottomRightMaxPosition, timeToOpen);
            }
        }
        else
        {
            if (bottomRightAnchor.localPosition.x != bottomRightMinPosition.x)
            {
                LeanTween.moveLocal(bottomRightAnchor.gameObject, bottomRightMinPosition, timeToOpen);
            }
        }

        if (gameObject.activeSelf)
        {
            if (UIPopupTribeSelectFriendly.Instance != null)
            {
                UIPopupTribeSelectFriendly.Instance.MoveInstanlyChatpanel(isMax, timeToOpen);
            }
            if (UITribeWarInfo.Instance != null)
            {
                UITribeWarInfo.Instance.MoveInstanlyChatpanel(isMax, timeToOpen);
            }
        }
    }

    /// <summary>
    /// Coroutine that shows or hides the guide character after delayTime. textKey is assigned to
    /// the label as is.
    /// </summary>
    IEnumerator ShowCharacter(bool showCharacterAnim, string textKey, float delayTime = 0)
    {

        yield return new WaitForSeconds(delayTime);
        if (showCharacterAnim)
        {
            // An inactive character is activated, and the coroutine waits the length of its
            // backdrop clip plus 0.1 s before using the bubble.
            if (!character.activeSelf)
            {
                NGUITools.SetActive(character, true);

                string clip = "BackdropLeft_anim";
                float wait = character.GetComponent<Animation>()[clip].length;

                yield return new WaitForSeconds(wait + 0.1f);
            }

            if (!character.activeSelf)
            {
                bubbleText.text = textKey;
                NGUITools.SetActive(bubble, true);
            }
            else
            {
                // If the character is active, the bubble waits out its close clip and is turned
                // off and on again, so it shows again with the new text.
                string clip = "BubbleLeft_anim_Close";
                float wait = bubble.GetComponent<Animation>()[clip].length;
                yield return new WaitForSeconds(wait);

                NGUITools.SetActive(bubble, false);
                bubbleText.text = textKey;
                NGUITools.SetActive(bubble, true);
            }
        }
        else
        {
            // Hiding plays the move-out clip and deactivates the character 0.1 s after the clip
            // ends.
            string clip = "BackdropLeft_anim_MoveOut";
            float wait = character.GetComponent<Animation>()[clip].length;

            character.GetComponent<Animation>().Play(clip, PlayMode.StopAll);

            yield return new WaitForSeconds(wait + 0.1f);
            character.SetActive(false);
        }
    }

    public void HideUISelectFriend()
    {
        // Keeps isActive in step with the object's state.
        NGUITools.SetActive(uiTribeWarSelectFriendly.gameObject, false);
        uiTribeWarSelectFriendly.isActive = false;
    }

    public void StartBattleDay()
    {
        // The chat panel is closed first. The fade-out and status banner play only while this
        // screen is active, and the banner's hide step fades back in. The info labels are
        // refreshed either way.
        if (UIDraggableChatPanel.Instance != null)
            UIDraggableChatPanel.Instance.CloseChatPanel();
        if (tribeWarInfo != null)
        {
            if ( gameObject.activeSelf)
            {
                LoadingTransition.Instance.FadeOutNoImpulseCamera();
                ChangeWarStatusAnim();
            }

            tribeWarInfo.HandlePlayerStatusLabel();
            tribeWarInfo.ChangeWarStatus();
            tribeWarInfo.HandeWarWinBonusGameObject();
        }
    }

    public void EndWar()
    {
        if (tribeWarInfo != null)
        {
            // Refreshes the same three info parts as StartBattleDay, without the banner, and hides
            // the remaining-attacks counter.
            tribeWarInfo.HandlePlayerStatusLabel();
            tribeWarInfo.ChangeWarStatus();
            tribeWarInfo.HandeWarWinBonusGameObject();
        }
        UIManager.Instance.HideRemainingWarAttacksNumber();
    }

    public void UpdateBattleLog(ISFSObject battleLog)
    {
        // The info panel is refreshed first. Then the first node, home list before enemy list,
        // whose user matches the "defender" id redraws from its data. If no node matches, only the
        // info panel updates.
        tribeWarInfo.UpdateBattleInfo();
        string key = battleLog.GetUtfString("defender");

        for (int i = 0; i < listTownHallHome.Count; i++)
        {
            if (listTownHallHome[i].IsThisUser(key))
            {
                listTownHallHome[i].UpdateUIByData();
                return;
            }
        }

        for (int i = 0; i < listTownHallEnemy.Count; i++)
        {
            if (listTownHallEnemy[i].IsThisUser(key))
            {
                listTownHallEnemy[i].UpdateUIByData();
                return;
            }
        }
    }


    public void ChangeWarStatusAnim()
    {
        // An open friend popup is closed so it doesn't cover the banner.
        if(UIPopupTribeSelectFriendly.Instance.isActive)
        {
            UIPopupTribeSelectFriendly.Instance.ClickOutEvent();
        }
        // TweenAlpha.Begin targets alpha 1 over 0.2 s. Setting from to 0 afterwards makes it fade
        // in from transparent even if the banner was left visible.
        TweenAlpha tweenAlpha = TweenAlpha.Begin(uiWarStatusChange, 0.2f, 1.0f);
        NGUITools.SetActive(uiWarStatusChange, true);
        tweenAlpha.from = 0;

        // Only statuses 4 and 5 set the text. Other statuses keep the previous label.
        switch(TribeWarManager.Instance.warStatus)
        {
            case 4:
                lblWarStatus.text = Localization.instance.Get("Battle_Day");
                break;
            case 5:
                lblWarStatus.text = Localization.instance.Get("War_End");
                break;
        }
        // After one second the banner fades out and the scene fades in.
        Invoke("HideChangeWarStatusAnim", 1.0f);
    }

    public void ShowWarInfo()
    {
        NGUITools.SetActive(tribeWarInfo.gameObject, true);
    }

    private void HideChangeWarStatusAnim()
    {
        // Fades the banner to alpha 0 over 0.2 s. The object is not deactivated here.
        TweenAlpha tweenAlpha = TweenAlpha.Begin(uiWarStatusChange, 0.2f, 0.0f);
        LoadingTransition.Instance.FadeInNoImpulseCamera();
    }

    public void ShowEnemyButton()
    {
        // Shows the button that leads to the other map: the enemy button on the home map, the home
        // button on the enemy map.
        if (isHome)
        {
            NGUITools.SetActive(btnEnemy.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(btnHome.gameObject, true);
        }
    }

    public void OpenCurrentWar()
    {
        // Closes the friend popup and hides this button, then asks UIManager for the war map with
        // -1.
        UIPopupTribeSelectFriendly.Instance.CloseUI();
        NGUITools.SetActive(btnCurrentWar.gameObject, false);
        UIManager.Instance.GetWarMap(-1);
    }

    public bool IsHome()
    {
        return isHome;
    }
}
