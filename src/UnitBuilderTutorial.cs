using UnityEngine;

// The builder the tutorial shows at work.
public class UnitBuilderTutorial : MonoBehaviour
{
}
