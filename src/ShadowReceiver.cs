/*
 * Batches many ShadowClient quads into one mesh per layer. Clients register through AddShadow,
 * which gives them a tint based on the floor type and returns a slot. Each frame, OnUpdate asks
 * every flagged client to rebuild its own four vertices. GenerateShadows then concatenates all
 * client vertices, UVs and colours, sorted by yPos, into the MeshFilter's mesh. A receiver marked
 * isSublayer also runs UpdateAlphaGray, which draws the same quads in white with each client's
 * Alpha. Init or InitFreeze must run first, because OnUpdate does nothing while the mesh is null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class ShadowReceiver:MonoBehaviour
{
    /// <summary>
    /// Instance taken from MeshFilter.mesh; it stays null until Init or InitFreeze runs.
    /// </summary>
    private Mesh mesh;
    private Mesh oldMesh;
    Vector3[] verticeList;
    public ShadowReceiver subLayer;
    int[] triangleList;
    Vector2[] uvList;
    Color[] colors;
    public float depth;

    Vector3[] tmpVerticeList = new Vector3[4];
    int[] tmpTriangleList = new int[6];
    Vector2[] tmpUvList = new Vector2[4];
    Color[] tmpColors = new Color[4];

    /// <summary>
    /// Holds ShadowClient entries; every rebuild replaces this list with a yPos-sorted copy, so
    /// mesh slot i is the client's sorted position.
    /// </summary>
    public List<ShadowClient> shadowReceivers = new List<ShadowClient>();
    public ShadowManager.Type type;
    public Material material;

    private ShadowClient client;

    private bool isChanged;
    private bool isFreezed;

    /// <summary>
    /// Selects the alpha overlay path in OnUpdate and makes it consume the clients' isFreezed
    /// flags.
    /// </summary>
    public bool isSublayer;

    public void Init()
    {
        mesh = GetComponent<MeshFilter>().mesh;
        // Copy used as a reference by ResetMesh.
        oldMesh = MeshFilter.Instantiate(mesh) as Mesh;
        // InitFreeze skips this clear, so a freeze receiver keeps any clients it already has.
        shadowReceivers.Clear();
    }

    public void InitFreeze()
    {
        mesh = GetComponent<MeshFilter>().mesh;
        oldMesh = MeshFilter.Instantiate(mesh) as Mesh;
    }

    public int AddShadow(ShadowClient client)
    {
        // Rejects a client whose material differs from the layer's; the return value 0 looks like
        // a valid slot.
        if (client.material == null || client.sprite == null || (client.material != null && client.material != material))
            return 0;

        int nCount = shadowReceivers.Count;

        // Linear duplicate check: re-adding a registered client returns its current index and
        // leaves its tint untouched.
        for (int i = 0; i < nCount; i++)
        {
            if (shadowReceivers[i] == client)
            {
                return i;
            }
        }

        // The tint is set once, at registration; for LEVEL3 it is (150, 156, 204) divided by 255
        // per channel.
        if (Global.floorType == Floor.BG_Type.LEVEL3)
        {
            client.color = new Color(150f / 255f, 156f / 255f, 204f / 255f, 1.0f);
        }
        else if (Global.floorType == Floor.BG_Type.LEVEL5)
        {
            client.color = new Color(238f / 255f, 197f / 255f, 161 / 255f, 1.0f);
        }
        else
        {

            client.color = Color.white;
        }
        
        shadowReceivers.Add(client);

        // The index before the add is the new slot, but GenerateShadows re-sorts by yPos, so the
        // slot may not match the final order.
        return nCount;
    }

    /// <summary>
    /// Goes through the Color property, so every client is flagged and the next OnUpdate rebuilds
    /// both vertices and mesh.
    /// </summary>
    public void SetColor(Color color)
    {
        int nCount = shadowReceivers.Count;

        for (int i = 0; i < nCount; i++)
        {
            shadowReceivers[i].Color = color;
        }
    }

    public float GetDepth()
    {
        return depth;
    }

    /// <summary>
    /// Restores normals, colours, bounds and tangents from the copy taken at initialisation;
    /// vertices and triangles are left as they are.
    /// </summary>
    private void ResetMesh()
    {
        mesh.normals = oldMesh.normals;
        mesh.colors = oldMesh.colors;
        mesh.colors32 = oldMesh.colors32;
        mesh.bounds = oldMesh.bounds;
        mesh.tangents = oldMesh.tangents;

    }

    public void RemoveShadow(ShadowClient client)
    {
        // Removing an absent client does nothing and triggers no rebuild.
        if (shadowReceivers.Contains(client))
        {
            shadowReceivers.Remove(client);
            // Rebuilds at once, so many removals in one frame each rebuild the whole mesh.
            GenerateShadows();
        }
    }

    public void ClearAll()
    {
        // Leaves the mesh empty until a client changes or is removed, since nothing else rebuilds
        // it.
        shadowReceivers.Clear();
        if (mesh != null)
        {
            mesh.Clear();
        }
    }

    public void OnUpdate()
    {
        if (mesh == null)
            return;

        int nCount = shadowReceivers.Count;

        // The receiver's isChanged stays true from here until GenerateShadows clears it.
        for (int i = 0; i < nCount; i++)
        {
            if (shadowReceivers[i].isChanged)
            {
                shadowReceivers[i].OnUpdate();
                isChanged = true;
            }
            // Consumes each client's freeze flag so the alpha rebuild happens once per change.
            if (isSublayer && shadowReceivers[i].isFreezed)
            {
                shadowReceivers[i].isFreezed = false;
                isFreezed = true;
            }
        }

        // At most one full rebuild per frame, however many clients changed.
        if (isChanged)
        {
            GenerateShadows();
        }
        // On a sublayer both rebuilds can run in one frame; UpdateAlphaGray runs last, so its
        // alpha colours win.
        if (isFreezed && isSublayer)
        {
            UpdateAlphaGray();
        }
    }

    public void UpdateAlphaGray()
    {
        int nCount = shadowReceivers.Count;

        verticeList = null;
        triangleList = null;
        uvList = null;
        colors = null;
		
        // Arrays are sized exactly to the client count, so with zero clients the mesh ends up
        // empty.
        verticeList = new Vector3[nCount * 4];
        triangleList = new int[nCount * 6];
        uvList = new Vector2[nCount * 4];
        colors = new Color[verticeList.Length];
		
        tmpColors = new Color[4];
        // Sorting by height gives back-to-front draw order for the transparent overlay.
        shadowReceivers = shadowReceivers.OrderBy(s => s.yPos).ToList();

        for (int i = 0; i < nCount; i++)
        {
            client = shadowReceivers[i];
            // This is a reference to the client's own array; the loop copies its elements into the
            // shared buffer.
            tmpVerticeList = client.verticeList;

            for (int j = 0; j < 4; j++)
            {
                verticeList[i * 4 + j] = tmpVerticeList[j];
            }
            tmpUvList = client.uvList;
            for (int k = 0; k < 4; k++)
            {
                uvList[i * 4 + k] = tmpUvList[k];
            }
            // Same two-triangle pattern offset by i*4; for i = 2 it gives 8,9,11,9,10,11.
            triangleList [i * 6] = i * 4;
            triangleList [i * 6 + 1] = i * 4 + 1;
            triangleList [i * 6 + 2] = i * 4 + 3;
            triangleList [i * 6 + 3] = i * 4 + 1;
            triangleList [i * 6 + 4] = i * 4 + 2;
            triangleList [i * 6 + 5] = i * 4 + 3;

            // White keeps the texture colour; only the per-client alpha changes the overlay.
            Color tempColor = Color.white;
            tempColor.a = client.Alpha;
            tmpColors[0] = tempColor;
            tmpColors[1] = tempColor;
            tmpColors[2] = tempColor;
            tmpColors[3] = tempColor;
			
            for (int l = 0; l < 4; l++)
            {
                colors [i * 4 + l] = tmpColors [l];
            }
        }

        // Clear comes before assigning vertices, because triangles that point past a smaller new
        // vertex array are rejected.
        mesh.MarkDynamic();
        mesh.Clear();
        mesh.vertices = verticeList;
        mesh.uv = uvList;
        mesh.triangles = triangleList;
        mesh.colors = colors;

        isFreezed = false;
    }

    public void GenerateShadows()
    {
        int nCount = shadowReceivers.Count;

        verticeList = null;
        triangleList = null;
        uvList = null;
        colors = null;
		
        verticeList = new Vector3[nCount * 4];
        triangleList = new int[nCount * 6];
        uvList = new Vector2[nCount * 4];
        colors = new Color[verticeList.Length];
		
        // The sort runs on every rebuild, so a yPos change alters the draw order after the next
        // change.
        shadowReceivers = shadowReceivers.OrderBy(s => s.yPos).ToList();

        for (int i = 0; i < nCount; i++)
        {
            client = shadowReceivers[i];
            tmpVerticeList = client.verticeList;

            for (int j = 0; j < 4; j++)
            {
                verticeList[i * 4 + j] = tmpVerticeList[j];
            }

            tmpUvList = client.uvList;

            for (int k = 0; k < 4; k++)
            {
                uvList[i * 4 + k] = tmpUvList[k];
            }

            triangleList[i * 6] = i * 4;
            triangleList[i * 6 + 1] = i * 4 + 1;
            triangleList[i * 6 + 2] = i * 4 + 3;
            triangleList[i * 6 + 3] = i * 4 + 1;
            triangleList[i * 6 + 4] = i * 4 + 2;
            triangleList[i * 6 + 5] = i * 4 + 3;

            // Per-vertex colours come from the client, which OnEnable fills from the tint and the
            // Color setter overwrites.
            tmpColors = client.colors;

            for (int l = 0; l < 4; l++)
            {
                colors[i * 4 + l] = tmpColors[l];
            }
        }

        // MarkDynamic tells Unity this mesh is rewritten often.
        mesh.MarkDynamic();
        mesh.Clear();
        mesh.vertices = verticeList;
        mesh.uv = uvList;
        mesh.triangles = triangleList;
        mesh.colors = colors;
        // This is the only place isChanged is cleared, so the rebuild inside RemoveShadow also
        // clears a pending change.
        isChanged = false;
    }
}
