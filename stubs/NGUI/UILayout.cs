// Stand-in for NGUI's layout and view parts (UIPanel, UIRoot, UITable, UIGrid, UIAnchor, UIStretch, UIViewport, UIScrollView, drag cameras, UICamera): tables and grids lay out their children.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] internal float alpha = 1f;

	public float width { get { UIRoot r = NGUITools.FindInParents<UIRoot>(gameObject); return Screen.width * (r != null ? r.pixelSizeAdjustment : 1f); } }
	// Draw calls are rebuilt here in NGUI; nothing is drawn headless.
	public void Refresh() { }
	public void ResetAndUpdateAnchors() { }
}

public class UIRoot : MonoBehaviour
{
	// Pixel-perfect root kept between 320 and 1536 virtual pixels high.
	public float pixelSizeAdjustment { get { int h = Screen.height; return h < 320 ? 320f / h : h > 1536 ? 1536f / h : 1f; } }
}

public class UITable : MonoBehaviour
{
	public enum Order { Ascending, Descending }
	public int columns;
	public Order order;
	public bool repositionNow;

	public List<Transform> children { get { return NGUITools.ActiveChildren(transform, order == Order.Descending); } }

	// Active children sorted by name, placed left to right and top to bottom by their widget bounds, a new row every `columns` (0: one row).
	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = children;
		int n = list.Count, cols = columns > 0 ? columns : Mathf.Max(n, 1);
		Bounds[] b = new Bounds[n];
		float[] colW = new float[cols], rowH = new float[(n + cols - 1) / cols];
		for (int i = 0; i < n; i++)
		{
			Bounds r = NGUIMath.CalculateRelativeWidgetBounds(list[i]);
			Vector3 s = list[i].localScale;
			b[i] = new Bounds(Vector3.Scale(r.center, s), Vector3.Scale(r.size, s));
			colW[i % cols] = Mathf.Max(colW[i % cols], b[i].size.x);
			rowH[i / cols] = Mathf.Max(rowH[i / cols], b[i].size.y);
		}
		for (int i = 0; i < n; i++)
		{
			float x = 0, y = 0;
			for (int c = 0; c < i % cols; c++) x += colW[c];
			for (int r = 0; r < i / cols; r++) y += rowH[r];
			list[i].localPosition = new Vector3(x - b[i].min.x, -y - b[i].max.y, list[i].localPosition.z);
		}
	}

	public void Reset() { Reposition(); }
	public void ClearChildren() { NGUITools.ClearChildren(transform); }
	void LateUpdate() { if (repositionNow) Reposition(); }
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;

	public List<Transform> GetChildList() { return NGUITools.ActiveChildren(transform, false); }
	public Transform GetChild(int index) { List<Transform> l = GetChildList(); return index >= 0 && index < l.Count ? l[index] : null; }

	// One horizontal line of cells, sorted by name, shifted so that the pivot point of the line sits on the grid.
	public void Reposition()
	{
		List<Transform> l = GetChildList();
		float shift = NGUIMath.GetPivotOffset(pivot).x * (l.Count - 1) * cellWidth;
		for (int i = 0; i < l.Count; i++) l[i].localPosition = new Vector3(i * cellWidth - shift, 0, l[i].localPosition.z);
	}

	public void Reset() { Reposition(); }
	public void ClearChildren() { NGUITools.ClearChildren(transform); }
}

// Anchors and stretches follow editor-set sides and offsets that are not shipped: the widget stays where it is.
public class UIAnchor : MonoBehaviour
{
	public Camera uiCamera;
	public void Init() { }
	public void Reset() { }
}

public class UIStretch : MonoBehaviour
{
	public Vector2 borderPadding;
	public void Reset() { }
}

public class UIViewport : MonoBehaviour { public Camera sourceCamera; }

public class UIScrollView : MonoBehaviour
{
	Vector3 mStart;
	bool mStarted;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }
	void Awake() { mStart = transform.localPosition; mStarted = true; }
	public void ResetPosition() { if (mStarted) transform.localPosition = mStart; }
	// Nothing is clipped headless, so the content never needs pulling back.
	public bool RestrictWithinBounds(bool instant) { return false; }
}

public class UIDragScrollView : MonoBehaviour { public UIScrollView scrollView; }

public class UIDraggableCamera : MonoBehaviour
{
	public Transform rootForBounds;
	public Vector2 scale = Vector2.one;
	public GameObject eventHandler;
	public string eventName;
	public bool isNewDrag;
	public UIWidget[] widgetsToCalculate = new UIWidget[2];
	Vector3 mStart;
	bool mStarted, mDragStarted;

	void Awake() { mStart = transform.localPosition; mStarted = true; }

	// On release, eventName is sent to eventHandler with whether a drag happened during the press.
	public virtual void Press(bool isPressed)
	{
		if (isPressed) { mDragStarted = false; return; }
		if (eventHandler != null && !string.IsNullOrEmpty(eventName)) eventHandler.SendMessage(eventName, mDragStarted, SendMessageOptions.DontRequireReceiver);
	}

	public virtual void Drag(Vector2 delta)
	{
		mDragStarted = true;
		transform.localPosition -= new Vector3(delta.x * scale.x, delta.y * scale.y, 0);
	}

	public void Reset() { StopMove(); if (mStarted) transform.localPosition = mStart; }
	public void StopMove() { mDragStarted = false; }
	public void HidePopup() { StopMove(); }
}

public class UIDragCamera : MonoBehaviour
{
	public UIDraggableCamera draggableCamera;
	void OnPress(bool isPressed) { if (enabled && draggableCamera != null) draggableCamera.Press(isPressed); }
	void OnDrag(Vector2 delta) { if (enabled && draggableCamera != null) draggableCamera.Drag(delta); }
}

public class UIWrapContent : MonoBehaviour { }

public class UICamera : MonoBehaviour
{
	public static Camera currentCamera;
	public static Vector2 lastTouchPosition;
}
