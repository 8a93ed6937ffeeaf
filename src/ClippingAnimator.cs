/*
 * Pushes a public clip corner onto a sibling tk2dClippedSprite and rebuilds the sprite only in
 * frames where the value has changed, so animating the field animates the clip.
 */
using UnityEngine;

public class ClippingAnimator : MonoBehaviour
{
    public Vector2 clipTopRight = new Vector2(1f, 0f);
    private tk2dClippedSprite sprite;

    void Start()
    {
        sprite = GetComponent<tk2dClippedSprite>();
        if (sprite != null)
        {
            sprite._clipTopRight = clipTopRight;
        }
    }

    void Update()
    {
        if (sprite != null && sprite._clipTopRight != clipTopRight)
        {
            sprite._clipTopRight = clipTopRight;
            sprite.Build();
        }
    }
}
