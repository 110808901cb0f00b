/*
 * Declares asynchronous dialogs: errors built from a message or an exception, plain messages with
 * optional button text and callback, and a confirm/cancel dialog returning bool with an
 * Action<bool> callback. A separate message box call takes only a message and a title.
 */
using System;
using System.Threading.Tasks;

namespace BRADAVEL.App.Services
{
    public interface IDialogService
    {
        Task ShowError(string message, string title, string buttonText, Action afterHideCallback);
        Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback);
        Task ShowMessage(string message, string title);
        Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback);
        Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback);
        Task ShowMessageBox(string message, string title);
    }
}
