/*
 * Holds only prefab arrays assigned in the inspector; Awake is empty.
 */
using UnityEngine;

public class CacheAllPrefabs : MonoBehaviour
{
	public GameObject go;
	
	public GameObject[] listPrefabs;
	
	public GameObject[] listBuildings;
	public GameObject[] listUnits;

	void Awake()
	{
	}

}
