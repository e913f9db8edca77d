/*
 * A marker that, while enabled, glides each LateUpdate toward the first plane hit of a ray from
 * the screen centre, or toward a fixed offset in front of the camera when nothing is hit, with
 * world rotation held at identity. Show and Hide switch both the art and the component's enabled
 * flag, so movement stops while hidden and IsShowing mirrors it. Awake hides it at start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.XR;
using UnityEngine.XR.ARFoundation;
using Zenject;

using Belremex;

namespace Belremex {
	[RequireComponent(typeof(Animator))]
	[DefaultExecutionOrder(10000)]
	public sealed class FloatingTargetMarker : MonoBehaviour {

		[Inject]
		private ARSessionOrigin arSessionOrigin;
		[Inject]
		private FloatingGrid floatingGrid;
		[Inject]
		private Tutorial tutorial;
		[Inject]
		private ARPizzaDisplayController arPizzaDisplayController;

		[SerializeField]
		private float positionSmoothing = 0.25f;
		[SerializeField]
		private Transform art;
		[SerializeField]
		private Vector3 placementOffset = new Vector3(0, -0.5f, 2);
		[SerializeField]
		private Transform anchorTransform;

		public bool IsShowing => enabled;

		private Vector3 smoothingVelocity;
		private Animator animator;

		private void Awake() {
			animator = GetComponent<Animator>();
			// Replaces any serialized value, so a main camera must exist by Awake.
			anchorTransform = Camera.main.transform;
			Hide();
		}

		private void LateUpdate() {
			transform.position = Vector3.SmoothDamp(transform.position, GetPosition(), ref smoothingVelocity, positionSmoothing);
			transform.rotation = Quaternion.identity;
		}
		
		public void Show() {			
			// Reparenting happens even when the checks below keep the marker hidden.
			transform.parent = arSessionOrigin.trackablesParent;

			if (tutorial.State == Tutorial.TutorialState.MotionTutorial || !arPizzaDisplayController.enabled) {
				return;
			}

			art.gameObject.SetActive(true);
			enabled = true;
		}

		public void Hide() {
			art.gameObject.SetActive(false);
			enabled = false;
		}


		private Vector3 GetPosition() {
			var hitResults = new List<ARRaycastHit>();
			var cameraCenter = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);

			if (arSessionOrigin.Raycast(cameraCenter, hitResults, TrackableType.PlaneWithinBounds)) {
				return hitResults[0].pose.position;
			}
			else {
				// The offset is in camera space: the default (0, -0.5, 2) sits two units ahead and
				// half a unit below.
				return anchorTransform.TransformPoint(placementOffset);
			}
		}
	}
}
