/// <summary>
/// Writes the patched form of the text field into this object's GUIText and TextMesh once at start;
/// ExecuteInEditMode makes Start run in the editor too.
/// </summary>
[System.Serializable]
[UnityEngine.ExecuteInEditMode]
public class PersianText : UnityEngine.MonoBehaviour
{
	private UnityEngine.GUIText gui;
	private UnityEngine.TextMesh mesh;
	public string text;

	public PersianText()
	{
	}

	public virtual void SetPatchText()
	{
		gui = (UnityEngine.GUIText)(UnityEngine.GUIText)this.GetComponent(typeof(UnityEngine.GUIText));
		mesh = (UnityEngine.TextMesh)(UnityEngine.TextMesh)this.GetComponent(typeof(UnityEngine.TextMesh));
		// Either component may be absent; each is set only when found, and an object with both
		// gets the text in both.
		if (gui)
		{
			gui.text = UnityPersianPatcher.PersianCharacterPatcher.Patch(text);
		}
		if (mesh)
		{
			mesh.text = UnityPersianPatcher.PersianCharacterPatcher.Patch(text);
		}
	}

	public virtual void Start()
	{
		SetPatchText();
	}

	public virtual void Update()
	{
	}

	public virtual void Main()
	{
	}
}
