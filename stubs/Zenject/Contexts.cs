// Stand-in for Zenject's MonoInstaller, ProjectContext and SceneContext: installs bindings when a scene loads, injects it before any Awake, then runs IInitializable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStub;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        protected internal DiContainer Container { get; internal set; }

        public abstract void InstallBindings();

        internal static void Install(DiContainer container, IEnumerable<MonoInstaller> installers)
        {
            foreach (var installer in installers.Where(i => i != null))
            {
                installer.Container = container;
                installer.InstallBindings();
            }
        }
    }

    // Built once, on the first scene that has a SceneContext, from the object Builder returns (kept
    // across scene loads); its MonoInstallers bind what every scene container can resolve.
    public sealed class ProjectContext : MonoBehaviour
    {
        public static Func<GameObject> Builder { get; set; }

        static ProjectContext instance;

        public static ProjectContext Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = Builder != null ? Builder() : new GameObject("ProjectContext");
                    DontDestroyOnLoad(go);
                    instance = go.GetComponent<ProjectContext>() ?? go.AddComponent<ProjectContext>();
                    instance.Container = new DiContainer();
                    MonoInstaller.Install(instance.Container, go.GetComponentsInChildren<MonoInstaller>(true));
                    var behaviours = go.GetComponentsInChildren<MonoBehaviour>(true);
                    instance.Container.QueueForInject(behaviours);
                    instance.Container.InjectPending(behaviours);
                }
                return instance;
            }
        }

        public DiContainer Container { get; private set; }

        [ModuleInitializer]
        internal static void Hook()
        {
            SceneRegistry.SceneBuilt += SceneContext.OnSceneBuilt;
            Engine.OnReset += () => instance = null;
        }
    }

    public sealed class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        public DiContainer Container { get; private set; }

        internal static void OnSceneBuilt(Scene scene)
        {
            foreach (var context in scene.GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<SceneContext>(true)).ToArray())
            {
                // As Unity does with what a script throws: logged, and the load goes on.
                try
                {
                    context.Run();
                }
                catch (Exception e)
                {
                    Engine.Exceptions.Add(e);
                    Debug.LogException(e);
                }
            }
        }

        void Run()
        {
            Container = new DiContainer(ProjectContext.Instance.Container);
            MonoInstaller.Install(Container, Installers);
            // Every behaviour of the scene, inactive ones too, taken after installing (an installer may add
            // objects); a dependency resolved while injecting another is injected first.
            var behaviours = gameObject.scene.GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true))
                .Where(b => !(b is MonoInstaller) && !(b is SceneContext)).ToArray();
            Container.QueueForInject(behaviours);
            Container.InjectPending(behaviours);
            gameObject.AddComponent<SceneKernel>().container = Container;
        }
    }

    // Calls Initialize on the scene's IInitializable bindings after every Awake, before the other Starts.
    [DefaultExecutionOrder(-32000)]
    internal sealed class SceneKernel : MonoBehaviour
    {
        internal DiContainer container;

        void Start()
        {
            foreach (var initializable in container.ResolveAllLocal<IInitializable>())
            {
                initializable.Initialize();
            }
        }
    }
}
