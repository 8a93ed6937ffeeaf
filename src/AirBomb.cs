// The air bomb: a Bomb set off by air units, as its reference targets them.
public class AirBomb : Bomb {
}
