/*
 * Fills a scrollable tribe war member list and the clan header above it. Init records the target
 * entries, hides the list, shows the loading indicator and asks the server for clan info on either
 * the player's own clan or the matched clan. The reply comes back to LoadClanInfoCallback or
 * LoadClanInfoErrorCallback, which are passed by name. The callback fills the header and then
 * either builds every row from scratch or grows or shrinks the existing row list to the new target
 * count, reusing cached child objects. A row holds a content child only if its index is below
 * cachedRowNum; rows past that have an empty slot.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class TribeWarDraggableCameraExtend : DraggableCameraExtend{

	private int numRow;
    private JSONArray targets;
    private JSONObject memberData;

    /// <summary>
    /// Scratch values reused across the row loops: the current target's user id and its war log
    /// entry, which is null when warLogs has no entry for that id.
    /// </summary>
    private string tempUserId;
    /// <summary>
    /// Set in Init when rows already exist and the new target count is larger or smaller than
    /// prevNumRow; the callback reads them to grow or shrink the row list.
    /// </summary>
    private bool shouldAddMoreRow = false;
    private bool shouldRemoveRow = false;

    private Sfs2X.Entities.Data.ISFSObject tempUserObject;

    /// <summary>
    /// Equals numRow minus prevNumRow; a positive value is the number of rows to add, a negative
    /// one the number to remove.
    /// </summary>
    private int initRowNum;
    private bool isHome;

    public GameObject scrollObj;
    public UISprite clanIcon;
    public UILabel clanName;
    public UILabel lblTotalPoints;
    public UILabel lblMembers;
    public UILabel lblRequireTrophies;
    public UILabel lblType;
    public UILabel lblWarwon;
    public UILabel lblDescr;
    private JSONObject clanData;
    private string titleBoxName;

	private Transform child;
    

    /// <summary>
    /// Can be called again with a new target list. When rows from an earlier call exist, isNew is
    /// cleared and the size change is recorded, but the rows themselves are only touched once the
    /// clan info reply arrives.
    /// </summary>
    public override void Init(GameObject parent, JSONArray _targets, bool _isHome) {
		this.parent = parent;
        draggableCamera.isNewDrag = true;
        targets = _targets;
        numRow = targets.Length;
        currentNumRow = numRow;
        isHome = _isHome;
        // The list stays hidden until the callback has rebuilt the rows.
        scrollObj.SetActive(false);
        UIManager.Instance.ShowLoadingIndicator();
        if (isHome)
        {
            SFSConnector.Self.GetClanInfo(AccountManager.clanId, gameObject, "LoadClanInfoCallback", "LoadClanInfoErrorCallback");
        }
        else
        {
            SFSConnector.Self.GetClanInfo(TribeWarManager.Instance.matched_clan_id, gameObject, "LoadClanInfoCallback", "LoadClanInfoErrorCallback");
        }
        if (listRowScripts != null && listRowScripts.Length > 0){
            isNew = false;
            // Example: 10 rows before and 7 targets now gives initRowNum -3, so shouldRemoveRow is
            // set and three trailing rows are removed later.
            initRowNum = numRow - prevNumRow;
            shouldAddMoreRow = initRowNum > 0;
            shouldRemoveRow = initRowNum < 0;
        }
    }

    private void UpdateInfoClan()
    {
        clanName.text = Utils.ChatUnescape(clanData.GetString("name"));
        clanIcon.spriteName = UIClanContent.GetFlagSpriteName(clanData.GetInt("symbol"));
        lblDescr.text = ClanMessage.ParseMessage(clanData.GetString("description"));
        lblTotalPoints.text = (clanData.GetInt("trophies")).ToString("N0");
        lblMembers.text = clanData.GetInt("membersCount") + "/" + Clan.MAX_USERS.ToString();
        lblRequireTrophies.text = clanData.GetInt("requiredTrophies").ToString();
        lblType.text = Localization.instance.Get(ClanPolicy.ToLocalizeString(clanData.GetInt("joinPolicy")));
        lblWarwon.text = clanData.GetInt("warWon").ToString();
    }

    /// <summary>
    /// Runs on a successful clan info reply. If the "clan" string does not parse to an object,
    /// nothing is rebuilt and the list stays hidden.
    /// </summary>
    public void LoadClanInfoCallback(Sfs2X.Entities.Data.ISFSObject dataCallback)
    {
        clanData = JSONObject.Parse(dataCallback.GetUtfString("clan"));

        if (clanData != null)
        {
            // Update info clan
            UpdateInfoClan();

            JSONArray users = clanData.GetArray("users");

            // if is new row => init DragRow object
            if (isNew)
            {

                // Fresh build. cacheRows is emptied so its entries line up with row indexes 0 up
                // to cachedRowNum-1.
                listRowScripts = new DragRowExtend[numRow];
                cacheRows.Clear();
                for (int i = 0, iMax = listRowScripts.Length; i < iMax; i++)
                {
                    //add Row to grid
                    row = NGUITools.AddChild(grid.gameObject, parentRowPrefab);
                    // The DragRowExtend sits on the VisibleCheck child. Its parent is the whole
                    // row object, which is the one destroyed when the list shrinks.
                    rowScript = row.transform.Find("VisibleCheck").GetComponent<DragRowExtend>();
                    listRowScripts[i] = rowScript;
                    tempUserId = targets[i].Obj.GetString("userId");
                    // A user with no war log entry gets a row initialised with a null log.
                    if (TribeWarManager.Instance.warLogs.ContainsKey(tempUserId))
                    {
                        tempUserObject = TribeWarManager.Instance.warLogs.GetSFSObject(tempUserId);
                    }
                    else
                    {
                        tempUserObject = null;
                    }
                    rowScript.Init(this, tempUserObject, isHome);

                    row.name = Utils.GetSortCharacters3(i);
                    row.transform.localScale = Vector3.one;
                    row.transform.parent = grid.transform;

                    //Init children inside this Row
                    if (i < cachedRowNum)
                    {
                        GameObject child = NGUITools.AddChild(row, rowPrefab);
                        child.name = "child";
                        child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
                        rowScript.AddChild(child);
                        rowScript.UpdateRowData(i, parent);
                        cacheRows.Add(new RowChildData(i, child));
                        boundBottom = i;
                    }

                    if (i == iMax - 1)
                    {
                        //set last visibleCheck widget for re-position callaboration calculate
                        draggableCamera.widgetsToCalculate[1] = row.transform.Find("VisibleCheck").GetComponent<UIWidget>();
                    }
                }
            }
            else
            {
                // list already exsited row
                //Check add row
                if (shouldAddMoreRow)
                {
                    // Grow step. New rows fill indexes prevNumRow to numRow-1; for example, 5 old
                    // rows and 8 targets add rows 5, 6 and 7. They get no child here; the loop
                    // below attaches one when the index is below cachedRowNum.
                    System.Array.Resize(ref listRowScripts, numRow);
                    for (int i = 0; i < initRowNum; i++)
                    {
                        row = NGUITools.AddChild(grid.gameObject, parentRowPrefab);
                        rowScript = row.transform.Find("VisibleCheck").GetComponent<DragRowExtend>();
                        listRowScripts[prevNumRow + i] = rowScript;
                        tempUserId = targets[prevNumRow + i].Obj.GetString("userId");
                        if (TribeWarManager.Instance.warLogs.ContainsKey(tempUserId))
                        {
                            tempUserObject = TribeWarManager.Instance.warLogs.GetSFSObject(tempUserId);
                        }
                        else
                        {
                            tempUserObject = null;
                        }
                        rowScript.Init(this, tempUserObject, isHome);
                        row.name = Utils.GetSortCharacters3(prevNumRow + i);
                        row.transform.localScale = Vector3.one;
                        row.transform.parent = grid.transform;
                    }
                }

                // Every kept row is re-initialised with its current target's war log, since the
                // user in a given slot may have changed.
                for (int i = 0; i < numRow; i++)
                {
                    tempUserId = targets[i].Obj.GetString("userId");
                    if (TribeWarManager.Instance.warLogs.ContainsKey(tempUserId))
                    {
                        tempUserObject = TribeWarManager.Instance.warLogs.GetSFSObject(tempUserId);
                    }
                    else
                    {
                        tempUserObject = null;
                    }
                    listRowScripts[i].Init(this, tempUserObject, isHome);
                    if (i < cachedRowNum)
                    {
                        boundBottom = i;
                        // When cacheRows has no entry for index i yet (the earlier list had fewer
                        // rows than the cache window), a new child is created. Otherwise the
                        // cached child for slot i is moved onto this row and given the new index.
                        if (i > cacheRows.Count - 1)
                        {
                            if (i < cachedRowNum)
                            {
                                GameObject child = NGUITools.AddChild(listRowScripts[i].transform.parent.gameObject, rowPrefab);
                                child.name = "child";
                                child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
                                listRowScripts[i].AddChild(child);
                                listRowScripts[i].UpdateRowData(i, parent);
                                cacheRows.Add(new RowChildData(i, child));
                            }
                        }
                        else
                        {
                            cacheRows[i].UpdateRowIndex(i);
                            listRowScripts[i].AddChild(cacheRows[i].childPrefab);
                            listRowScripts[i].UpdateRowData(i, parent);
                        }
                    }
                    else
                    {
                        // Rows past the cache window drop any child they held.
                        listRowScripts[i].RemoveChild();
                    }
                }

                if (shouldRemoveRow)
                {
                    // Shrink step. It walks backwards from the last entry -initRowNum times; for
                    // example, initRowNum -3 on 10 entries removes indexes 9, 8 and 7 and destroys
                    // their row objects. The array is then cut to numRow.
                    for (int i = 1; i <= -initRowNum; i++)
                    {
                        // cacheRows is trimmed only while it still holds more entries than the
                        // number of rows left.
                        if (cacheRows.Count > numRow)
                            cacheRows.RemoveAt(cacheRows.Count - 1);
                        listRowScripts[listRowScripts.Length - i].RemoveChild();
                        Destroy(listRowScripts[listRowScripts.Length - i].transform.parent.gameObject);
                        listRowScripts[listRowScripts.Length - i] = null;
                    }
                    System.Array.Resize(ref listRowScripts, numRow);
                }
            }
            // The last remaining row's widget becomes the lower bound for the drag camera's
            // reposition calculation. prevNumRow stores this size for the next Init to compare
            // against.
            boundTop = 0;
            if (listRowScripts.Length > 0)
                draggableCamera.widgetsToCalculate[1] = listRowScripts[listRowScripts.Length - 1].GetComponent<UIWidget>();
            prevNumRow = targets.Length;
            UIManager.Instance.HideLoadingIndicator();
            scrollObj.SetActive(true);
            grid.Reset();
        }
    }
    /// <summary>
    /// Shows the server error as red fly text and clears the loading indicator; the list stays
    /// hidden.
    /// </summary>
    public void LoadClanInfoErrorCallback(Sfs2X.Entities.Data.ISFSObject error)
    {
        int errorCode = error.GetInt("errorCode");
        // Code 1 is displayed using the message for code 34 instead.
        if (errorCode == 1) // Error not found
        {
            errorCode = 34;
        }

        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(errorCode), Color.red, 0.0f, 2.0f, false, 1.0f, 0.0f, 0.5f, 0, true);
        UIManager.Instance.HideLoadingIndicator();
    }
}
