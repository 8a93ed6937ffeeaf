/*
 * Copies the sprite's scale into scale at Start. Every frame, even in edit mode, it writes scale
 * back when the two differ, so changing the field drives the sprite.
 */
using UnityEngine;

[ExecuteInEditMode]
public class tk2dScaleAnimator : MonoBehaviour
{
    public Vector3 scale;
    private tk2dBaseSprite sprite;

    private void Start()
    {
        sprite = GetComponent<tk2dBaseSprite> ();
        if (sprite != null) {
            scale = sprite.scale;
        }
    }

    private void Update()
    {
        if (sprite != null && sprite.scale != scale)
        {
            sprite.scale = scale;
        }
    }
}
