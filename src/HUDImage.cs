using UnityEngine;

// An icon that floats over a building (the troop or spell being researched).
public class HUDImage : HUDElement
{
	public UISprite sprite;

	public void Init()
	{
		if (sprite == null)
			sprite = GetComponentInChildren<UISprite>() ?? GetComponent<UISprite>();
	}

	public void ChangeSprite(string spriteName)
	{
		sprite.spriteName = spriteName;
	}

	public void RemoveImage()
	{
		MoveBackToView();
		sprite.spriteName = null;
	}
}
