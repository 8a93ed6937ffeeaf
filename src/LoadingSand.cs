using UnityEngine;

// The sand animation on the loading clouds; set up in the scene.
public class LoadingSand : MonoBehaviour
{
}
