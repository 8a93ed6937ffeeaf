/*
 * Runs a clan search panel: Init looks up the panel's widgets and points the search button at
 * EventSearch, and Open points the viewport at either the clan or the leaderboard camera and may
 * clear old results. EventSearch sends the typed text to the server, and SearchCallback or
 * SearchErrorCallback handles the reply. SearchCallback rebuilds the result table from pooled
 * rows, and each row sends clicks to EventClickRow. The isSearching flag and the fromLeaderboard
 * mode are shared by these steps, and Init must run before any other method because every other
 * method uses the references it caches.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class UISearchClanContent : MonoBehaviour
{
    private Transform thisTransform;
    private Transform child;

    private UIInput txtSearchBox;
    private UILabel lblSearchBox;
    private UILabel lblError;
    private UIButtonMessage btn;
    /// <summary>
    /// Keeps the last query so SearchCallback can show it in the result notice after the input box
    /// has been emptied.
    /// </summary>
    private string searchInput = string.Empty;
    private UILabel searchErrorLabel;

    /// <summary>
    /// Set when a request is sent and cleared by both callbacks, so only one search is pending at a
    /// time.
    /// </summary>
    private bool isSearching;
    private Transform spriteIcon;

    private UITable uiTable;
    private UIDraggableCamera draggableCamera;
    private Camera cam;
    private Vector2 pos;

    public static bool isOpeningClan;
    /// <summary>
    /// Decides whether the leaderboard loading indicator is shown and hidden around a search.
    /// </summary>
    private bool fromLeaderboard;

    public void Init()
    {
        thisTransform = transform;
        cam = thisTransform.Find("Camera").GetComponent<Camera>();
        uiTable = thisTransform.Find("DragContent").GetComponent<UITable>();
        draggableCamera = thisTransform.Find("Camera").GetComponent<UIDraggableCamera>();

        txtSearchBox = thisTransform.Find("SearchBox/TxtSearchBox").GetComponent<UIInput>();
        txtSearchBox.defaultText = Localization.instance.Get("DefaultText_TypeHere");
        lblSearchBox = thisTransform.Find("SearchBox/LblSearchBox").GetComponent<UILabel>();
        lblSearchBox.text = StringProcessor.GetProcessString("PopupClan_SearchClanContent_SearchNotice",true);
        lblError = thisTransform.Find("SearchBox/LblError").GetComponent<UILabel>();
        btn = thisTransform.Find("SearchBox/BtnSearch").GetComponent<UIButtonMessage>();
        // The button calls EventSearch by name through a message, so renaming that method breaks
        // the search button.
        btn.target = this.gameObject;
        btn.functionName = "EventSearch";
        searchErrorLabel = thisTransform.Find("SearchBox/LblError").GetComponent<UILabel>();
        NGUITools.SetActive(searchErrorLabel.gameObject, false);

        spriteIcon = thisTransform.Find("SearchBox/Icon");
    }

    /// <summary>
    /// Puts back the default notice and hint text, hides the error label and removes all result
    /// rows.
    /// </summary>
    public void ResetAll()
    {
        lblSearchBox.text = StringProcessor.GetProcessString("PopupClan_SearchClanContent_SearchNotice", true);
        txtSearchBox.defaultText = Localization.instance.Get("DefaultText_TypeHere");
        NGUITools.SetActive(lblError.gameObject, false);
        ClearTableContent();
    }

    public void Open(bool reset = true, bool fromLeaderboard = false)
    {
        isSearching = false;
        this.fromLeaderboard = fromLeaderboard;

        if (fromLeaderboard)
        {
            thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UILeaderboard.Instance.camera;

            if (UILeaderboard.Instance != null)
            {
                UILeaderboard.Instance.HideLoading();
            }
        }
        else
        {
            thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UIClan.Instance.camera;
        }

        if (reset)
        {
            ResetAll();
        }

        // Runs the table reposition after a short delay, once this call has returned, not right
        // away.
        Invoke("RepositionTable", 0.01f);

        // Shows the placeholder icon only when the table has no rows, for example on a first open
        // or after a reset.
        if (uiTable.transform.childCount <= 0 && spriteIcon != null)
        {
            NGUITools.SetActive(spriteIcon.gameObject, true);
        }
    }

    private void RepositionTable()
    {
        uiTable.Reposition();
    }

    private void ClearTableContent()
    {
        // DestroyImmediate removes the rows at once, so a Reposition or a new set of rows that
        // follows does not see stale children.
        foreach (Transform t in uiTable.children)
        {
            if (t != null && t.gameObject != null)
            {
                DestroyImmediate(t.gameObject);
            }
        }

        NGUITools.SetActive(lblError.gameObject, false);
    }

    /// <summary>
    /// Spawns a pooled row, fills in its labels and sprites, and names it after arrayIndex so
    /// EventClickRow can find the clan again from the clicked object.
    /// </summary>
    public void AddClanRow(int arrayIndex, string clanId, int spriteIndex, string clanName, int clanSymbol, string clanStatus, string members, string trophies)
    {
        child = MyPoolManager.Spawn("ClanRow");
        NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject);
        child.name = arrayIndex.ToString();

        btn = child.GetComponent<UIButtonMessage>();
        btn.target = this.gameObject;
        btn.functionName = "EventClickRow";

        // The player's own clan gets the dark background so it stands out in the list.
        if (clanId == AccountManager.clanId)
        {
            child.Find("Child/Background").GetComponent<UISprite>().spriteName = "MainPanel_Subpanel_dark";
        }
        else
        {
            child.Find("Child/Background").GetComponent<UISprite>().spriteName = "MainPanel_Subpanel";
        }
        // Lets dragging on a row scroll the result camera.
        child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
        child.Find("Child/LblClan").GetComponent<UILabel>().text = clanName;
        child.Find("Child/LblClanStatus").GetComponent<UILabel>().text = Localization.instance.Get(clanStatus);
        child.Find("Child/TrophyNumb").GetComponent<UILabel>().text = trophies;
        child.Find("Child/IconClan").GetComponent<UISprite>().spriteName = UIClanContent.GetFlagSpriteName(clanSymbol);
        child.Find("Child/MemberTable/02_LblMemberValue").GetComponent<UILabel>().text = members;

        // Sets the member table's child order from the language code, then repositions it so the
        // new order is applied.
        if (Localization.GetLanguageCode() != 1)
        {
            child.Find("Child/MemberTable").GetComponent<UITable>().order = UITable.Order.Ascending;
            child.Find("Child/MemberTable").GetComponent<UITable>().Reposition();
        }
        else
        {
            child.Find("Child/MemberTable").GetComponent<UITable>().order = UITable.Order.Descending;
            child.Find("Child/MemberTable").GetComponent<UITable>().Reposition();
        }
        child.transform.parent = uiTable.transform;
        child.localScale = new Vector3(1f, 1f, 1f);
    }

    private void EventSearch()
    {
        searchInput = txtSearchBox.text;

        // An empty query or a search that is still pending is ignored, so pressing the button
        // again does not send a duplicate request.
        if (searchInput != string.Empty && !isSearching)
        {
            isSearching = true;
            ClearTableContent();

            if(fromLeaderboard && UILeaderboard.Instance != null)
            {
                UILeaderboard.Instance.ShowLoading();
            }

            SFSConnector.Self.SearchClan(searchInput, this.gameObject, "SearchCallback", "SearchErrorCallback");
        }
    }

    /// <summary>
    /// Stores the server results in Clan.searchedClans, updates the notice text, and either builds
    /// one row per clan or shows the error label and icon when nothing was found.
    /// </summary>
    public void SearchCallback(JSONArray results)
    {
        Clan.InitSearchResults(results);

        if (Localization.instance.currentLanguage == "English")
        {
            lblSearchBox.alreadyPatch = true;
        }
        lblSearchBox.text = StringProcessor.GetProcessString("PopupClan_SearchClanContent_DisplayResultFound",new string[]{ "searchInput" },new string[]{ searchInput});
        txtSearchBox.text = string.Empty;
        if (Clan.searchedClans.Count > 0)
        {
            draggableCamera.Reset();

            if (spriteIcon != null)
            {
                spriteIcon.gameObject.SetActive(false);
            }

            int arraySize = Clan.searchedClans.Count;

            for (int k = 0; k < arraySize; k++)
            {
                Clan clan = Clan.searchedClans[k];
                // Trophies are formatted with digit grouping, so 12345 shows as "12,345" in a
                // culture that groups with commas.
                AddClanRow(k, clan.id, clan.symbol, clan.name, clan.symbol, clan.GetType(), clan.GetMembersStat(), clan.trophies.ToString("N0"));
            }
        }
        else
        {
            NGUITools.SetActive(lblError.gameObject, true);

            if (spriteIcon != null && !spriteIcon.gameObject.active)
            {
                spriteIcon.gameObject.SetActive(true);
            }
        }

        // Repositions in both the found and not-found cases, so the table layout matches its
        // current children.
        uiTable.Reposition();
        isSearching = false;

        if(fromLeaderboard && UILeaderboard.Instance != null)
        {
            UILeaderboard.Instance.HideLoading();
        }
    }

    /// <summary>
    /// Clears the pending flag so another search can be sent, then shows the server error code as
    /// red fly text.
    /// </summary>
    public void SearchErrorCallback(int error)
    {
        isSearching = false;

        if (fromLeaderboard && UILeaderboard.Instance != null)
        {
            UILeaderboard.Instance.HideLoading();
        }

        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red);
    }

    private void EventClickRow(GameObject obj)
    {
        // Turns the row name set in AddClanRow back into the index into the search results.
        int index = int.Parse(obj.name);
        Clan.FindViewClanId(index);

        // The static isOpeningClan flag decides whether the clan view opens in the clan popup or
        // in the leaderboard popup.
        if (isOpeningClan)
        {
            UIPopup.Instance.popupClan.ChangeContent(UIClan.TabType.CLAN_CASTLE_VIEW_CLAN, UIClan.TabType.CLAN_CASTLE_SEARCH_CLAN, true);
        }
        else
        {
            UIPopup.Instance.popupLeaderboard.ChangeContent(UILeaderboard.TabType.VIEW_CLAN, UILeaderboard.TabType.SEARCH_CLANS);
        }
    }

    /// <summary>
    /// Gives the panel back to the pool instead of destroying it.
    /// </summary>
    public void Destroy()
    {
        if (thisTransform != null)
        {
            MyPoolManager.Despawn(thisTransform);
        }
    }
}
