using System.Collections.Generic;
using Boomlagoon.JSON;

// The items sold since the last save; SaveSoldItems hands them to the save once.
public class UIPopupSell : Popup
{
	public static List<JSONObject> listSoldItems = new List<JSONObject> ();

	public static JSONArray SaveSoldItems ()
	{
		JSONArray result = new JSONArray ();
		foreach (JSONObject item in listSoldItems) result.Add (item);
		listSoldItems.Clear ();
		return result;
	}
}
