/*
 * One ingredient tile in the carousel, created by the factory from a component code and showing an
 * icon, a title, a quantity and add and remove icons. Pointer input decides between scrolling and
 * acting on the ingredient: a click selects the tile, a mostly vertical drag locks the carousel
 * and drags the icon, and releasing past a threshold adds, removes or sets the ingredient in the
 * PizzaModel. After each model change the tile asks the carousel to refresh the affected section
 * and refreshes itself. Model and Rules are looked up in Construct and looked up again by
 * ResetItem after an order reset.
 */
namespace Belremex.PizzaChef
{
    using AlneRen.Unity.Utilities;
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.SpatialTracking;
    using UnityEngine.UI;
    using Zenject;
    using Belremex.Common.Rest.Api;

    public sealed class CarouselItem : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private TMP_Text title = default;
        [SerializeField] private RawImage iconImage = default;

        [SerializeField] private RectTransform dragTarget = default;
        [SerializeField] private TransitionComponent mainIconTransition = default;
        [SerializeField] private AddRemoveIcon addIcon = default;
        [SerializeField] private AddRemoveIcon removeIcon = default;
        [SerializeField] private QuantityDisplay quantityDisplay = default;

        /// <summary>
        /// Curves mapping the drag offset to icon movement: xx maps horizontal distance, xy scales
        /// that by vertical progress, y maps vertical distance, and xScale drives the scaling of
        /// the add and remove icons.
        /// </summary>
        [SerializeField] private AnimationCurve xxDragFalloff = default;
        [SerializeField] private AnimationCurve xyDragFalloff = default;
        [SerializeField] private AnimationCurve yDragFalloff = default;
        [SerializeField] private AnimationCurve xScaleFalloff = default;

        [SerializeField] private TransitionComponent floatTextTransition = default;
        [SerializeField] private TMP_Text floatTextLabel = default;
        [SerializeField] private string floatingTextAddString = default;
        [SerializeField] private string floatingTextRemoveString = default;

        /// <summary>
        /// Compared against drag deltas already divided by the canvas scale factor, so it is in
        /// canvas units.
        /// </summary>
        [SerializeField] private float dropSelectionThreshold = 20;

        [Inject] private AssetService assetService = default;
        [Inject] private PizzaChefApp app = default;
        [Inject] private Carousel carousel = default;
        [Inject] private PopupMessage popupMessage = default;
        [Inject] private IngredientSectionHeader ingredientSectionHeader = default;

        public ComponentRules Rules { get; private set; }
        public ComponentServing Model { get; private set; }

        public bool ControlsVisible { get; internal set; }

        private string componentCode;

        /// <summary>
        /// Unlock action returned by carousel.Lock when a vertical drag starts, invoked when the
        /// drag ends.
        /// </summary>
        private Action carouselUnlocker;

        /// <summary>
        /// Hides Component.transform with a RectTransform set in Construct; the carousel reads
        /// sizeDelta and anchoredPosition through it.
        /// </summary>
        [HideInInspector] public RectTransform transform;

        private Coroutine dragReturnAnimation;

        /// <summary>
        /// Rest position of the main icon recorded at construction; drag offsets are added to it
        /// and the drag-end animation returns to it.
        /// </summary>
        private Vector2 defaultDragPos;

        private const string CHEESE_CODE = "cheese";
        private const string CHVEGAN_CODE = "chvegan";

        /// <summary>
        /// Receives the component code from the factory. Model and Rules are looked up with the
        /// code as given, while the stored copy is lower-cased so it matches CHEESE_CODE and
        /// CHVEGAN_CODE.
        /// </summary>
        [Inject]
        private void Construct(string componentCode)
        {
            Model = app.PizzaModel.GetComponentServing(componentCode);
            Rules = app.PizzaModel.GetComponentRules(componentCode);

            name = $"{GetType().Name} [{componentCode}]";
            transform = (RectTransform)base.transform;

            this.componentCode = componentCode.ToLower();

            iconImage.texture = assetService.LoadIconTexture(componentCode);

            quantityDisplay.Init(this);

            title.SetText(Model.Name);

            defaultDragPos = mainIconTransition.transform.localPosition;

            Refresh();
        }

        /// <summary>
        /// Crusts and sauces replace the current choice; toppings add one more serving. Cheese and
        /// chvegan are kept exclusive: choosing one clears the other first.
        /// </summary>
        public void OnIncreaseQuantity()
        {
            var model = app.PizzaModel;

            switch (model.GetComponentType(componentCode))
            {
                case PizzaModel.Type.Crust:
                    model.SetCrust(componentCode);
                    carousel.RefreshCrusts();
                    break;

                case PizzaModel.Type.Sauce:
                    model.SetSauce(componentCode);
                    carousel.RefreshSauces();
                    break;

                case PizzaModel.Type.Topping:
                    switch (componentCode)
                    {
                        case CHEESE_CODE:
                            if (model.ModelContainsComponent(CHVEGAN_CODE) && model.ClearTopping(CHVEGAN_CODE))
                            {
                                Debug.Log($"Selected '{CHEESE_CODE}'. Clearing '{CHVEGAN_CODE}'.");
                            }
                            break;
                        case CHVEGAN_CODE:
                            if (model.ClearTopping(CHEESE_CODE))
                            {
                                Debug.Log($"Selected '{CHVEGAN_CODE}'. Clearing '{CHEESE_CODE}'.");
                            }
                            break;
                        default:
                            break;
                    }

                    // The floating text plays only when AddTopping reports a change; the refreshes
                    // below run either way.
                    if (model.AddTopping(componentCode))
                    {
                        app.CheckMaxToppings();
                        floatTextLabel.SetText(floatingTextAddString);
                        floatTextTransition.Play();
                    }

                    // Every topping is refreshed because RefreshButtons compares the pizza's total
                    // ToppingCount with Rules.Max, so one addition can disable other tiles' add
                    // buttons.
                    carousel.RefreshToppings();
                    carousel.RefreshPostBakeSauces();

                    Refresh();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only toppings can be decreased; for crusts and sauces this returns without changing
        /// anything.
        /// </summary>
        public void OnDecreaseQuantity()
        {
            if (app.PizzaModel.GetComponentType(componentCode) != PizzaModel.Type.Topping)
                return;

            if (app.PizzaModel.RemoveTopping(componentCode))
            {
                floatTextLabel.SetText(floatingTextRemoveString);
                floatTextTransition.Play();
            }

            carousel.RefreshToppings();
            carousel.RefreshPostBakeSauces();

            Refresh();
        }

        /// <summary>
        /// Showing controls on a crust or sauce commits it to the model at once; a topping instead
        /// gets its add and remove icons.
        /// </summary>
        public void ShowControls()
        {
            RefreshButtons();
            mainIconTransition.Play();

            var model = app.PizzaModel;

            switch (model.GetComponentType(componentCode))
            {
                case PizzaModel.Type.Crust:
                    model.SetCrust(componentCode);
                    carousel.RefreshCrusts();
                    break;

                case PizzaModel.Type.Sauce:
                    model.SetSauce(componentCode);
                    carousel.RefreshSauces();
                    break;

                case PizzaModel.Type.Topping:
                    addIcon.TransitionIn();
                    // Refresh further down runs RefreshButtons, which recomputes these with the
                    // total topping limit as well.
                    addIcon.enabled = Model.Quantity < Rules.MaxOfEach;
                    removeIcon.TransitionIn();
                    removeIcon.enabled = Model.Quantity > 0;

                    carousel.RefreshToppings();
                    carousel.RefreshPostBakeSauces();

                    Refresh();
                    break;
            }

            // The section header is hidden while controls are up; HideControls shows it again.
            ingredientSectionHeader.Hide();
        }

        public void HideControls()
        {
            RefreshButtons();
            addIcon.TransitionOut();
            removeIcon.TransitionOut();
            mainIconTransition.Play(TransitionMode.Appear);

            var addFrom = addIcon.transform.localScale;
            // An x scale of -1 mirrors the add icon horizontally while the remove icon returns to
            // normal scale.
            var addTo = new Vector3(-1, 1, 1);

            var removeFrom = removeIcon.transform.localScale;
            var removeTo = Vector3.one;

            addIcon.transform.Animate((x, t) => x.localScale = Vector3.LerpUnclamped(addFrom, addTo, t), 0.25f, Curves.EaseInOut);
            removeIcon.transform.Animate((x, t) => x.localScale = Vector3.LerpUnclamped(removeFrom, removeTo, t), 0.25f, Curves.EaseInOut);
            ingredientSectionHeader.Show();
        }

        public void Deselect()
        {
            HideControls();
        }

        /// <summary>
        /// A release further than the event system's drag threshold from the press point counts as
        /// a drag, not a selection. With a threshold of 10, a 15 pixel movement does not select.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            var delta = (eventData.position - eventData.pressPosition);
            var dragThreshold = EventSystem.current.pixelDragThreshold;
            if (delta.magnitude > dragThreshold)
                return;

            carousel.SetSelected(this);
        }

        public void Refresh()
        {
            quantityDisplay.Refresh();
            RefreshButtons();
        }

        /// <summary>
        /// Add is enabled only while this ingredient is below its per-item maximum and the whole
        /// pizza is below Rules.Max. For example, MaxOfEach 2 and a quantity of 2 disable it.
        /// </summary>
        public void RefreshButtons()
        {
            addIcon.enabled = Model.Quantity < Rules.MaxOfEach &&
                              app.PizzaModel.ToppingCount < Rules.Max;
            removeIcon.enabled = Model.Quantity > 0;

            addIcon.Refresh();
            removeIcon.Refresh();
        }

        public void ResetItem()
        {
            Model = app.PizzaModel.GetComponentServing(componentCode);
            Rules = app.PizzaModel.GetComponentRules(componentCode);
            Refresh();
        }


        /// <summary>
        /// A mostly vertical start locks the carousel and drags this tile; anything else is handed
        /// to the carousel as a scroll. A delta of (5, 30) locks, while (30, 5) scrolls.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            var delta = eventData.position - eventData.pressPosition;
            if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
            {
                carouselUnlocker = carousel.Lock();

                if (carousel.Selected != this)
                    carousel.Deselect();

                var type = app.PizzaModel.GetComponentType(componentCode);
                if (type == PizzaModel.Type.Topping)
                    ShowControls();

                mainIconTransition.Play();
            }
            else
            {
                carousel.OnBeginDrag(eventData);
            }
        }

        /// <summary>
        /// While unlocked the drag only scrolls the carousel. Otherwise the offset in canvas units
        /// is reshaped by the falloff curves: horizontal movement is scaled by vertical progress
        /// measured against the last key time of xxDragFalloff, and it is zeroed for non-toppings,
        /// so they only move vertically.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (carousel.IsLocked == false)
            {
                carousel.OnDrag(eventData);
                return;
            }

            PizzaModel.Type type = app.PizzaModel.GetComponentType(componentCode);
            bool isTopping = type == PizzaModel.Type.Topping;

            var delta = (eventData.position - eventData.pressPosition) / carousel.Canvas.scaleFactor;
            float xSign = Mathf.Sign(delta.x);
            float scaleT = xScaleFalloff.Evaluate(delta.x);
            delta.x = xxDragFalloff.Evaluate(delta.x) * xyDragFalloff.Evaluate(delta.y / xxDragFalloff.keys[xxDragFalloff.length - 1].time);
            delta.x *= isTopping ? 1f : 0f;
            delta.y = yDragFalloff.Evaluate(delta.y);

            dragTarget.localPosition = (defaultDragPos + delta).ToVector3();

            // Scales are 0.5 each with no sideways drag; with scaleT at 1 dragging right, add
            // grows to 1 and remove shrinks to 0, and dragging left reverses them.
            addIcon.SetScale((0.5f + scaleT * 0.5f * xSign));
            removeIcon.SetScale((0.5f - scaleT * 0.5f * xSign));
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (carousel.IsLocked == false)
            {
                carousel.OnEndDrag(eventData);
                return;
            }

            Vector3 from = dragTarget.localPosition;
            Vector3 to = defaultDragPos.ToVector3();

            // Any return animation still running is stopped so two animations do not drive the
            // icon at once.
            dragTarget.StopAnimation(dragReturnAnimation);
            dragReturnAnimation = dragTarget.Animate((x, t) => x.localPosition = Vector3.Lerp(from, to, t), 0.2f, Curves.EaseInOut);

            var type = app.PizzaModel.GetComponentType(componentCode);
            bool isTopping = type == PizzaModel.Type.Topping;

            var delta = (eventData.position - eventData.pressPosition) / carousel.Canvas.scaleFactor;

            // Toppings use sideways distance, right to add and left to remove; crusts and sauces
            // are set by an upward drag. With a threshold of 20, a topping dragged 35 to the right
            // gains one serving.
            if (isTopping)
            {
                if (delta.x > dropSelectionThreshold)
                {
                    OnIncreaseQuantity();
                }
                else if (delta.x < -dropSelectionThreshold)
                {
                    OnDecreaseQuantity();
                }
            }
            else
            {
                if (delta.y > dropSelectionThreshold)
                {
                    OnIncreaseQuantity();
                }
            }

            // Releases the lock taken in OnBeginDrag so the carousel scrolls again.
            carouselUnlocker.SafeInvoke();

            if (app.PizzaModel.GetComponentType(componentCode) == PizzaModel.Type.Topping)
            {
                HideControls();
            }

            mainIconTransition.Play(TransitionMode.Appear);
        }

        /// <summary>
        /// Stops scroll inertia as soon as the tile is pressed.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            carousel.StopMovement();
        }

        /// <summary>
        /// Zenject factory whose string argument becomes the component code passed to Construct.
        /// </summary>
        public class Factory : Factory<string, CarouselItem> { }
    }
}
