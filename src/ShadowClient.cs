/*
 * Builds one textured quad per client that lies flat at a height supplied by a ShadowManager
 * layer. OnEnable registers the client with the manager, takes its slot index, and fills the
 * vertex, UV, triangle and color arrays from the sprite's atlas rectangle. The setters for size,
 * color, offset, Z shift and rotation raise isChanged, so the next OnUpdate rebuilds the four
 * vertices. Wall helpers swap the sprite by level and direction, move the client between height
 * layers, and add it to or remove it from a layer's freeze sublayer. OnDisable and Destroy
 * unregister it again.
 */
using UnityEngine;

public class ShadowClient : MonoBehaviour
{
    public ShadowManager.Type type;
    public Material material;
    public Sprite sprite;
    public string spriteName;
    public Vector3 offset = Vector3.zero;
    public Color color;
    public float angleRotation = 0;
    public float tempOffsetZ = 0;
    public bool isClanDonate;
    public int xPos;

    /// <summary>
    /// Backing value for yPos. Setting yPos marks the quad for rebuild, but the vertex math reads
    /// the transform, not this value.
    /// </summary>
    private float _yPos = 0;

    public float yPos
    {
        set
        {
            isChanged = true;
            _yPos = value;
        }
        get { return _yPos; }
    }

    /// <summary>
    /// World point the shadow centers on: the transform position plus the serialized offset,
    /// without the one-off Z shift.
    /// </summary>
    public Vector3 CurrentPosition{ get { return transform.position + _offset; } }

    private ShadowManager.Type tmpType;

    public bool isFreezing = false;
    public float freezeDuration = 0;

    private Obstacle parentObs;
    private Wall parentWall;

    [SerializeField]
    private float _size;

    [SerializeField]
    private float _alpha;

    public float Size
    {
        set
        {
            isChanged = true;
            _size = value;
        }
        get { return _size; }
    }

    /// <summary>
    /// The Alpha setter raises isFreezed rather than isChanged, so on its own it does not trigger a
    /// vertex rebuild.
    /// </summary>
    public float Alpha
    {
        set
        {
            isFreezed = true;
            _alpha = value;
        }
        get { return _alpha; }
    }

    [SerializeField]
    private Color _color;

    /// <summary>
    /// Writing Color stores the value and copies it into all four vertex colors, so the whole quad
    /// is tinted evenly.
    /// </summary>
    public Color Color
    {
        set
        {
            isChanged = true;
            _color = value;
            colors[0] = _color;
            colors[1] = _color;
            colors[2] = _color;
            colors[3] = _color;
        }
        get { return _color; }
    }

    [SerializeField]
    private Vector3 _offset;

    public Vector3 Offset
    {
        set
        {
            isChanged = true;
            _offset = value;
        }
        get { return _offset; }
    }

    [SerializeField]
    private float _tempOffsetZ;

    /// <summary>
    /// TempOffsetZ shifts the quad along Z for one rebuild only: OnUpdate adds it to every vertex
    /// and then resets it to 0.
    /// </summary>
    public float TempOffsetZ
    {
        set
        {
            isChanged = true;
            _tempOffsetZ = value;
        }
        get { return _tempOffsetZ; }
    }

    [SerializeField]
    private float _angleRotation;

    public float AngleRotation
    {
        set
        {
            isChanged = true;
            _angleRotation = value;
        }
        get { return _angleRotation; }
    }

    public Transform trans;
    private Vector3 objPos;
    private Rect spriteRect;
    /// <summary>
    /// Longer side of the sprite rectangle in pixels. Dividing each side by it scales the quad so
    /// its longer side equals Size.
    /// </summary>
    private float maxEdge;
    private Vector2 textureSize;
    private Vector2 coordinate;
    private Vector2 spriteCoordinate;
    /// <summary>
    /// Half-extents of the quad on X and Z.
    /// </summary>
    private Vector2 meshSize;

    /// <summary>
    /// Four corners of the quad, indexed 0 bottom-left, 1 bottom-right, 2 top-right and 3 top-left
    /// as seen from above. uvList and colors follow the same order.
    /// </summary>
    public Vector3[] verticeList = new Vector3[4];
    public int[] triangleList = new int[6];
    public Vector2[] uvList = new Vector2[4];
    public Color[] colors = new Color[4];
    private float depth;

    /// <summary>
    /// Dirty flag checked by OnUpdate. It starts true so the first update builds the vertices.
    /// </summary>
    public bool isChanged = true;
    /// <summary>
    /// Set in OnDestroy. Once it is true, Destroy no longer touches the manager.
    /// </summary>
    private bool applicationIsQuitting = false;

    private float tmpPosY;
    public bool isFreezed = false;

    /*=============================================================================================*/
    /* PUBLIC MEMBERS
    /*---------------------------------------------------------------------------------------------*/
    public void Destroy()
    {
        // Unregisters from both the main layer and the sublayer of the current type, unless
        // OnDestroy has already run.
        if (!applicationIsQuitting && ShadowManager.Instance != null)
        {
            ShadowManager.Instance.RemoveShadow(type, this);
            ShadowManager.Instance.RemoveSubLayer(type, this);
        }
    }

    public void OnDestroy()
    {
        applicationIsQuitting = true;
    }

    public void OnDisable()
    {
        // Runs when the manager exists, and also during teardown if CacheTileObject.preloaded is
        // false.
        if (ShadowManager.Instance != null && (!applicationIsQuitting || !CacheTileObject.preloaded))
        {
            ShadowManager.Instance.RemoveShadow(type, this);
            ShadowManager.Instance.RemoveSubLayer(type, this);
        }
    }

    public void OnEnable()
    {
        // Requires sprite and its texture to be set. Returns early, leaving all arrays untouched,
        // if the manager is missing or tiles are not preloaded.
        if (ShadowManager.Instance == null || !CacheTileObject.preloaded)
        {
            return;
        }
        isChanged = true;
        int index = 0;
        objPos = transform.position;
        spriteRect = sprite.textureRect;
        textureSize = new Vector2(sprite.texture.width, sprite.texture.height);
        // UVs are the pixel rectangle divided by the texture size. Example: a 64x32 rect at (128,
        // 0) in a 256x256 texture gives coordinate (0.5, 0) and spriteCoordinate (0.25, 0.125).
        coordinate = new Vector2(spriteRect.x / textureSize.x, spriteRect.y / textureSize.y);
        spriteCoordinate = new Vector2(spriteRect.width / textureSize.x, spriteRect.height / textureSize.y);
        maxEdge = spriteRect.width >= spriteRect.height ? spriteRect.width : spriteRect.height;
        // With Size 2 and that 64x32 rect, maxEdge is 64 and meshSize is (1, 0.5). The quad then
        // spans 2 units on X and 1 on Z, keeping the sprite's aspect ratio.
        meshSize.Set(_size / 2f * (spriteRect.width / maxEdge), _size / 2f * (spriteRect.height / maxEdge));

        // The slot index returned by the layer decides which four vertices of the combined mesh
        // this quad occupies, so it must be fetched before the triangles are written.
        index = ShadowManager.Instance.AddShadow(type, this);
        depth = ShadowManager.Instance.GetDepth(type);

        // All corners share one height, depth plus offset.y, so the quad lies flat. X and Z come
        // from the object position, the half-extents, the offset and the one-off Z shift.
        if (_angleRotation == 0)
        {
            verticeList[0].Set(objPos.x - meshSize.x + _offset.x, depth + _offset.y, objPos.z - meshSize.y + _offset.z + _tempOffsetZ);
            verticeList[1].Set(objPos.x + meshSize.x + _offset.x, depth + _offset.y, objPos.z - meshSize.y + _offset.z + _tempOffsetZ);
            verticeList[2].Set(objPos.x + meshSize.x + _offset.x, depth + _offset.y, objPos.z + meshSize.y + _offset.z + _tempOffsetZ);
            verticeList[3].Set(objPos.x - meshSize.x + _offset.x, depth + _offset.y, objPos.z + meshSize.y + _offset.z + _tempOffsetZ);
        }
        else
        {
            // Rotated corners turn around the object position plus the offset.
            verticeList[0] = RotatePointAroundPivot(new Vector3(objPos.x - meshSize.x + _offset.x, depth + _offset.y, objPos.z - meshSize.y + _offset.z + _tempOffsetZ), Quaternion.Euler(0, _angleRotation, 0) * -Vector3.up, objPos + _offset);
            verticeList[1] = RotatePointAroundPivot(new Vector3(objPos.x + meshSize.x + _offset.x, depth + _offset.y, objPos.z - meshSize.y + _offset.z + _tempOffsetZ), Quaternion.Euler(0, _angleRotation, 0) * -Vector3.up, objPos + _offset);
            verticeList[2] = RotatePointAroundPivot(new Vector3(objPos.x + meshSize.x + _offset.x, depth + _offset.y, objPos.z + meshSize.y + _offset.z + _tempOffsetZ), Quaternion.Euler(0, _angleRotation, 0) * -Vector3.up, objPos + _offset);
            verticeList[3] = RotatePointAroundPivot(new Vector3(objPos.x - meshSize.x + _offset.x, depth + _offset.y, objPos.z + meshSize.y + _offset.z + _tempOffsetZ), Quaternion.Euler(0, _angleRotation, 0) * -Vector3.up, objPos + _offset);
        }

        uvList[0].Set(coordinate.x, coordinate.y);
        uvList[1].Set(coordinate.x + spriteCoordinate.x, coordinate.y);
        uvList[2].Set(coordinate.x + spriteCoordinate.x, coordinate.y + spriteCoordinate.y);
        uvList[3].Set(coordinate.x, coordinate.y + spriteCoordinate.y);

        // Two triangles, (0,1,3) and (1,2,3), shifted by four per slot. Slot 2 gives 8, 9, 11, 9,
        // 10, 11.
        triangleList[0] = index * 4;
        triangleList[1] = index * 4 + 1;
        triangleList[2] = index * 4 + 3;
        triangleList[3] = index * 4 + 1;
        triangleList[4] = index * 4 + 2;
        triangleList[5] = index * 4 + 3;

        // Vertex colors come from the public color field, not from the Color property.
        colors[0] = color;
        colors[1] = color;
        colors[2] = color;
        colors[3] = color;
    }

    public void OnUpdate()
    {
        // Does nothing until a setter or wall helper raises isChanged. Relies on spriteRect and
        // maxEdge cached by OnEnable or ChangeWallSprite.
        if (!isChanged)
            return;

        objPos = transform.position;
        meshSize.Set(_size / 2f * (spriteRect.width / maxEdge), _size / 2f * (spriteRect.height / maxEdge));

        if (_angleRotation == 0)
        {
            verticeList[0].Set(objPos.x - meshSize.x + _offset.x, depth + _offset.y, objPos.z - meshSize.y + _offset.z + _tempOffsetZ);
            verticeList[1].Set(objPos.x + meshSize.x + _offset.x, depth + _offset.y, objPos.z - meshSize.y + _offset.z + _tempOffsetZ);
            verticeList[2].Set(objPos.x + meshSize.x + _offset.x, depth + _offset.y, objPos.z + meshSize.y + _offset.z + _tempOffsetZ);
            verticeList[3].Set(objPos.x - meshSize.x + _offset.x, depth + _offset.y, objPos.z + meshSize.y + _offset.z + _tempOffsetZ);
        }
        else
        {
            // Here each corner is rotated by Euler angles (0, AngleRotation, 0) around the object
            // position plus the offset.
            verticeList[0] = RotatePointAroundPivot(new Vector3(objPos.x - meshSize.x + _offset.x, depth + _offset.y, objPos.z - meshSize.y + _offset.z + _tempOffsetZ), new Vector3(0, _angleRotation, 0), objPos + _offset);
            verticeList[1] = RotatePointAroundPivot(new Vector3(objPos.x + meshSize.x + _offset.x, depth + _offset.y, objPos.z - meshSize.y + _offset.z + _tempOffsetZ), new Vector3(0, _angleRotation, 0), objPos + _offset);
            verticeList[2] = RotatePointAroundPivot(new Vector3(objPos.x + meshSize.x + _offset.x, depth + _offset.y, objPos.z + meshSize.y + _offset.z + _tempOffsetZ), new Vector3(0, _angleRotation, 0), objPos + _offset);
            verticeList[3] = RotatePointAroundPivot(new Vector3(objPos.x - meshSize.x + _offset.x, depth + _offset.y, objPos.z + meshSize.y + _offset.z + _tempOffsetZ), new Vector3(0, _angleRotation, 0), objPos + _offset);
        }
        // Clearing the shift makes TempOffsetZ last for a single rebuild. Clearing isChanged stops
        // rebuilding until the next change.
        _tempOffsetZ = 0;
        isChanged = false;
    }

    public void UpdatePositionWallInRow(int xPos, int yPos)
    {
        // When the tile's world position differs from this transform's position, the parent (not
        // this object) is moved to tile (xPos, yPos), and then the height layer is re-picked.
        Vector3 tempPost = Floor.Instance.TileToWorld(xPos, yPos);
        if (tempPost != transform.position)
        {
            transform.parent.position = new Vector3(tempPost.x, tempPost.y, tempPost.z);
            UpdateLayerWall();
            isChanged = true;
        }
    }

    public void ChangeWallSprite(string direction, int level)
    {
        int index;
        string tempName;

        // Builds a two-digit level name: level 3 with direction "Left" gives "lvl03Left", and
        // level 12 gives "lvl12Left".
        if (level >= 10)
        {
            tempName = "lvl" + level + direction;
        }
        else
        {
            tempName = "lvl0" + level + direction;
        }

        index = System.Array.IndexOf(ShadowManager.Instance.namesPrefab, tempName);

        // When no atlas sprite has that name, the first loaded sprite is used instead.
        if (index != -1)
        {
            sprite = ShadowManager.Instance.textures[index];
        }
        else
        {
            sprite = ShadowManager.Instance.textures[0];
        }

        // Recomputes UVs and quad size for the new sprite. The vertices are left for the next
        // OnUpdate, which the isChanged flag triggers.
        spriteRect = sprite.textureRect;
        textureSize = new Vector2(sprite.texture.width, sprite.texture.height);
        coordinate = new Vector2(spriteRect.x / textureSize.x, spriteRect.y / textureSize.y);
        spriteCoordinate = new Vector2(spriteRect.width / textureSize.x, spriteRect.height / textureSize.y);
        maxEdge = spriteRect.width >= spriteRect.height ? spriteRect.width : spriteRect.height;
        meshSize.Set(_size / 2f * (spriteRect.width / maxEdge), _size / 2f * (spriteRect.height / maxEdge));

        uvList[0].Set(coordinate.x, coordinate.y);
        uvList[1].Set(coordinate.x + spriteCoordinate.x, coordinate.y);
        uvList[2].Set(coordinate.x + spriteCoordinate.x, coordinate.y + spriteCoordinate.y);
        uvList[3].Set(coordinate.x, coordinate.y + spriteCoordinate.y);

        // The fixed indices 4 to 7 are the values GetTriangleList(1) would write, i.e. the quad's
        // second slot.
        triangleList[0] = 4;
        triangleList[1] = 5;
        triangleList[2] = 7;
        triangleList[3] = 5;
        triangleList[4] = 6;
        triangleList[5] = 7;

        isChanged = true;
    }

    public void UpdateLayerWall(float offset = 0)
    {
        // Picks the height layer from the parent's Y, going through the yPos setter so isChanged
        // is raised. With offset below 140 and Y between 41.99 and 119.99, Y is rounded into a
        // layer name, so Y 57.4 gives Layer57. An offset of 140 or more gives Layer120; otherwise
        // the type is kept. Removal happens before the type changes because it looks up the layer
        // by the current type.
        yPos = transform.parent.position.y;

        if (offset < 140 && transform.parent.position.y <= 119.99 && transform.parent.position.y >= 41.99)
        {
            ShadowManager.Instance.RemoveShadow(type, this);
            type = (ShadowManager.Type)System.Enum.Parse(typeof(ShadowManager.Type), "Layer" + Mathf.Round(transform.parent.position.y));
            ShadowManager.Instance.AddShadow(type, this);
        }
        else if (offset >= 140)
        {
            ShadowManager.Instance.RemoveShadow(type, this);
            type = (ShadowManager.Type)System.Enum.Parse(typeof(ShadowManager.Type), "Layer120");
            ShadowManager.Instance.AddShadow(type, this);
        }

        isChanged = true;
    }

    public void UpdateLayerWallEditMode(float layer)
    {
        // Same move as UpdateLayerWall, but the layer is given directly. Enum.Parse throws if the
        // rounded value names no Layer member, for example 30.
        ShadowManager.Instance.RemoveShadow(type, this);
        type = (ShadowManager.Type)System.Enum.Parse(typeof(ShadowManager.Type), "Layer" + Mathf.Round(layer));
        ShadowManager.Instance.AddShadow(type, this);
        isChanged = true;
    }

    public void UpdateFreezeEffect()
    {
        // Joins the freeze sublayer of the current type and sets both freeze flags.
        ShadowManager.Instance.AddSubLayer(type, this);
        isFreezed = true;
        isFreezing = true;

    }

    public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 angles, Vector3 pivot)
    {
        // Moves the point into pivot-relative space, rotates it, then moves it back. Example:
        // point (1, 0, 0), pivot at the origin and angles (0, 90, 0) give (0, 0, -1).
        var tempV3 = point - pivot;
        tempV3 = Quaternion.Euler(angles) * tempV3;
        point = tempV3 + pivot;
        return point;
    }

    public void RemoveGrayscaleWall()
    {
        // Leaves the freeze sublayer. isFreezed stays raised while isFreezing is cleared.
        ShadowManager.Instance.RemoveSubLayer(type, this);
        isFreezed = true;
        isFreezing = false;
    }

    public void SetAlphaGrayScaleWalls(float value)
    {
        Alpha = value;
        isFreezed = true;
        isFreezing = true;
    }

    public int[] GetTriangleList(int index)
    {
        // Writes the two triangles for slot index into the shared triangleList and returns that
        // same array, so a later call overwrites what an earlier caller received.
        triangleList[0] = index * 4;
        triangleList[1] = index * 4 + 1;
        triangleList[2] = index * 4 + 3;
        triangleList[3] = index * 4 + 1;
        triangleList[4] = index * 4 + 2;
        triangleList[5] = index * 4 + 3;

        return triangleList;
    }
}
