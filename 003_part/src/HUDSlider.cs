using UnityEngine;

// A bar that floats over a building or troop: health, build or research progress.
public class HUDSlider : MonoBehaviour
{
	public UISlider slider;
	public UISprite foreground;
	Vector3 viewPos;
	bool isOutOfView;

	public void Init(bool isHide = false)
	{
		if (slider == null)
			slider = GetComponentInChildren<UISlider>() ?? GetComponent<UISlider>();
		if (foreground == null)
			foreground = slider.GetComponentInChildren<UISprite>() ?? slider.gameObject.AddComponent<UISprite>();
		if (isHide)
			Hide();
	}

	public void Show()
	{
		TweenAlpha.Begin(gameObject, 0f, 1f);
		NGUITools.SetActive(gameObject, true);
	}

	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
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

	public void MoveOutOfView()
	{
		if (isOutOfView)
			return;
		isOutOfView = true;
		viewPos = transform.localPosition;
		transform.localPosition = viewPos + new Vector3(0f, 0f, 100000f);
	}

	public void MoveBackToView()
	{
		if (!isOutOfView)
			return;
		isOutOfView = false;
		transform.localPosition = viewPos;
	}

	public void RemoveSlider()
	{
		MoveBackToView();
		TweenAlpha.Begin(gameObject, 0f, 1f);
		slider.value = 1f;
	}
}
