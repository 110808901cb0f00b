/*
 * A list cell for real-number questions; when its text entry loses focus, it tells the question
 * view model bound to that entry that typing has finished.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BRADAVEL.App.ViewModels;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuestionRealNumberViewCell : ViewCell
	{
        /// <summary>
        /// Read on each access, so the cell reports to whichever question the entry is bound to at
        /// that moment.
        /// </summary>
        private QuestionViewModel vm => (QuestionViewModel)textEntry.BindingContext;

		public QuestionRealNumberViewCell()
		{
			InitializeComponent();

            textEntry.Unfocused += OnFinishedTyping;
        }

        private void OnFinishedTyping(object sender, FocusEventArgs e)
        {
            if (!e.IsFocused)
            {
                // Skipped when the entry has no binding context.
                vm?.NotifyFinishedTyping();
            }
        }
	}
}
