using UnityEngine;

// The pages of the story comic: each gets its text under the picture and can be shown or hidden.
public class VisibleManager
{
	static VisibleManager instance;

	public static VisibleManager Instance {
		get {
			if (instance == null) instance = new VisibleManager ();
			return instance;
		}
	}

	public void AddComic (Transform page, GameObject background, GameObject bottomPanel, string text, int textWidth, int textHeight, Color color, bool visible)
	{
		GameObject go = new GameObject ("ComicText");
		go.transform.parent = bottomPanel.transform;
		go.transform.localPosition = Vector3.zero;
		UILabel label = go.AddComponent<UILabel> ();
		label.text = text;
		label.width = textWidth;
		label.height = textHeight;
		label.color = color;
		background.SetActive (visible);
		bottomPanel.SetActive (visible);
	}
}
