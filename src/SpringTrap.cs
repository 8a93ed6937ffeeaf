// The spring trap (quicksand): a Bomb that swallows the ground units within its size limit.
public class SpringTrap : Bomb {
	public override bool IsQuickSand() {
		return true;
	}
}
