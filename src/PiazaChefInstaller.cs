/*
 * Registers this scene's Zenject bindings: a shared ProductCart, one native bridge, a carousel
 * item factory, and single instances of many components found in the loaded hierarchy. Screens is
 * registered both as itself and as IInitializable, so the container initialises it. Most lookups
 * include inactive objects, so views that start hidden still resolve. PizzaChefApp and PizzaView
 * are searched among active objects only.
 */
using Belremex;
using Belremex.PizzaChef;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using Zenject;

public class PiazaChefInstaller : MonoInstaller
{
    /// <summary>
    /// Prefab that the carousel item factory instantiates; it must carry a CarouselItem component.
    /// </summary>
    [SerializeField]
    private CarouselItem carouselItemPrefab;
    
    public override void InstallBindings()
    {
        Container.Bind<ProductCart>().ToSelf().AsSingle();

        // Reuses an existing NativeComponent when one is found, and otherwise creates one on a new
        // NATIVE_BRIDGE object, so an instance exists before binding.
        var nativeComponent = FindObjectOfType<NativeComponent>();
        if (nativeComponent == null)
        {
            var go = new GameObject("NATIVE_BRIDGE");
            nativeComponent = go.AddComponent<NativeComponent>();
        }

        // Everything that asks for INativeBridge receives this same instance.
        Container.Bind<INativeBridge>().To<NativeComponent>()
                                       .FromInstance(nativeComponent)
                                       .AsSingle();
        // On each Create, the factory spawns a new copy of the prefab and injects its
        // CarouselItem, with the string passed as an extra injection argument.
        Container.BindFactory<string, CarouselItem, CarouselItem.Factory>().FromComponentInNewPrefab(carouselItemPrefab);
        // includeInactive is false here, so PizzaChefApp must be on an active object when it is
        // resolved.
        Container.Bind<PizzaChefApp>().FromComponentInHierarchy(null, false).AsSingle();
        Container.Bind<Screens>().ToSelf().AsSingle();
        // Screens is bound twice, as itself and as IInitializable resolving that same instance, so
        // that Zenject calls Initialize on it.
        Container.Bind<IInitializable>().To<Screens>().FromResolve();
        // The second argument, true, includes inactive objects in the search, and AsSingle makes
        // every consumer share the one component found.
        Container.Bind<SafeZonePadding>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<FadePanel>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<SelectQuantityView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<CheckoutView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<ARSessionOrigin>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<ARPlaneManager>().FromComponentInHierarchy(null, true).AsSingle(); 
        Container.Bind<HorizontalPlaneManager>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<ARPizzaDisplayController>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<NonARPizzaDisplayController>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<AssetService>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<AzureStroageService>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<Background>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<Foreground>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<DialogView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<IntroView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<LoadingView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<PermissionsView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<Tutorial>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<HudView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<ARToggleSwitchView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<RecipeView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<Carousel>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<AddToOrderView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<ExtraLargeOfferView>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<PopupMessage>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<IngredientSectionHeader>().FromComponentInHierarchy(null, true).AsSingle();
        // Like PizzaChefApp, PizzaView must be on an active object to be found.
        Container.Bind<PizzaView>().FromComponentInHierarchy(null, false).AsSingle();
        // These two are plain classes that the container constructs and shares as single
        // instances, rather than looking them up in the scene.
        Container.Bind<ARStateModel>().AsSingle();
        Container.Bind<AnalyticsService>().AsSingle();
        Container.Bind<FogOverlay>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<HorizontalFOV>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<FloatingTargetMarker>().FromComponentInHierarchy(null, true).AsSingle();
        Container.Bind<FloatingGrid>().FromComponentInHierarchy(null, true).AsSingle();
    }
}
