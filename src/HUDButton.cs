using UnityEngine;

// A button or badge that floats over a building or troop (confirm, cancel, a hero's crown, "Full").
public class HUDButton : HUDElement
{
	public UIButtonMessage buttonMessage;
	public UILabel label;

	// isHide starts it hidden; isTop lifts it to the HUD depth, over the buildings.
	public void Init(bool isHide = false, bool isTop = false)
	{
		if (buttonMessage == null)
			buttonMessage = GetComponentInChildren<UIButtonMessage>() ?? GetComponent<UIButtonMessage>();
		if (label == null && buttonMessage.transform.Find("Label") != null)
			label = buttonMessage.transform.Find("Label").GetComponent<UILabel>();
		if (isTop)
			Utils.SetPositionY(transform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
		if (isHide)
			Hide();
	}

	public void SetText(string text)
	{
		label.text = text;
	}

	public void ChangeColor(Color color)
	{
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true))
			widget.color = color;
	}

	// A confirm button at a place where the building cannot go is greyed and does nothing.
	public void Disable(bool isEnable, bool disableCancel = false)
	{
		buttonMessage.enabled = isEnable;
		ChangeColor(isEnable ? Color.white : Color.gray);
	}

	// Puts the button back as it was, before it returns to the pool.
	public void RemoveButton()
	{
		MoveBackToView();
		Disable(true);
		buttonMessage.target = null;
		buttonMessage.functionName = null;
	}
}
