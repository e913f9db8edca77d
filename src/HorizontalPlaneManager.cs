/*
 * Watches AR planes from ARPlaneManager and keeps only the nearest upward-facing plane active as
 * the tracked plane, hiding the others. Each time the tracked plane is set or replaced, a
 * one-second timer restarts, and when it finishes OnPlaneHasBeenDetected is raised with whatever
 * plane is tracked at that moment. CheckAnyPlanes runs on enable, on plane removal and every
 * frame, and it writes into ARStateModel whether any active horizontal plane is being rendered.
 * ShowPlanes shows or hides plane objects as a whole. currentlyTrackedPlane and
 * lockOntoPlaneCoroutine are shared between the plane events, the timer and OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using Zenject;

public class HorizontalPlaneManager : MonoBehaviour
{
    [Inject]
    ARSessionOrigin arSessionOrigin;
    [Inject]
    ARPlaneManager arPlaneManager;
    [Inject]
    ARStateModel arStateModel;

    [SerializeField]
    GameObject trackingPlanePrefab;

    ARPlane currentlyTrackedPlane = null;
    Coroutine lockOntoPlaneCoroutine = null;

    const float DELAY_BEFORE_CONFIRMING_LOCKED_IN_PLANE = 1f;

    public event HorizontalPlaneManagerPlaneEvent OnPlaneHasBeenDetected;

    bool m_showPlanes = true;
    public bool ShowPlanes
    {
        get { return m_showPlanes; }
        set
        {
            // Returning early on an unchanged value avoids touching every plane again.
            if (m_showPlanes == value) { return; }

            m_showPlanes = value;

            List<ARPlane> planes = new List<ARPlane>();

            if(arPlaneManager != null)
            {
                arPlaneManager.GetAllPlanes(planes);
            }


            // Turning planes on reactivates every horizontal-up plane, not only the tracked one.
            if (m_showPlanes && planes != null)
            {
                foreach (ARPlane plane in planes)
                {
                    if(plane == null) { continue; }

                    if(plane.gameObject == null) { continue; }

                    //only make the horizontal ones visible again

                    plane.gameObject.SetActive(plane.boundedPlane.Alignment == UnityEngine.Experimental.XR.PlaneAlignment.HorizontalUp); 
                }
            }
            else if (planes != null)
            {
                foreach (ARPlane plane in planes)
                {
                    if (plane == null) { continue; }

                    if (plane.gameObject == null) { continue; }

                    plane.gameObject.SetActive(false);
                }
                
            }      
        }
    }

    void OnEnable()
    {
		// These subscriptions are paired with the removals in OnDisable, so a re-enabled component
		// is not subscribed twice.
		arPlaneManager.planeAdded += OnPlaneAdded;
		arPlaneManager.planeRemoved += OnPlaneRemoved;

        CheckAnyPlanes();
	}

	void OnDisable()
	{
		arPlaneManager.planeAdded -= OnPlaneAdded;
		arPlaneManager.planeRemoved -= OnPlaneRemoved;

        // Disabling cancels any pending confirmation and hides the tracked plane, so re-enabling
        // starts tracking from scratch.
        if(lockOntoPlaneCoroutine != null)
        {
            StopCoroutine(lockOntoPlaneCoroutine);
            lockOntoPlaneCoroutine = null;
        }

        if (currentlyTrackedPlane != null)
        {
            currentlyTrackedPlane.gameObject.SetActive(false);
            currentlyTrackedPlane = null;
        }
	}

    void OnPlaneAdded(ARPlaneAddedEventArgs args)
    {
        // While planes are hidden, new planes are deactivated and never become the tracked plane.
        if (ShowPlanes == false)
        {
            args.plane.gameObject.SetActive(false);
            return;
        }

        // Ignore planes that don't face up (vertical ones, ceilings)
        if (args.plane.boundedPlane.Alignment != UnityEngine.Experimental.XR.PlaneAlignment.HorizontalUp)
        {
            args.plane.gameObject.SetActive(false);
            return;
        }
        else
        {
            // The first horizontal plane is taken as tracked straight away and starts the
            // confirmation timer.
            if (currentlyTrackedPlane == null)
            {
                currentlyTrackedPlane = args.plane;
                if (lockOntoPlaneCoroutine != null)
                {
                    StopCoroutine(lockOntoPlaneCoroutine);
                }

                lockOntoPlaneCoroutine = StartCoroutine(ConfirmLockedOnPlaneCoroutine());
            }
            else
            {
                // Squared camera distances decide which plane is nearer. For example, tracked at 2
                // m (4) and new at 1 m (1): the new plane wins and the old one is hidden.
                Vector3 currentDistanceFromPlayer = currentlyTrackedPlane.transform.position - arSessionOrigin.camera.transform.position;

                if ((args.plane.transform.position - arSessionOrigin.camera.transform.position).sqrMagnitude < currentDistanceFromPlayer.sqrMagnitude)
                {
                    currentlyTrackedPlane.gameObject.SetActive(false);
                    currentlyTrackedPlane = args.plane;

                    if (lockOntoPlaneCoroutine != null)
                    {
                        StopCoroutine(lockOntoPlaneCoroutine);
                    }

                    lockOntoPlaneCoroutine = StartCoroutine(ConfirmLockedOnPlaneCoroutine());
                }
                else
                {
                    // A plane that is as far away or farther is hidden and the current choice
                    // stays.
                    args.plane.gameObject.SetActive(false);
                }
            }
        }
    }

    void OnPlaneRemoved(ARPlaneRemovedEventArgs args)
    {
        // Only removal of the tracked plane clears it and cancels its timer; the next horizontal
        // plane added then becomes tracked.
        if ((currentlyTrackedPlane != null) && (args.plane.Equals(currentlyTrackedPlane)))
        {
            currentlyTrackedPlane.gameObject.SetActive(false);
            currentlyTrackedPlane = null;

            if (lockOntoPlaneCoroutine != null)
            {
                StopCoroutine(lockOntoPlaneCoroutine);
                lockOntoPlaneCoroutine = null;
            }
        }

        CheckAnyPlanes();
    }

    void Update()
    {
        CheckAnyPlanes();
    }

    void CheckAnyPlanes()
    {
        List<ARPlane> planes = new List<ARPlane>();

        arPlaneManager.GetAllPlanes(planes);

        // A fresh ARStateVO is built from the current values and assigned to the model whole at
        // the end.
        ARStateVO currentARState = new ARStateVO(arStateModel.ARStateVO.arEnabled, arStateModel.ARStateVO.pizzaViewStatus, arStateModel.ARStateVO.planeViewStatus);

        // isActiveAndEnabled leaves out planes that this class has deactivated.
        var activeHorizontalPlanes = planes.Where(p => p.isActiveAndEnabled && p.boundedPlane.Alignment == UnityEngine.Experimental.XR.PlaneAlignment.HorizontalUp);
        bool anyPlaneVisible = false;

        foreach (ARPlane plane in activeHorizontalPlanes)
        {
            Renderer planeRenderer = plane.GetComponent<Renderer>();

            // Renderer.isVisible is true when any camera renders the plane; one visible plane is
            // enough, so the loop stops there.
            if(planeRenderer.isVisible == true)
            {
                anyPlaneVisible = true;
                break;
            }
        }

        // Stays NeverSeen until a plane has been seen once; after that, losing sight of every
        // plane gives NotVisible.
        if (anyPlaneVisible == false)
        {
            if (currentARState.planeViewStatus != ViewedStatus.NeverSeen)
            {
                currentARState.planeViewStatus = ViewedStatus.NotVisible;
            }
        }

        // A visible plane always sets Visible, whatever the earlier status.
        if (anyPlaneVisible == true)
        {
            currentARState.planeViewStatus = ViewedStatus.Visible;
        }

        arStateModel.ARStateVO = currentARState;
    }

    /// <summary>
    /// Waits DELAY_BEFORE_CONFIRMING_LOCKED_IN_PLANE seconds; any change of tracked plane before
    /// then restarts the wait.
    /// </summary>
    IEnumerator ConfirmLockedOnPlaneCoroutine()
	{
		yield return new WaitForSeconds(DELAY_BEFORE_CONFIRMING_LOCKED_IN_PLANE);

		Debug.Log("Confirmed plane has been locked in. Now firing off an event!");

		if (OnPlaneHasBeenDetected != null)
		{
			OnPlaneHasBeenDetected(currentlyTrackedPlane);
		}

		// Clearing the handle marks that no confirmation is pending.
		lockOntoPlaneCoroutine = null;
	}
}
