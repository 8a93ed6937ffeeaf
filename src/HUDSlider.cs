using UnityEngine;

// A bar that floats over a building or troop: health, build or research progress.
public class HUDSlider : HUDElement
{
	public UISlider slider;
	public UISprite foreground;

	public void Init(bool isHide = false)
	{
		if (slider == null)
			slider = GetComponentInChildren<UISlider>() ?? GetComponent<UISlider>();
		if (foreground == null)
			foreground = slider.GetComponentInChildren<UISprite>() ?? slider.gameObject.AddComponent<UISprite>();
		if (isHide)
			Hide();
	}

	public override void Show()
	{
		TweenAlpha.Begin(gameObject, 0f, 1f);
		base.Show();
	}

	public void FadeOut()
	{
		TweenAlpha.Begin(gameObject, 0.5f, 0f);
	}

	// An own bar runs green, yellow then red as it empties; an enemy's is red.
	public void ChangeForeGroundSprite(bool isOwn = true)
	{
		foreground.color = !isOwn || slider.value <= 0.25f ? Color.red : (slider.value <= 0.5f ? Color.yellow : Color.green);
	}

	public void RemoveSlider()
	{
		MoveBackToView();
		TweenAlpha.Begin(gameObject, 0f, 1f);
		slider.value = 1f;
	}
}
