/// <summary>
/// On start, replaces this object's TextMesh text with the ArabicFixer result for the text field,
/// passing the tashkeel and hinduNumbers flags through.
/// </summary>
[System.Serializable]
public class Fix3dTextJS : UnityEngine.MonoBehaviour
{
	public string text;
	public bool tashkeel;
	public bool hinduNumbers;

	public Fix3dTextJS()
	{
		text = string.Empty;
		tashkeel = true;
		hinduNumbers = true;
	}

	public virtual void Start()
	{
		(((UnityEngine.TextMesh)this.gameObject.GetComponent(typeof(UnityEngine.TextMesh)))).text = ArabicSupport.ArabicFixer.Fix(text, tashkeel, hinduNumbers);
	}

	public virtual void Update()
	{
	}

	public virtual void Main()
	{
	}
}
