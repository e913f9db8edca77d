using UnityEngine;

/// <summary>
/// Bound by the scene installer; nothing calls it.
/// </summary>
public sealed class HorizontalFOV : MonoBehaviour
{
}
