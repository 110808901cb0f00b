/*
 * A Xamarin.Forms list cell that tells the question view model bound to its text entry when that
 * entry loses focus.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.ViewModels;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionWholeNumberViewCell : ViewCell
    {
        /// <summary>
        /// Read from the entry's binding context on every call, so it follows any rebinding.
        /// </summary>
        private QuestionViewModel vm => (QuestionViewModel)textEntry.BindingContext;

        public QuestionWholeNumberViewCell()
        {
            InitializeComponent();
            textEntry.Unfocused += OnFinishedTyping;
        }

        private void OnFinishedTyping(object sender, FocusEventArgs e)
        {
            // The notification is skipped while the entry has no bound view model.
            if (!e.IsFocused)
                vm?.NotifyFinishedTyping();
        }
    }
}
