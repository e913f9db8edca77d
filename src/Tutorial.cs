using Belremex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// The AR tutorial. The motion step starts the surface search; once the AR state reports a visible
/// plane the placement step shows the floating target marker, and placing the pizza ends it.
/// </summary>
public class Tutorial : MonoBehaviour
{
    public enum TutorialState
    {
        None,
        MotionTutorial,
        PlacementTutorial,
        DeviceNotSupported,
    }

    [Inject] private PizzaChefApp app;
    [Inject] private ARStateModel arStateModel;
    [Inject] private FloatingTargetMarker floatingTargetMarker;

    [SerializeField] private OnboardingService onboardingService;
    [SerializeField] private TMP_Text instructionText;
    [SerializeField] private Image instructionImage;
    [SerializeField] private Button okButton;

    [SerializeField] private TutorialData motionTutorial = new TutorialData { instructionText = "Move your phone slowly to find a flat surface." };
    [SerializeField] private TutorialData placementTutorial = new TutorialData { instructionText = "Tap to place your pizza." };
    [SerializeField] private TutorialData deviceNotSupportedTutorial = new TutorialData { instructionText = "AR is not available on this device, so your pizza is shown in 3D." };

    public TutorialState State { get; private set; }

    [Inject]
    private void OnPostInject()
    {
        arStateModel.stateChanged += OnARStateChanged;
        // Leaving AR for the 3D view ends the tutorial.
        app.ArModeChangedEvent += arEnabled => Init();
    }

    private void Awake()
    {
        okButton.onClick.AddListener(Init);
        Init();
    }

    /// <summary>
    /// Back to no step: nothing shown and the onboarding stopped.
    /// </summary>
    public void Init()
    {
        SetState(TutorialState.None);
    }

    public void SetState(TutorialState state)
    {
        State = state;

        switch (state)
        {
            case TutorialState.MotionTutorial:
                ShowStep(motionTutorial);
                onboardingService.UpdateState(OnboardingService.OnboardingState.SearchingForSurface);
                break;
            case TutorialState.PlacementTutorial:
                ShowStep(placementTutorial);
                onboardingService.UpdateState(OnboardingService.OnboardingState.ManualPlacement);
                floatingTargetMarker.Show();
                break;
            case TutorialState.DeviceNotSupported:
                ShowStep(deviceNotSupportedTutorial);
                onboardingService.UpdateState(OnboardingService.OnboardingState.None);
                break;
            default:
                ShowStep(null);
                onboardingService.UpdateState(OnboardingService.OnboardingState.None);
                break;
        }

        okButton.gameObject.SetActive(state == TutorialState.DeviceNotSupported);

        // A plane already in view, or a pizza already placed, moves the new step on at once.
        OnARStateChanged(arStateModel.ARStateVO);
    }

    private void OnARStateChanged(ARStateVO state)
    {
        if (State == TutorialState.MotionTutorial && state.planeViewStatus == ViewedStatus.Visible)
        {
            SetState(TutorialState.PlacementTutorial);
        }
        else if (State == TutorialState.PlacementTutorial && state.pizzaViewStatus == ViewedStatus.Visible)
        {
            SetState(TutorialState.None);
        }
    }

    private void ShowStep(TutorialData step)
    {
        instructionText.gameObject.SetActive(step != null);
        instructionImage.gameObject.SetActive(step != null);

        if (step != null)
        {
            instructionText.SetText(step.instructionText);
            instructionImage.sprite = step.instructionSprite;
        }
    }
}
