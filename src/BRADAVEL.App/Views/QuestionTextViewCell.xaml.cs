/*
 * Tells the question view model bound to this cell's text entry that typing has finished whenever
 * the entry loses focus.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.ViewModels;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionTextViewCell : ViewCell
    {
        /// <summary>
        /// A null binding context yields null here, but a context of any other type throws when
        /// cast.
        /// </summary>
        private QuestionViewModel vm => (QuestionViewModel)textEntry.BindingContext;

        public QuestionTextViewCell()
        {
            InitializeComponent();

            // Capture end of typing events - to ensure we perform any necessary saving, etc.
            textEntry.Unfocused += OnFinishedTyping;
        }

        private void OnFinishedTyping(object sender, FocusEventArgs e)
        {
            if (!e.IsFocused)
            {
                // Skipped when the entry has no binding context yet.
                vm?.NotifyFinishedTyping();
            }
        }
    }
}
