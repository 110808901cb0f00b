// Stand-in for Prism's Prism.Ioc container abstraction, written from the app's calls. The container behind it is
// supplied by Prism.Unity.Forms (PrismApplication.CreateContainerExtension).
using System;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register(Type from, Type to);

        void RegisterSingleton(Type from, Type to);

        void RegisterInstance(Type type, object instance);

        bool IsRegistered(Type type);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);

        /// <summary>Resolves type, using each given instance wherever its type is asked for while building it.</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }

    static class ContainerLocator
    {
        internal static IContainerExtension Current;
    }

    public static class IContainerRegistryExtensions
    {
        public static void Register<TFrom, TTo>(this IContainerRegistry containerRegistry) where TTo : TFrom
            => containerRegistry.Register(typeof(TFrom), typeof(TTo));

        public static void RegisterSingleton<TFrom, TTo>(this IContainerRegistry containerRegistry) where TTo : TFrom
            => containerRegistry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static void RegisterInstance<T>(this IContainerRegistry containerRegistry, T instance)
            => containerRegistry.RegisterInstance(typeof(T), instance);

        /// <summary>Makes the page reachable by name (its type name by default) in navigation paths.</summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null)
            where TView : Page
            => PageNavigationService.RegisterPage(name ?? typeof(TView).Name, typeof(TView));

        /// <summary>As RegisterForNavigation&lt;TView&gt;, and the page's view model is TViewModel.</summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
            where TView : Page
        {
            PageNavigationService.RegisterPage(name ?? typeof(TView).Name, typeof(TView));
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
        }
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider containerProvider) => (T)containerProvider.Resolve(typeof(T));
    }
}
