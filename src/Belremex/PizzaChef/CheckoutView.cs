/*
 * Last step of the flow, offering start over or checkout once the pizza is built. The title reads
 * as an update only when the order is being edited from the basket and has not been started over.
 * Button listeners are attached only after ShowAddToBasket's title transition finishes, and are
 * removed when the view starts to disappear and as soon as checkout is chosen. Checkout submits
 * the order, dismisses the add-to-order view, fades a grey foreground over everything, and then
 * exits through the native bridge.
 */
namespace Belremex.PizzaChef
{
    using AlneRen.Unity.Utilities;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;
    using Belremex.Common.Rest.Api;

    public sealed class CheckoutView : View
    {
        [Inject] private PizzaChefApp app = default;
        [Inject] private AddToOrderView addToOrderView = default;
        [Inject] private INativeBridge nativeBridge = default;
        [Inject] private Foreground foreground = default;

        [SerializeField] private Button startOverButton = default;
        [SerializeField] private Button checkoutButton = default;
        [SerializeField] private TMP_Text checkoutTitleText = default;
        [SerializeField] private string addOrderText = default;
        [SerializeField] private string updateOrderText = default;
        [SerializeField] private TransitionComponent titleGroupTransition = default;
        [SerializeField] private TransitionComponent buttonGroupTransition = default;

        protected override void Initalise()
        {
            base.Initalise();
            DisableInteractionForTransition = false;
        }
        protected override void Start()
        {
            base.Start();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            addToOrderView.HideCloseButton();

            // Shows the update wording only when editing from the basket without a start over;
            // otherwise the add wording.
            checkoutTitleText.SetText(app.PizzaModel.PizzaChefDetails.EditFromBasket && !app.StartOver ? updateOrderText : addOrderText);

            titleGroupTransition.Play(TransitionMode.Appear, true);
            buttonGroupTransition.Play(TransitionMode.Appear, true);
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            // Clearing here keeps listeners from piling up when ShowAddToBasket adds them again on
            // a later appearance.
            startOverButton.onClick.RemoveAllListeners();
            checkoutButton.onClick.RemoveAllListeners();
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            titleGroupTransition.Play(TransitionMode.Appear, true);
            buttonGroupTransition.Play(TransitionMode.Appear, true);
        }

        /// <summary>
        /// Submits the order, then resets with StartFromScratch, which makes the carousel
        /// transition out and back in with fresh items.
        /// </summary>
        private void OnStartOverClicked()
        {
            addToOrderView.Dismiss();
            app.OnSubmitOrder();
            app.ResetOrder(ResetOptions.StartFromScratch | ResetOptions.StartOver);
        }

        private void OnCheckoutClicked()
        {
            // Listeners are removed first so a second tap cannot submit the order twice.
            startOverButton.onClick.RemoveAllListeners();
            checkoutButton.onClick.RemoveAllListeners();

            app.OnSubmitOrder();

            addToOrderView.Dismiss();

            // Moving the foreground to the last sibling makes it draw over every other child
            // before the fade.
            foreground.transform.SetSiblingIndex(foreground.transform.parent.childCount - 1);
            foreground.SetColor(app.Grey, 0.3f).Done(() =>
            {
                nativeBridge.Exit(ExitCode.Checkout, "User checkout out");
            });
        }

        /// <summary>
        /// The buttons only respond once the title transition has finished playing.
        /// </summary>
        public IAsyncChain ShowAddToBasket()
        {
            return titleGroupTransition.Play().Then(() =>
            {
                startOverButton.onClick.AddListener(OnStartOverClicked);
                checkoutButton.onClick.AddListener(OnCheckoutClicked);
            });
        }

        public IAsyncChain ShowControls()
        {
            return buttonGroupTransition.Play();
        }
    }
}
