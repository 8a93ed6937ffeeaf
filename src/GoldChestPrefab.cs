// The gold storage (gold chest) model; shows how full it is through ResourceBuildingPrefab.SetResource.
public class GoldChestPrefab : ResourceBuildingPrefab {
}
