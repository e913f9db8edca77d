using UnityEngine;

/// <summary>
/// Keeps the horizontal field of view of the camera beside it, whatever the screen's aspect, by
/// setting that camera's vertical field of view.
/// </summary>
[RequireComponent(typeof(Camera))]
public sealed class HorizontalFOV : MonoBehaviour
{
    [SerializeField] private float horizontalFieldOfView = 45f;

    private Camera targetCamera;

    private void Awake()
    {
        targetCamera = GetComponent<Camera>();
    }

    private void Update()
    {
        float halfWidth = Mathf.Tan(horizontalFieldOfView * 0.5f * Mathf.Deg2Rad);
        targetCamera.fieldOfView = 2f * Mathf.Atan(halfWidth / targetCamera.aspect) * Mathf.Rad2Deg;
    }
}
