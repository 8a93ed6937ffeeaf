/*
 * Acts as a scene-wide registry of ShadowReceiver layers and routes ShadowClient requests to them
 * by Type. Awake publishes the instance. Init, run once, creates a receiver object for each height
 * layer from 42 to 120, loads the obstacle materials and sprite atlas, caches the sprite names,
 * and initializes every receiver. Clients then add or remove themselves and their freeze sublayer
 * entries through lookup methods that scan shadows for receivers whose type matches. LateUpdate
 * refreshes every receiver and its sublayer each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShadowManager : MonoBehaviour
{
    /// <summary>
    /// Values 0 to 3 are fixed kinds. Layer42 to Layer120 carry their height as the number, which
    /// ShadowClient rebuilds from "Layer" plus a rounded Y. Total is the loop bound in Init.
    /// </summary>
    public enum Type
    {
        UnitShadow = 0,
        BuildingGround = 1,
        BuildingShadow = 2,
        ObstacleSprite = 3,
        Layer42 = 42,
        Layer43 = 43,
        Layer44 = 44,
        Layer45 = 45,
        Layer46 = 46,
        Layer47 = 47,
        Layer48 = 48,
        Layer49 = 49,
        Layer50 = 50,
        Layer51 = 51,
        Layer52 = 52,
        Layer53 = 53,
        Layer54 = 54,
        Layer55 = 55,
        Layer56 = 56,
        Layer57 = 57,
        Layer58 = 58,
        Layer59 = 59,
        Layer60 = 60,
        Layer61 = 61,
        Layer62 = 62,
        Layer63 = 63,
        Layer64 = 64,
        Layer65 = 65,
        Layer66 = 66,
        Layer67 = 67,
        Layer68 = 68,
        Layer69 = 69,
        Layer70 = 70,
        Layer71 = 71,
        Layer72 = 72,
        Layer73 = 73,
        Layer74 = 74,
        Layer75 = 75,
        Layer76 = 76,
        Layer77 = 77,
        Layer78 = 78,
        Layer79 = 79,
        Layer80 = 80,
        Layer81 = 81,
        Layer82 = 82,
        Layer83 = 83,
        Layer84 = 84,
        Layer85 = 85,
        Layer86 = 86,
        Layer87 = 87,
        Layer88 = 88,
        Layer89 = 89,
        Layer90 = 90,
        Layer91 = 91,
        Layer92 = 92,
        Layer93 = 93,
        Layer94 = 94,
        Layer95 = 95,
        Layer96 = 96,
        Layer97 = 97,
        Layer98 = 98,
        Layer99 = 99,
        Layer100 = 100,
        Layer101 = 101,
        Layer102 = 102,
        Layer103 = 103,
        Layer104 = 104,
        Layer105 = 105,
        Layer106 = 106,
        Layer107 = 107,
        Layer108 = 108,
        Layer109 = 109,
        Layer110 = 110,
        Layer111 = 111,
        Layer112 = 112,
        Layer113 = 113,
        Layer114 = 114,
        Layer115 = 115,
        Layer116 = 116,
        Layer117 = 117,
        Layer118 = 118,
        Layer119 = 119,
        Layer120 = 120,
        Total = 121
    }

    /// <summary>
    /// Set in Awake, so it is null until this component has woken.
    /// </summary>
    public static ShadowManager Instance;
    public GameObject layerPrefab;
    public List<ShadowReceiver> shadows;
    private ShadowReceiver receiver;
    public Sprite[] textures;
    /// <summary>
    /// Parallel to textures: namesPrefab[i] is the name of textures[i], used for index lookups.
    /// </summary>
    public string[] namesPrefab;
    Material obstacleMaterial;
    Material obstacleFreezeMaterial;
    private bool isLoaded;

    private List<Type> tempType = new List<Type>();

    public Sprite GetSpriteByName(string sName)
    {
        // Linear search that returns the first sprite with that name. Returns null when none
        // matches or before Init fills textures.
        for (int i = 0; i < textures.Length; i++)
        {
            if (textures[i].name == sName)
            {
                return textures[i];
            }
        }

        return null;
    }

    public void Awake()
    {
        Instance = this;
    }

    public void Init()
    {
        // isLoaded makes repeated calls no-ops.
        if (isLoaded)
            return;
            
        // Creates 79 layers, 42 through 120, each from layerPrefab.
        for (int i = 42; i < (int)Type.Total; i++)
        {
            GameObject goPrefab = (GameObject)Instantiate(layerPrefab);
            goPrefab.name = "Layer" + i;
            // Each layer sits just below its number, e.g. Layer57 at Y 56.99. Layer120 is placed
            // at 269.99 instead.
            if (i == 120) {
                goPrefab.transform.position = new Vector3(goPrefab.transform.position.x, 269.99f, goPrefab.transform.position.z);
            } else {
                goPrefab.transform.position = new Vector3(goPrefab.transform.position.x, i - 0.01f, goPrefab.transform.position.z);
            }
            
            goPrefab.transform.GetComponent<ShadowReceiver>().type = (Type)i;
            goPrefab.transform.parent = transform;
            shadows.Add(goPrefab.transform.GetComponent<ShadowReceiver>());


        }

        obstacleMaterial = Resources.Load("Images/Misc/Materials/Obstacles", typeof(Material)) as Material;
        // Both materials receive the same "Obstacles" texture from the bundle.
        obstacleMaterial.mainTexture = BundleManager.Load("Obstacles", typeof(Texture2D)) as Texture2D;
        obstacleFreezeMaterial = Resources.Load("Images/Misc/Materials/ObstaclesFreeze", typeof(Material)) as Material;
        obstacleFreezeMaterial.mainTexture = BundleManager.Load("Obstacles", typeof(Texture2D)) as Texture2D;

        textures = BundleManager.LoadWithSubAssets("Obstacles");
        namesPrefab = new string[textures.Length];

        for (int i = 0; i < namesPrefab.Length; i++)
        {
            namesPrefab[i] = textures[i].name;
        }

        // Receivers are initialized only after the atlas and names are loaded and the manager has
        // been moved to the origin.
        int nShadowCount = shadows.Count;
        transform.position = Vector3.zero;

        for (int i = 0; i < nShadowCount; i++)
        {
            shadows[i].Init();
        }

        isLoaded = true;
    }

    public void ResetLayer()
    {
        int nShadowCount = shadows.Count;

        // Clears client lists from index 3 onward, leaving the first three entries of shadows as
        // they are.
        for (int i = 3; i < nShadowCount; i++)
        {
            shadows[i].shadowReceivers.Clear();
        }
    }

    public float GetDepth(Type type)
    {
        // Returns the first matching receiver's depth, or 0 when no receiver has that type.
        int nShadowCount = shadows.Count;

        for (int i = 0; i < nShadowCount; i++)
        {
            if (shadows[i].type == type)
            {
                return shadows[i].GetDepth();
            }
        }

        return 0.0f;
    }

    public int AddShadow(Type type, ShadowClient client)
    {
        // Returns the slot index from the first matching receiver, or 0 when none matches.
        // ShadowClient uses this index to place its triangles.
        int nShadowCount = shadows.Count;

        for (int i = 0; i < nShadowCount; i++)
        {
            if (shadows[i].type == type)
            {
                return shadows[i].AddShadow(client);
            }
        }

        return 0;
    }

    public void ClearAll()
    {
        int nShadowCount = shadows.Count;

        for (int i = 0; i < nShadowCount; i++)
        {
            shadows[i].ClearAll();
            if (shadows[i].subLayer != null)
            {
                shadows[i].subLayer.ClearAll();
            }
        }
    }

    public void RemoveShadow(Type type, ShadowClient client)
    {
        int nShadowCount = shadows.Count;

        // Unlike AddShadow, this does not stop at the first match: every receiver of that type is
        // asked to remove the client.
        for (int i = 0; i < nShadowCount; i++)
        {
            if (shadows[i].type == type)
            {
                shadows[i].RemoveShadow(client);
            }
        }
    }

    public void AddSubLayer(Type type, ShadowClient client)
    {
        // Requires each matching receiver to have a subLayer. InitFreeze is called on every add,
        // and then the client is appended directly to the sublayer's list.
        int nShadowCount = shadows.Count;

        for (int i = 0; i < nShadowCount; i++)
        {
            if (shadows[i].type == type)
            {
                shadows[i].subLayer.InitFreeze();
                shadows[i].subLayer.shadowReceivers.Add(client);
            }
        }
    }

    public void RemoveSubLayer(Type type, ShadowClient client)
    {
        int nShadowCount = shadows.Count;

        for (int i = 0; i < nShadowCount; i++)
        {
            // Skips receivers without a subLayer.
            if (shadows[i].type == type && shadows[i].subLayer != null)
            {
                shadows[i].subLayer.RemoveShadow(client);
            }
        }
    }

    public void SetColor(Color color)
    {
        int nShadowCount = shadows.Count;

        for (int i = 0; i < nShadowCount; i++)
        {
            shadows[i].SetColor(color);
        }
    }

    private void LateUpdate()
    {
        // Runs after all Update calls in the frame, so transforms moved during Update are seen
        // when receivers and sublayers refresh.
        int nShadowCount = shadows.Count;

        for (int i = 0; i < nShadowCount; i++)
        {
            shadows[i].OnUpdate();
            if (shadows[i].subLayer != null)
            {
                shadows[i].subLayer.OnUpdate();
            }
        }
    }
}
