// The height above the floor each kind of thing is drawn at: the camera looks down, so higher is drawn over lower.
public class ZDepthMap
{
	public enum Type { GRASS, BUILDING_SHADOW, UNIT_SHADOW, HIGHLIGHT, CONSTRUCTION, CHARACTERS, EFFECT, FIGHT_FLY_UNIT, MOVE_BUILDING, HUD_UI }

	static readonly float[] heights = { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 1f, 50f, 60f, 80f, 100f };

	public static float Get (Type type)
	{
		return heights [(int)type];
	}

	// The floor lies at height 0.
	public static float GetFloorZ (Type type)
	{
		return Get (type);
	}
}
