/*
 * Shows at most one of two hint labels whenever ARStateModel reports a change. The find-plane hint
 * appears while AR is on, no plane is visible and the pizza has never been seen or is not visible.
 * The tap-pizza hint appears once a plane is visible but the pizza is not.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ARStatusOverlayView : MonoBehaviour
{
    public Text findPlaneLabel;
    public Text tapPizzaLabel;

    [Inject] private ARStateModel arStateModel;


    // Start is called before the first frame update
    void Start()
    {
        // The labels update only on changes raised after Start, and this subscription is never
        // removed.
        arStateModel.stateChanged += stateChangedListener;
    }

    void stateChangedListener(ARStateVO state)
    {
        // Both labels are cleared first, so any other state, such as AR off or the pizza visible,
        // shows neither.
        findPlaneLabel.enabled = false;
        tapPizzaLabel.enabled = false;

        if (state.arEnabled && state.planeViewStatus != ViewedStatus.Visible && (state.pizzaViewStatus == ViewedStatus.NeverSeen || state.pizzaViewStatus == ViewedStatus.NotVisible))
        {
            findPlaneLabel.enabled = true;
        
        }
        else if(state.arEnabled && state.planeViewStatus == ViewedStatus.Visible && state.pizzaViewStatus != ViewedStatus.Visible)
        {
            tapPizzaLabel.enabled = true;
        }
    }
}
