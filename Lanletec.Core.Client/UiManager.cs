/*
 * Shows modal error and OK/Cancel prompt dialogs, marshalling each onto the UI thread with
 * Execute.OnUIThread so callers on any thread can use them. Errors are logged first, and a prompt
 * runs its callback only after the user confirms.
 */
namespace Lanletec.Core.Client
{
    #region using

    using System;
    using System.Windows;

    using Caliburn.Micro;

    using FirstFloor.ModernUI.Windows.Controls;

    using NLog;

    using Lanletec.Core.Internal.UiManager;

    #endregion

    public class UiManager : IUiManager
    {
        #region Static Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        #endregion

        #region Public Methods

        public void ShowError(string message)
        {
            // Logged on the calling thread before the dialog is dispatched.
            UiManager.Logger.Error("Showing error '{0}'", message);

            Execute.OnUIThread(
                () =>
                ModernDialog.ShowMessage(
                    message, 
                    "Error                                   ",
                    MessageBoxButton.OK,
                    null));
        }

        public void ShowPrompt(string message, Action onConfirm)
        {
            Execute.OnUIThread(
                () =>
                    {
                        // The returned result is the user's choice once the dialog closes.
                        MessageBoxResult result = ModernDialog.ShowMessage(
                            message, 
                            "Action                                  ",
                            MessageBoxButton.OKCancel,
                            null);

                        if (result == MessageBoxResult.OK)
                        {
                            // Runs on the UI thread; Cancel or closing the dialog skips it, and a
                            // null onConfirm throws only when OK is chosen.
                            onConfirm.Invoke();
                        }
                    });
        }
        
        #endregion
    }
}
