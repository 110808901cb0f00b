// Stand-in for Prism.Forms' Prism namespace (IPlatformInitializer, PrismApplicationBase), written from the app's calls.
// The application builds its container, takes the platform's and the app's registrations, optionally serves
// DependencyService.Resolve<T> from the container, then runs OnInitialized.
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        readonly IContainerExtension _containerExtension;

        public IContainerProvider Container => _containerExtension;

        protected PrismApplicationBase(IPlatformInitializer platformInitializer, bool setFormsDependencyResolver)
        {
            _containerExtension = CreateContainerExtension();
            ContainerLocator.Current = _containerExtension;
            ViewModelLocator.Clear();
            PageNavigationService.ClearRegistrations();

            // Every NavigationPage that joins the tree reports its pops (system back included) to its view models:
            // those in a new MainPage, and those added under it later.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(MainPage) && MainPage != null)
                {
                    PageNavigationService.TrackAll(MainPage);
                }
            };
            DescendantAdded += (sender, e) =>
            {
                if (e.Element is Page page)
                {
                    PageNavigationService.TrackAll(page);
                }
            };

            _containerExtension.RegisterInstance(typeof(IContainerProvider), _containerExtension);
            _containerExtension.RegisterInstance(typeof(IContainerRegistry), _containerExtension);
            _containerExtension.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            // Unbound ones (resolved outside a view model) navigate from the page on screen and show dialogs on MainPage.
            _containerExtension.Register(typeof(INavigationService), typeof(PageNavigationService));
            _containerExtension.Register(typeof(IPageDialogService), typeof(PageDialogService));

            platformInitializer?.RegisterTypes(_containerExtension);
            RegisterTypes(_containerExtension);

            if (setFormsDependencyResolver)
            {
                DependencyResolver.ResolveUsing((type, args) => ResolveForForms(type, args));
            }

            OnInitialized();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        /// <summary>
        /// Returns null for what the container has no registration for (an interface or abstract type, or a call
        /// with constructor arguments), so Xamarin.Forms falls back to its own DependencyService.
        /// </summary>
        object ResolveForForms(System.Type type, object[] args)
        {
            if (args != null && args.Length > 0)
            {
                return null;
            }

            if ((type.IsInterface || type.IsAbstract) && !_containerExtension.IsRegistered(type))
            {
                return null;
            }

            return _containerExtension.Resolve(type);
        }
    }
}
