/*
 * Exposes the current MvvmCross view model and the current sub view model.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace BearingChecker.Core.Contracts
{
    public interface ICurrentViewModelPresenter
    {
        IMvxViewModel CurrentViewModel { get; }
        IMvxViewModel CurrentSubViewModel { get; }
    }
}
