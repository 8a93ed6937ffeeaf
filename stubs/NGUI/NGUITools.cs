// Stand-in for NGUI's NGUITools, NGUIMath and ByteReader: helpers acting on the engine's object tree and widget bounds.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state) { if (go != null) go.SetActive(state); }
	public static void SetActiveSelf(GameObject go, bool state) { if (go != null && go.activeSelf != state) go.SetActive(state); }
	public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }
	public static void SetActiveChildren(GameObject go, bool state) { foreach (Transform t in go.transform) t.gameObject.SetActive(state); }

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		SetChildLayer(go.transform, layer);
	}

	public static void SetChildLayer(Transform t, int layer) { foreach (Transform c in t) SetLayer(c.gameObject, layer); }

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		return AddChildNoInstantiate(parent, go);
	}

	// Puts an existing object under parent with a reset local transform and the parent's layer.
	public static GameObject AddChildNoInstantiate(GameObject parent, GameObject go, bool undo = true)
	{
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T c = Find<T>(t.gameObject);
			if (c != null) return c;
		}
		return null;
	}

	// Left, top, right and bottom middle points of the camera's view, in world space.
	public static Vector3[] GetSides(Camera cam)
	{
		float z = cam.transform.position.z;
		return new Vector3[] { cam.ViewportToWorldPoint(new Vector3(0, 0.5f, z)), cam.ViewportToWorldPoint(new Vector3(0.5f, 1, z)), cam.ViewportToWorldPoint(new Vector3(1, 0.5f, z)), cam.ViewportToWorldPoint(new Vector3(0.5f, 0, z)) };
	}

	// Widgets here do not cache their panel, so there is nothing to refresh.
	public static void MarkParentAsChanged(GameObject go) { }

	public static void UpdateWidgetCollider(GameObject go)
	{
		BoxCollider box = Find<BoxCollider>(go);
		if (box == null) return;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0);
	}

	// A component already on go, without the placeholder's add-on-demand.
	internal static T Find<T>(GameObject go) where T : class
	{
		T[] a = go.GetComponents<T>();
		return a.Length > 0 ? a[0] : null;
	}

	internal static List<Transform> ActiveChildren(Transform t, bool descending)
	{
		List<Transform> l = new List<Transform>();
		foreach (Transform c in t) if (c.gameObject.activeSelf) l.Add(c);
		l.Sort((a, b) => descending ? string.CompareOrdinal(b.name, a.name) : string.CompareOrdinal(a.name, b.name));
		return l;
	}

	internal static void ClearChildren(Transform t)
	{
		foreach (Transform c in t)
		{
			c.parent = null;
			Object.Destroy(c.gameObject);
		}
	}
}

public static class NGUIMath
{
	internal static Vector2 GetPivotOffset(UIWidget.Pivot p)
	{
		switch (p)
		{
			case UIWidget.Pivot.TopLeft: return new Vector2(0, 1);
			case UIWidget.Pivot.TopRight: return new Vector2(1, 1);
			case UIWidget.Pivot.Left: return new Vector2(0, 0.5f);
			case UIWidget.Pivot.Right: return new Vector2(1, 0.5f);
			default: return new Vector2(0.5f, 0.5f);
		}
	}

	public static Bounds CalculateAbsoluteWidgetBounds(Transform t)
	{
		Bounds b = new Bounds(t.position, Vector3.zero);
		bool any = false;
		foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>())
			foreach (Vector3 v in w.worldCorners)
			{
				if (!any) b = new Bounds(v, Vector3.zero); else b.Encapsulate(v);
				any = true;
			}
		return b;
	}

	// Bounds of the widgets under t, in t's local space.
	internal static Bounds CalculateRelativeWidgetBounds(Transform t)
	{
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>())
			foreach (Vector3 v in w.worldCorners)
			{
				Vector3 p = t.InverseTransformPoint(v);
				if (!any) b = new Bounds(p, Vector3.zero); else b.Encapsulate(p);
				any = true;
			}
		return b;
	}
}

public class ByteReader
{
	readonly string mText;

	public ByteReader(byte[] bytes) { mText = System.Text.Encoding.UTF8.GetString(bytes); }

	// "key = value" lines; blank lines and "//" comments are skipped, and "\n" in a value becomes a line break.
	public Dictionary<string, string> ReadDictionary()
	{
		Dictionary<string, string> d = new Dictionary<string, string>();
		foreach (string raw in mText.Split('\n'))
		{
			string line = raw.Trim();
			int eq = line.IndexOf('=');
			if (line.Length == 0 || line.StartsWith("//") || eq < 1) continue;
			d[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
		}
		return d;
	}
}
