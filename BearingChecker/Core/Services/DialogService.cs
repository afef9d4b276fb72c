/*
 * Contract for user dialogs: plain and yes/no modals, text and password input returned through a
 * callback, a loading message and an overlay that are shown and hidden in pairs, sharing, and a
 * web browser.
 */
using System;
using System.Collections.Generic;

namespace BearingChecker.Core.Services
{
    public enum CoreKeyboardType
    {
        Alphabetic,
        AlphabeticAndNumeric,
        Numeric
    }

    public interface IDialogService
    {
        void ShowModal(string pTitle, string pMessage = "");
        void ShowModalYesNo(Action<bool> pCallBack, string pTitle, string pMessage = "");
        void ShowLoadingMessage(string pTitle, string pMessage = "");
        void HideLoadingMessage();
        void ShowLoadingOverlay(string pText);
        void HideLoadingOverlay();
        /// <summary>
        /// pType picks the keyboard offered for the input.
        /// </summary>
        void ShowInputModal(string pTitle, string pMessage, string pPlaceholder, string pDefaultFieldValue, Action<string> pCallBack, CoreKeyboardType pType);
        void ShowPasswordModal(Action<string> pCallBack, CoreKeyboardType pType);
        void ShowShare(List<object> pObjs);
        void ShowWebBrowser(string pUrl);
    }
}
