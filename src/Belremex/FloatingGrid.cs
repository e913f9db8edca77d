/*
 * A View that can be reparented so it sits at its new parent's origin.
 */
using UnityEngine;
using UnityEngine.Experimental.XR;
using UnityEngine.XR.ARFoundation;

using Belremex;

namespace Belremex {
	public sealed class FloatingGrid : View {

		public void SetParent(Transform parent) {
			transform.SetParent(parent);
			// Moving onto the parent's pivot.
			transform.localPosition = Vector3.zero;
		}
	}
}
