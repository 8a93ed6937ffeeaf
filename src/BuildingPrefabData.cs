/*
 * Finds and keeps a building prefab's child sprite, particle systems, animators, animations and
 * renderers so other code can read them directly; Init must run before the fields are used.
 */
using UnityEngine;

public class BuildingPrefabData : MyMonoBehaviour
{
	public BuildingSprite buildingSprite;

	public tk2dSprite spriteImage;

	public ParticleSystem[] particleSystems;

	public tk2dSpriteAnimator[] spriteAnimators;

	public Animation[] animations;

	public Renderer spriteRenderer;

	public Renderer[] spriteRenderers;

	public tk2dSprite clanCastleGold;

	public tk2dSprite clanCastleWater;

	public tk2dSprite clanCastleOil;

	public void Init()
	{
		buildingSprite = GetComponentInChildren<BuildingSprite>();
		particleSystems = GetComponentsInChildren<ParticleSystem>();
		spriteAnimators = GetComponentsInChildren<tk2dSpriteAnimator>();
		animations = GetComponentsInChildren<Animation>();
		if (buildingSprite != null)
		{
			spriteRenderer = buildingSprite.gameObject.GetComponent<Renderer>();
		}
		spriteRenderers = GetComponentsInChildren<Renderer>();
		// Clan castle resource sprites are looked up by direct child name; when a child is absent,
		// its field is left as it was.
		if (base.transform.Find("Gold") != null)
		{
			clanCastleGold = base.transform.Find("Gold").GetComponent<tk2dSprite>();
		}
		if (base.transform.Find("Water") != null)
		{
			clanCastleWater = base.transform.Find("Water").GetComponent<tk2dSprite>();
		}
		if (base.transform.Find("Oil") != null)
		{
			clanCastleOil = base.transform.Find("Oil").GetComponent<tk2dSprite>();
		}
	}
}
