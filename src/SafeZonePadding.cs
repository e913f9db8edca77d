/*
 * Insets its RectTransform from its anchors by four padding values. The values come from the
 * serialized fields on Awake and from each SetPadding call, and the getters return the last ones
 * applied.
 */
using UnityEngine;

/// <summary>
/// A low execution order makes this Awake run before scripts that use the default order.
/// </summary>
[DefaultExecutionOrder(-2000)]
public class SafeZonePadding : MonoBehaviour
{
    public float Top {
        get { return top; }
    }
    public float Left
    {
        get { return left; }
    }
    public float Bottom
    {
        get { return bottom; }
    }
    public float Right
    {
        get { return right; }
    }
    [SerializeField] private float top;
    [SerializeField] private float left;
    [SerializeField] private float bottom;
    [SerializeField] private float right;
    private RectTransform rectTransform;
    private void Awake() {
        SetPadding(top, left, bottom, right);
    }

    public void SetPadding(float top, float left, float bottom, float right) {
        if (rectTransform == null) {
            rectTransform = (RectTransform)transform;
        }

        this.top = top;
        this.left = left;
        this.bottom = bottom;
        this.right = right;

        // offsetMax is measured from the upper-right anchor, so right and top are negated to pull
        // inward; for example, top 44 gives an offsetMax.y of -44.
        rectTransform.offsetMin = new Vector2(left, bottom);
        rectTransform.offsetMax = new Vector2(-right, -top);
    }
}
