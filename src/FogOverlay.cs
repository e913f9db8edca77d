/*
 * Fog on a CanvasGroup thickens while the camera hovers above the pizza, within radius
 * horizontally and height vertically, looking down near the pizza's -up, and fades otherwise.
 * PollFogRoutine changes fogAmount every frame but rechecks the camera pose only every pollTime
 * seconds and outside a lockout. Update lets each new touch wipe some fog; wiping it fully while
 * fogging starts the lockout. SetGoals restarts the routine; Awake calls it when both transforms
 * are assigned.
 */
using System.Collections;
using UnityEngine;

public sealed class FogOverlay : MonoBehaviour {

	[SerializeField]
	[Range(0, 1)]
	private float foggedUpThrehold = 0.25f;
	[SerializeField]
	private float radius = 0.2f;
	[SerializeField]
	private float height = 0.4f;
	[SerializeField]
	private AnimationCurve fillCurve = new AnimationCurve(new Keyframe(0,1), new Keyframe(1,0));
	[SerializeField]
	private float pollTime = 1f;
	[SerializeField]
	private float clearRate = 0.3f;
	[SerializeField]
	private float clearDelay = 0.6f;

	[SerializeField]
	private float lockoutDuration = 10f;

	[SerializeField]
	private float maxViewAngle = 15;

	[SerializeField]
	private Transform pizzaTransform;
	[SerializeField]
	private bool fogActive;
	[SerializeField]
	private Transform cameraTransform;
	[SerializeField]
	private CanvasGroup fogGroup;

	private float fogAmount;
	private Coroutine pollFogRoutine;

	[SerializeField]
	private bool debugSteam;


	private bool foggingUp = false;

	private float lockoutTime;
	private bool tryingToClearFog;

	public bool TryingToClearFog { get { return tryingToClearFog; } }

	private void Awake() {
		fogGroup.alpha = 0;
		fogAmount = 0;
		if (pizzaTransform != null && cameraTransform != null) {
			SetGoals(pizzaTransform, cameraTransform);
			if (debugSteam) {
				SetFogActive(true);
			}
		}
	}


	private void Update() {

		// Once set while touching, the flag stays true even if fog drops under the threshold,
		// until all touches end.
		if (Input.touchCount > 0 && fogAmount > foggedUpThrehold) {
			tryingToClearFog = true;
		}
		else if (Input.touchCount <= 0) {
			tryingToClearFog = false;
		}
		


		foreach (Touch touch in Input.touches) {
			if (touch.phase == TouchPhase.Began) {
				// Each touch beginning this frame removes 2 × deltaTime, about 0.033 at 60 fps.
				fogAmount = Mathf.Clamp01(fogAmount - 2f * Time.deltaTime);
				fogGroup.alpha = fogAmount;
				if (fogAmount <= 0 && foggingUp) {
					foggingUp = false;
					// During the lockout no poll runs, so foggingUp stays false and fog keeps
					// clearing.
					lockoutTime = Time.time + lockoutDuration;
				}
			}
		}
	}

	private IEnumerator PollFogRoutine() {
		float nextClear = 0;
		float nextPoll = Time.time + pollTime;
		float dist = -1;
		bool insideRadius = false;
		Vector3 camPos = cameraTransform.position;
		foggingUp = false;
		while (true) {

			fogGroup.alpha = fogAmount;
			if (foggingUp && fogActive) {
				// dist/height runs from 0 at pizza level to 1 at the top; the default curve fills
				// at 1 per second near the pizza and 0 at full height.
				fogAmount = Mathf.Clamp01(fogAmount + fillCurve.Evaluate(dist / height) * Time.deltaTime);
			}
			else {
				// Clearing waits clearDelay after fogging stops; nextClear starts at 0, so fog
				// clears at once before any fogging, and always when inactive.
				if (nextClear < Time.time || !fogActive) {
					fogAmount = Mathf.Clamp01(fogAmount - clearRate * Time.deltaTime);
				}
			}

			if (Time.time > nextPoll && lockoutTime < Time.time) {

				bool wasFoggingUp = foggingUp;
				camPos = cameraTransform.position;
				// Flattening to pizza height makes the radius check horizontal.
				camPos.y = pizzaTransform.position.y;
				insideRadius = Vector3.Distance(pizzaTransform.position, camPos) <= radius;
				dist = cameraTransform.position.y - pizzaTransform.position.y;

				if (dist < 0 || dist > height) {
					insideRadius = false;
				}

				// camera view angle dist
				float angle = Vector3.Angle(-pizzaTransform.up, cameraTransform.forward);
				// The angle is 0 when the camera looks straight down the pizza's -up.
				if (angle > maxViewAngle) {
					insideRadius = false;
				}

				if (insideRadius) {
					foggingUp = true;
				}
				else {
					foggingUp = false;
					if (wasFoggingUp) {
						nextClear = Time.time + clearDelay;
					}
				}
				nextPoll = Time.time + pollTime;
			}
			yield return null;
		}
	}

	public void SetGoals(Transform pizza, Transform cam) {
		cameraTransform = cam;
		pizzaTransform = pizza;
		// Stopping the old routine keeps one routine driving the fog.
		if (pollFogRoutine != null) {
			StopCoroutine(pollFogRoutine);
		}
		pollFogRoutine = StartCoroutine(PollFogRoutine());
	}

	public void SetFogActive(bool fog) {
		fogActive = fog;

	}
}
