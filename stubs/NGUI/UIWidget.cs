// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UITexture), UIAtlas and UIFont: they keep what the game sets and compute their sizes.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, TopRight, Left, Center, Right }
	public Color color = Color.white;
	public int depth;
	public Pivot pivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100, mHeight = 100;
	Material mMat;

	public virtual int width { get { return mWidth; } set { mWidth = value; } }
	public virtual int height { get { return mHeight; } set { mHeight = value; } }
	public float alpha { get { return color.a; } set { color.a = value; } }
	public virtual Material material { get { return mMat; } set { mMat = value; } }
	public Vector2 localSize { get { return new Vector2(width, height); } }

	// Bottom-left, top-left, top-right, bottom-right, in world space.
	public Vector3[] worldCorners
	{
		get
		{
			Vector2 po = NGUIMath.GetPivotOffset(pivot);
			float x0 = -po.x * width, y0 = -po.y * height, x1 = x0 + width, y1 = y0 + height;
			Transform t = transform;
			return new Vector3[] { t.TransformPoint(new Vector3(x0, y0, 0)), t.TransformPoint(new Vector3(x0, y1, 0)), t.TransformPoint(new Vector3(x1, y1, 0)), t.TransformPoint(new Vector3(x1, y0, 0)) };
		}
	}

	// Anchors to other rectangles are set in the editor only; none exist here, so there is nothing to update.
	public void ResetAnchors() { }
	public void UpdateAnchors() { }
	public void ResetAndUpdateAnchors() { }
}

public class UILabel : UIWidget
{
	public enum Effect { None, OutlineAndShadow }
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely }
	public Effect effectStyle;
	public Color effectColor = Color.black;
	public Overflow overflowMethod;
	public UIFont font;
	public int fontSize = 16;
	public bool autoFontSize = true;
	public bool alreadyPatch;
	[SerializeField] string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }

	public bool hasArabicChar
	{
		get
		{
			foreach (char c in mText)
				if ((c >= '\u0600' && c <= '\u06FF') || (c >= '\u0750' && c <= '\u077F') || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF')) return true;
			return false;
		}
	}

	// Printed size: half the font size per character, one font size per line.
	Vector2 printedSize
	{
		get
		{
			string[] lines = mText.Split('\n');
			int max = 0;
			foreach (string l in lines) if (l.Length > max) max = l.Length;
			return new Vector2(Mathf.CeilToInt(max * fontSize * 0.5f), lines.Length * fontSize);
		}
	}

	public override int width { get { return overflowMethod == Overflow.ResizeFreely ? (int)printedSize.x : mWidth; } set { mWidth = value; } }
	public override int height { get { return overflowMethod == Overflow.ResizeFreely ? (int)printedSize.y : mHeight; } set { mHeight = value; } }
}

public class UISprite : UIWidget
{
	public string spriteName;
	public UIAtlas atlas;
	[SerializeField] float mFill = 1f;

	public float fillAmount { get { return mFill; } set { mFill = Mathf.Clamp01(value); } }
	public override Material material { get { return atlas != null ? atlas.spriteMaterial : base.material; } }

	// The sprite's pixel size lives in the atlas data, which is not shipped: the size stays as set.
	public void MakePixelPerfect() { }
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Shader shader;
	public Rect uvRect = new Rect(0, 0, 1, 1);
}

public class UIAtlas : MonoBehaviour
{
	public UIAtlas replacement;
	Material mMat;

	public Material spriteMaterial { get { return replacement != null ? replacement.spriteMaterial : mMat ?? (mMat = new Material() { name = name }); } }
}

public class UIFont : MonoBehaviour { }
