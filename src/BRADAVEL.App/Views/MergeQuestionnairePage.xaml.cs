/*
 * A Xamarin.Forms page whose hardware back button runs the bound view model's Cancel command
 * instead of the default back navigation.
 */
using System.Diagnostics.CodeAnalysis;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MergeQuestionnairePage : ContentPage
    {
        public MergeQuestionnairePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires BindingContext to be a MergeQuestionnairePageViewModel by the time back is
        /// pressed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // act as if the Cancel button was clicked
            ((MergeQuestionnairePageViewModel)this.BindingContext).Cancel.Execute(null);
            // Returning true marks the press as handled, so the platform does not pop the page
            // itself.
            return true;
        }
    }
}
