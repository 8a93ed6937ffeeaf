// The elixir collector (well) model; shows how full it is through ResourceBuildingPrefab.SetResource.
public class WellPrefab : ResourceBuildingPrefab {
}
