/*
 * Renders a pizza model as spawned child objects and animates the change whenever the model's
 * crust, sauce or toppings change. Every model change runs OnPizzaChanged, which updates global
 * cheese shader values, fires one-shot effects, builds a target state with the crust's implicit
 * toppings folded in, and starts DoTransition. DoTransition merges overlapping requests: each
 * request records the latest target, and a running pass picks that target up when it finishes. A
 * crust change rebuilds everything through DoFullTransition; otherwise DoSauceTransition swaps the
 * sauce object and DoToppingTransition adds and removes only the difference. All spawned pieces
 * live in allObjects, which removal, child ordering and resets rely on.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Zenject;

public class PizzaView : MonoBehaviour
{
    /// <summary>
    /// Injected by Zenject and used for every WaitForPizzaComponent lookup and for the crust's
    /// implicit-topping lookup, so it must be bound before Init runs.
    /// </summary>
    [Inject] AssetService assetService;

    /// <summary>
    /// Model passed to Init; it is null until then, which is why OnEnable checks it before
    /// rebuilding.
    /// </summary>
    PizzaModel pizzaModel;

    /// <summary>
    /// Latest requested state. DoTransition overwrites it on every request, even while another pass
    /// is running, and compares it with endState when a pass finishes to decide whether to run
    /// again.
    /// </summary>
    public PizzaComponentState targetState = new PizzaComponentState();
    /// <summary>
    /// State the spawned objects currently show. It is set only after a pass completes, and it is
    /// replaced by an empty state on reset.
    /// </summary>
    private PizzaComponentState currentState = new PizzaComponentState();
    /// <summary>
    /// Snapshot of targetState taken when a pass starts. The sub-coroutines read this instead of
    /// targetState, so requests that arrive mid-pass do not change what is being built.
    /// </summary>
    private PizzaComponentState endState = new PizzaComponentState();


    /// <summary>
    /// Multicast delegate. DoTransition appends each caller's callback, and the whole chain is
    /// invoked and then cleared once the view settles on the target or is reset.
    /// </summary>
    private System.Action TransitionCompleteCallback;

    /// <summary>
    /// Delay in seconds after toppings are spawned before every Rigidbody is made kinematic.
    /// </summary>
    public float waitBetweenSpawns = 0.1f;
    public float heightBetweenSpawns = 0.01f;
    /// <summary>
    /// Local Y for fixed toppings, and the fallback height for bucket and flake toppings when their
    /// downward raycast hits nothing.
    /// </summary>
    public float fixedIngedientHeight = 0.006f;

    /// <summary>
    /// Durations of the scale-up animations in a full rebuild. The coroutine waits the whole base
    /// time but only half of the sauce and cheese times, so each next layer starts while the
    /// previous one is still growing.
    /// </summary>
    [SerializeField] private float baseTransitionTime = 0.15f;
    [SerializeField] private float sauceTransitionTime = 0.15f;
    [SerializeField] private float cheeseTransitionTime = 0.15f;

    /// <summary>
    /// Pushed to the global _CheeseTex and _CheeseNormal shader slots whenever the pizza has any
    /// cheese, and replaced with null when it has none.
    /// </summary>
    [SerializeField] private Texture mozzarellaCheeseTexture;
    [SerializeField] private Texture mozzarellaCheeseNormal;

    /// <summary>
    /// Each animator receives its Play trigger from DoEasterEggs, at most once while the matching
    /// model flag stays set.
    /// </summary>
    [SerializeField] private Animator avocadoAnimator;
    [SerializeField] private Animator baconAnimator;
    [SerializeField] private Animator pineappleAnimator;
    /// <summary>
    /// Fire plays for chilli once per flag. Steam and fog are switched on when a crust is built and
    /// off when the old base is scaled away.
    /// </summary>
    [SerializeField] private ParticleSystem fireParticles;
    [SerializeField] private ParticleSystem steamParticles;
    [SerializeField] private FogOverlay fogOverlay;

    /// <summary>
    /// First renderer found under the most recently built crust; it stays null until a full rebuild
    /// succeeds in creating one.
    /// </summary>
    private Renderer crustRenderer;

    /// <summary>
    /// True only after a crust has been built and Unity reports that renderer as visible to some
    /// camera.
    /// </summary>
    public bool IsCrustBeingRendered
    {
        get { return crustRenderer != null && crustRenderer.isVisible; }
    }

    /// <summary>
    /// Binds the view to a model. It builds the pizza from the model's current contents, then
    /// subscribes so that crust, sauce and topping events all rebuild through the same
    /// OnPizzaChanged path.
    /// </summary>
    public void Init(PizzaModel pizzaModel)
    {
        this.pizzaModel = pizzaModel;
        // Runs before the subscriptions, so the first build does not depend on an event firing.
        OnPizzaChanged(pizzaModel);
        pizzaModel.CrustChanged += PizzaModel_OnCrustChanged;
        pizzaModel.SauceChanged += PizzaModel_OnSauceChanged;
        pizzaModel.ToppingChanged += PizzaModel_OnToppingChanged;
    }

    /// <summary>
    /// Shows or hides the pizza pieces without destroying them. Only renderers present now are
    /// affected, so pieces spawned later keep their prefab's setting, and the parameterless
    /// GetComponentsInChildren skips inactive children.
    /// </summary>
    public void ConfigurePizzaRenderers(bool enabled)
    {
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            renderer.enabled = enabled;
        }
    }

    /// <summary>
    /// Counts cheese by summing the quantities of CHEESE and CHVEGAN toppings. It then sets global
    /// shader properties, so every material that reads them reacts, not just this pizza's.
    /// </summary>
    private void UpdateCheese(PizzaModel obj)
    {
        var cheeseCnt = 0;

        foreach (var topping in obj.CurrentToppings)
        {
            if (topping.ComponentCode == "CHEESE" || topping.ComponentCode == "CHVEGAN")
            {
                cheeseCnt += topping.Quantity;
            }
        }

        // Alpha rises by 0.4 per unit with no clamp here: one cheese gives 0.4, two give 0.8 and
        // three give 1.2. Implicit crust toppings are added later in OnPizzaChanged, so they are
        // not counted.
        Shader.SetGlobalFloat("_CheeseAlpha", cheeseCnt * 0.4f);
        Shader.SetGlobalTexture("_CheeseTex", cheeseCnt > 0 ? mozzarellaCheeseTexture : null);
        Shader.SetGlobalTexture("_CheeseNormal", cheeseCnt > 0 ? mozzarellaCheeseNormal : null);
    }

    /// <summary>
    /// Plays each special effect once. The model's flag is checked first and set afterwards, so
    /// later changes that still contain the topping do not replay it. Codes other than the four
    /// listed are ignored.
    /// </summary>
    private void DoEasterEggs(PizzaModel obj)
    {
        foreach (var topping in obj.CurrentToppings)
        {
            switch (topping.ComponentCode)
            {
                case "AVOCADO":
                    if (!obj.HasEasterEggFlag(PizzaModel.EasterEggFlags.Avocado))
                    {
                        avocadoAnimator.SetTrigger("Play");
                        obj.SetEasterEggFlag(PizzaModel.EasterEggFlags.Avocado, true);
                    }
                    break;
                case "BACNRASH":
                    if (!obj.HasEasterEggFlag(PizzaModel.EasterEggFlags.Bacon))
                    {
                        baconAnimator.SetTrigger("Play");
                        obj.SetEasterEggFlag(PizzaModel.EasterEggFlags.Bacon, true);
                    }
                    break;
                case "PINEAPPL":
                    if (!obj.HasEasterEggFlag(PizzaModel.EasterEggFlags.Pineapple))
                    {
                        pineappleAnimator.SetTrigger("Play");
                        obj.SetEasterEggFlag(PizzaModel.EasterEggFlags.Pineapple, true);
                    }
                    break;
                case "CHILLI":
                    if (!obj.HasEasterEggFlag(PizzaModel.EasterEggFlags.Fire))
                    {
                        fireParticles.Play();
                        obj.SetEasterEggFlag(PizzaModel.EasterEggFlags.Fire, true);
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// All three model events share one path, so any change rebuilds the whole target state rather
    /// than only the part that changed.
    /// </summary>
    private void PizzaModel_OnToppingChanged(PizzaModel obj)
    {
        OnPizzaChanged(obj);
    }

    private void PizzaModel_OnSauceChanged(PizzaModel obj)
    {
        OnPizzaChanged(obj);
    }

    private void PizzaModel_OnCrustChanged(PizzaModel obj)
    {
        OnPizzaChanged(obj);
    }

    /// <summary>
    /// On activation, clears whatever was left and, if a model is bound, rebuilds it. The rebuild
    /// therefore recreates every piece instead of diffing against old ones.
    /// </summary>
    private void OnEnable()
    {
        ResetPizza();
        if (pizzaModel != null)
            OnPizzaChanged(pizzaModel);
    }

    /// <summary>
    /// Clearing on disable means pieces and pending callbacks do not survive a hidden period;
    /// OnEnable builds them again.
    /// </summary>
    private void OnDisable()
    {
        ResetPizza();
    }

    /// <summary>
    /// Destroys every spawned piece and empties currentState, so the next transition sees
    /// everything as changed and builds from scratch. A deactivation stops a running transition,
    /// so it no longer counts as transitioning.
    /// </summary>
    private void ResetPizza()
    {
        // Destroy only takes effect at the end of the frame, but the list is cleared right away,
        // so nothing later in this frame finds the old pieces through allObjects.
        foreach (var entry in allObjects)
        {
            GameObject.Destroy(entry.gameObject);
        }

        allObjects.Clear();

        StopCoroutine("DoTransition");
        isTransitioning = false;
        currentState = new PizzaComponentState();

        // Pending callbacks still run, so callers waiting on a transition are released even though
        // it was cut short.
        if (TransitionCompleteCallback != null)
        {
            TransitionCompleteCallback();
            TransitionCompleteCallback = null;
        }
    }

    /// <summary>
    /// Index into sauceEulers for topping-sauce rotation. OnPizzaChanged resets it to 0, and
    /// DoToppingTransition sets it to the number of topping sauces already present.
    /// </summary>
    int sauceRotationIndex = 0;

    /// <summary>
    /// Eight fixed yaw angles, 45 degrees apart. Indexes wrap with modulo, so the ninth sauce
    /// reuses 0 degrees.
    /// </summary>
    int[] sauceEulers = new int[8] { 0, 45, 90, 135, 180, 225, 270, 315 };

    /// <summary>
    /// Turns the model's current contents into a new state and hands it to DoTransition. Each
    /// topping entry is rebuilt with the copy constructor instead of sharing the model's list.
    /// </summary>
    private void OnPizzaChanged(PizzaModel pizzaModel)
    {
        // A full rebuild places topping sauces starting from the first angle in sauceEulers.
        sauceRotationIndex = 0;

        // check for easter eggs:
        UpdateCheese(pizzaModel);
        // The shader and effect updates run on every change, even when the GameObject is inactive
        // and no transition starts.
        DoEasterEggs(pizzaModel);

        // create new target state:
        List<Topping> toppings = new List<Topping>();
        foreach (var topping in pizzaModel.CurrentToppings)
        {
            toppings.Add(new Topping(topping));
        }

        // A crust component can list codes in ImplicitAdd, and each listed code adds one unit.
        // Example: the toppings hold CHEESE x1 and the crust lists CHEESE, so the state gets
        // CHEESE x2. A code not already present is appended with quantity 1, and a code listed
        // twice adds two.
        var pizzaBase = assetService.GetPizzaComponent(pizzaModel.CurrentCrust.ComponentCode);
        if (pizzaBase != null && pizzaBase.ImplicitAdd.Count > 0)
        {
            foreach (var code in pizzaBase.ImplicitAdd)
            {
                var index = toppings.FindIndex(t => t.ComponentCode == code);
                if (index >= 0)
                {
                    var quantity = toppings[index].Quantity;
                    toppings[index] = new Topping() { ComponentCode = code, Quantity = quantity + 1 };
                }
                else
                {
                    toppings.Add(new Topping() { ComponentCode = code, Quantity = 1 });
                }
            }
        }

        // Coroutines can only be started on an active object. When the object is inactive nothing
        // starts here, and OnEnable rebuilds from the model later.
        if (gameObject.activeSelf)
        {
            var newState = new PizzaComponentState()
            {
                crust = new Topping(pizzaModel.CurrentCrust),
                sauce = new Topping(pizzaModel.CurrentSauce),
                toppings = toppings
            };

            // The empty callback still joins the callback chain. DoTransition returns at once if
            // another pass is running, and that pass picks up the new targetState.
            StartCoroutine(DoTransition(newState, () => { }));
        }
    }

    public bool IsTransitioning
    {
        get
        {
            return isTransitioning;
        }
    }

    /// <summary>
    /// Runs one transition pass and keeps overlapping requests from running at the same time.
    /// Example: three model changes arrive during a pass. Each overwrites targetState and exits
    /// early. When the pass ends, targetState differs from endState, so one more pass runs straight
    /// to the newest state instead of three.
    /// </summary>
    System.Collections.IEnumerator DoTransition(PizzaComponentState newState, System.Action OnComplete = null)
    {
        targetState.CopyFrom(newState);

        if (OnComplete != null)
            TransitionCompleteCallback += OnComplete;

        // A pass is already running. Its end check compares targetState with endState and starts
        // the follow-up pass.
        if (isTransitioning == true)
        {
            yield break;
        }

        // There is nothing to change, so waiting callbacks are released now, since no pass will
        // run to release them.
        if (newState.Equals(currentState))
        {
            if (TransitionCompleteCallback != null)
            {
                TransitionCompleteCallback();
                TransitionCompleteCallback = null;
            }
            yield break;
        }

        isTransitioning = true;
        // Freezes what this pass will build, because targetState can keep changing while the
        // sub-coroutines yield.
        endState.CopyFrom(targetState);

        // A crust change rebuilds every layer. Otherwise only the sauce swap (if the sauce
        // differs) and then the topping diff run, in that order, so the sauce is back in
        // allObjects before the topping pass looks up its child position.
        if (currentState.crust != endState.crust)
        {
            StopCoroutine(DoFullTransition());
            yield return StartCoroutine(DoFullTransition());
        }
        else
        {
            if (currentState.sauce != endState.sauce)
            {
                StopCoroutine(DoSauceTransition());
                yield return StartCoroutine(DoSauceTransition());
            }

            StopCoroutine(DoToppingTransition());
            yield return StartCoroutine(DoToppingTransition());
        }

        // currentState is recorded only after every sub-coroutine of the pass has finished.
        currentState.CopyFrom(endState);
        isTransitioning = false;

        // Requests that arrived during the pass left targetState ahead of endState. The follow-up
        // pass starts without its own callback, because the pending ones are still queued in
        // TransitionCompleteCallback.
        if (!targetState.Equals(endState))
        {
            StartCoroutine(DoTransition(targetState));
        }
        else
        {
            if (TransitionCompleteCallback != null)
            {
                TransitionCompleteCallback();
                TransitionCompleteCallback = null;
            }
        }
    }

    /// <summary>
    /// Swaps the single Sauce object in place, keeping its list position and child order so the
    /// layers after it stay in order. The first yield delays the swap by one frame.
    /// </summary>
    System.Collections.IEnumerator DoSauceTransition()
    {
        yield return null;

        // With an existing sauce, its slot is reused. Without one, the new sauce goes right after
        // the Base entry, both in allObjects and among the children, which assumes a Base entry
        // exists.
        int siblingIndex = -1;
        int index = allObjects.FindIndex(x => x.component.SpawnType == ComponentType.Sauce);
        if (index >= 0)
        {
            siblingIndex = allObjects[index].gameObject.transform.GetSiblingIndex();
            GameObject.Destroy(allObjects[index].gameObject);
            allObjects.RemoveAt(index);
        }
        else
        {
            index = allObjects.FindIndex(x => x.component.SpawnType == ComponentType.Base);
            siblingIndex = allObjects[index].gameObject.transform.GetSiblingIndex() + 1;
            index++;
        }

        // The component lookup is awaited, and the loaded component is read from the wait object
        // afterwards; it may be null.
        WaitForPizzaComponent wait = new WaitForPizzaComponent(allObjects, assetService, endState.sauce.ComponentCode);
        yield return wait;
        var sauce = wait.component;

        // The old sauce has already been destroyed at this point, so a failed load leaves the
        // pizza with no sauce object while the pass still completes.
        if (sauce == null || sauce.prefabs.Count == 0 || sauce.prefabs[0] == null)
        {
            Debug.LogErrorFormat("Unable to add sauce '{0}', check there is a component with a prefab", endState.sauce.ComponentCode);
            yield break;
        }

        // Instantiated as the last child. It is moved into the reserved slot below only when that
        // slot is not at the end of the list.
        var so = GameObject.Instantiate(sauce.prefabs[0].gameObject, transform);

        ToppingReference tref = new ToppingReference()
        {
            gameObject = so,
            component = sauce
        };

        // An index at or past the end means the sauce belongs last, which is where Instantiate
        // already put it.
        if (index >= allObjects.Count)
        {
            allObjects.Add(tref);
        }
        else
        {
            so.transform.SetSiblingIndex(siblingIndex);
            allObjects.Insert(index, tref);
        }
    }

    /// <summary>
    /// Moves the pizza from currentState to endState by diffing toppings. It removes pieces first,
    /// then adds new ones in a fixed layer order: cheese, fixed, physics (then frozen), bucket,
    /// topping sauce (followed by a refresh of every sauce), and flake. Bucket and flake pieces
    /// raycast downward for their height, so they rest on whatever the earlier layers placed.
    /// </summary>
    System.Collections.IEnumerator DoToppingTransition()
    {
        List<ToppingChange> toAdd = new List<ToppingChange>();
        List<ToppingChange> toRemove = new List<ToppingChange>();

        // First pass, over the current toppings. A topping missing from the target is removed down
        // to zero, and one whose target quantity is lower is removed down to that quantity.
        foreach (var topping in currentState.toppings)
        {
            var objToTarget = endState.toppings.Find(t => t.ComponentCode == topping.ComponentCode);
            // List.Find returns the default value when nothing matches, so equality with
            // default(Topping) marks a topping that is absent from the target.
            if (objToTarget == default(Topping))
            {
                // item deleting!! 
                toRemove.Add(new ToppingChange()
                {
                    current = new Topping() { ComponentCode = topping.ComponentCode, Quantity = topping.Quantity },
                    target = new Topping() { ComponentCode = topping.ComponentCode, Quantity = 0 }
                });
            }
            else
            {
                if (objToTarget.Quantity < topping.Quantity) // Fewer by target
                {
                    // adjusting existing items
                    toRemove.Add(new ToppingChange()
                    {
                        current = new Topping() { ComponentCode = topping.ComponentCode, Quantity = topping.Quantity },
                        target = new Topping() { ComponentCode = objToTarget.ComponentCode, Quantity = objToTarget.Quantity }
                    });
                }
            }
        }

        // Second pass, over the target toppings. A new code is added from zero. A code whose
        // quantity grows is queued for removal to zero and then re-added from zero to the full
        // target, so the whole topping is spread out again. Example: PEPPER x1 going to x2 gives a
        // removal from 2 to 0 and an addition from 0 to 2.
        foreach (var topping in endState.toppings)
        {
            var objToCurrent = currentState.toppings.Find(t => t.ComponentCode == topping.ComponentCode);
            if (objToCurrent == default(Topping))
            {
                // item adding
                toAdd.Add(new ToppingChange()
                {
                    current = new Topping() { ComponentCode = topping.ComponentCode, Quantity = 0 },
                    target = new Topping() { ComponentCode = topping.ComponentCode, Quantity = topping.Quantity }
                });
            }
            else
            {
                // adding to current!! set base back to 0
                if (objToCurrent.Quantity < topping.Quantity)
                {
                    // remove at an older quatity 
                    toRemove.Add(new ToppingChange()
                    {
                        current = new Topping() { ComponentCode = topping.ComponentCode, Quantity = topping.Quantity },
                        target = new Topping() { ComponentCode = topping.ComponentCode, Quantity = 0 }
                    });

                    // adding it back with target quantity                    
                    toAdd.Add(new ToppingChange()
                    {
                        current = new Topping() { ComponentCode = objToCurrent.ComponentCode, Quantity = 0 },
                        target = new Topping() { ComponentCode = topping.ComponentCode, Quantity = topping.Quantity }
                    });
                }
            }
        }

        // An unchanged topping list ends the coroutine here, which is what happens on a sauce-only
        // change.
        if (toAdd.Count == 0 && toRemove.Count == 0)
        {
            yield break;
        }


        // Shrink time in seconds for the DOTween removal animation.
        float scaleTime = 0.1f;
        foreach (var topping in toRemove)
        {
            // Pieces are matched by component code, ignoring case. If no spawned piece has that
            // code, there is nothing to remove and the entry is skipped.
            var reference = allObjects.Find(t => t.component.ComponentCode.Equals(topping.current.ComponentCode, System.StringComparison.OrdinalIgnoreCase));
            var component = reference != null ? reference.component : null;

            if (component == null)
                continue;

            // Topping sauces spawn one object per unit of quantity, so the raw difference is used
            // for them. Every other type converts quantities to spawn counts through
            // ToppingComponent first. The count can exceed the pieces present, because the re-add
            // case uses the new quantity as current; the index check below makes the extra
            // iterations do nothing.
            int removeCount = topping.current.Quantity - topping.target.Quantity;

            if (component.SpawnType != ComponentType.ToppingSauce)
            {
                var currentToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.current };
                var targetToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.target };

                removeCount = currentToppingComponent.SpawnCount - targetToppingComponent.SpawnCount;
            }

            // remove number
            for (int i = 0; i < removeCount; i++)
            {
                // FindLastIndex picks the most recently added piece with that code each time.
                var index = allObjects.FindLastIndex(t => t.component.ComponentCode.Equals(topping.current.ComponentCode, System.StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    var obj = allObjects[index].gameObject;
                    // Taken out of the list immediately, so later lookups in this pass skip it
                    // even though the object lives on until it is destroyed.
                    allObjects.RemoveAt(index);
                    // Cheese is destroyed at once. Other pieces shrink to zero over scaleTime and
                    // are destroyed by the tween's completion callback.
                    if (component.SpawnType == ComponentType.Cheese)
                    {
                        GameObject.Destroy(obj);
                    }
                    else
                    {
                        obj.transform.DOScale(0, scaleTime).OnComplete(() => GameObject.Destroy(obj));
                    }
                }
            }
        }

        // Target child position for new cheese: just after the sauce, or just after the base when
        // there is no sauce. This expects one of the two to be present.
        int cheeseSiblingIndex = -1;
        var tref = allObjects.Find(t => t.component.SpawnType == ComponentType.Sauce);
        if (tref != null)
        {
            cheeseSiblingIndex = tref.gameObject.transform.GetSiblingIndex() + 1;
        }
        else
        {
            tref = allObjects.Find(t => t.component.SpawnType == ComponentType.Base);
            cheeseSiblingIndex = tref.gameObject.transform.GetSiblingIndex() + 1;
        }

        // This pass and each later pass reload the component for every added topping and filter by
        // spawn type, so a topping is spawned in at most one pass. This pass handles Cheese only.
        foreach (var topping in toAdd)
        {
            // Load component!
            WaitForPizzaComponent wait = new WaitForPizzaComponent(allObjects, assetService, topping.current.ComponentCode);
            yield return wait;
            var component = wait.component;

            // LOOK FOR CHEESE FIRST!!!!!!!!
            if (component == null || component.SpawnType != ComponentType.Cheese)
                continue;

            if (component == null || component.prefabs.Count == 0 || component.prefabs[0] == null)
            {
                Debug.LogErrorFormat("Unable to add topping '{0}'. Check there is a component with a prefab", topping.target.ComponentCode);
                continue;
            }

            var currentToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.current };
            var targetToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.target };
            int spawnCount = targetToppingComponent.SpawnCount - currentToppingComponent.SpawnCount;

            for (int i = 0; i < spawnCount; i++)
            {

                var go = GameObject.Instantiate(component.prefabs[0], transform).gameObject;
                // New children are appended last. Any child whose index is past the reserved slot
                // is moved into it, so cheese sits directly after the sauce among the children.
                if (cheeseSiblingIndex < go.transform.GetSiblingIndex())
                {
                    go.transform.SetSiblingIndex(cheeseSiblingIndex);
                }
                allObjects.Add(new ToppingReference() { gameObject = go, component = component });
            }
        }

        // Pieces spawned per frame in the batched loops; the coroutine yields one frame after each
        // batch. Example: 20 pieces spawn as 8, 8 and 4 over three frames.
        int spoolFast = 8;
        // Positions already used in the current layer, passed to FindPosition. The list is cleared
        // between layers, so only pieces of the same layer are passed.
        List<Vector2> points = new List<Vector2>();

        foreach (var topping in toAdd)
        {

            // Load component!
            WaitForPizzaComponent wait = new WaitForPizzaComponent(allObjects, assetService, topping.current.ComponentCode);
            yield return wait;
            var component = wait.component;

            if (component == null || component.prefabs.Count == 0 || component.prefabs[0] == null)
            {
                Debug.LogErrorFormat("Unable to add topping '{0}'. Check there is a component with a prefab", topping.target.ComponentCode);
                continue;
            }
            if (component.SpawnType != ComponentType.ToppingFixed)
                continue;


            var currentToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.current };
            var targetToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.target };
            int spawnCount = targetToppingComponent.SpawnCount - currentToppingComponent.SpawnCount;
            float spawnClearance = component.SpawnClearance;
            DistributionType distroType = component.DistributionType;



            // The inner loop advances i together with fastii, so a prefab that fails to load still
            // uses up one spawn slot.
            for (int i = 0; i < spawnCount;)
            {
                for (int fastii = 0; fastii < spoolFast && i < spawnCount; fastii++, i++)
                {

                    var prefab = targetToppingComponent.GetRandomPrefab();
                    if (prefab == null)
                    {
                        Debug.LogErrorFormat("Unable to get prefab for {0}", topping.target.ComponentCode);
                        continue;
                    }

                    // Keeps the prefab's tilt but picks a random yaw, so repeated pieces do not
                    // all face the same way.
                    Vector3 rot = prefab.transform.rotation.eulerAngles;
                    Vector3 spawnRotation = new Vector3(rot.x, UnityEngine.Random.Range(0f, 360f), rot.z);

                    // Find spawn point
                    Vector2 pos = DistributionUtils.FindPosition(distroType, 100, pizzaRadius * (1 - spawnClearance), points, i + currentToppingComponent.SpawnCount, targetToppingComponent.SpawnCount, angleOffset);

                    // The index passed to FindPosition continues from the pieces already present:
                    // i plus the current spawn count, out of the target total. The radius shrinks
                    // by the clearance fraction; for example, radius 0.125 with clearance 0.2
                    // gives 0.1.
                    points.Add(pos);

                    // Create in-world placement
                    Vector3 itemWorldPos = transform.TransformPoint(new Vector3(pos.x, fixedIngedientHeight, pos.y));
                    GameObject go = GameObject.Instantiate(prefab, itemWorldPos, Quaternion.Euler(spawnRotation), transform);
                    // Uniform random scale between the component's MinScale and MaxScale.
                    go.transform.localScale = Vector3.one * UnityEngine.Random.Range(component.MinScale, component.MaxScale);
                    allObjects.Add(new ToppingReference() { gameObject = go, component = component });
                }
                yield return null;
            }

            // Each layer shifts the angle passed to FindPosition by 10. angleOffset is a field, so
            // it keeps growing across layers and across transitions.
            angleOffset += 10;
        }

        points.Clear();
        // Physics toppings start 0.02 above the origin in local space, higher than fixed pieces.
        float height = 0.02f;

        foreach (var topping in toAdd)
        {

            // Load component!
            WaitForPizzaComponent wait = new WaitForPizzaComponent(allObjects, assetService, topping.current.ComponentCode);
            yield return wait;
            var component = wait.component;

            if (component == null || component.prefabs.Count == 0 || component.prefabs[0] == null)
            {
                Debug.LogErrorFormat("Unable to add topping '{0}'. Check there is a component with a prefab", topping.target.ComponentCode);
                continue;
            }
            if (component.SpawnType != ComponentType.ToppingPhysics)
                continue;


            var currentToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.current };
            var targetToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.target };
            int spawnCount = targetToppingComponent.SpawnCount - currentToppingComponent.SpawnCount;
            float spawnClearance = component.SpawnClearance;
            DistributionType distroType = component.DistributionType;

            for (int i = 0; i < spawnCount;)
            {
                for (int fastii = 0; fastii < spoolFast && i < spawnCount; fastii++, i++)
                {


                    var prefab = targetToppingComponent.GetRandomPrefab();
                    if (prefab == null)
                    {
                        Debug.LogErrorFormat("Unable to get prefab for {0}", topping.target.ComponentCode);
                        continue;
                    }

                    Vector3 rot = prefab.transform.rotation.eulerAngles;
                    Vector3 spawnRotation = new Vector3(rot.x, UnityEngine.Random.Range(0f, 360f), rot.z);

                    // Find spawn point
                    Vector2 pos = DistributionUtils.FindPosition(distroType, 100, pizzaRadius * (1 - spawnClearance), points, i + currentToppingComponent.SpawnCount, targetToppingComponent.SpawnCount, angleOffset);

                    points.Add(pos);

                    // Create in-world placement
                    Vector3 itemWorldPos = transform.TransformPoint(new Vector3(pos.x, height, pos.y));
                    GameObject go = GameObject.Instantiate(prefab, itemWorldPos, Quaternion.Euler(spawnRotation), transform);
                    go.transform.localScale = Vector3.one * UnityEngine.Random.Range(component.MinScale, component.MaxScale);
                    allObjects.Add(new ToppingReference() { gameObject = go, component = component });
                }
                yield return null;

            }
            angleOffset += 10;
        }

        // After waitBetweenSpawns seconds, every piece with a Rigidbody, old or new, becomes
        // kinematic. Any piece whose up axis points downward is flipped upright.
        yield return new WaitForSeconds(waitBetweenSpawns);
        foreach (var obj in allObjects)
        {
            Rigidbody rb = obj.gameObject.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = true;
                Transform xform = obj.gameObject.transform;
                if (Vector3.Dot(Vector3.up, xform.up) < 0)
                {
                    xform.up = -xform.up;
                }
            }
        }

        points.Clear();

        foreach (var topping in toAdd)
        {
            // Load component!
            WaitForPizzaComponent wait = new WaitForPizzaComponent(allObjects, assetService, topping.current.ComponentCode);
            yield return wait;
            var component = wait.component;

            if (component == null || component.prefabs.Count == 0 || component.prefabs[0] == null)
            {
                Debug.LogErrorFormat("Unable to add topping '{0}'. Check there is a component with a prefab", topping.target.ComponentCode);
                continue;
            }
            if (component.SpawnType != ComponentType.ToppingFixedBucket)
                continue;


            var currentToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.current };
            var targetToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.target };
            int spawnCount = targetToppingComponent.SpawnCount - currentToppingComponent.SpawnCount;
            float spawnClearance = component.SpawnClearance;
            DistributionType distroType = component.DistributionType;

            for (int i = 0; i < spawnCount;)
            {
                for (int fastii = 0; fastii < spoolFast && i < spawnCount; fastii++, i++)
                {

                    var prefab = targetToppingComponent.GetRandomPrefab();
                    if (prefab == null)
                    {
                        Debug.LogErrorFormat("Unable to get prefab for {0}", topping.target.ComponentCode);
                        continue;
                    }

                    Vector3 rot = prefab.transform.rotation.eulerAngles;
                    Vector3 spawnRotation = new Vector3(rot.x, UnityEngine.Random.Range(0f, 360f), rot.z);

                    // Find spawn point
                    Vector2 pos = DistributionUtils.FindPosition(distroType, 100, pizzaRadius * (1 - spawnClearance), points, i + currentToppingComponent.SpawnCount, targetToppingComponent.SpawnCount, angleOffset);

                    points.Add(pos);

                    // Create in-world placement
                    float placementHeight = fixedIngedientHeight;
                    RaycastHit hit;
                    // A bucket piece takes its height from a ray cast down from y 0.5 over the
                    // point, up to 0.5 long, and rests 0.001 above whatever the ray hits; a miss
                    // falls back to fixedIngedientHeight.
                    if (Physics.Raycast(new Vector3(pos.x, 0.5f, pos.y), Vector3.down, out hit, 0.5f))
                    {
                        placementHeight = hit.point.y + 0.001f;
                    }

                    Vector3 itemWorldPos = transform.TransformPoint(new Vector3(pos.x, placementHeight, pos.y));
                    GameObject go = GameObject.Instantiate(prefab, itemWorldPos, Quaternion.Euler(spawnRotation), transform);
                    go.transform.localScale = Vector3.one * UnityEngine.Random.Range(component.MinScale, component.MaxScale);
                    allObjects.Add(new ToppingReference() { gameObject = go, component = component });

                }
                yield return null;
            }
            angleOffset += 10;
        }

        points.Clear();

        foreach (var topping in toAdd)
        {
            // Load component!
            WaitForPizzaComponent wait = new WaitForPizzaComponent(allObjects, assetService, topping.current.ComponentCode);
            yield return wait;
            var component = wait.component;

            if (component == null || component.prefabs.Count == 0 || component.prefabs[0] == null)
            {
                Debug.LogErrorFormat("Unable to add topping '{0}'. Check there is a component with a prefab", topping.target.ComponentCode);
                continue;
            }
            if (component.SpawnType != ComponentType.ToppingSauce)
                continue;

            // Continues the rotation sequence from the number of topping sauces already present.
            // Example: with two present, the next new sauce gets sauceEulers[2], 90 degrees, and
            // the one after that gets 135.
            sauceRotationIndex = allObjects.Where(a => a.component.SpawnType == ComponentType.ToppingSauce).Count();

            // Topping sauces use the raw quantity difference, one object per unit.
            int spawnCount = topping.target.Quantity - topping.current.Quantity;

            for (int i = 0; i < spawnCount; i++)
            {
                var go = GameObject.Instantiate(component.prefabs[0], transform).GetComponent<Sauce>();
                go.transform.eulerAngles = new Vector3(0, sauceEulers[((sauceRotationIndex) % sauceEulers.Length)]);
                // LayerMask is passed as its int value, along with the clearance.
                go.PlaceSauce((int)component.LayerMask, component.SpawnClearance);
                sauceRotationIndex++;
                allObjects.Add(new ToppingReference() { gameObject = go.gameObject, component = component });
            }
        }


        // Every topping sauce, old and new, is placed again and has its mesh rebuilt, so existing
        // sauces are refreshed against the pizza as it now stands.
        foreach (var obj in allObjects)
        {
            if (obj.component.SpawnType == ComponentType.ToppingSauce)
            {
                var sauce = obj.gameObject.GetComponent<Sauce>();
                sauce.UpdateSauce((int)obj.component.LayerMask, obj.component.SpawnClearance);
                sauce.RebuildMesh();
            }
        }



        points.Clear();

        // Flakes come last and raycast like bucket toppings, so they settle on the surface built
        // by all the earlier layers.
        foreach (var topping in toAdd)
        {

            // Load component!
            WaitForPizzaComponent wait = new WaitForPizzaComponent(allObjects, assetService, topping.current.ComponentCode);
            yield return wait;
            var component = wait.component;

            if (component == null || component.prefabs.Count == 0 || component.prefabs[0] == null)
            {
                Debug.LogErrorFormat("Unable to add topping '{0}'. Check there is a component with a prefab", topping.target.ComponentCode);
                continue;
            }
            if (component.SpawnType != ComponentType.ToppingFlake)
                continue;


            var currentToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.current };
            var targetToppingComponent = new ToppingComponent() { pizzaComponent = component, topping = topping.target };
            int spawnCount = targetToppingComponent.SpawnCount - currentToppingComponent.SpawnCount;
            float spawnClearance = component.SpawnClearance;
            DistributionType distroType = component.DistributionType;

            for (int i = 0; i < spawnCount;)
            {
                for (int fastii = 0; fastii < spoolFast && i < spawnCount; fastii++, i++)
                {

                    var prefab = targetToppingComponent.GetRandomPrefab();
                    if (prefab == null)
                    {
                        Debug.LogErrorFormat("Unable to get prefab for {0}", topping.target.ComponentCode);
                        continue;
                    }

                    Vector3 rot = prefab.transform.rotation.eulerAngles;
                    Vector3 spawnRotation = new Vector3(rot.x, UnityEngine.Random.Range(0f, 360f), rot.z);

                    // Find spawn point
                    Vector2 pos = DistributionUtils.FindPosition(distroType, 100, pizzaRadius * (1 - spawnClearance), points, i + currentToppingComponent.SpawnCount, targetToppingComponent.SpawnCount, angleOffset);

                    points.Add(pos);

                    // Create in-world placement
                    float placementHeight = fixedIngedientHeight;
                    RaycastHit hit;
                    if (Physics.Raycast(new Vector3(pos.x, 0.5f, pos.y), Vector3.down, out hit, 0.5f))
                    {
                        placementHeight = hit.point.y + 0.001f;
                    }

                    Vector3 itemWorldPos = transform.TransformPoint(new Vector3(pos.x, placementHeight, pos.y));
                    GameObject go = GameObject.Instantiate(prefab, itemWorldPos, Quaternion.Euler(spawnRotation), transform);
                    go.transform.localScale = Vector3.one * UnityEngine.Random.Range(component.MinScale, component.MaxScale);
                    allObjects.Add(new ToppingReference() { gameObject = go, component = component });

                }

                yield return null;

            }
            angleOffset += 10;
        }
    }

    /// <summary>
    /// Quantity pair for one diff entry: removals go from current down to target, and additions
    /// start at zero.
    /// </summary>
    struct ToppingChange
    {
        public Topping current;
        public Topping target;
    }

    /// <summary>
    /// Every spawned piece, paired with the component that made it. Order matters: the sauce swap
    /// uses list positions, removal takes the last match, and a full rebuild puts crust, sauce and
    /// cheese at the front.
    /// </summary>
    List<ToppingReference> allObjects = new List<ToppingReference>();

    /// <summary>
    /// Radius given to FindPosition before clearance is applied. Each successful full rebuild
    /// replaces it with the crust component's MaxScale.
    /// </summary>
    float pizzaRadius = 0.125f;
    float angleOffset = 0;

    /// <summary>
    /// Set for the length of a DoTransition pass; while it is true, new requests only update
    /// targetState.
    /// </summary>
    private bool isTransitioning = false;

    /// <summary>
    /// Rebuilds the pizza from scratch. It shrinks and destroys all pieces, then builds the crust,
    /// sauce, cheese and topping layers from endState in that order. DoTransition calls it only
    /// when the crusts differ, so changeBase is true on that path and every scale-up animation
    /// runs.
    /// </summary>
    private System.Collections.IEnumerator DoFullTransition()
    {


        // look for cheese
        var cheeseToppings = endState.toppings.Where(t => t.ComponentCode.ToLower() == "cheese");



        float moveTime = 0.1f;

        bool changeBase = currentState.crust != endState.crust;
        bool changeSauce = currentState.sauce != endState.sauce;
        // changeCheese is true when no topping is coded "cheese" in any letter case, so CHVEGAN on
        // its own counts as no cheese here.
        bool changeCheese = !cheeseToppings.Any();

        // Animate old Objects away that are being removed
        for (int i = allObjects.Count - 1; i >= 0; i--)
        {
            // The loop walks backwards and skips pieces whose layer is unchanged; with changeBase
            // true, no piece is skipped. It yields one frame every 10 indexes to spread out the
            // tween starts: 25 pieces yield at i = 20, 10 and 0.
            var ingredient = allObjects[i].gameObject;
            var objectType = allObjects[i].component.SpawnType;

            switch (objectType)
            {
                case ComponentType.Sauce:
                    if (!changeBase && !changeSauce)
                        continue;
                    break;
                case ComponentType.Base:
                    if (!changeBase)
                        continue;
                    // The old base takes the steam and fog with it; both come back once a new
                    // crust is built.
                    steamParticles.Stop();
                    fogOverlay.SetFogActive(false);
                    break;
                case ComponentType.Cheese:
                    if (!changeBase && !changeSauce && !changeCheese)
                        continue;
                    break;
                default:
                    break;
            }

            ingredient.transform.DOScale(0, moveTime);

            if (i % 10 == 0)
                yield return new WaitForEndOfFrame();
        }

        // Waits out the shrink, then destroys every piece, skipped or not, and clears the list.
        yield return new WaitForSeconds(moveTime);

        foreach (var c in allObjects)
        {
            GameObject.Destroy(c.gameObject);
        }

        allObjects.Clear();

        // Load Crust!
        WaitForPizzaComponent wait = new WaitForPizzaComponent(allObjects, assetService, endState.crust.ComponentCode);
        yield return wait;
        var crust = wait.component;


        if (crust == null || crust.prefabs.Count == 0 || crust.prefabs[0] == null)
        {
            Debug.LogErrorFormat("Unable to add crust '{0}', check there is a component with a prefab", endState.crust.ComponentCode);
        }
        else
        {
            // The crust's MaxScale becomes the pizza radius for all topping placement in this pass
            // and in later partial passes.
            pizzaRadius = crust.MaxScale;
            // Add up new crust
            var crustObject = GameObject.Instantiate(crust.prefabs[0].gameObject, transform);
            crustObject.transform.localPosition = Vector3.zero;
            // The crust grows from zero to the prefab's own scale on an ease-out curve, and the
            // Deploy trigger fires if the crust has an Animator.
            if (changeBase)
            {
                var from = Vector3.zero;
                var to = crustObject.transform.localScale;
                crustObject.transform.Animate(
                    (x, t) => { x.localScale = Vector3.Lerp(from, to, t); },
                    baseTransitionTime,
                    AlneRen.Unity.Utilities.Curves.EaseOut);

                var anim = crustObject.GetComponent<Animator>();
                if (anim != null)
                {
                    anim.SetTrigger("Deploy");
                }
                yield return new WaitForSeconds(baseTransitionTime);
            }

            // The crust prefab is expected to carry a TransitionComponent. The coroutine waits for
            // its Play to complete before recording the crust.
            yield return new WaitForAsync(crustObject.GetComponent<TransitionComponent>().Play());

            crustRenderer = crustObject.GetComponentInChildren<Renderer>();

            // Add crust to list of things we have for removal later on
            allObjects.Add(new ToppingReference()
            {
                gameObject = crustObject,
                component = crust
            });

            // Steam and fog run only while a crust exists.
            steamParticles.Play();
            fogOverlay.SetFogActive(true);
        }

        // Load new sauces
        wait = new WaitForPizzaComponent(allObjects, assetService, endState.sauce.ComponentCode);
        yield return wait;
        var sauce = wait.component;

        if (sauce == null || sauce.prefabs.Count == 0 || sauce.prefabs[0] == null)
        {
            Debug.LogErrorFormat("Unable to add sauce '{0}', check there is a component with a prefab", endState.sauce.ComponentCode);
        }
        else
        {
            // Create new sauces
            var sauceObject = GameObject.Instantiate(sauce.prefabs[0].gameObject, transform);
            // Added to allObjects right after the crust when one was built, which keeps the list
            // order crust, sauce, cheese.
            allObjects.Add(new ToppingReference() { gameObject = sauceObject, component = sauce });
            if (changeBase)
            {
                var from = Vector3.zero;
                var to = sauceObject.transform.localScale;
                sauceObject.transform.Animate(
                    (x, t) => { x.localScale = Vector3.Lerp(from, to, t); },
                    sauceTransitionTime,
                    AlneRen.Unity.Utilities.Curves.EaseOut);
                // Waiting only half the sauce time makes the cheese start while the sauce is still
                // growing.
                yield return new WaitForSeconds(sauceTransitionTime * 0.5f);
            }
        }

        // load up all the toppings
        var toppingComponents = new List<ToppingComponent>();
        // Loads every target topping's component up front. Missing ones are logged and left out of
        // all the layers below.
        foreach (var topping in endState.toppings)
        {
            // Load topping and check for errors
            wait = new WaitForPizzaComponent(allObjects, assetService, topping.ComponentCode);
            yield return wait;

            PizzaComponent component = wait.component;
            if (component != null)
            {
                toppingComponents.Add(new ToppingComponent() { pizzaComponent = component, topping = topping });
            }
            else
            {
                Debug.LogError("No pizza component (model) found for: " + topping.ComponentCode);
            }
        }

        // Only the first Cheese-type topping gets an object, and only one object whatever its
        // quantity. A missing or prefab-less cheese logs a warning, and the build continues
        // without it.
        var cheese = toppingComponents.Where(tc => tc.pizzaComponent.SpawnType == ComponentType.Cheese).FirstOrDefault();

        // Test for cheese
        if (cheese.pizzaComponent == null || cheese.pizzaComponent.prefabs.Count == 0 || cheese.pizzaComponent.prefabs[0] == null)
        {
            Debug.LogWarningFormat("Unable to add cheese '{0}', check there is a component with a prefab", cheese.topping.ComponentCode);
        }
        else
        {
            // Create new cheese
            var cheeseObj = GameObject.Instantiate(cheese.pizzaComponent.prefabs[0], transform).gameObject;
            allObjects.Add(new ToppingReference() { gameObject = cheeseObj, component = cheese.pizzaComponent });
            if (changeBase)
            {
                var from = Vector3.zero;
                var to = cheeseObj.transform.localScale;
                cheeseObj.transform.Animate(
                    (x, t) => { x.localScale = Vector3.Lerp(from, to, t); },
                    cheeseTransitionTime,
                    AlneRen.Unity.Utilities.Curves.EaseOut);
                yield return new WaitForSeconds(cheeseTransitionTime * 0.5f);
            }
        }

        // Fixed Toppings: Simple toppings which leave on the spot where they're dropped
        var fixedToppings = toppingComponents.Where(tc => tc.pizzaComponent.SpawnType == ComponentType.ToppingFixed);

        // Positions placed so far in the current layer, passed to FindPosition; the list is
        // cleared before each later layer.
        List<Vector2> points = new List<Vector2>();

        foreach (var fixedTopping in fixedToppings)
        {
            int spawnCount = fixedTopping.SpawnCount;
            DistributionType distroType = fixedTopping.pizzaComponent.DistributionType;
            int spoolFast = 8;


            // Here i advances inside the loop body, not in the for header. The inner loop breaks
            // once i reaches spawnCount, and a failed prefab still uses up one slot. Example: 10
            // pieces spawn as 8 and then 2, one frame apart.
            for (int i = 0; i < spawnCount;)
            {
                for (int fastii = 0; fastii < spoolFast; fastii++)
                {
                    var prefab = fixedTopping.GetRandomPrefab();
                    if (prefab == null)
                    {
                        Debug.LogErrorFormat("Unable to get prefab for {0}", fixedTopping.topping.ComponentCode);
                        if (spoolFast != 1)
                            i++;
                        if (i == spawnCount)
                            break;
                        continue;
                    }

                    Vector3 rot = prefab.transform.rotation.eulerAngles;
                    Vector3 spawnRotation = new Vector3(rot.x, UnityEngine.Random.Range(0f, 360f), rot.z);

                    // Find spawn point
                    Vector2 pos = DistributionUtils.FindPosition(distroType, 100, pizzaRadius * (1 - fixedTopping.pizzaComponent.SpawnClearance), points, i, spawnCount, angleOffset);

                    points.Add(pos);

                    // Create in-world placement
                    Vector3 itemWorldPos = transform.TransformPoint(new Vector3(pos.x, fixedIngedientHeight, pos.y));
                    GameObject go = GameObject.Instantiate(prefab, itemWorldPos, Quaternion.Euler(spawnRotation), transform);
                    go.transform.localScale = Vector3.one * UnityEngine.Random.Range(fixedTopping.pizzaComponent.MinScale, fixedTopping.pizzaComponent.MaxScale);
                    allObjects.Add(new ToppingReference() { gameObject = go, component = fixedTopping.pizzaComponent });

                    if (spoolFast != 1)
                        i++;

                    if (i == spawnCount)
                        break;
                }

                yield return null;
                if (spoolFast == 1)
                    i++;
            }

            angleOffset += 10;
        }


        var physicsToppings = toppingComponents.Where(tc => tc.pizzaComponent.SpawnType == ComponentType.ToppingPhysics);

        // Height from which to drop topping
        float height = 0.02f;
        points.Clear();
        int weightCount = 0;

        // rigid topping loop
        foreach (var physicsTopping in physicsToppings)
        {
            int spawnCount = physicsTopping.SpawnCount;
            DistributionType distroType = physicsTopping.pizzaComponent.DistributionType;
            int spoolFast = 8;

            for (int i = 0; i < spawnCount;)
            {

                for (int fastii = 0; fastii < spoolFast; fastii++)
                {

                    var prefab = physicsTopping.GetRandomPrefab();
                    if (prefab == null)
                    {
                        Debug.LogErrorFormat("Unable to get prefab for {0}", physicsTopping.topping.ComponentCode);
                        i++;
                        if (i == spawnCount)
                            break;
                        continue;
                    }

                    Vector3 rot = prefab.transform.rotation.eulerAngles;
                    Vector3 spawnRotation = new Vector3(rot.x, UnityEngine.Random.Range(0f, 360f), rot.z);

                    // Find spawn point
                    Vector2 pos = DistributionUtils.FindPosition(distroType, 100, pizzaRadius * (1 - physicsTopping.pizzaComponent.SpawnClearance), points, i, spawnCount, angleOffset);

                    points.Add(pos);

                    // Create in-world placement
                    Vector3 itemWorldPos = transform.TransformPoint(new Vector3(pos.x, height, pos.y));
                    GameObject go = GameObject.Instantiate(prefab, itemWorldPos, Quaternion.Euler(spawnRotation), transform);
                    go.transform.localScale = Vector3.one * UnityEngine.Random.Range(physicsTopping.pizzaComponent.MinScale, physicsTopping.pizzaComponent.MaxScale);
                    allObjects.Add(new ToppingReference() { gameObject = go, component = physicsTopping.pizzaComponent });

                    i++;
                    if (i == spawnCount)
                        break;
                }

                weightCount++;
                yield return null;

            }
            angleOffset += 10;
        }

        // The same freeze step as in the partial pass: after waitBetweenSpawns, pieces with
        // Rigidbodies become kinematic and upside-down ones are flipped.
        yield return new WaitForSeconds(waitBetweenSpawns);

        // Solidify objects
        foreach (var obj in allObjects)
        {
            Rigidbody rb = obj.gameObject.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = true;
                Transform xform = obj.gameObject.transform;
                if (Vector3.Dot(Vector3.up, xform.up) < 0)
                {
                    xform.up = -xform.up;
                }
            }
        }

        // Bucket toppings are placed after the freeze, so their downward raycasts hit the frozen
        // physics pieces. This loop spawns 10 pieces per frame instead of 8.
        var fixedBucketToppings = toppingComponents.Where(tc => tc.pizzaComponent.SpawnType == ComponentType.ToppingFixedBucket);
        points.Clear();

        foreach (var fixedBucketTopping in fixedBucketToppings)
        {
            int spawnCount = fixedBucketTopping.SpawnCount;
            DistributionType distroType = fixedBucketTopping.pizzaComponent.DistributionType;

            for (int i = 0; i < spawnCount;)
            {
                for (int fastii = 0; fastii < 10; fastii++)
                {

                    var prefab = fixedBucketTopping.GetRandomPrefab();
                    if (prefab == null)
                    {
                        Debug.LogErrorFormat("Unable to get prefab for {0}", fixedBucketTopping.topping.ComponentCode);
                        i++;
                        if (i == spawnCount)
                            break;
                        continue;
                    }

                    Vector3 rot = prefab.transform.rotation.eulerAngles;
                    Vector3 spawnRotation = new Vector3(rot.x, UnityEngine.Random.Range(0f, 360f), rot.z);

                    // Find spawn point
                    Vector2 pos = DistributionUtils.FindPosition(distroType, 100, pizzaRadius * (1 - fixedBucketTopping.pizzaComponent.SpawnClearance), points, i, spawnCount, angleOffset);

                    points.Add(pos);

                    // Create in-world placement
                    float placementHeight = fixedIngedientHeight;
                    RaycastHit hit;
                    if (Physics.Raycast(new Vector3(pos.x, 0.5f, pos.y), Vector3.down, out hit, 0.5f))
                    {
                        placementHeight = hit.point.y + 0.001f;
                    }

                    Vector3 itemWorldPos = transform.TransformPoint(new Vector3(pos.x, placementHeight, pos.y));
                    GameObject go = GameObject.Instantiate(prefab, itemWorldPos, Quaternion.Euler(spawnRotation), transform);
                    go.transform.localScale = Vector3.one * UnityEngine.Random.Range(fixedBucketTopping.pizzaComponent.MinScale, fixedBucketTopping.pizzaComponent.MaxScale);
                    allObjects.Add(new ToppingReference() { gameObject = go, component = fixedBucketTopping.pizzaComponent });

                    i++;
                    if (i == spawnCount)
                        break;
                }

                yield return null;

            }

        }

        // Topping sauces spawn one object per unit of quantity, each rotated by the next
        // sauceEulers angle. The sequence continues from sauceRotationIndex, which OnPizzaChanged
        // sets to 0, and wraps after eight.
        var sauceToppings = toppingComponents.Where(tc => tc.pizzaComponent.SpawnType == ComponentType.ToppingSauce);
        foreach (var topping in sauceToppings)
        {
            if (topping.pizzaComponent == null || topping.pizzaComponent.prefabs.Count == 0 || topping.pizzaComponent.prefabs[0] == null)
            {
                Debug.LogErrorFormat("Unable to add topping sauce '{0}', check there is a component with a prefab", topping.topping.ComponentCode);
                continue;
            }

            for (int ii = 0; ii < topping.topping.Quantity; ii++)
            {
                var toppingSauce = GameObject.Instantiate(topping.pizzaComponent.prefabs[0], transform).GetComponent<Sauce>();
                toppingSauce.transform.eulerAngles = new Vector3(0, sauceEulers[((sauceRotationIndex) % sauceEulers.Length)]);
                sauceRotationIndex++;

                toppingSauce.PlaceSauce((int)topping.pizzaComponent.LayerMask, topping.pizzaComponent.SpawnClearance);
                toppingSauce.RebuildMesh();

                allObjects.Add(new ToppingReference() { gameObject = toppingSauce.gameObject, component = topping.pizzaComponent });


            }
        }

        points.Clear();

        // Flakes come last, so their raycasts land on every layer built before them.
        foreach (var topping in toppingComponents)
        {
            if (topping.pizzaComponent.SpawnType != ComponentType.ToppingFlake)
                continue;

            int spoolFast = 8;

            var toppingComponent = topping.pizzaComponent;

            if (toppingComponent == null || toppingComponent.prefabs.Count == 0 || toppingComponent.prefabs[0] == null)
            {
                Debug.LogErrorFormat("Unable to add topping '{0}'. Check there is a component with a prefab", toppingComponent.ComponentCode);
                continue;
            }

            // As in the partial pass, i advances with fastii, so a missing prefab still uses up
            // one spawn slot.
            for (int i = 0; i < topping.SpawnCount;)
            {
                for (int fastii = 0; fastii < spoolFast && i < topping.SpawnCount; fastii++, i++)
                {
                    var prefab = topping.GetRandomPrefab();
                    if (prefab == null)
                    {
                        Debug.LogErrorFormat("Unable to get prefab for {0}", toppingComponent.ComponentCode);
                        continue;
                    }

                    Vector3 rot = prefab.transform.rotation.eulerAngles;
                    Vector3 spawnRotation = new Vector3(rot.x, UnityEngine.Random.Range(0f, 360f), rot.z);

                    // Find spawn point
                    float spawnClearance = toppingComponent.SpawnClearance;
                    Vector2 pos = DistributionUtils.FindPosition(toppingComponent.DistributionType, 100, pizzaRadius * (1 - spawnClearance), points, i, topping.SpawnCount, angleOffset);

                    points.Add(pos);

                    // Create in-world placement
                    float placementHeight = fixedIngedientHeight;
                    RaycastHit hit;
                    if (Physics.Raycast(new Vector3(pos.x, 0.5f, pos.y), Vector3.down, out hit, 0.5f))
                    {
                        placementHeight = hit.point.y + 0.001f;
                    }

                    Vector3 itemWorldPos = transform.TransformPoint(new Vector3(pos.x, placementHeight, pos.y));
                    GameObject go = GameObject.Instantiate(prefab, itemWorldPos, Quaternion.Euler(spawnRotation), transform);
                    go.transform.localScale = Vector3.one * UnityEngine.Random.Range(toppingComponent.MinScale, toppingComponent.MaxScale);
                    allObjects.Add(new ToppingReference() { gameObject = go, component = toppingComponent });

                }

                yield return null;
            }

            angleOffset += 10;
        }
    }
}
