using UnityEngine;

// A cached row child of a DraggableCameraExtend list and the row it shows now.
public class RowChildData
{
	public int rowIndex;
	public GameObject childPrefab;

	public RowChildData (int rowIndex, GameObject childPrefab)
	{
		this.rowIndex = rowIndex;
		this.childPrefab = childPrefab;
	}

	public void UpdateRowIndex (int index) { rowIndex = index; }
}
