/*
 * Pairs a prefab with its array of material info entries.
 */
using System;
using UnityEngine;


[System.Serializable]
public class EffectPrefabInfo
{
	public GameObject prefab;
	public MatInfo[] matInfo;
}
