/*
 * Gathers one JSON record per gem spend in a static array; SaveGemUsed hands the batch over and
 * starts a new one, so each record is returned once.
 */
using Boomlagoon.JSON;

// What the player spent gems on since the last save, sent with it.
public class GemTracking
{
	public const int BUY_SHIELDS = 1;
	public const int CREATE_SPELL_INSTANT = 2;
	public const int REQUEST_TROOP_INSTANT = 3;

	static JSONArray gemUsed = new JSONArray ();

	public static void AddGemUsed (int type, int gems, int gemsLeft, string detail = "")
	{
		JSONObject use = new JSONObject ();
		use.Add ("type", type);
		use.Add ("gem", gems);
		use.Add ("gemLeft", gemsLeft);
		use.Add ("detail", detail);
		gemUsed.Add (use);
	}

	public static JSONArray SaveGemUsed ()
	{
		JSONArray saved = gemUsed;
		// A new array takes its place, so later adds never reach the returned batch.
		gemUsed = new JSONArray ();
		return saved;
	}

	public static void Clear ()
	{
		gemUsed = new JSONArray ();
	}
}
