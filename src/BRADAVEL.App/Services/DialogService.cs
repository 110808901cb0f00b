/*
 * Implements IDialogService with Xamarin.Forms alerts on Application.Current.MainPage, so every
 * call needs an application with a main page set. The error and message-box variants all route to
 * the four-argument ShowMessage, which waits for the alert to close before running the optional
 * callback.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRADAVEL.App.Services
{
    /// <summary>
    /// Shows alerts on the application's main page.
    /// </summary>
    public class DialogService : IDialogService
    {
        private const string DefaultButtonText = "OK";

        public Task ShowError(string message, string title, string buttonText, Action afterHideCallback)
        {
            return ShowMessage(message, title, buttonText, afterHideCallback);
        }

        public Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
        {
            // A null exception shows an alert with no message rather than throwing.
            return ShowMessage(error?.Message, title, buttonText, afterHideCallback);
        }

        public Task ShowMessage(string message, string title)
        {
            return ShowMessage(message, title, DefaultButtonText, null);
        }

        public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            await Application.Current.MainPage.DisplayAlert(title, message, buttonText ?? DefaultButtonText);
            afterHideCallback?.Invoke();
        }

        public async Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback)
        {
            // Unlike the one-button overload, null button texts get no OK fallback here; the
            // callback and the return value both carry whether the accept button was chosen.
            var confirmed = await Application.Current.MainPage.DisplayAlert(title, message, buttonConfirmText, buttonCancelText);
            afterHideCallback?.Invoke(confirmed);
            return confirmed;
        }

        public Task ShowMessageBox(string message, string title)
        {
            return ShowMessage(message, title);
        }
    }
}
