// A flag decoration's model; its sprite is named after the country of the flag.
public class FlagPrefab : BuildingPrefab {
	public static string GetFlagPrefabName(TileObject.Type type) {
		object name = UIPopupInfo.buildingSpriteName[(int)type];
		return name != null ? name.ToString() : "Flag";
	}
}
