/*
 * Writes a value straight into the y component of the rotation quaternion saved at Start and
 * applies it. The argument is a raw quaternion component, not an angle in degrees.
 */
using UnityEngine;

[ExecuteInEditMode]
public class tk2dRotationAnimator : MonoBehaviour
{
    Quaternion rotationQuaternion;
    private Transform thisTransform;

    private void Start()
    {
        thisTransform = transform;
        rotationQuaternion = thisTransform.rotation;
    }

    public void SetRotation(float rotation)
    {
        if (thisTransform.rotation.y != rotation)
        {
            
            rotationQuaternion.y = rotation;
            thisTransform.rotation = rotationQuaternion;
        }
    }
}
