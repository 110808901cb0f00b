/*
 * Page for editing an orphan questionnaire that sends the hardware back button to its view model's
 * Cancel command instead of the default navigation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BRADAVEL.App.ViewModels;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditOrphanQuestionnairePage : ContentPage
    {
        #region Private properties
        private EditOrphanQuestionnairePageViewModel ViewModel
        {
            // The cast throws if BindingContext holds another type, and yields null if no context
            // is set.
            get { return (EditOrphanQuestionnairePageViewModel)this.BindingContext; }
        }
        #endregion

        public EditOrphanQuestionnairePage() {
			InitializeComponent();
		}
        #region Action
        protected override bool OnBackButtonPressed()
        {
            this.ViewModel.Cancel.Execute(null);
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself.
            return true;
        }
        #endregion
    }
}
