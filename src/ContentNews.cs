/*
 * Init finds the table under DragContent, shows the loading indicator and asks the server for
 * news. The callback rebuilds the rows, one NewsRow prefab per item. The error callback only hides
 * the indicator.
 */
using Boomlagoon.JSON;
using UnityEngine;

// The news tab of the settings popup: the game's news, asked of the server each time it opens; reading them clears the news count.
public class ContentNews : MonoBehaviour
{
	UITable table;

	public void Init ()
	{
		Transform t = transform.Find ("DragContent");
		table = t != null ? t.GetComponent<UITable> () : null;
		UIManager.Instance.ShowLoadingIndicator ();
		SFSConnector.Self.GetNews (gameObject, "GetNewsCallback", "GetNewsError");
	}

	void GetNewsCallback (JSONArray news)
	{
		HideLoading ();
		if (table != null) {
			// The old rows are destroyed first so that reopening the tab does not stack a second
			// list; a null array leaves the table empty.
			foreach (Transform row in table.children) Destroy (row.gameObject);
			for (int i = 0; news != null && i < news.Length; i++) {
				GameObject row = NGUITools.AddChild (table.gameObject, Resources.Load (Global.uiPrefabPath + "Popup/PopupSetting/NewsRow", typeof(GameObject)) as GameObject);
				row.name = Utils.GetSortCharacters3 (i);
				SetLabel (row, "Title", news [i].Obj.GetString ("title"));
				SetLabel (row, "Content", news [i].Obj.GetString ("content"));
			}
			table.Reposition ();
		}
		// The news count is cleared even when the table is missing, but not on error.
		UIManager.Instance.ClearNewsNotice ();
	}

	static void SetLabel (GameObject row, string path, string text)
	{
		Transform t = row.transform.Find (path);
		if (t != null) t.GetComponent<UILabel> ().text = text;
	}

	void GetNewsError (int error) { HideLoading (); }

	public void HideLoading () { UIManager.Instance.HideLoadingIndicator (); }
}
