// Stand-in for Prism.Unity.Forms (Prism.Unity.PrismApplication and GetContainer), written from the app's calls:
// a PrismApplication whose container is the real Unity container.
using System;
using System.Linq;
using Prism.Ioc;
using Unity;
using Unity.Resolution;

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer, bool setFormsDependencyResolver)
            : base(initializer, setFormsDependencyResolver)
        {
        }

        protected override IContainerExtension CreateContainerExtension() => new UnityContainerExtension();
    }

    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension()
        {
            Instance = new UnityContainer();
        }

        public IUnityContainer Instance { get; }

        public void Register(Type from, Type to) => Instance.RegisterType(from, to);

        public void RegisterSingleton(Type from, Type to) => Instance.RegisterSingleton(from, to);

        public void RegisterInstance(Type type, object instance) => Instance.RegisterInstance(type, instance);

        public bool IsRegistered(Type type) => Instance.IsRegistered(type);

        public object Resolve(Type type) => Instance.Resolve(type);

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
            => Instance.Resolve(type, parameters.Select(p => (ResolverOverride)new DependencyOverride(p.Type, p.Instance)).ToArray());
    }

    public static class PrismIocExtensions
    {
        public static IUnityContainer GetContainer(this IContainerProvider containerProvider)
            => ((UnityContainerExtension)containerProvider).Instance;

        public static IUnityContainer GetContainer(this IContainerRegistry containerRegistry)
            => ((UnityContainerExtension)containerRegistry).Instance;
    }
}
