/*
 * Places and moves an AR pizza from touch input, using a per-frame state machine over None,
 * PizzaPlaced and PizzaMoving. Update picks a branch by displayState and passes the first touch to
 * PlacePizzaOnTouch. That method takes its position from the floating target marker on the first
 * tap. While dragging, it uses AR plane raycasts, or a horizontal plane through the pizza when
 * those miss. It accepts a position only within 3 units of the camera and more than 0.1 below it.
 * Setting displayState toggles plane visibility, and the controller writes pizza and plane
 * visibility into the shared ARStateModel. InitialiseARView and
 * StartTrackingSurfaceForPizzaPlacement start the session and plane tracking, while DisableARView
 * tears them down and disables the component, which stops Update.
 */
using System.Collections.Generic;
using Belremex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.XR.ARFoundation;
using UnityEngine.Experimental.XR;
using Zenject;

public class ARPizzaDisplayController : MonoBehaviour
{
    [Inject] private ARStateModel arStateModel;
    
    [Inject] private ARSessionOrigin arSessionOrigin;
    [Inject] private ARPlaneManager arPlaneManager;

    [Inject] private HorizontalPlaneManager horizontalPlaneManager;
    [Inject] private FloatingTargetMarker floatingTargetMarker;
    /// <summary>
    /// Instantiated by InitialiseARView only while arSession is null, and destroyed again by
    /// DisableARView, so at most one session exists at a time.
    /// </summary>
    [SerializeField] private ARSession arSessionPrefab;
    private ARSession arSession;

    [Inject] private AnalyticsService analytics;

    public event PizzaDisplayControllerDelegate OnShowIngredientsList;
    
    [SerializeField] private float holdDelayBeforeMovingPizza = 1.0f;
    private Vector3 lastPizzaPosition = new Vector3();

    [Inject] private Tutorial tutorial;
    [Inject] private PizzaView pizzaView;
    [Inject] private FogOverlay fogOverlay;

    [SerializeField] private float minPizzaScaleAmount = 0.75f;
    [SerializeField] private float maxPizzaScaleAmount = 2.5f;

    /// <summary>
    /// Reused result buffer for arSessionOrigin.Raycast; only hits[0] is read, and only after a
    /// raycast reports a hit.
    /// </summary>
    private List<ARRaycastHit> hits = new List<ARRaycastHit>();

    /// <summary>
    /// Squared radii, so they compare directly with sqrMagnitude without a square root: 9 means a 3
    /// unit reach, and the minimum of 0.1 is itself squared, so it is about a 0.316 unit horizontal
    /// radius.
    /// </summary>
    private const float PIZZA_SPAWN_RADIUS_MAX_SQ   = 3.0f * 3.0f;
    private const float PIZZA_SPAWN_RADIUS_MIN_SQ   = 0.1f;
    /// <summary>
    /// Vertical band used with the minimum radius: the pizza is hidden only when the camera is both
    /// horizontally close and within 0.07 of the pizza's height.
    /// </summary>
    private const float PIZZA_CLIP_DISTANCE_HEIGHT  = 0.07f;
    /// <summary>
    /// A candidate position must lie more than this far below the camera to be accepted.
    /// </summary>
    private const float PIZZA_SPAWN_MIN_HEIGHT      = 0.1f;
    private const float DELAY_BETWEEN_SESSION_RESET_AND_SESSION_ENABLE = 0.5f;

    private PizzaDisplayState m_displayState;
    /// <summary>
    /// The setter acts only on a real change: PizzaPlaced hides the detected planes, PizzaMoving
    /// shows them, and None has no side effect.
    /// </summary>
    private PizzaDisplayState displayState
    {
        get
        {
            return m_displayState;
        }
        set
        {
            if (m_displayState != value)
            {
                m_displayState = value;

                // Reads the property after m_displayState is assigned, so the switch sees the new
                // value.
                switch (displayState)
                {
                    case PizzaDisplayState.PizzaPlaced:
                        horizontalPlaneManager.ShowPlanes = false;
                        break;

                    case PizzaDisplayState.PizzaMoving:
                        horizontalPlaneManager.ShowPlanes = true;
                        break;
                }
            }
        }
    }

    private Touch resizeFirstTouch;
    private Touch resizeSecondTouch;

    private float resizeBaseDistanceSqr;
    private Coroutine enterMoveModeCoroutine = default;
    /// <summary>
    /// Set on a Began touch over a visible pizza, and true only if a physics raycast from that
    /// touch hits a collider; cleared when the touch ends or is canceled, and it gates every move.
    /// </summary>
    private bool dragging;

    private void Update()
    {
        // While the fog is being cleared, no touch is handled and the pizza's visibility is not
        // updated.
        if (fogOverlay.TryingToClearFog)
        {
            return;
        }

        switch (displayState)
        {
            case PizzaDisplayState.None:
                // Unlike the placed state, this branch does not check whether the touch is over
                // UI.
                if (Input.touchCount >= 1)
                {
                    Touch touch = Input.GetTouch(0);

                    if (PlacePizzaOnTouch(touch))
                    {
                        // Only a successful placement leaves None, and pizzaViewStatus is then set
                        // to Visible, which later touches use to tell a first tap from a move.
                        displayState = PizzaDisplayState.PizzaPlaced;
                        arStateModel.pizzaViewStatus = ViewedStatus.Visible;
                    }
                }
                break;

            case PizzaDisplayState.PizzaPlaced:
                var cameraPosition = arSessionOrigin.camera.transform.position;
                // The camera is flattened to the pizza's height so that the squared distance
                // measures horizontal distance only. Example: camera (0, 1.5, 0) and pizza (0.2,
                // 0, 0.1) give 0.05 < 0.1, but the 1.5 height gap is not < 0.07, and the camera is
                // above the pizza, so it renders.
                cameraPosition.y = pizzaView.transform.position.y;
                var pizzaPosition = pizzaView.transform.position;
                
                // Controls the visibility of the pizza based on how close you get to it.
                if ((pizzaPosition - cameraPosition).sqrMagnitude < PIZZA_SPAWN_RADIUS_MIN_SQ &&
                    Mathf.Abs(pizzaPosition.y - arSessionOrigin.camera.transform.position.y) < PIZZA_CLIP_DISTANCE_HEIGHT)
                {
                    pizzaView.ConfigurePizzaRenderers(false);
                }
                else if (arSessionOrigin.camera.transform.position.y < pizzaView.transform.position.y)
                {
                    pizzaView.ConfigurePizzaRenderers(false);
                }
                else
                {
                    pizzaView.ConfigurePizzaRenderers(true);
                }

                if (pizzaView.IsCrustBeingRendered || pizzaView.IsTransitioning)
                {   // You can see the pizza, therefore don't present the planes
                    horizontalPlaneManager.ShowPlanes = false;
                    floatingTargetMarker.Hide();
                    // Rebuilds the state value so that only pizza visibility changes, keeping
                    // arEnabled and planeViewStatus.
                    arStateModel.ARStateVO = new ARStateVO(arStateModel.ARStateVO.arEnabled, ViewedStatus.Visible, arStateModel.ARStateVO.planeViewStatus);
                }
                else
                {
                    horizontalPlaneManager.ShowPlanes = true;
                    arStateModel.ARStateVO = new ARStateVO(arStateModel.ARStateVO.arEnabled, ViewedStatus.NotVisible, arStateModel.ARStateVO.planeViewStatus);
                }

                if (Input.touchCount >= 1)
                {
                    Touch touch = Input.GetTouch(0);

                    // Touches over UI elements are ignored here, so pressing a button does not
                    // start a move.
                    if (!EventSystem.current.IsPointerOverGameObject(touch.fingerId))
                    {
                        PlacePizzaOnTouch(touch);
                    }
                }
                break;
            case PizzaDisplayState.PizzaMoving:
                // Lifting every finger returns to PizzaPlaced, which hides the planes again.
                if (Input.touchCount == 0)
                {
                    displayState = PizzaDisplayState.PizzaPlaced;
                }
                else if (Input.touchCount >= 1)
                {
                    Touch touch = Input.GetTouch(0);

                    PlacePizzaOnTouch(touch);
                }
                break;
        }
    }

    // Every frame if touched will run this function for setting pizza target
    private bool PlacePizzaOnTouch(Touch touch)
    {
        // A finished or canceled touch ends any drag and places nothing.
        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
        {
            if (displayState == PizzaDisplayState.PizzaMoving)
            {
                displayState = PizzaDisplayState.PizzaPlaced;
            }

            dragging = false;

            return false;
        }

        // Is this inital setting of the pizza position?
        bool initialTap = arStateModel.pizzaViewStatus != ViewedStatus.Visible && touch.phase == TouchPhase.Began;
        // Or has the tap already happened and we are moving our finger
        bool movingPizza = this.dragging &&
                           arStateModel.pizzaViewStatus == ViewedStatus.Visible &&
                           touch.phase == TouchPhase.Moved;

		// A new touch on a visible pizza only arms dragging. movingPizza needs the Moved phase, so
		// this same touch never moves the pizza.
		bool startingMove = (arStateModel.pizzaViewStatus == ViewedStatus.Visible && touch.phase == TouchPhase.Began);
		if (startingMove)
		{
			Vector3 touchPosition = touch.position;
			Ray pointScreenRay = arSessionOrigin.camera.ScreenPointToRay(touchPosition);
			dragging = Physics.Raycast(pointScreenRay);
		}

		Vector3 position = Vector3.zero;
		bool found = false;

		// The first placement uses the marker's position rather than the touch point.
		if(initialTap)
        {
            position = floatingTargetMarker.transform.position;
            found = true;
        }
        else if(movingPizza)
        {
            // Bounded planes are tried first; if none is hit, their infinite extension is tried.
            found = arSessionOrigin.Raycast(touch.position, hits, TrackableType.PlaneWithinBounds);
            if(!found)
            {
                found = arSessionOrigin.Raycast(touch.position, hits, TrackableType.PlaneWithinInfinity);
            }

            if(found)
            {
                position = hits[0].pose.position;
            }
            else if(dragging)
            {
                // Construct a plane at the POZ position, then use the raycast hit position
                // for the distance, so that movement is not vertical 'stacking'
                Vector3 touchPosition = touch.position;
                Ray pointScreenRay = this.arSessionOrigin.camera.ScreenPointToRay(touchPosition);

                // Horizontal plane through the pizza's current position, so the fallback keeps the
                // pizza at its present height.
                Plane pozPlane = new Plane(Vector3.up, this.pizzaView.gameObject.transform.position);
                float distance = 0.0f;
                if (pozPlane.Raycast(pointScreenRay, out distance))
                {
                    position = pointScreenRay.GetPoint(distance);
                    found = true;
                }

                // This is needed in the event that the pizza is placed down 
                // once, then we are in editing mode
                if (displayState == PizzaDisplayState.PizzaPlaced)
                {
                    displayState = PizzaDisplayState.PizzaMoving;
                }
            }
        }

        if (found)
        {
            Vector3 offsetFromCamera = position - arSessionOrigin.camera.transform.position;

            // Example: a hit 2 units ahead and 1.2 below the camera gives 4 + 1.44 = 5.44 < 9 and
            // y = -1.2 < -0.1, so it is accepted; a hit at camera height is always rejected.
            if (offsetFromCamera.sqrMagnitude < PIZZA_SPAWN_RADIUS_MAX_SQ && offsetFromCamera.y < -PIZZA_SPAWN_MIN_HEIGHT)
            {
                // Pin content at the position identified in the raycast, while the camera has changed inbetween
				arSessionOrigin.MakeContentAppearAt(pizzaView.transform, position, Quaternion.identity);
                pizzaView.transform.rotation = Quaternion.identity;

                lastPizzaPosition = position;

                // The pizza object first becomes active on the first accepted position.
                pizzaView.gameObject.SetActive(true);

                floatingTargetMarker.Hide();

                return true;
            }
        }

        // Reached when no position was found or it fell outside the allowed range; in the None
        // state this leaves the pizza unplaced.
        return false;
    }




    /// <summary>
    /// Resets the camera pose and creates the session only if none exists, so repeated calls reuse
    /// one session. It needs a TrackedPoseDriver and an ARCameraBackground among this object's
    /// children. It marks AR as enabled, with the pizza and planes NeverSeen.
    /// </summary>
    public void InitialiseARView()
    {
        // Reset camera position 
        arSessionOrigin.camera.transform.position = Vector3.zero;
        arSessionOrigin.camera.transform.rotation = Quaternion.identity;


        // Enable AR session tracking
        if (arSession == null)
        {
            arSession = Instantiate(arSessionPrefab);
            arSession.transform.position = Vector3.zero;
            arSession.transform.rotation = Quaternion.identity;
        }

        GetComponentInChildren<UnityEngine.SpatialTracking.TrackedPoseDriver>().enabled = true;
        GetComponentInChildren<UnityEngine.XR.ARFoundation.ARCameraBackground>().enabled = true;

        arStateModel.ARStateVO = new ARStateVO(true, ViewedStatus.NeverSeen, ViewedStatus.NeverSeen);
    }

    /// <summary>
    /// Destroys the session, turns off pose tracking and the camera background, and disables this
    /// component. Update then stops until StartTrackingSurfaceForPizzaPlacement enables it again.
    /// </summary>
    public void DisableARView()
    {
        if (arSession != null)
        {
            Destroy(arSession.gameObject);
        }

        arSession = null;

        GetComponentInChildren<UnityEngine.SpatialTracking.TrackedPoseDriver>().enabled = false;
        GetComponentInChildren<UnityEngine.XR.ARFoundation.ARCameraBackground>().enabled = false;

        this.enabled = false;
        floatingTargetMarker.Hide();
    }

    /// <summary>
    /// Submits the page view only while analytics has not recorded one, resets the origin scale to
    /// one, and enables plane detection and this component's Update.
    /// </summary>
    public void StartTrackingSurfaceForPizzaPlacement()
    {
        if (!analytics.PageViewSent)
        {
            analytics.SubmitPageView(true);
        }

        arSessionOrigin.transform.localScale = Vector3.one;


        // enable horizontal plane tracking
        horizontalPlaneManager.enabled = true;
        // Removed before it is added, so repeated calls keep one handler.
        horizontalPlaneManager.OnPlaneHasBeenDetected -= OnPlaneHasBeenDetected;
        horizontalPlaneManager.OnPlaneHasBeenDetected += OnPlaneHasBeenDetected;

        arPlaneManager.enabled = true;

        this.enabled = true;
    }

    /// <summary>
    /// Plane detection is recorded only before the first placement; afterwards the handler returns
    /// without touching the state.
    /// </summary>
    private void OnPlaneHasBeenDetected(ARPlane plane)
    {
        if (displayState != PizzaDisplayState.None)
        {
            return;
        }

        // Only planeViewStatus changes, and the other two fields are carried over.
        arStateModel.ARStateVO = new ARStateVO(arStateModel.ARStateVO.arEnabled, arStateModel.ARStateVO.pizzaViewStatus, ViewedStatus.Visible);
    }
}
