using UnityEngine;

// One village node drawn on a side of the clan war map.
public class MeshNodeClient
{
	public GameObject node;
}
