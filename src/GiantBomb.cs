// The giant bomb: a Bomb with a wider blast from its reference.
public class GiantBomb : Bomb {
}
