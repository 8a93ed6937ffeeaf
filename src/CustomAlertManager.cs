/*
 * Passes each alert button title on to every subscriber of the static alertButtonClickedEvent.
 */
using UnityEngine;
using System;

public class CustomAlertManager : MonoBehaviour {
	
	public static event Action<string> alertButtonClickedEvent;
	public void alertViewClickedButton(string buttonTitle) {
		if (alertButtonClickedEvent != null) {
			alertButtonClickedEvent(buttonTitle);		
		}
	}
}
