/*
 * Extends BuildingPrefab to show a resource amount as a frame of a child ResourceSpriteAnimator
 * and to emit particles from a child ParticleSystem.
 */
using UnityEngine;

public class ResourceBuildingPrefab : BuildingPrefab {

    public override void SetLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool loadBuildingPrefabInBackground = true) {
        base.SetLevel(buildingLevel, isCampaign, type, loadBuildingPrefabInBackground);

        resourceSprite = GetComponentInChildren<ResourceSpriteAnimator>();
    }

    int resourceLevel;
    ResourceSpriteAnimator resourceSprite;
    ParticleSystem goldEmitter;

    public override void SetResource(int inputValue) {
        // Fetched again on every call, so a missing animator just skips the frame update.
        resourceSprite = GetComponentInChildren<ResourceSpriteAnimator>();
        resourceLevel = inputValue;
        if(resourceSprite!=null)
            resourceSprite.SetFrame(inputValue);
    }

    public override void EmitResource(int size)
    {
        // Emits size particles at once from the first child ParticleSystem found, if any.
        goldEmitter = GetComponentInChildren<ParticleSystem>();
        if (goldEmitter != null)
            goldEmitter.Emit(size);
    }

}
