using System;
using BearingChecker.Core.ViewModels;

namespace BearingChecker.Core.Models
{
    /// <summary>
    /// One entry of the side menu: it opens ViewModel, or runs Action when it has no view model.
    /// </summary>
    public class BCMenuItem
    {
        public BCMenuItem(string pTitle, MenuIcon pIcon, Type pViewModel, ActionType pAction = ActionType.None, bool pIsEnabled = true)
        {
            Title = pTitle;
            Icon = pIcon;
            ViewModel = pViewModel;
            Action = pAction;
            IsEnabled = pIsEnabled;
        }

        public string Title { get; }
        public MenuIcon Icon { get; }
        public Type ViewModel { get; }
        public ActionType Action { get; }
        public bool IsEnabled { get; }
    }
}
