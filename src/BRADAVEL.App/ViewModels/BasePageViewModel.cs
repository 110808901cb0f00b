/*
 * Common bindable base for pages: a title, a busy flag with its inverse, a busy message, and empty
 * navigation hooks and GoBack for subclasses to override.
 */
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public class BasePageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        private string _pageTitle;
        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // SetProperty notifies only IsBusy, and IsNotBusy is computed, so it needs its own
                // notification or bindings to it would go stale.
                SetProperty(ref _isBusy, value);
                RaisePropertyChanged(nameof(IsNotBusy));
            }
        }

        public bool IsNotBusy => !IsBusy;

        private string _busyMessage;
        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        protected virtual void GoBack() { }

        /// <summary>
        /// Resolves T through the Xamarin.Forms DependencyService, not the Prism container.
        /// </summary>
        protected static T GetNewInstanceOf<T>() where T : class => DependencyService.Resolve<T>();

        public virtual void OnNavigatedFrom(INavigationParameters parameters) { }

        public virtual void OnNavigatedTo(INavigationParameters parameters) { }
    }
}
