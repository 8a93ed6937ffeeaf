using UnityEngine;

// A text that floats over a building or troop: its name, level or time left.
public class HUDText : HUDElement
{
	public UILabel label;
	public Transform thisTransform;

	// offsetY raises the text by as much as its building is lifted.
	public void Init(float offsetY = 0f)
	{
		thisTransform = transform;
		if (label == null)
			label = GetComponentInChildren<UILabel>() ?? GetComponent<UILabel>();
		thisTransform.localPosition += new Vector3(0f, offsetY, 0f);
	}

	public void SetText(string text)
	{
		label.text = text;
	}

	public void FadeIn()
	{
		Show();
		TweenAlpha.Begin(label.gameObject, 0.3f, 1f);
	}

	public void FadeOut()
	{
		TweenAlpha.Begin(label.gameObject, 0.3f, 0f);
	}
}
