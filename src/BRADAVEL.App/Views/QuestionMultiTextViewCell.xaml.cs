/*
 * A list cell whose text entry, on losing focus, tells the question view model bound to it that
 * typing has finished.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.ViewModels;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionMultiTextViewCell : ViewCell
    {
        /// <summary>
        /// Read on each use, so it follows the entry's current binding context; a null context
        /// makes the call below a no-op.
        /// </summary>
        QuestionViewModel vm => (QuestionViewModel)textEntry.BindingContext;

        public QuestionMultiTextViewCell()
        {
            InitializeComponent();

            textEntry.Unfocused += OnFinishedTyping;

        }

        private void OnFinishedTyping(object sender, FocusEventArgs e)
        {
            if (!e.IsFocused)
            {
                vm?.NotifyFinishedTyping();
            }
        }
    }
}
