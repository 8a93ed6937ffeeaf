// The seeking air mine: a Bomb that picks one air unit.
public class SeekingAirBomb : Bomb {
	public override bool IsSeekingAirBomb() {
		return true;
	}
}
