using UnityEngine;

// One building's sprite on the layout minimap, added to the minimap's mesh as a flat quad.
public class Building {
	private Sprite sprite;

	public Building(Sprite aSprite) {
		sprite = aSprite;
	}

	// Appends a quad centred at (x, z), the sprite's pixel size times scale, and returns the mesh.
	public MeshData Buildingdata(float x, float z, float scale, MeshData mesh) {
		Rect r = sprite != null ? sprite.textureRect : new Rect(0, 0, 1, 1);
		float w = r.width * scale * 0.5f, h = r.height * scale * 0.5f;
		int start = mesh.vertices.Count;
		mesh.vertices.Add(new Vector3(x - w, 0, z - h));
		mesh.vertices.Add(new Vector3(x - w, 0, z + h));
		mesh.vertices.Add(new Vector3(x + w, 0, z + h));
		mesh.vertices.Add(new Vector3(x + w, 0, z - h));
		Texture2D tex = sprite != null ? sprite.texture : null;
		float tw = tex != null && tex.width > 0 ? tex.width : 1f, th = tex != null && tex.height > 0 ? tex.height : 1f;
		mesh.uvs.Add(new Vector2(r.xMin / tw, r.yMin / th));
		mesh.uvs.Add(new Vector2(r.xMin / tw, r.yMax / th));
		mesh.uvs.Add(new Vector2(r.xMax / tw, r.yMax / th));
		mesh.uvs.Add(new Vector2(r.xMax / tw, r.yMin / th));
		mesh.triangles.AddRange(new int[] { start, start + 1, start + 2, start, start + 2, start + 3 });
		return mesh;
	}
}
