/*
 * Holds a GameObject together with a path string.
 */
using UnityEngine;


public class ObjectInfo
{
	public GameObject go;
	public string path;
	public ObjectInfo(GameObject go, string path){
		this.go = go;
		this.path = path;
	}
}
