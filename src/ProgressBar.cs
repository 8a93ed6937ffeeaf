/*
 * Shows progress by scaling a child named Foreground along x, treating its initial x scale as
 * full, and finds a child UILabel for text.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{

    [HideInInspector]
    public UILabel label;

    private Transform foreGround;
    private Vector3 fillScale;
    private float fullFill;

    private float _fillValue = 1;
    public float fillValue
    {
        get
        {
            return _fillValue;
        }
        set
        {
            _fillValue = value;
            // For example, a full x scale of 2 with fill 0.25 gives an x scale of 0.5.
            fillScale.x = _fillValue * fullFill;
            foreGround.localScale = fillScale;
        }
    }

    void Awake()
    {
        foreGround = this.transform.Find("Foreground");
        label = this.GetComponentInChildren<UILabel>();
        fillScale = foreGround.localScale;
        fullFill = fillScale.x;
    }

    void Update()
    {

    }
}
