// Stand-in for the Android head's IPlatformInitializer (MainActivity's AndroidInitializer): registers the
// platform's implementations of the app's device interfaces.
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Services;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;

namespace BRADAVEL.Droid
{
    public sealed class PlatformInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var helper = new PlatformHelper();
            containerRegistry.RegisterInstance<IPlatformHelper>(helper);
            // The app also asks Forms' DependencyService.Get for it, which does not go through the container.
            DependencyService.RegisterSingleton<IPlatformHelper>(helper);
            containerRegistry.RegisterInstance<IAuthentication>(new Authentication());
            containerRegistry.RegisterSingleton<IAuthorizationService, AuthorizationService>();
        }
    }
}
