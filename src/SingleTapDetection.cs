/*
 * Detects a single tap: a touch that begins and ends over a collider within raycastDistance on
 * raycastLayerMask, while it is not over a UI element. The caller creates the detector and calls
 * Update once per frame. Update returns true only in the frame the tap ends.
 */
using UnityEngine;

public class SingleTapDetection
{
    private bool tapStarted;
    private float raycastDistance = 5f;
    /// <summary>
    /// The constructor overwrites both defaults.
    /// </summary>
    private int raycastLayerMask = 1 << 0;

    public SingleTapDetection(float raycastDistance, int raycastLayerMask)
    {
        this.raycastDistance = raycastDistance;
        this.raycastLayerMask = raycastLayerMask;
    }

    public bool Update()
    {
        // Any frame with zero touches or with more than one touch clears tapStarted, so adding a
        // second finger cancels a tap in progress.
        if (Input.touchCount == 1)
        {
            var touch = Input.GetTouch(0);
 
            // Touches over UI are ignored, so a tap on a button does not also count as a tap in
            // the scene.
            if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touch.fingerId))
            {
                if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Ended)
                {
                    // The ray comes from Camera.main, so the main camera must exist when this
                    // runs.
                    Ray ray = Camera.main.ScreenPointToRay(touch.position);

                    if (Physics.Raycast(ray, raycastDistance, raycastLayerMask))
                    {
                        if (touch.phase == TouchPhase.Began)
                        {
                            tapStarted = true;
                        }
                        else if (touch.phase == TouchPhase.Ended && tapStarted)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        else
        {
            tapStarted = false;
        }

        return false;
    }
}
