/*
 * Collects the parts a RotatingPrefab uses from its asset object. Init takes the first child
 * Animation and its clips named "1" up to numClips, the MirrorObject transform with its BulletPos
 * and EffectPos children, and every child tk2d sprite animator.
 */
using UnityEngine;

public class RotatingPrefabAnimationClips : MonoBehaviour
{
	public int numClips = 9;
	public AnimationClip[] clipAnimations;
	public Transform mirrorTransform;
	public Transform bulletStartPosTransform;
	public Transform effectStartPosTransform;
	public tk2dSpriteAnimator[] tk2dObjectsToRotate;
	public Animation fireAnimation;
	public void Init(){
		fireAnimation = gameObject.GetComponentInChildren<Animation>();
		clipAnimations = new AnimationClip[numClips];
		for (int i = 0; i < numClips; ++i) {
			// Without an Animation, the clip array keeps numClips null entries.
			if(fireAnimation == null){
				break;
			}
			clipAnimations [i] = fireAnimation.GetClip ((i + 1).ToString());
		}
		mirrorTransform = transform.Find("MirrorObject");
		bulletStartPosTransform = transform.Find("MirrorObject/BulletPos");
		effectStartPosTransform = transform.Find("MirrorObject/EffectPos");
		tk2dObjectsToRotate = GetComponentsInChildren <tk2dSpriteAnimator> ();
	}
}
