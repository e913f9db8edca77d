/*
 * Coordinates the pizza builder. On start it asks the native bridge for the current order, the
 * default product and the client id. Once a PizzaModel with a default product exists, it hands the
 * model to everyone waiting through OnData. It handles exit, topping limits and order submission.
 * It also switches between the AR and non-AR displays, reacting to ARPermissionsService events and
 * the AR toggle. DefaultExecutionOrder(1000) makes its Awake and Start run after scripts with the
 * default order.
 */
using Zenject;
using UnityEngine;
using System;
using System.Linq;
using Belremex.Common.Rest.Api;
using System.Collections;

/// <summary>
/// The <code>PizzaChefApp</code> controls everything to do with Pizza Chef
/// </summary>
[DefaultExecutionOrder(1000)]
public class PizzaChefApp : MonoBehaviour, IAsyncDataProvider<PizzaModel>
{
    /// <summary>
    /// Raised only with false, from ShowNonARViewRoutine.
    /// </summary>
    public event Action<bool> ArModeChangedEvent;
        
    // views
    [Inject] private RecipeView recipeView;
    [Inject] private Background background;
    [Inject] private INativeBridge nativeBridge;
    [Inject] private DialogView dialogView;
    [Inject] private AddToOrderView addToOrderView;
    [Inject] private ARPermissionsService arPermissionService;
    [Inject] private ARPizzaDisplayController arPizzaDisplayController;
    [Inject] private NonARPizzaDisplayController nonArPizzaDisplayController;
    [Inject] private PizzaView pizzaView;
    [Inject] private AnalyticsService analytics;
    [Inject] private PopupMessage popupMessage;
    [Inject] private Tutorial tutorial;
    [Inject] private Screens screens;
    [Inject] private FadePanel fadePanel;
    [Inject] private ARToggleSwitchView arToggleSwitchView;
    
    // other serialized fields
    [SerializeField] private AppVersion version;

    // colors for tutorial background
    [SerializeField] private Color grey;
    [SerializeField] private Color black;
    /// <summary>
    /// Holds OnData callbacks until Provide delivers the model.
    /// </summary>
    private DataProvider<PizzaModel> dataProviderHelper = new DataProvider<PizzaModel>();

    /// <summary>
    /// Holds a default product that arrives before the current order, so it can be applied once the
    /// PizzaModel exists.
    /// </summary>
    private DefaultOrderData defaultOrderData;
    
    public PizzaModel PizzaModel { get; private set; }
    public string ClientId { get; private set; }
    public bool StartOver { get; private set; }
    public bool StartFromScratch { get; private set; }
    public int BuildNumber { get { return version.BuildNumber; } }

    public Color Grey { get { return grey; } }
    public Color Black { get { return black; } }

    void Awake()
    {
        // Sets up the dispatcher that ARPermissionsService later relies on through
        // UnityThread.executeInUpdate, so it runs in Awake, before any permission request can
        // happen.
        UnityThread.initUnityThread(true);
                    
        Application.targetFrameRate = 60;

        // Disable multiple touch/pressure levels
        Input.multiTouchEnabled = false;

        // Disable VSync
        QualitySettings.vSyncCount = 0;
    }

    void BindArEventListeners()
    {
        // Removing first keeps handlers from stacking when this is called again from
        // AskForCameraPermissions. In C#, removing a handler that is not subscribed does nothing.
        RemoveArEventListeners();
        arPermissionService.OnUserHasDeniedPermission += OnUserDeniedARCameraPermission;
        arPermissionService.OnDeviceARSessionTrackingIsActive += OnARDeviceTrackingActive;
        arPermissionService.OnDeviceDoesNotSupportAR += OnDeviceDoesNotSupportAR;
    }

    void RemoveArEventListeners()
    {
        arPermissionService.OnUserHasDeniedPermission -= OnUserDeniedARCameraPermission;
        arPermissionService.OnDeviceARSessionTrackingIsActive -= OnARDeviceTrackingActive;
        arPermissionService.OnDeviceDoesNotSupportAR -= OnDeviceDoesNotSupportAR;
    }
    
    void Start()
    {
        background.SetColor(grey.SetAlpha(1), 0);

        // Hook these event instead of the view
        arPizzaDisplayController.OnShowIngredientsList += OnRecipe;        
        nonArPizzaDisplayController.OnShowIngredientsList += OnRecipe;

        arToggleSwitchView.ArModeChangedEvent += OnArModeChanged;
        BindArEventListeners();
        
        OnIntroComplete();
    }

    private void OnDestroy()
    {
        RemoveArEventListeners();
    }
    
    public void OnIntroComplete()
    {
        // Cleared so that a default product cached by an earlier call is not applied to a new
        // model.
        defaultOrderData = null;
        // The current order and the default product can arrive in either order. If the default
        // comes first it is cached and applied here; if it comes later, the handler below applies
        // it directly.
        nativeBridge.OnData((CurrentOrderData x) =>
        {            
            PizzaModel = new PizzaModel(x.Data);

            // also assign the order id here
            nativeBridge.InitCart(x.Data.OrderItemId);

            pizzaView.Init(PizzaModel);
            if (defaultOrderData != null)
            {
                PizzaModel.SetDefaultProduct(defaultOrderData.Data);
            }
        });

        // request default product
        nativeBridge.OnData((DefaultOrderData x) =>
        {
            if (PizzaModel == null)
            {
                // cache the value and wait until we have a pizza model
                defaultOrderData = x;
                return;
            }

            PizzaModel.SetDefaultProduct(x.Data);
        });

        // request client id
        nativeBridge.OnData((ClientIdData x) =>
        {
            ClientId = x.Data.ClientId;

            // ClientID is passed as a PlayerPrefs Key to Android instead of using the API
            PlayerPrefs.SetString("GoogleUniversalAnalytics_clientID", ClientId);
            PlayerPrefs.Save();

            analytics.ChangeClientId(ClientId);
        });

        // Waits until both the model and its default product exist, so subscribers never receive a
        // half-built model.
        this.WaitUntil(() => PizzaModel != null && PizzaModel.HasDefaultProduct, () =>
        {
            // notify all
            dataProviderHelper.Provide(PizzaModel);
        });
    }

    public void ExitToNative(bool showDialog = true)
    {
        // Without the dialog, the screen fades out and the app exits at once. With it, only the
        // "Leave" button exits.
        if (!showDialog)
        {
            fadePanel.Show(false).Done(delegate
            {
                nativeBridge.Exit(ExitCode.Canceled, "User canceled session");
            });
            return;
        }

        dialogView.ConfigureAndShowDialog(
            "Exit Pizza Chef?",
            "Any changes to your pizza will be lost if you exit before adding to your cart",
            "Leave",
            "Stay", delegate
            {
                fadePanel.Show(false).Done(delegate
                {
                    nativeBridge.Exit(ExitCode.Canceled, "User canceled session");
                });
            });
    }

    public void AddToOrderClicked()
    {
        int toppingCount = PizzaModel.ToppingCount;
        // The minimum comes from the rules of the first topping component, so Toppings.Components
        // must not be empty. For example, a minimum of 2 with 1 topping shows the message with
        // "[MinTotalToppings]" replaced by "2".
        int min = PizzaModel.GetComponentRules(PizzaModel.Toppings.Components[0].ComponentCode).Min;
        if (toppingCount >= min)
        {
            addToOrderView.TransitionIn();
        }
        else
        {
            string message = PizzaModel.PizzaChefDetails.MediaItems.MinQuantityMessage.Replace("[MinTotalToppings]", min.ToString());
            dialogView.ConfigureAndShowDialog(String.Empty, message, "OK");
        }
    }
    
    /// <summary>
    /// Submits the order.
    /// </summary>
    public void OnSubmitOrder()
    {
        // The upgrade happens before analytics and saving, so both see the extra-large order.
        if (addToOrderView.SizeSelection == SizeSelection.ExtraLarge)
        {
            PizzaModel.UpgradeExtraLarge();
        }

        // send analytics
        analytics.SubmitAddToCartEvent(PizzaModel);

        // send (save to cart) message
        nativeBridge.SaveToCart(PizzaModel);
    }

    public void OnError(string message)
    {
        fadePanel.Show(false).Done(delegate
        {
            nativeBridge.Exit(ExitCode.Error, message);
        });
    }

    public void ResetOrder(ResetOptions options)
    {
        // Each flag is read separately, so both can be true at once.
        StartOver = options.HasFlag(ResetOptions.StartOver);
        StartFromScratch = options.HasFlag(ResetOptions.StartFromScratch);
        
        PizzaModel.Reset(options);
    }

    public void OnRecipe()
    {
        recipeView.TransitionIn();
    }
    
    public void CheckMaxToppings()
    {
        // Fires once the count reaches the maximum. For example, with a maximum of 5, adding the
        // fifth topping shows the message. The last delegate reports whether the count has dropped
        // back below the maximum.
        if (PizzaModel.ToppingCount >= PizzaModel.Toppings.Max)
        {
            var maxMessage = PizzaModel.PizzaChefDetails.MediaItems.MaxQuantityMessage
                .Replace("[MaxTotalToppings]", PizzaModel.Toppings.Max.ToString());

            popupMessage.DisplayMessage(maxMessage,null, delegate
            {
                return PizzaModel.ToppingCount < PizzaModel.Toppings.Max;
            });
        }
    }
    
    private void OnARDeviceTrackingActive()
    {
        // Each of the three AR outcome handlers unbinds all of them, so only the first outcome is
        // acted on until AskForCameraPermissions binds them again.
        RemoveArEventListeners();
        
        Debug.Log(gameObject.name + ": AR System is successfully tracking it's position!. Showing tutorial again...");

        arToggleSwitchView.ARModeSwitchButton.SwitchState = true;
        arPizzaDisplayController.StartTrackingSurfaceForPizzaPlacement();
        nonArPizzaDisplayController.HideView();
        tutorial.SetState(Tutorial.TutorialState.MotionTutorial);
    }
    private void OnUserDeniedARCameraPermission()
    {
        RemoveArEventListeners();
        
        Debug.Log(gameObject.name + ": Permission to access the camera has been denied. Moving into non-AR view.");

        arToggleSwitchView.ARModeSwitchButton.SwitchState = false;
        arPizzaDisplayController.DisableARView();
        nonArPizzaDisplayController.ShowView();
        // Only the denial path pops a screen and restarts the tutorial with Init. The other
        // outcomes only set a tutorial state.
        screens.Pop();
        tutorial.Init();
    }
    private void OnDeviceDoesNotSupportAR()
    {
        RemoveArEventListeners();
        
        Debug.Log(gameObject.name + ": Device is not compatible with ARFoundation. Moving into non-AR view.");
        
        arToggleSwitchView.ARModeSwitchButton.SwitchState = false;
        arPizzaDisplayController.DisableARView();
        nonArPizzaDisplayController.ShowView();
        tutorial.SetState(Tutorial.TutorialState.DeviceNotSupported);
    }

    private void OnArModeChanged(bool arEnabled)
    {
        Debug.Log(gameObject.name + ": AR Mode switch attempt : " + arEnabled);
        // Sent for every toggle attempt, including attempts that end up refused and switched back.
        analytics.SubmitARChangeEvent(arEnabled);
        
        // Once support is confirmed, switching only swaps views behind a fade and asks for
        // nothing.
        if (arPermissionService.IsARSupported)
        {
            Debug.Log(gameObject.name + ": AR is supported, doing the switch!");
            if (arEnabled)
            {
                StartCoroutine(ShowARViewRoutine());
            }
            else
            {
                StartCoroutine(ShowNonARViewRoutine());
            }
        }
        else
        {
            if (arEnabled)
            {

                // Check if impossible device. else ask for permission
                if (arPermissionService.IsKnownUnsupportedDevice)
                {
                    arToggleSwitchView.ARModeSwitchButton.SwitchState = false;
                    arPizzaDisplayController.DisableARView();
                        nonArPizzaDisplayController.ShowView();
                    tutorial.SetState(Tutorial.TutorialState.DeviceNotSupported);
                    return;
                }
                
                // If the app asked before and permission is granted but AR is still unsupported,
                // the device is treated as unsupported. If the app asked and was refused, the
                // dialog lets the user stay in 3D or try the permission request again.
                if (arPermissionService.HasAskedToAuthoriseCamera)
                {
                    if (arPermissionService.UserHasAuthorisedCamera)
                    {
                        arToggleSwitchView.ARModeSwitchButton.SwitchState = false;
                        arPizzaDisplayController.DisableARView();
                        nonArPizzaDisplayController.ShowView();
                    tutorial.SetState(Tutorial.TutorialState.DeviceNotSupported);
                        return;
                    }
        
                    Debug.Log("Has asked for camera, but not authorised");
                    dialogView.ConfigureAndShowDialog(
                        "Want to turn AR on?",
                        "Go to your phone settings to grant camera access. This will restart the app and you will need to restart your order.",
                        "Stay in 3D", String.Empty, "Go to settings",
                        () =>
                        {
                            dialogView.Dismiss();
                            arToggleSwitchView.ARModeSwitchButton.SwitchState = false;
                        },
                        null,
                        () =>
                        {
                            dialogView.Dismiss();
                            AskForCameraPermissions();
                        },
                        () =>
                        {
                            dialogView.Dismiss();
                            arToggleSwitchView.ARModeSwitchButton.SwitchState = false;
                        },
                        DialogView.Options.ButtonA | DialogView.Options.ButtonCancel | DialogView.Options.TapOut
                    );
                    return;
                }

                // Reached only on the first request, when the app has never asked before.
                AskForCameraPermissions();
                
            }
        }
    }

    private void AskForCameraPermissions()
    {
        // On a grant, listeners are rebound and AR starts. The final result then arrives through
        // the service events, not this callback. On a refusal, the toggle and views go back to
        // non-AR.
        arPermissionService.AskForCameraPermissions(result =>
        {
            if (result)
            {
                Debug.Log(gameObject.name + ": Got camera permission, lets try and make AR work...");
                BindArEventListeners();
                arPizzaDisplayController.InitialiseARView();

                // wait until tracking event
                return;
            }
            
            Debug.Log("User denied camera access. Skipping off towards the non-AR view.");

            arToggleSwitchView.ARModeSwitchButton.SwitchState = false;
            arPizzaDisplayController.DisableARView();
            nonArPizzaDisplayController.ShowView();
            tutorial.SetState(Tutorial.TutorialState.DeviceNotSupported);
        });
    }
    
    private IEnumerator ShowARViewRoutine()
    {
        Debug.Log(gameObject.name + ": Showing AR View");
        // The view swap waits until the fade fully covers the screen, so the switch is not
        // visible.
        yield return new WaitForPromise(fadePanel.Show());
        nonArPizzaDisplayController.HideView();
        arPizzaDisplayController.InitialiseARView();
        arPizzaDisplayController.StartTrackingSurfaceForPizzaPlacement();
        tutorial.SetState(Tutorial.TutorialState.MotionTutorial);
        fadePanel.Hide();
    }
    
    private IEnumerator ShowNonARViewRoutine()
    {
        Debug.Log(gameObject.name + ": Showing NON-AR View");
        
        yield return new WaitForPromise(fadePanel.Show());
        // Listeners hear about the switch while the screen is still covered, before the AR view is
        // disabled.
        ArModeChangedEvent.SafeInvoke(false);
        arPizzaDisplayController.DisableARView();
        nonArPizzaDisplayController.ShowView();
        fadePanel.Hide();

    }

    public void OnData(Action<PizzaModel> callback)
    {
        dataProviderHelper.OnData(callback);
    }
    
    /// <summary>
    /// Calls to this method are left out unless the DEBUG_PIZZA_CHEF symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_PIZZA_CHEF")]
    private void Log(string message)
    {
        Debug.Log(message);
    }    
}
