using UnityEngine;

// What the HUD's floating buttons, bars, texts and icons share: shown, hidden, or moved out of view while their object is off screen.
public class HUDElement : MonoBehaviour
{
	Vector3 viewPos;
	bool isOutOfView;

	public virtual void Show()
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
}
