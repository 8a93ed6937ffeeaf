using System.Collections.Generic;

// The square of tiles an object covers, with the border segments drawn around it.
public class TileRect {
	private Tile start = new Tile();
	private Tile end = new Tile();
	private List<Tile[]> segments = new List<Tile[]>();

	public void Copy(Tile aStart, Tile aEnd) {
		start.Copy(aStart);
		end.Copy(aEnd);
	}

	public void Clear() {
		start.BeInvalid();
		end.BeInvalid();
		segments.Clear();
	}

	// Keeps the rect inside the floor's building area.
	public void Validate() {
		int minX = Floor.MAP_X, minY = Floor.MAP_Y, max = Floor.MAP_SIZE - 1;
		start.xPos = UnityEngine.Mathf.Clamp(start.xPos, minX, minX + max);
		start.yPos = UnityEngine.Mathf.Clamp(start.yPos, minY, minY + max);
		end.xPos = UnityEngine.Mathf.Clamp(end.xPos, minX, minX + max);
		end.yPos = UnityEngine.Mathf.Clamp(end.yPos, minY, minY + max);
	}

	// The four edges, corner to corner, in clockwise order.
	public void FindSegments() {
		segments.Clear();
		Tile a = start.Clone(), b = new Tile(end.xPos, start.yPos), c = end.Clone(), d = new Tile(start.xPos, end.yPos);
		segments.Add(new Tile[] {a, b});
		segments.Add(new Tile[] {b, c});
		segments.Add(new Tile[] {c, d});
		segments.Add(new Tile[] {d, a});
	}
}
