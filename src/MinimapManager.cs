using UnityEngine;

// Draws a layout's minimap: the combined mesh of its buildings in this object's MeshFilter.
public class MinimapManager : MonoBehaviour {
	private Mesh Mesh() {
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter == null) {
			filter = gameObject.AddComponent<MeshFilter>();
		}
		return filter.mesh;
	}

	public void RenderMesh(MeshData data) {
		Mesh mesh = Mesh();
		mesh.Clear();
		mesh.vertices = data.vertices.ToArray();
		mesh.uv = data.uvs.ToArray();
		mesh.triangles = data.triangles.ToArray();
		mesh.RecalculateNormals();
	}

	public void ClearMesh() {
		Mesh().Clear();
	}
}
