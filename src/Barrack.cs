// The elixir barrack: trains the troops of SoldierReference.barrackUnits.
public class Barrack : BaseBarrack {
}
