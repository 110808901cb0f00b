/*
 * Code-behind for a Xamarin.Forms page whose binding context must be a QuestionnairePageViewModel.
 * It scrolls its main scroll view when a "ScrollTo" message arrives, and it hands the back button
 * to the view model whenever ShowBackButton is false.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.ViewModels;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnairePage : ContentPage
    {
        /// <summary>
        /// Casts BindingContext on every access, so a context of another type throws
        /// InvalidCastException.
        /// </summary>
        private QuestionnairePageViewModel ViewModel
        {
            get
            {
                return (QuestionnairePageViewModel)BindingContext;
            }
        }

        public QuestionnairePage()
        {
            InitializeComponent();

            // The string payload of each "ScrollTo" message chooses the scroll target.
            MessagingCenter.Subscribe<string>(this, "ScrollTo", s => ScrollTo(s));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (ViewModel.ShowBackButton)
            {
                //page hasn't been modified so is safe to go back
                return false;
            }

            //let the view model handle returning to the sections
            ViewModel.ReturnToSections.Execute(null);

            // Returning true marks the press as handled, so the page is not popped.
            return true; //do not go back now
        }

        private void ScrollTo(string position)
        {
            //no custom scrolling on iOS
            if (Device.RuntimePlatform == Device.iOS)
            {
                return;
            }

            // Lowercasing makes "Top" and "TOP" match too, but a null position throws here.
            switch (position.ToLower())
            {
                case "top":
                    MainScroll.ScrollToAsync(0, mainContainer.Bounds.Top, true);
                    break;
                case "bottom":
                    MainScroll.ScrollToAsync(0, buttonGrid.Bounds.Bottom, true);
                    break;
                default:
                    // Any other value scrolls to offset zero, the very top.
                    MainScroll.ScrollToAsync(0, 0, true);
                    break;
            }
        }
    }
}
