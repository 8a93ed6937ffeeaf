/*
 * Handles touches on a hero: each press toggles selection and shows or hides circles for the
 * attack range. UnitHero.Substart calls Init before any touch, which caches the hero, its target
 * transform and the range. Selecting grows pooled circles to a size set by the range in tiles and
 * puts the target object into SELECTING. Deselecting shrinks and fades the circles, and a
 * LeanTween onComplete callback then despawns them. markedFrameId keeps an UnSelect in the same
 * frame from undoing a fresh selection.
 */
using System.Collections;
using UnityEngine;

public class UnitSelector : TouchableObject {
	private bool isSelected;
	/// <summary>
	/// Seconds for the grow tween; shrink and fade use half of this.
	/// </summary>
	private readonly float TIME_SCALE	= 0.3f;

	/// <summary>
	/// A negative range skips that circle when showing or hiding; Init sets rangeEnd.
	/// </summary>
	public float rangeStart;
	public float rangeEnd;
    private float zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.UNIT_SHADOW);
	/// <summary>
	/// Global.frameId at the moment of selection, compared in UnSelect.
	/// </summary>
	private int markedFrameId = 0;
	
	private Transform thisTransform;
	
	private Transform endRangeCircle;
	/// <summary>
	/// Scale of the circle as it comes from the pool, used as the base for range scaling and as the
	/// shrink target.
	/// </summary>
	private Vector3 oldScaleOfEndRangeCircle;
	
	private Transform startRangeCircle;
	private Vector3 oldScaleOfStartRangeCircle;
	
	private UnitHero unitHero;
    public Transform unitTransform;
	
	#region Internal region
	public void Init(float endRange) {
		thisTransform		= transform;
		cameraUseToDetectTouch 	= Director.Instance.currentScreen.screenCamera;
		rangeEnd = endRange;
		
		unitHero = GetComponent<UnitHero>();
		unitTransform = unitHero.targetObj.transform;
		
		shouldCalculateTouchPosition = true;
	}
	
	/// <summary>
	/// Presses are ignored while the target object is moving or in edit mode.
	/// </summary>
	protected override void HandleButtonPress (global::UniTouch touch)	{
        if (unitHero.targetObj.IsMoving() || Global.isEditMode)
		{
			return;
		}
		
		isSelected = !isSelected;
		if (isSelected) {
			markedFrameId = Global.frameId;
			
			ShowAttackRange();
			
			unitHero.targetObj.forcedRecalculatePath = true;
			unitHero.targetObj.UnSelect(false, false, false, false);
            unitHero.targetObj.StoreOldTile();
			unitHero.targetObj.SetState(TileObject.State.SELECTING);
        }
		else {
			HideAttackRange();
			unitHero.targetObj.UnSelect(false, true, false, false);
		}
	}
	
	/// <summary>
	/// Determines whether this instance is selected.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
	/// </returns>
	public bool IsSelected() {
		return isSelected;
	}
	
	public bool UnSelect() {
		// A call in the same frame as the selection is ignored and returns false; otherwise it
		// returns whether the hero was selected before clearing it.
		if (Global.frameId == markedFrameId)
		{
			return false;
		}
		
		bool		lIsSelected = false;
        if (isSelected) {
			HideAttackRange();
			lIsSelected = true;
		}
		
		isSelected = false;
		
		return lIsSelected;
	}
	
	/// <summary>
	/// The touch rectangle runs from half a tile left of the unit to half a tile right and two
	/// tiles up on z, converted to screen coordinates.
	/// </summary>
	public override void SetTouchPosition()	{
		// Because this is a 2D object
        if (cameraUseToDetectTouch != null)
		{
			Vector3 scenePosition = transform.position + new Vector3(-Floor.tileWidth * 0.5f, 0.0f, 0.0f);
			Vector3 screenPosition = cameraUseToDetectTouch.WorldToScreenPoint(scenePosition);
			x = screenPosition.x;
			y = screenPosition.y;
			
			scenePosition = transform.position + new Vector3(Floor.tileWidth * 0.5f, 0.0f, 2 * Floor.tileHeight);
			screenPosition = cameraUseToDetectTouch.WorldToScreenPoint(scenePosition);
			width = screenPosition.x - x;
			height = screenPosition.y - y;
        }
    }
	#endregion

    #region External region Touch
	public void ShowAttackRange() {
		if (rangeEnd >= 0) {
			ShowEndRange(rangeEnd, Color.white);
		}
		if (rangeStart >= 0) {
			ShowStartRange(rangeStart, Color.red);
		}
	}
	
	public void HideAttackRange() {
		if (rangeEnd >= 0) {
			DisableEndRange();
		}
		if (rangeStart >= 0) {
			DisableStartRange();
		}
	}
	
	public void ShowEndRange(float numTiles, Color aColor) {
		// A range of 3 tiles scales the circle to 4 times its pooled size; 0 stays 0.
		numTiles = numTiles == 0 ? 0 : numTiles + 1;
		
		// Any existing circle is despawned first, so each show starts from a freshly spawned
		// circle and its original scale.
		if ( endRangeCircle != null ) {
			DespawnEndRange();
		}
		
		if ( endRangeCircle == null ) {
			endRangeCircle = MyPoolManager.Spawn("Circle");
			endRangeCircle.parent = thisTransform;
			Utils.SetParent(thisTransform, endRangeCircle);
            Utils.SetPositionY(endRangeCircle, zDepthShadow);

			oldScaleOfEndRangeCircle = endRangeCircle.localScale;
			
			SpriteManager.ColorTo(endRangeCircle.gameObject, aColor, TIME_SCALE);

		}
		
		// Cancels any running tween, such as a pending shrink, before scaling up.
		LeanTween.cancel(endRangeCircle.gameObject);
		LeanTween.scale(endRangeCircle.gameObject, oldScaleOfEndRangeCircle * numTiles, TIME_SCALE);
	}
	
	/// <summary>
	/// Shrinks to the pooled scale with easeInQuint and fades alpha to 0; "DespawnEndRange" is
	/// invoked by name on this object when the scale ends, so that method name must stay.
	/// </summary>
	public void DisableEndRange() {
		if ( endRangeCircle != null ) {
			LeanTween.cancel(endRangeCircle.gameObject);
			
			Hashtable ht = new Hashtable();
			ht.Add("onComplete", "DespawnEndRange");
			ht.Add("onCompleteTarget", gameObject);
			ht.Add("ease", LeanTweenType.easeInQuint);
			
			LeanTween.scale(endRangeCircle.gameObject, oldScaleOfEndRangeCircle, TIME_SCALE / 2.0f, ht);
			SpriteManager.ColorTo(endRangeCircle.gameObject, new Color(1,1,1,0.0f), TIME_SCALE / 2.0f);
		}
	}
	
	
	/// <summary>
	/// Works like ShowEndRange for the inner circle.
	/// </summary>
	public void ShowStartRange(float numTiles, Color aColor) {
		numTiles = numTiles == 0 ? 0 : numTiles + 1;
		
		if ( startRangeCircle != null ) {
			DespawnStartRange();
		}
		
		if ( startRangeCircle == null ) {
			startRangeCircle = MyPoolManager.Spawn("Circle");
			Utils.SetParent(thisTransform, startRangeCircle);
            Utils.SetPositionY(startRangeCircle, zDepthShadow);

			oldScaleOfStartRangeCircle = startRangeCircle.localScale;
			
			SpriteManager.ColorTo(startRangeCircle.gameObject, aColor, TIME_SCALE);
		}
		LeanTween.cancel(startRangeCircle.gameObject);
		LeanTween.scale(startRangeCircle.gameObject, oldScaleOfStartRangeCircle * numTiles, TIME_SCALE);
	}
	
	/// <summary>
	/// Works like DisableEndRange, despawning through "DespawnStartRange".
	/// </summary>
	public void DisableStartRange() {
		if ( startRangeCircle != null ) {
			LeanTween.cancel(startRangeCircle.gameObject);
			
			Hashtable ht = new Hashtable();
			ht.Add("onComplete", "DespawnStartRange");
			ht.Add("onCompleteTarget", gameObject);
			ht.Add("ease", LeanTweenType.easeInQuint);
			
			LeanTween.scale(startRangeCircle.gameObject, oldScaleOfStartRangeCircle, TIME_SCALE / 2.0f, ht);
			SpriteManager.ColorTo(startRangeCircle.gameObject, new Color(1,1,1,0.0f), TIME_SCALE / 2.0f);
		}
	}
	
	#endregion

	#region Me
	/// <summary>
	/// Called from the tween callback or from ShowStartRange; nulling the field lets the next show
	/// spawn a new circle.
	/// </summary>
	private void DespawnStartRange() {
		if ( startRangeCircle != null ) {
			MyPoolManager.Despawn(startRangeCircle);
			startRangeCircle = null;
		}
	}
	
	private void DespawnEndRange() {
		if ( endRangeCircle != null ) {
			MyPoolManager.Despawn(endRangeCircle);
			endRangeCircle = null;
		}
	}
	#endregion
}
