// The elixir storage (water jug) model; shows how full it is through ResourceBuildingPrefab.SetResource.
public class WaterJugPrefab : ResourceBuildingPrefab {
}
