/*
 * Shows an error message, or a prompt with an onConfirm action.
 */
using System;

namespace Lanletec.Core.Internal.UiManager
{
    public interface IUiManager
    {
        void ShowError(string message);
        void ShowPrompt(string message, Action onConfirm);
    }
}
