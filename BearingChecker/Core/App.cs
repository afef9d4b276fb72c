/*
 * Registers, through MvvmCross, each creatable class whose name ends in "Service" as a lazily
 * created singleton under its interfaces, then starts on MainContainerViewModel.
 */
using BearingChecker.Core.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.IoC;

namespace BearingChecker.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            RegisterNavigationServiceAppStart<MainContainerViewModel>();
        }
    }
}
