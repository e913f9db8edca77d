using UnityEngine;
using Zenject;

/// <summary>
/// The 3D view: the pizza at the origin under the orbit camera. A tap on the pizza's crust raises
/// OnShowIngredientsList.
/// </summary>
public class NonARPizzaDisplayController : MonoBehaviour
{
    [Inject] private PizzaView pizzaView;
    [Inject] private AnalyticsService analytics;

    [SerializeField] private OrbitCamera orbitCamera;
    /// <summary>
    /// Must reach past the orbit camera's offset to the pizza at the origin.
    /// </summary>
    [SerializeField] private float tapDistance = 20f;

    public event PizzaDisplayControllerDelegate OnShowIngredientsList;

    private SingleTapDetection singleTapDetection;

    private void Awake()
    {
        singleTapDetection = new SingleTapDetection(tapDistance, 1 << Layers.Crust);
    }

    /// <summary>
    /// The 3D view starts hidden, so the pizza is built once it is shown, from the loaded assets.
    /// </summary>
    private void Start()
    {
        HideView();
    }

    private void Update()
    {
        if (singleTapDetection.Update())
        {
            OnShowIngredientsList?.Invoke();
        }
    }

    public void ShowView()
    {
        if (!analytics.PageViewSent)
        {
            analytics.SubmitPageView(false);
        }

        pizzaView.transform.position = Vector3.zero;
        pizzaView.transform.rotation = Quaternion.identity;
        pizzaView.gameObject.SetActive(true);

        orbitCamera.ResetRotation();
        orbitCamera.gameObject.SetActive(true);
        enabled = true;
    }

    /// <summary>
    /// The pizza is hidden too; AR shows it again where the user places it.
    /// </summary>
    public void HideView()
    {
        orbitCamera.gameObject.SetActive(false);
        pizzaView.gameObject.SetActive(false);
        enabled = false;
    }
}
