// The dark elixir storage model; shows how full it is through ResourceBuildingPrefab.SetResource.
public class OilStoragePrefab : ResourceBuildingPrefab {
}
