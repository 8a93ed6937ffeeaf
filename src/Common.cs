/*
 * Keeps its GameObject alive across scene loads by marking it in Awake.
 */
using UnityEngine;

public class Common : MonoBehaviour
{
	void Awake ()
	{
		DontDestroyOnLoad (gameObject);
	}
}
