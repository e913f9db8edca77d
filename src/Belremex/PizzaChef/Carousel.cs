/*
 * Builds a horizontally scrolling strip of ingredient items from the pizza model each time the
 * view appears, creating them a few per frame in a coroutine and then sweeping the scroll position
 * back to the start as a showcase. Items are kept in four section lists (crusts, sauces, toppings,
 * post-bake sauces) plus one combined list in that order, and selection, centring and section
 * lookup all work over the combined list. Each CarouselItem calls back into the carousel to select
 * itself, to lock scrolling while it is dragged, and to refresh a section after it changes the
 * model. The model's OrderReset event either resets every existing item in place or transitions
 * the whole view out and back in.
 */
namespace Belremex.PizzaChef
{
    using AlneRen.Unity.Utilities;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using UnityEngine.SpatialTracking;
    using Zenject;
    using Belremex.Common.Rest.Api;
    using DG.Tweening;

    public class Carousel : View, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private GridLayoutGroup itemContainer = default;
        [SerializeField] private ScrollRect scroller = default;
        /// <summary>
        /// Entries are compared against lower-cased component codes, so they only match when
        /// written in lower case.
        /// </summary>
        [SerializeField] private List<string> toppingsToExclude = default;
        [SerializeField] private IngredientSectionHeader ingredientSectionHeader = default;
        [SerializeField] private CanvasGroup itemGroup = default;

        [SerializeField] private float centeringSpeed = 0.5f;
        /// <summary>
        /// Delay before a newly selected item shows its controls, applied through WaitFor in
        /// SetSelected.
        /// </summary>
        [SerializeField] private float showControlsDelay = 0.5f;
        [SerializeField] private AnimationCurve centeringCurve = Curves.EaseInOut;

        /// <summary>
        /// Length of the showcase sweep after the items are built; the item fade-in uses a quarter
        /// of it.
        /// </summary>
        [SerializeField] private float showcaseSpeed = 2f;
        /// <summary>
        /// Fraction of the way along allItems where the showcase sweep starts before it returns to
        /// the first item.
        /// </summary>
        [SerializeField, Range(0, 1)] private float showcaseSize = 0.33f;

        /// <summary>
        /// The build coroutine yields one frame after creating this many crust, sauce or topping
        /// items. A value of 1 or less yields after every item, and post-bake sauces never count
        /// towards it.
        /// </summary>
        [SerializeField] private int spawnsPerFrame = 4;

        [Inject] private PizzaChefApp app = default;
        [Inject] private AssetService assetService = default;
        [Inject] private CarouselItem.Factory itemFactory = default;

        /// <summary>
        /// Set by Lock and cleared by the action Lock returns; CarouselItem reads it to decide
        /// whether a drag scrolls the carousel or moves its own icon.
        /// </summary>
        public bool IsLocked { get; private set; }

        private readonly List<CarouselItem> crustItems = new List<CarouselItem>();
        private readonly List<CarouselItem> sauceItems = new List<CarouselItem>();
        private readonly List<CarouselItem> toppingItems = new List<CarouselItem>();
        private readonly List<CarouselItem> postBakeSauceItems = new List<CarouselItem>();
        /// <summary>
        /// Every item in section order; built from the four lists above once creation finishes.
        /// </summary>
        private readonly List<CarouselItem> allItems = new List<CarouselItem>();
        /// <summary>
        /// Items divide pointer deltas by this canvas's scaleFactor so drag distances are in canvas
        /// units.
        /// </summary>
        public Canvas Canvas { get; private set; }

        /// <summary>
        /// The item whose controls are showing, or null after Deselect.
        /// </summary>
        public CarouselItem Selected { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Canvas = GetComponentInParent<Canvas>();
        }

        [Inject]
        private void OnPostInject()
        {
            // Registers OnAppData so the reset handler is attached to the PizzaModel that app
            // supplies.
            app.OnData(OnAppData);
        }

        private void OnAppData(PizzaModel model)
        {
            // Unsubscribing first keeps the handler attached only once if this callback runs again
            // with the same model.
            model.OrderReset -= OnPizzaReset;
            model.OrderReset += OnPizzaReset;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The lists are emptied here and the item objects themselves are destroyed in
            // ViewDidDisappear, so each appearance starts with a fresh set.
            crustItems.Clear();
            sauceItems.Clear();
            toppingItems.Clear();
            postBakeSauceItems.Clear();

            allItems.Clear();

            StartCoroutine(CreateCarouselItems());
            // The component stays disabled while items are spawning and is enabled again in
            // ViewDidAppear.
            enabled = false;
        }

        /// <summary>
        /// ForceLocalAssets makes every component count as available; otherwise the item needs a
        /// cached asset bundle for its code.
        /// </summary>
        private bool HasAsset(string componentCode)
        {
            if (assetService.ForceLocalAssets)
                return true;

            return assetService.HasAssetBundleCache(componentCode);
        }

        private IEnumerator CreateCarouselItems()
        {
            PizzaModel model = app.PizzaModel;

            // The section header stays hidden until the showcase sweep completes, when its
            // completion callback shows it.
            ingredientSectionHeader.Hide(true);

            // Items stay invisible while they are spawned over several frames; the fade-in at the
            // end brings them up.
            itemGroup.alpha = 0;

            int spawns = 0;
            // Crusts are ordered by name; sauces keep the model's order.
            var crusts = model.Crusts.Components.OrderBy(x => x.Name);
            foreach (var item in crusts)
            {
                if (model.ItemIsAvaliable(item) == false)
                    continue;

                if (HasAsset(item.ComponentCode) == false)
                    continue;

                CarouselItem crustItem = itemFactory.Create(item.ComponentCode);
                crustItem.transform.SetParent(itemContainer.transform);
                crustItem.transform.localScale = Vector3.one;
                crustItems.Add(crustItem);

                spawns++;
                if (spawns >= spawnsPerFrame)
                {
                    spawns = 0;
                    yield return null;
                }
            }

            foreach (var item in model.Sauces.Components)
            {
                if (model.ItemIsAvaliable(item) == false)
                    continue;

                if (HasAsset(item.ComponentCode) == false)
                    continue;

                CarouselItem sauceItem = itemFactory.Create(item.ComponentCode);
                sauceItem.transform.SetParent(itemContainer.transform);
                sauceItem.transform.localScale = Vector3.one;
                sauceItems.Add(sauceItem);

                spawns++;
                if (spawns >= spawnsPerFrame)
                {
                    spawns = 0;
                    yield return null;
                }
            }

            // ToList gives a list that the cheese and chvegan reordering below can modify.
            // Toppings are sorted by name after the exclusions are removed.
            var toppings = model.Toppings.Components.Where(c => toppingsToExclude.Contains(c.ComponentCode.ToLower()) == false).OrderBy(x => x.Name).ToList();
            // The indices refer to the filtered, sorted list, before availability and asset
            // checks, so both must be found there for the move to happen.
            var indexOfCheese = -1;
            var indexOfChvegan = -1;
            var index = 0;
            foreach (var topping in toppings)
            {
                if (topping.ComponentCode.ToLower() == "cheese")
                {
                    indexOfCheese = index;
                }
                else if (topping.ComponentCode.ToLower() == "chvegan")
                {
                    indexOfChvegan = index;
                }

                index++;
            }

            // Moves "chvegan" right after "cheese" so the two alternatives sit side by side.
            // Removing first: if chvegan came before cheese, cheese's index drops by one, so
            // chvegan goes in at cheese's old index. For example, chvegan at 2 and cheese at 5:
            // after the removal cheese is at 4, and inserting at 5 places chvegan just after it.
            if (indexOfCheese >= 0 && indexOfChvegan >= 0)
            {
                var chveganTopping = toppings[indexOfChvegan];
                toppings.RemoveAt(indexOfChvegan);
                toppings.Insert(indexOfChvegan < indexOfCheese ? indexOfCheese : indexOfCheese + 1, chveganTopping);
            }

            var postBakeSauces = new List<ComponentServing>();

            foreach (var item in toppings)
            {
                if (model.ItemIsAvaliable(item) == false)
                    continue;

                if (HasAsset(item.ComponentCode) == false)
                    continue;

                // Post-bake toppings are held back and created after all ordinary toppings, so
                // they form the last section of the strip.
                if (assetService.IsPostBake(item.ComponentCode))
                {
                    postBakeSauces.Add(item);
                    continue;
                }

                CarouselItem toppingItem = itemFactory.Create(item.ComponentCode);
                toppingItem.transform.SetParent(itemContainer.transform, false);
                toppingItem.transform.localScale = Vector3.one;
                toppingItems.Add(toppingItem);

                spawns++;
                if (spawns >= spawnsPerFrame)
                {
                    spawns = 0;
                    yield return null;
                }
            }

            // Availability and asset checks are repeated here, and this loop never yields, so all
            // post-bake items are created in the same frame.
            foreach (var item in postBakeSauces)
            {
                if (model.ItemIsAvaliable(item) == false)
                    continue;

                if (HasAsset(item.ComponentCode) == false)
                    continue;

                var postBakeSauceItem = itemFactory.Create(item.ComponentCode);
                postBakeSauceItem.transform.SetParent(itemContainer.transform, false);
                postBakeSauceItem.transform.localScale = Vector3.one;
                postBakeSauceItems.Add(postBakeSauceItem);
            }

            // allItems order must match the section order used by GetSectionIndexForCentreItem and
            // the showcase indices below.
            allItems.AddRange(crustItems);
            allItems.AddRange(sauceItems);
            allItems.AddRange(toppingItems);
            allItems.AddRange(postBakeSauceItems);

            // Clears leftover scroll inertia so it does not move the strip during the showcase
            // animation.
            scroller.velocity = Vector2.zero;

            // Showcase scroll: starts at the item about showcaseSize of the way along and sweeps
            // back to the first item. For example, 10 items with 0.33 give CeilToInt(9 * 0.33) =
            // 3. With no item past the availability and asset checks there is nothing to show.
            if (allItems.Count == 0)
                yield break;

            var from = GetScrollPositionFor(allItems[Mathf.CeilToInt((allItems.Count - 1) * showcaseSize)]);
            var to = GetScrollPositionFor(allItems[0]);

            // Jumps straight to the start of the sweep before the fade-in begins.
            scroller.horizontalNormalizedPosition = from;

            itemGroup.Animate((x, t) => x.alpha = Mathf.Lerp(0f, 1f, t), showcaseSpeed * 0.25f, Curves.Linear);
            // The header is shown only when the sweep ends.
            scroller.Animate((x, t) => x.horizontalNormalizedPosition = Mathf.Lerp(from, to, t), showcaseSpeed, centeringCurve, () => ingredientSectionHeader.Show());
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            itemGroup.alpha = 0;

            // Pairs with the disable in ViewWillAppear and ViewWillDisappear, so the component is
            // only enabled while the view is fully shown.
            enabled = true;
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            enabled = false;
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            // Destroys every item object; the lists still hold the destroyed references until
            // ViewWillAppear clears them.
            foreach (var item in allItems)
                Destroy(item.gameObject);
        }

        /// <summary>
        /// Hides the controls on every item, not only the selected one, and clears Selected.
        /// </summary>
        public void Deselect()
        {
            foreach (var item in allItems)
                item.Deselect();
            Selected = null;
        }

        /// <summary>
        /// Does nothing when the item is already selected. Otherwise the chosen item shows its
        /// controls after showControlsDelay, every other item hides them, and the strip animates
        /// from its current position to the chosen item. LerpUnclamped lets any overshoot in
        /// centeringCurve carry past the target.
        /// </summary>
        public void SetSelected(CarouselItem selected)
        {
            if (Selected == selected)
                return;

            Selected = selected;

            foreach (var item in allItems)
            {
                if (item == selected)
                {
                    item.WaitFor(showControlsDelay, item.ShowControls);
                }
                else
                {
                    item.HideControls();
                }
            }

            scroller.velocity = Vector2.zero;

            var from = scroller.horizontalNormalizedPosition;
            var to = GetScrollPositionFor(selected);

            scroller.Animate((x, t) => x.horizontalNormalizedPosition = Mathf.LerpUnclamped(from, to, t), centeringSpeed, centeringCurve);
        }

        /// <summary>
        /// Converts an item's x position into a horizontalNormalizedPosition for the scroller. For
        /// example, item width 200 and left padding 20 give centerOffset 120; an anchored x of 620
        /// gives 500, and a container width of 2240 gives a range of 2000, so the result is 0.25.
        /// </summary>
        public float GetScrollPositionFor(CarouselItem item)
        {
            float centerOffset = item.transform.sizeDelta.x * 0.5f + itemContainer.padding.left;
            float itemCenter = item.transform.anchoredPosition.x - centerOffset;
            float containerRange = ((RectTransform)itemContainer.transform).sizeDelta.x - (centerOffset * 2f);
            float normalizedPosition = itemCenter / containerRange;
            return normalizedPosition;
        }

        /// <summary>
        /// Without StartFromScratch the existing items only re-read their serving and rules; with
        /// it the whole view transitions out and then back in.
        /// </summary>
        private void OnPizzaReset(PizzaModel model, ResetOptions options)
        {
            if (options.HasFlag(ResetOptions.StartFromScratch) == false)
            {
                RefreshItems();
                return;
            }

            TransitionOut().Done(() =>
            {
                TransitionIn();
            });
        }

        /// <summary>
        /// ResetItem fetches a fresh serving and rules from the model, since the reset may have
        /// replaced them.
        /// </summary>
        private void RefreshItems()
        {
            foreach (var item in crustItems)
            {
                item.ResetItem();
            }

            foreach (var item in sauceItems)
            {
                item.ResetItem();
            }

            foreach (var item in toppingItems)
            {
                item.ResetItem();
            }

            foreach (var item in postBakeSauceItems)
            {
                item.ResetItem();
            }
        }

        /// <summary>
        /// Called by items after the model's crust changes, so every crust tile updates its
        /// quantity and buttons.
        /// </summary>
        public void RefreshCrusts()
        {
            foreach (var item in crustItems)
            {
                item.Refresh();
            }
        }

        public void RefreshSauces()
        {
            foreach (var item in sauceItems)
            {
                item.Refresh();
            }
        }

        public void RefreshToppings()
        {
            foreach (var item in toppingItems)
            {
                item.Refresh();
            }
        }

        public void RefreshPostBakeSauces()
        {
            foreach (var item in postBakeSauceItems)
            {
                item.Refresh();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            scroller.OnDrag(eventData);
        }

        /// <summary>
        /// Starting a scroll drag deselects first, so no item keeps its controls open while the
        /// strip moves.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            Deselect();
            scroller.OnBeginDrag(eventData);
        }

        /// <summary>
        /// Locks the carousel and hands back the unlock action; the caller keeps it and invokes it
        /// when its drag ends.
        /// </summary>
        public Action Lock()
        {
            IsLocked = true;
            return () => Unlock();
        }

        private void Unlock()
        {
            IsLocked = false;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            scroller.OnEndDrag(eventData);
        }

        /// <summary>
        /// Items call this on pointer down so leftover inertia stops under the finger.
        /// </summary>
        internal void StopMovement()
        {
            scroller.StopMovement();
        }

        /// <summary>
        /// Finds the item whose world x is closest to centreX and returns its section: 0 crust, 1
        /// sauce, 2 topping, 3 post-bake sauce. An empty carousel returns 0, and on equal distances
        /// the earlier item wins because the comparison is strict.
        /// </summary>
        public int GetSectionIndexForCentreItem(float centreX)
        {
            if (this.allItems.Count == 0)
                return 0;

            CarouselItem minItem = null;
            float minDist = float.PositiveInfinity;
            float itemDist = 0f;
            foreach (CarouselItem item in this.allItems)
            {
                itemDist = Mathf.Abs(centreX - item.transform.position.x);
                if (itemDist < minDist)
                {
                    minItem = item;
                    minDist = itemDist;
                }
            }

            if (this.crustItems.Contains(minItem))
                return 0;

            if (this.sauceItems.Contains(minItem))
                return 1;

            if (this.toppingItems.Contains(minItem))
                return 2;

            if (this.postBakeSauceItems.Contains(minItem))
                return 3;

            return 0;
        }
    }
}
