// A tile position on the floor grid; (-1, -1) marks an invalid tile.
public class Tile {
	public enum Type {
		EMPTY,
		OCCUPIED,
		OBSTACLE,
		OBSTACLE_OR_DECORATION,
		HIDDEN
	}

	/// <summary>
	/// Grid coordinates of the tile; both are -1 when it is invalid.
	/// </summary>
	public int xPos, yPos;

	public Tile() {
		BeInvalid();
	}

	public Tile(int x, int y) {
		xPos = x;
		yPos = y;
	}

	public void Copy(Tile other) {
		xPos = other.xPos;
		yPos = other.yPos;
	}

	public Tile Clone() {
		return new Tile(xPos, yPos);
	}

	public void BeInvalid() {
		xPos = -1;
		yPos = -1;
	}

	/// <summary>
	/// Both coordinates must be -1, so a tile such as (-1, 5) still counts as valid.
	/// </summary>
	public bool IsInvalid() {
		return xPos == -1 && yPos == -1;
	}

	public bool IsEqual(Tile other) {
		return other != null && xPos == other.xPos && yPos == other.yPos;
	}

	/// <summary>
	/// Diagonal neighbours count too: (3,4) and (4,5) give true, while (3,4) and (5,4) give false.
	/// </summary>
	public bool IsEqualOrNextTo(Tile other) {
		return System.Math.Abs(xPos - other.xPos) <= 1 && System.Math.Abs(yPos - other.yPos) <= 1;
	}

	public Tile Translate(int dx, int dy) {
		return new Tile(xPos + dx, yPos + dy);
	}

	// Turns this tile a quarter around the anchor, clockwise or not.
	public Tile Rotate(Tile anchor, bool clockwise) {
		// Example with anchor (0,0) and tile (1,0): dx=1 and dy=0, so clockwise gives (0,-1) and
		// counter-clockwise gives (0,1).
		int dx = xPos - anchor.xPos, dy = yPos - anchor.yPos;
		return clockwise ? new Tile(anchor.xPos + dy, anchor.yPos - dx) : new Tile(anchor.xPos - dy, anchor.yPos + dx);
	}

	public static Tile operator +(Tile a, Tile b) {
		return new Tile(a.xPos + b.xPos, a.yPos + b.yPos);
	}

	public static Tile operator -(Tile a, Tile b) {
		return new Tile(a.xPos - b.xPos, a.yPos - b.yPos);
	}

	public override string ToString() {
		return "(" + xPos + "," + yPos + ")";
	}
}
