using UnityEngine;

// The scroll panel of a chat list; its rows send their taps to parent.
public class DraggablePanelExtend : MonoBehaviour
{
	public GameObject parent;
}
