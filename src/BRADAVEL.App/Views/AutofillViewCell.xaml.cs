/*
 * A list cell that tells the bound question view model each time its entry's text changes.
 */
using BRADAVEL.App.ViewModels;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutofillViewCell : Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// Read on every access, so it follows the entry's current binding context.
        /// </summary>
        private QuestionViewModel vm => (QuestionViewModel)textEntry.BindingContext;
        public AutofillViewCell()
        {
            InitializeComponent();
            textEntry.TextEntry.TextChanged += (object o, Xamarin.Forms.TextChangedEventArgs e) =>
            {
                // The null check skips the call while no context is bound.
                vm?.NotifyFinishedTyping();
            };
        }
    }
}
