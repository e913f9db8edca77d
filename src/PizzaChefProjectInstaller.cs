/*
 * Binds the ARPermissionsService assigned in the inspector, so injected consumers all receive that
 * one instance.
 */
using UnityEngine;
using Zenject;
public class PizzaChefProjectInstaller : MonoInstaller
{
    [SerializeField] ARPermissionsService arPermissionsService;
    public override void InstallBindings()
    {
        Container.Bind<ARPermissionsService>().FromInstance(this.arPermissionsService).AsSingle();
    }
}
