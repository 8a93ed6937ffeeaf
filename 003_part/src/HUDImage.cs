using UnityEngine;

// An icon that floats over a building (the troop or spell being researched).
public class HUDImage : MonoBehaviour
{
	public UISprite sprite;
	Vector3 viewPos;
	bool isOutOfView;

	public void Init()
	{
		if (sprite == null)
			sprite = GetComponentInChildren<UISprite>() ?? GetComponent<UISprite>();
	}

	public void ChangeSprite(string spriteName)
	{
		sprite.spriteName = spriteName;
	}

	public void Show()
	{
		NGUITools.SetActive(gameObject, true);
	}

	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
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

	public void RemoveImage()
	{
		MoveBackToView();
		sprite.spriteName = null;
	}
}
