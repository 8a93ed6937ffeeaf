/*
 * Lets the chat panel slide sideways, by dragging or tapping its handle, between a closed position
 * (the parent's starting position) and an open one 408 units to the left. OnDrag moves the parent
 * within that range. On release, OnPress either toggles the panel with a tween after a tap, or
 * snaps it open or closed after a drag, depending on how far it travelled. isOpening records the
 * intended state. isAnimating blocks presses while a toggle tween runs and is cleared by
 * HideContent or ShowContent when the tween ends. The chat and war map singletons are told about
 * each change.
 */
using UnityEngine;

public class UIDraggableChatPanel : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so it refers to the last instance that woke.
	/// </summary>
	public static UIDraggableChatPanel Instance {get;private set;}
	
	/// <summary>
	/// Drag range in the parent's local space: maximum is the closed start position, and minimum
	/// lies 408 units to its left.
	/// </summary>
	Vector3 minimumDragPosition;
	Vector3 maximumDragPosition;
	Vector3 pos;
	Vector3 leftEdge;
	/// <summary>
	/// Becomes true on the first OnDrag event, which moves nothing. OnPress clears it after
	/// handling a drag release, so tap and drag releases are told apart.
	/// </summary>
	bool isDragged;
	float timeToOpen = 0.2f;
	/// <summary>
	/// Open state as last requested. It is flipped by taps, by the drag snap and by CloseChatPanel.
	/// </summary>
	bool isOpening = false;
	
	Transform panelTransform;
	Transform thisTransform;
	
	UIPanel panel;
	
	public UIRoot uiRoot;
	
	public bool isAnimating;

	void Awake() {
		thisTransform = transform;
		Instance = this;
		
		// The parent is what moves; this object acts as the handle.
		panelTransform = transform.parent.transform;
		
		maximumDragPosition = panelTransform.localPosition;
		minimumDragPosition = maximumDragPosition + Vector3.right * -408;	
		
		panel = GameObject.Find("PanelChat/LeftCenter/Container/Panel").GetComponent<UIPanel>();
		leftEdge = panelTransform.TransformPoint(minimumDragPosition - panelTransform.localPosition * 2);
	}
	
	void OnDrag(Vector2 delta) {
		if(!enabled || (UIClanChat.Instance != null && UIClanChat.Instance.isMovingToRequest))
			return;
		
		if(UIClanChat.Instance.IsShowingTipBox())
			UIClanChat.Instance.HideTipbox();
		
		if(UIClanChat.Instance != null)
			UIClanChat.Instance.StopMoveToRequestTroop();
		
		Global.shouldUpdateTouch = false;
		
		if(!isDragged) {
			isDragged = true;
			return;
		}
		
		// Leftward drags always move the panel. Rightward drags move it only while the touch is
		// right of a point 40 pixels left of the handle's screen position.
		if(delta.x < 0 || (delta.x > 0 && UICamera.lastTouchPosition.x > UICamera.currentCamera.WorldToScreenPoint(thisTransform.position).x - 40)) {
			pos = delta;
			// The screen delta is scaled by the root's pixel adjustment into local units, and y
			// and z are zeroed so only x changes.
			pos.Set(pos.x * uiRoot.pixelSizeAdjustment, 0,0);
			
			pos += panelTransform.localPosition;
			
			pos.Set(Mathf.Clamp(pos.x, minimumDragPosition.x, maximumDragPosition.x),0 ,0);
			
			// Reaching the left limit marks the chat as open, even before release.
			if(pos == minimumDragPosition) {
				UIClanChat.Instance.isOpen = true;
			}
			
			if(UITribeWarMap.Instance != null) {
				UITribeWarMap.Instance.MovingChatPanel(delta, uiRoot.pixelSizeAdjustment);
			}

			panelTransform.localPosition = pos;
		}
	}
	
	void HideContent() {
		UIClanChat.Instance.isOpen = false;
		isAnimating = false;
		UIClanChat.Instance.EventCloseClanChat();
	}
	
	void ShowContent() {
		isAnimating = false;
		UIClanChat.Instance.EventOpenClanChat();
	}
	
	void OnOpenUpdate(float val, object obj) {
		UIClanChat.Instance.EventOnUpdateOpenClanChat();
	}
	
	/// <summary>
	/// Tweens the panel closed only when it is open or opening. The war map is told to move in
	/// every case.
	/// </summary>
	public void CloseChatPanel() {
		if(UITribeWarMap.Instance != null) {			
			UITribeWarMap.Instance.MoveInstanlyChatpanel(true, timeToOpen);
		}
		
		if(isOpening) {
			if(UIClanChat.Instance != null)
				UIClanChat.Instance.StopMoveToRequestTroop();
			
			isOpening = false;
			
			LeanTween
				.moveLocal(panelTransform.gameObject,maximumDragPosition,timeToOpen)
					.setOnUpdate(OnOpenUpdate)
					.setOnComplete(HideContent);					
	
			UIClanChat.Instance.HideTipbox();
		}
	}
	
	/// <summary>
	/// Acts only on release. It is ignored while disabled, while a toggle tween runs, or while the
	/// chat is moving to a troop request.
	/// </summary>
	void OnPress(bool isPressed) {
		if(!enabled || isAnimating || (UIClanChat.Instance != null && UIClanChat.Instance.isMovingToRequest))
			return;
		
		if(!isPressed) {
			// A tap without a drag toggles: an open panel tweens closed, and a closed one tweens
			// open and clears notifications if clan chat is the current tab.
			if(!isDragged) {
				if(isOpening) {
					isOpening = false;
					isAnimating = true;

					LeanTween
						.moveLocal(panelTransform.gameObject,maximumDragPosition,timeToOpen)
							.setOnUpdate(OnOpenUpdate)
							.setOnComplete(HideContent);
	
					if(UITribeWarMap.Instance != null)
						UITribeWarMap.Instance.MoveInstanlyChatpanel(true, timeToOpen);
				} else {
					isOpening = true;	
					UIClanChat.Instance.isOpen = true;
					
					if(UIClanChat.Instance.currentChat == UIClanChat.ChatType.CLAN_CHAT)
						UIClanChat.Instance.ClearNotification();
					
					isAnimating = true;
					
					LeanTween
						.moveLocal(panelTransform.gameObject,minimumDragPosition,timeToOpen)
							.setOnUpdate(OnOpenUpdate)
							.setOnComplete(ShowContent);
					
					if(UITribeWarMap.Instance != null)
						UITribeWarMap.Instance.MoveInstanlyChatpanel(false, timeToOpen);
				}
			} else {
				if(isOpening) {
					// After dragging an open panel, it closes if pos lies more than a third of
					// maximumDragPosition.x right of the open limit; otherwise it springs back
					// open in half the time. With max x 400 and min x -8, pos x 200 is 208 past
					// the limit, above 133.3, so it closes.
					if(pos.x - minimumDragPosition.x > maximumDragPosition.x/3) {
						isOpening = false;
						isAnimating = true;
						
						LeanTween
							.moveLocal(panelTransform.gameObject,maximumDragPosition,timeToOpen)
								.setOnComplete(HideContent);
						
						if(UITribeWarMap.Instance != null)
							UITribeWarMap.Instance.MoveInstanlyChatpanel(true, timeToOpen);
					} else {
						LeanTween.moveLocal(panelTransform.gameObject,minimumDragPosition, timeToOpen / 2);
						
						if(UITribeWarMap.Instance != null)
							UITribeWarMap.Instance.MoveInstanlyChatpanel(false, timeToOpen);
					}
				} else {
					// After dragging a closed panel, it opens once pos is more than
					// maximumDragPosition.x / 3 left of the closed limit. With max x 400, pos x
					// 250 is 150 away, above 133.3, so it opens; otherwise it springs back closed.
					if(maximumDragPosition.x - pos.x > maximumDragPosition.x / 3) {
						isOpening = true;
						UIClanChat.Instance.isOpen = true;
						
						UIClanChat.Instance.ClearNotification();
						
						isAnimating = true;
						
						LeanTween
							.moveLocal(panelTransform.gameObject,minimumDragPosition,timeToOpen)
								.setOnComplete(ShowContent);
						
						if(UITribeWarMap.Instance != null)
							UITribeWarMap.Instance.MoveInstanlyChatpanel(false, timeToOpen);
					} else {
						LeanTween.moveLocal(panelTransform.gameObject,maximumDragPosition, timeToOpen / 2);			
						
						if(UITribeWarMap.Instance != null)
							UITribeWarMap.Instance.MoveInstanlyChatpanel(true, timeToOpen);
					}
				}
				
				// Reset so the next press starts a new gesture.
				isDragged = false;
			}
		}
	}
}
