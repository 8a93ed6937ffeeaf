// The dark elixir drill (oil derrick) model; shows how full it is through ResourceBuildingPrefab.SetResource.
public class OilDerrickPrefab : ResourceBuildingPrefab {
}
