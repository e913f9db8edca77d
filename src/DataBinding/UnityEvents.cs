/*
 * Non-generic, serializable subclasses of UnityEvent<T> for each value type the bind views send.
 * Each can be a serialized field wired up in the inspector, and the views call Invoke with the
 * value to deliver.
 */
using UnityEngine;
using UnityEngine.Events;

namespace DataBinding
{
    [System.Serializable]
    public sealed class BoolEvent : UnityEvent<bool> { }

    [System.Serializable]
    public sealed class StringEvent : UnityEvent<string> { }

    [System.Serializable]
    public sealed class IntEvent : UnityEvent<int> { }

    [System.Serializable]
    public sealed class FloatEvent : UnityEvent<float> { }

    [System.Serializable]
    public sealed class Vector2Event : UnityEvent<Vector2> { }

    [System.Serializable]
    public sealed class Vector3Event : UnityEvent<Vector3> { }

    [System.Serializable]
    public sealed class Vector4Event : UnityEvent<Vector4> { }

    /// <summary>
    /// Shared by EulerBind and QuaternionBind, which both emit rotations.
    /// </summary>
    [System.Serializable]
    public sealed class QuaternionEvent : UnityEvent<Quaternion> { }

    [System.Serializable]
    public sealed class ColorEvent : UnityEvent<Color> { } 
}
