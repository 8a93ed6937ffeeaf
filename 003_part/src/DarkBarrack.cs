// The dark barrack: trains the troops of SoldierReference.darkBarrackUnits.
public class DarkBarrack : BaseBarrack {
}
