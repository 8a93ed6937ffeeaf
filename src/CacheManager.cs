/*
 * Collects prefab paths in separate HD and UHD lists through AddToHD and AddToUHD. Paths are
 * appended as given, so duplicates are kept.
 */
using UnityEngine;
using System.Collections.Generic;

public class CacheManager : Singleton<CacheManager>
{
	private static bool inited = false;
	
	public List<GameObject> prefabs = new List<GameObject>();
	
	public List<string> prefabHDPaths = new List<string>();
	public List<string> prefabUHDPaths = new List<string>();
	
	private void Start()
	{
	}

	public void AddToHD(string prefabPath)
	{
		prefabHDPaths.Add(prefabPath);
	}

	public void AddToUHD(string prefabPath)
	{
		prefabUHDPaths.Add(prefabPath);
	}

	public void CacheAllBuildingLevel()
	{
	}

}
