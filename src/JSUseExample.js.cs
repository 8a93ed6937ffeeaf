/// <summary>
/// Draws a Connect button that sends ConnectToPlaySertivce to this GameObject's components, and
/// logs the connect and disconnect messages it receives back.
/// </summary>
[System.Serializable]
public class JSUseExample : UnityEngine.MonoBehaviour
{
	public JSUseExample()
	{
	}

	public virtual void OnGUI()
	{
		// GUI.Button is true only on the click, so each press sends one message.
		if (UnityEngine.GUI.Button(new UnityEngine.Rect((float) 10, (float) 70, (float) 200, (float) 70), "Connect"))
		{
			((UnityEngine.GameObject)this.gameObject).SendMessage("ConnectToPlaySertivce");
		}
	}

	public virtual void PlayerConnectd()
	{
		UnityEngine.Debug.Log((object) "Player Connected Event received");
	}

	public virtual void PlayerDisconected()
	{
		UnityEngine.Debug.Log((object) "Player Disconected Event received");
	}

	public virtual void Main()
	{
	}
}
