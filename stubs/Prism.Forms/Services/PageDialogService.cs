// Stand-in for Prism.Services.IPageDialogService, written from the app's calls. Dialogs go through the page's
// DisplayAlert / DisplayActionSheet, so the platform shows them and gives the answer.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        /// <summary>True when the user picks acceptButton.</summary>
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        /// <summary>The text of the button picked.</summary>
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    public class PageDialogService : IPageDialogService
    {
        /// <summary>The page the dialogs are shown on; null means the application's main page.</summary>
        internal Page Page { get; set; }

        Page DialogPage => Page ?? Application.Current.MainPage;

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
            => DialogPage.DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
            => DialogPage.DisplayAlert(title, message, acceptButton, cancelButton);

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
            => DialogPage.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
    }
}
