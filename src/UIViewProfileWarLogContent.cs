using UnityEngine;

// The war log in a profile, with a label when the clan has no war yet.
public class UIViewProfileWarLogContent : UIWarLogContent
{
	public UILabel lblNoWarLog;

	void Awake ()
	{
		Transform t = transform.Find ("LblNoWarLog");
		if (lblNoWarLog == null && t != null) lblNoWarLog = t.GetComponent<UILabel> ();
	}

	protected override void ShowNoWarLog (bool show)
	{
		if (lblNoWarLog != null) NGUITools.SetActive (lblNoWarLog.gameObject, show);
	}
}
