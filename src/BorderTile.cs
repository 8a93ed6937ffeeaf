using UnityEngine;

/// <summary>
/// Builds a coloured border mesh from quads of four vertices each.
/// </summary>
public class BorderTile : MonoBehaviour
{
	private Mesh mesh;
	private Vector3[] verticeList;
	private int[] triangleList;
	private Vector2[] uvList;
	private Color[] colors;

	/// <summary>
	/// UV corners in the same order as each quad's vertices: left top, left bottom, right bottom,
	/// right top.
	/// </summary>
	private Vector2[] coordinates = new Vector2[4]{
		new Vector2(0, 1),
		new Vector2(0, 0),
		new Vector2(1, 0),
		new Vector2(1, 1)
	};

	public void Awake()
	{
		mesh = GetComponent<MeshFilter>().mesh;
	}

	/// <summary>
	/// Changes the border position
	/// </summary>
	/// <param name='numSegments'>
	/// Number of quads in the border
	/// </param>
	/// <param name='vertices'>
	/// Array of vertices, four per quad:
	/// left top -> left bottom -> right bottom -> right top
	/// </param>
	/// <param name='color'>
	/// Vertex color of the border
	/// </param>
	public void ChangeVertices(int numSegments, Vector3[] vertices, Color color)
	{
		// The vertices array must hold at least numSegments*4 entries, or triangles index past it.
		mesh.Clear();
		
		// Vertices
		verticeList = vertices;
		
		triangleList = new int[numSegments * 6];
		uvList = new Vector2[numSegments * 4];
		colors = new Color[numSegments * 4];
		for (int i = 0; i < numSegments; i++) 
		{
			// Two triangles per quad, 0-3-1 and 3-2-1; quad 2 uses vertices 8 to 11 and triangle
			// slots 12 to 17.
			triangleList[i * 6 + 0] = i * 4 + 0;
			triangleList[i * 6 + 1] = i * 4 + 3;
			triangleList[i * 6 + 2] = i * 4 + 1;
			triangleList[i * 6 + 3] = i * 4 + 3;
			triangleList[i * 6 + 4] = i * 4 + 2;
			triangleList[i * 6 + 5] = i * 4 + 1;
			for (int j = 0; j < 4; j++) {
				uvList[i * 4 + j] = coordinates[j];
			}

			for (int j = 0; j < 4; j++) {
				colors[i * 4 + j] = color;
			}
		}
		
		mesh.Clear();
		// Vertices go in before triangles so the indices refer to an existing vertex array.
		mesh.vertices = verticeList;
		mesh.uv = uvList;
		mesh.triangles = triangleList;
		mesh.colors = colors;
		mesh.Optimize();
		mesh.RecalculateNormals();
	}

}
