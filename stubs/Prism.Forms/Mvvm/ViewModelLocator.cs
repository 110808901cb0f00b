// Stand-in for Prism.Mvvm.ViewModelLocator (the AutowireViewModel attached property), written from the app's calls.
// Setting it true builds the view's view model with the container and makes it the BindingContext. The view model
// is Views.X -> ViewModels.XViewModel in the view's assembly, or the one given to RegisterForNavigation<TView, TViewModel>.
// Its INavigationService and IPageDialogService are bound to the view when the view is a page.
using System;
using System.Collections.Generic;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        static readonly Dictionary<Type, Type> ViewModelTypes = new Dictionary<Type, Type>();

        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
                propertyChanged: OnAutowireViewModelChanged);

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        internal static void Register(Type viewType, Type viewModelType) => ViewModelTypes[viewType] = viewModelType;

        internal static void Clear() => ViewModelTypes.Clear();

        static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bool)newValue)
            {
                return;
            }

            var viewModelType = GetViewModelType(bindable.GetType());
            if (viewModelType == null)
            {
                return;
            }

            var page = bindable as Page;
            var navigationService = new PageNavigationService(ContainerLocator.Current) { Page = page };
            var dialogService = new PageDialogService { Page = page };
            bindable.BindingContext = ContainerLocator.Current.Resolve(viewModelType,
                (typeof(INavigationService), navigationService),
                (typeof(IPageDialogService), dialogService));
        }

        static Type GetViewModelType(Type viewType)
        {
            if (ViewModelTypes.TryGetValue(viewType, out var registered))
            {
                return registered;
            }

            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            if (name == viewType.FullName)
            {
                return null;
            }

            return viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
        }
    }
}
