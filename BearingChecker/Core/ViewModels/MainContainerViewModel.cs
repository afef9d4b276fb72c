using System.Threading.Tasks;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Services;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace BearingChecker.Core.ViewModels
{
	/// <summary>
	/// The screen holding the toolbar and the content frame every fragment is shown in.
	/// </summary>
	public class MainContainerViewModel : MvxViewModel
	{
		/// <summary>
		/// Shows the main view, the onboarding too on a first start, then connects to the sensor.
		/// </summary>
		public void LaunchFirstFragment()
		{
			var navigation = Mvx.Resolve<IMvxNavigationService>();
			navigation.Navigate<MainViewModel>();
			// The preference stores "show onboarding"; it is unset on a first start.
			if (Mvx.Resolve<IPreferencesService>().GetBooleanPreference(Constantes.PREF_ONBOARDING_VALUE, true))
			{
				navigation.Navigate<OnboardingViewModel>();
			}

			Task.Run(async () =>
			{
				await DeviceManager.Instance.LoadSettings();
				DeviceManager.Instance.Device.Connect();
			});
		}

		public IMvxCommand OpenMenuBurgerActionCommand
		{
			get
			{
				return new MvxCommand(() => Mvx.Resolve<IMvxNavigationService>().Navigate<MenuViewModel>());
			}
		}

		public void OpenMainView()
		{
			Mvx.Resolve<IMvxNavigationService>().Navigate<MainViewModel>();
		}
	}
}
