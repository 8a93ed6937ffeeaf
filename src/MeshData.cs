using System.Collections.Generic;
using UnityEngine;

// Quads gathered for one combined mesh: corners, texture coordinates and triangles.
public class MeshData {
	public List<Vector3> vertices = new List<Vector3>();
	public List<Vector2> uvs = new List<Vector2>();
	public List<int> triangles = new List<int>();
}
