// The gold mine (treasury) model; shows how full it is through ResourceBuildingPrefab.SetResource.
public class TreasuryPrefab : ResourceBuildingPrefab {
}
