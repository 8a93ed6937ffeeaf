// Stand-in for NGUI's input parts (UIButtonMessage, UIButton, UIButtonScale, UIPlaySound, UIForwardEvents, UIInput, UIButtonActivate, UISlider, UIProgressBar, UILocalize): clicks reach their targets and values are kept.
using System.Reflection;
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;
	public object[] inputParams;

	void OnClick() { if (enabled) Send(); }

	// The receiver gets this button when its method takes one, else the button's game object.
	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject t = target != null ? target : gameObject;
		t.SendMessage(functionName, TakesButton(t) ? (object)this : gameObject, SendMessageOptions.DontRequireReceiver);
	}

	bool TakesButton(GameObject t)
	{
		foreach (MonoBehaviour b in t.GetComponents<MonoBehaviour>())
			for (System.Type ty = b.GetType(); ty != null && ty != typeof(MonoBehaviour); ty = ty.BaseType)
				foreach (MethodInfo m in ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != functionName) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(typeof(UIButtonMessage))) return true;
				}
		return false;
	}
}

public class UIButton : MonoBehaviour
{
	public Color hover, pressed, disabledColor;

	// As in NGUI, a disabled button has its collider switched off (or itself, without one).
	public bool isEnabled
	{
		get { Collider c = NGUITools.Find<Collider>(gameObject); return enabled && (c == null || c.enabled); }
		set { Collider c = NGUITools.Find<Collider>(gameObject); if (c != null) c.enabled = value; else enabled = value; }
	}
}

public class UIButtonScale : MonoBehaviour { }
public class UIPlaySound : MonoBehaviour { }

public class UIForwardEvents : MonoBehaviour
{
	public GameObject target;
	void OnClick() { if (target != null) target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); }
	void OnPress(bool isPressed) { if (target != null) target.SendMessage("OnPress", isPressed, SendMessageOptions.DontRequireReceiver); }
	void OnDrag(Vector2 delta) { if (target != null) target.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver); }
}

// What is typed shows on its label.
public class UIInput : MonoBehaviour
{
	public string defaultText = "";
	public UILabel label;
	[SerializeField] string mValue = "";
	public string text { get { return mValue; } set { mValue = value ?? ""; if (label != null) label.text = mValue; } }
}

// Shows (or hides) its target when clicked.
public class UIButtonActivate : MonoBehaviour
{
	public GameObject target;
	public bool state = true;
	void OnClick() { if (target != null) NGUITools.SetActive(target, state); }
}

public class UIProgressBar : MonoBehaviour
{
	[SerializeField] float mValue = 1f;
	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UISlider : UIProgressBar
{
	public float sliderValue { get { return value; } set { this.value = value; } }
}

public class UILocalize : MonoBehaviour
{
	public string key;

	public void SetText(string key) { this.key = key; Localize(); }

	public void Localize()
	{
		UILabel lbl = GetComponent<UILabel>();
		if (lbl != null && !string.IsNullOrEmpty(key)) lbl.text = Localization.instance.Get(key);
	}
}
