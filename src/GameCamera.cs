/*
 * Moves the main orthographic camera in DoUpdate, where one mode wins each frame, in this order: a
 * half-second glide from ImpulseTo, following a target, a one-finger pan, or a two-finger pinch
 * zoom. The last shake offset is taken off before moving, the position is clamped to the bounds
 * from Init, and a fresh offset is added, so shaking never drifts the camera. Until Init runs,
 * DoUpdate does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

// The camera over the village: panned with one finger and zoomed with two inside its bounds, moved to a place, made to follow a unit, shaken.
public class GameCamera : MonoBehaviour
{
	const float IMPULSE_SECONDS = 0.5f;

	public HUDRoot hudRoot;
	Camera mainCamera, screenShotCamera;
	float minX, maxX, minZ, maxZ, minSize, maxSize;
	Transform followTarget;
	bool followSmooth;
	Vector3 impulseFrom, impulseTo;
	/// <summary>
	/// -1 means no glide; ImpulseTo sets 0 and DoUpdate counts it up to IMPULSE_SECONDS, then back
	/// to -1.
	/// </summary>
	float impulseSizeFrom, impulseSizeTo, impulseTime = -1f;
	float shakeTime;
	/// <summary>
	/// The shake added last frame, removed before every move.
	/// </summary>
	Vector3 shakeStrength, shakeOffset;
	ShakeType shakeType;
	/// <summary>
	/// Each finger's screen position from the previous DoUpdate, keyed by fingerId.
	/// </summary>
	Dictionary<int, Vector2> lastPositions = new Dictionary<int, Vector2> ();
	float lastPinchDistance;

	public float MaxZ {
		get { return maxSize; }
	}

	public float MidZ {
		get { return (minSize + maxSize) * 0.5f; }
	}

	public void Init (HUDRoot aHudRoot, Camera aMainCamera, float aMinX, float aMaxX, float aMinZ, float aMaxZ, float aMinSize, float aMaxSize, Camera aScreenShotCamera = null)
	{
		hudRoot = aHudRoot;
		mainCamera = aMainCamera;
		screenShotCamera = aScreenShotCamera;
		minX = aMinX; maxX = aMaxX; minZ = aMinZ; maxZ = aMaxZ;
		minSize = aMinSize; maxSize = aMaxSize;
	}

	public void ForceChangeCameraSize (float size)
	{
		// Ends any glide, which would otherwise overwrite this size next frame.
		impulseTime = -1f;
		mainCamera.orthographicSize = Mathf.Clamp (size, minSize, maxSize);
	}

	// Glides to x, z with the given zoom.
	public void ImpulseTo (float x, float z, float size)
	{
		followTarget = null;
		impulseFrom = mainCamera.transform.position - shakeOffset;
		impulseTo = Clamp (new Vector3 (x, impulseFrom.y, z));
		impulseSizeFrom = mainCamera.orthographicSize;
		impulseSizeTo = Mathf.Clamp (size, minSize, maxSize);
		impulseTime = 0f;
	}

	public void FollowObject (Transform target, float size, bool smooth)
	{
		followTarget = target;
		followSmooth = smooth;
		mainCamera.orthographicSize = Mathf.Clamp (size, minSize, maxSize);
	}

	public void StopFollowObject ()
	{
		followTarget = null;
	}

	public void Shake (float duration, Vector3 strength, ShakeType type = ShakeType.horizontal | ShakeType.vertical)
	{
		shakeTime = duration;
		shakeStrength = strength;
		shakeType = type;
	}

	public void DoUpdate (float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
		if (mainCamera == null) return;
		Vector3 pos = mainCamera.transform.position - shakeOffset;
		if (impulseTime >= 0f) {
			impulseTime += elapsedSeconds;
			// After 0.25 s, t is 0.5: halfway in both position and size.
			float t = Mathf.Clamp01 (impulseTime / IMPULSE_SECONDS);
			pos = Vector3.Lerp (impulseFrom, impulseTo, t);
			mainCamera.orthographicSize = Mathf.Lerp (impulseSizeFrom, impulseSizeTo, t);
			if (t >= 1f) impulseTime = -1f;
		} else if (followTarget != null) {
			Vector3 target = new Vector3 (followTarget.position.x, pos.y, followTarget.position.z);
			// Smooth following covers 5 × elapsed of the gap, about 10% per frame at 0.02 s.
			pos = followSmooth ? Vector3.Lerp (pos, target, Mathf.Clamp01 (elapsedSeconds * 5f)) : target;
		} else if (numTouches == 1) {
			UniTouch touch = touches [0];
			Vector2 last;
			// A finger not seen last frame only has its position recorded.
			if (touch.hasMoved && !touch.isCancelled && lastPositions.TryGetValue (touch.fingerId, out last)) {
				// A screen pixel covers 2 * size / height world units.
				float scale = 2f * mainCamera.orthographicSize / Mathf.Max (1, Screen.height);
				Vector2 delta = touch.position - last;
				// Subtracting makes the ground follow the finger; with size 300 and a 600-pixel
				// screen, one pixel moves one unit.
				pos -= new Vector3 (delta.x * scale, 0, delta.y * scale);
				Global.isDraggingCamera = true;
			}
		} else if (numTouches >= 2) {
			float distance = (touches [0].position - touches [1].position).magnitude;
			// Fingers going from 200 to 100 pixels apart double the size, showing more of the
			// village.
			if (lastPinchDistance > 0f && distance > 0f)
				mainCamera.orthographicSize = Mathf.Clamp (mainCamera.orthographicSize * lastPinchDistance / distance, minSize, maxSize);
			lastPinchDistance = distance;
		}
		// Ending the pinch forgets the distance, so a new pinch starts fresh.
		if (numTouches < 2) lastPinchDistance = 0f;
		// Stays true until every finger lifts, so Floor's tap handler does not unselect a building
		// at the end of a pan.
		if (numTouches == 0) Global.isDraggingCamera = false;
		lastPositions.Clear ();
		for (int i = 0; i < numTouches; i++) lastPositions [touches [i].fingerId] = touches [i].position;

		shakeOffset = Vector3.zero;
		if (shakeTime > 0f) {
			shakeTime -= elapsedSeconds;
			if ((shakeType & ShakeType.horizontal) != 0) shakeOffset.x = Random.Range (-shakeStrength.x, shakeStrength.x);
			if ((shakeType & ShakeType.vertical) != 0) shakeOffset.z = Random.Range (-shakeStrength.z, shakeStrength.z);
		}
		// The clamp comes before the shake, so shaking may reach past the bounds by its strength.
		mainCamera.transform.position = Clamp (pos) + shakeOffset;
		if (screenShotCamera != null) screenShotCamera.orthographicSize = mainCamera.orthographicSize;
	}

	// The screenshot camera is only needed while the layouts are photographed.
	public void DestroyScreenShot ()
	{
		if (screenShotCamera != null) screenShotCamera.enabled = false;
	}

	Vector3 Clamp (Vector3 p)
	{
		return new Vector3 (Mathf.Clamp (p.x, minX, maxX), p.y, Mathf.Clamp (p.z, minZ, maxZ));
	}
}
