/*
 * Gives the navigation page a Prism navigation-aware view model whose constructor and both
 * navigation callbacks do nothing.
 */
using Prism.Navigation;

namespace BRADAVEL.App.ViewModels
{
    public class NavigationPageViewModel : INavigationAware, INavigatedAware
    {
        public NavigationPageViewModel()
        {
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }
    }
}
