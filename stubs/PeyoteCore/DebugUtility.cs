// Stand-in for PeyoteCore.Unity.Utilities.DebugUtility: gizmo and debug-line drawing, a no-op here since nothing is rendered.
using UnityEngine;

namespace PeyoteCore.Unity.Utilities
{
    public static class DebugUtility
    {
        public static void DrawArrow(Vector3 position, Quaternion rotation, float length, float headLength, float headAngle, Color color, bool asGizmo, Transform space)
        {
        }
    }
}
