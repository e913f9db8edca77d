/*
 * Shows the onboarding hint popups for AR surface placement. UpdateState records the new state,
 * stops any running hint routine and starts the routine for that state; None only stops the
 * routine. SearchingForSurface shows the move hint, which closes once searchForSurfaceTime has
 * passed, and at that same point the routine switches to ManualPlacement, which shows the tap
 * hint. Each routine's loop keeps it alive only while the state is unchanged.
 */
using System.Collections;
using UnityEngine;
using Zenject;

namespace Belremex
{
	public sealed class OnboardingService : MonoBehaviour
	{
		public enum OnboardingState { None, SearchingForSurface, ManualPlacement }

		[Inject]
		private PopupMessage popupMessage;

		[Inject]
		private ARPermissionsService arPermissionService;

		private Coroutine activeStateRoutine;

		[SerializeField]
		private float searchForSurfaceTime = 10f;

		[SerializeField]
		private string moveMessage = "Find a well lit surface nearby, \nand tilt your phone back and forth.";

		[SerializeField]
		private string tapMessage = "Tap to set the pizza \ndown, and drag to move.";

		[SerializeField]
		private Sprite moveIcon;

		[SerializeField]
		private Sprite tapIcon;

		OnboardingState state = OnboardingState.None;

		public void UpdateState(OnboardingState newState)
		{
			state = newState;

			// Stopping the previous routine first keeps at most one hint routine running at a
			// time.
			if (activeStateRoutine != null)
			{
				StopCoroutine(activeStateRoutine);
			}

			switch (state)
			{
				case OnboardingState.SearchingForSurface:
					activeStateRoutine = StartCoroutine(SearchingForSurfaceRoutine());
					break;
				case OnboardingState.ManualPlacement:
					activeStateRoutine = StartCoroutine(ManualPlacementRoutine());
					break;
			}
		}

		private IEnumerator SearchingForSurfaceRoutine()
		{
			// The deadline is fixed once, at start. For example, Time.time 5 with the default 10
			// gives 15, which both the popup's close check and the loop below use.
			float endTime = Time.time + searchForSurfaceTime;

			popupMessage.DisplayMessage(moveMessage, moveIcon, ()=> Time.time > endTime);

			while (state == OnboardingState.SearchingForSurface)
			{
				if (Time.time > endTime)
				{
					// UpdateState replaces activeStateRoutine with the placement routine, and
					// yield break ends this loop.
					UpdateState(OnboardingState.ManualPlacement);
					yield break;
				}

				yield return null;
			}
		}

		private IEnumerator ManualPlacementRoutine()
		{
			// The lambda returns true at once, so this popup closes as soon as it has shown for the
			// popup's minimum time.
			popupMessage.DisplayMessage(tapMessage, tapIcon, () => true);

			while (state == OnboardingState.ManualPlacement)
			{
				yield return null;
			}
		}
	}
}
