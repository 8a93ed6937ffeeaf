using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Button base class. Follows one touch from press to release, swaps the upState and downState
/// renderers, and reports through the overridable Handle hooks.
/// </summary>
public class ClickableObject : MonoBehaviour
{
	// info which could be set in the Unity IDE
	public string vcName;
	public Camera cameraUseToDetectTouch = null;
	public Renderer upState;
	public Renderer downState;
	public bool allowTouchMovement = false; // if false, then if the finger moves across the button, the action is cancelled
	
	// calculated values
	protected UniTouch activeTouch;
	protected UniTouch currentTouch;
	protected bool shouldFireEvent = false;
	protected bool hasCancelled;
	protected float x, y;
	protected float width, height;
	
	// for retrieving instances of this type by vcName
	protected static Dictionary<string, ClickableObject> instancesByVcName;
	
	void Start() {
		Init();	
	}
	
	protected void AddInstance()
	{
		if (String.IsNullOrEmpty(vcName))
		{
			return;
		}
		
		if (instancesByVcName == null)
		{
			instancesByVcName = new Dictionary<string, ClickableObject>();
		}
		
		// don't let two instances have the same vcName
		while (instancesByVcName.ContainsKey(vcName))
		{
			// Under Unity, a destroyed holder compares equal to null, which frees its name. A live
			// holder gets a suffix instead: "ok" becomes "ok_copy", then "ok_copy_copy". The
			// vcName field itself is changed.
			if (instancesByVcName[vcName] == null)
			{
				instancesByVcName.Remove(vcName);
			}
			else
			{
				vcName = vcName + "_copy";
			}
		}
		
		instancesByVcName.Add(vcName, this);
	}
	
	/// <summary>
	/// Returns null if nothing was registered under the name, for example after a rename.
	/// </summary>
	public static ClickableObject GetInstance(string vcName) {
		if (instancesByVcName == null || !instancesByVcName.ContainsKey(vcName)) {
			return null;
		} else {
			return instancesByVcName[vcName];
		}
	}
	
	protected virtual void Init()
	{
		AddInstance();
		if(upState == null) {
			Debug.LogError("upState == null");
		}
		
		if (cameraUseToDetectTouch == null)
		{
			cameraUseToDetectTouch = Camera.main;
		}
		
		InitProperties();
	}

	public virtual void InitProperties(){
		ShowPressedState(false);
	}
	
	public virtual void SetTouchPosition()
	{
		// Recomputed on every IsTouchingButton call, so the rectangle follows camera and object
		// movement.
		x = cameraUseToDetectTouch.WorldToScreenPoint (upState.bounds.max).x;
		y = cameraUseToDetectTouch.WorldToScreenPoint (upState.bounds.min).y;
		width = cameraUseToDetectTouch.WorldToScreenPoint (upState.bounds.min).x - x;
		height = cameraUseToDetectTouch.WorldToScreenPoint (upState.bounds.max).y - y;
	}

	/// <summary>
	/// Returns the touch being followed, or null when idle. The allowTouchMovement parameter, not
	/// the field, decides movement here.
	/// </summary>
	public virtual UniTouch DoUpdate(UniTouch[] touches, int numTouches, bool allowTouchMovement)
	{
		if (activeTouch != null) { // part of a chain of touches on this button
			
			// determine if active touch is still active
			activeTouch = UniTouch.GetActiveTouch(touches, numTouches, activeTouch);
			
			// is active touch still active?
			if (activeTouch != null)
			{
				// Once shouldFireEvent is false, the cancel has already been sent. Nothing more is
				// checked until the touch ends.
				if (shouldFireEvent) { // (do this logic only next frame after the touch that initiated input on this button)
					
					// will there be another event, OnButtonPress, OnButtonCancel, or not? That's based on whether you allow movement from out of screen to in the screen.
					if (allowTouchMovement) 
					{
						HandleButtonOnHold(activeTouch);
						currentTouch = activeTouch;
						shouldFireEvent = IsTouchingButton(activeTouch) && !activeTouch.isCancelled;
					} 
					else 
					{
						shouldFireEvent = !activeTouch.hasMoved && !activeTouch.isCancelled;
					}
					
					if (!shouldFireEvent) // whether we fire later or not, we should cancel now because finger moved out of range
					{
						ShowPressedState(false);
						HandleButtonCancel();
						hasCancelled = true;
					}
				}
			}
			else
			{
				// On release, the press fires only if it is still valid. Otherwise the cancel is
				// sent once, unless it was already sent.
				if (shouldFireEvent) 
				{
					ShowPressedState(false);
					HandleButtonPress(currentTouch);
				}
				else if (!hasCancelled)
				{
					ShowPressedState(false);
					HandleButtonCancel();
					hasCancelled = true;
				}
			}
		} else {
			for (int i = 0; i < numTouches; i++) { // look for a new button down, and start following this touch if found
				
				UniTouch touch = touches[i];
				if (IsTouchingButton(touch) && !touch.isCancelled)
				{
					activeTouch = touch;
					ShowPressedState(true);
					HandleButtonDown(touch);
					// Without allowTouchMovement, a touch that has already moved when first seen
					// is shown pressed and then cancelled in the same frame.
					shouldFireEvent = allowTouchMovement || !touch.hasMoved;
					if (shouldFireEvent)
					{
						hasCancelled = false;
					}
					else
					{
						ShowPressedState(false);
						HandleButtonCancel();
						hasCancelled = true;
					}
					break;
				}
			}
		}
		return activeTouch;
	}
	
	protected virtual void ShowPressedState(bool pressed)
	{
		if (pressed)
		{
			if (upState != null) upState.enabled = false;
			if (downState != null) downState.enabled = true;
		}
		else
		{
			if (upState != null) upState.enabled = true;
			if (downState != null) downState.enabled = false;
		}
	}
	protected virtual void HandleButtonOnHold(UniTouch touch)
	{
		
	}
	protected virtual void HandleButtonDown(UniTouch touch)
	{
		
	}
	
	protected virtual void HandleButtonCancel()
	{
		
	}
	
	protected virtual void HandleButtonPress(UniTouch touch)
	{
		
	}
	
	/// <summary>
	/// The touch must have started inside the rectangle and still be inside it.
	/// </summary>
	public virtual bool IsTouchingButton(UniTouch touch) {
		SetTouchPosition();
		return (touch.StartedIn(x, y, width, height) && touch.IsIn(x, y, width, height));
	}
}
