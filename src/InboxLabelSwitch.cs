/*
 * Sets the object's position once at start, placing it 5 units lower when the current language is
 * English.
 */
using UnityEngine;

public class InboxLabelSwitch : MonoBehaviour {
	// Use this for initialization
	void Start () {
		if(Localization.instance.currentLanguage == "English")
			transform.localPosition = new Vector3(4,-5,0);
		else
			transform.localPosition = new Vector3(4,0,0);
	}
	
	
}
