/*
 * Switches the frame of a tk2d sprite by sprite name, caching the tk2dBaseSprite on first use.
 */
using UnityEngine;

public class SpriteAnimator : MonoBehaviour
{

    tk2dBaseSprite sprite;
    string spriteName;

    public void SetFrame(int id)
    {
        if (sprite == null)
        {
            sprite = gameObject.GetComponent<tk2dBaseSprite>();
        }
        // Replaces only the last character of the current name with id: walk3 with id 5 becomes
        // walk5, and walk12 becomes walk15.
        spriteName = sprite.GetCurrentSpriteDef().name;
        spriteName = spriteName.Substring(0, spriteName.Length - 1);
        sprite.SetSprite(sprite.GetSpriteIdByName(spriteName + id));
    }

    public void SetFrame(string frameName)
    {
        if (sprite == null)
        {
            sprite = gameObject.GetComponent<tk2dBaseSprite>();
        }
        sprite.SetSprite(sprite.GetSpriteIdByName(frameName));

    }
    public void SetFrame(string name, int id)
    {
        if (sprite == null)
        {
            sprite = gameObject.GetComponent<tk2dBaseSprite>();
        }
        // Joins name and id with an underscore, so run and 2 select run_2.
        sprite.SetSprite(sprite.GetSpriteIdByName(name + "_" + id));

    }
}
