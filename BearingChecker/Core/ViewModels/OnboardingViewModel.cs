/*
 * Runs an eight-step onboarding on the base step flow. It keeps the don't-show-again choice in a
 * preference that stores the inverse of DontShowAgain.
 */
using MvvmCross.Core.ViewModels;
using BearingChecker.Core.Managers;
using MvvmCross.Platform;
using BearingChecker.Core.Services;

namespace BearingChecker.Core.ViewModels
{
	public class OnboardingViewModel : BaseStepViewModel, IModalViewModel
	{
		public OnboardingViewModel ()
		{
		}
	
		public override int NumberOfStep
		{
			get
			{
				return 8;
			}
		}
				
		private bool _dontShowAgain;
		public bool DontShowAgain
		{
			get { return _dontShowAgain; }
			set { SetProperty(ref _dontShowAgain, value); }
		}

		public override void Start()
		{
			base.Start();

			// With nothing stored, the default false makes DontShowAgain start checked. The choice
			// is saved each time the view disappears.
			DontShowAgain = !Mvx.Resolve<IPreferencesService>().GetBooleanPreference(Constantes.PREF_ONBOARDING_VALUE, false);
		}

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();

			Mvx.Resolve<IPreferencesService>().SetBooleanPreference(Constantes.PREF_ONBOARDING_VALUE, !DontShowAgain);
		}

	}
}
