using BearingChecker.Core.Models;
using BearingChecker.Core.Services;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace BearingChecker.Core.ViewModels
{
	/// <summary>
	/// One reference bearing's factors; choosing it makes it the spectrum's reference.
	/// </summary>
	public class BearingRefDetailViewModel : MvxViewModel<BearingReference>
	{
		public BearingReference Reference { get; private set; }

		public override void Prepare(BearingReference pReference)
		{
			Reference = pReference;
		}

		/// <summary>
		/// Shaft speed in Hz from the stored RPM cursor, -1 when none is stored.
		/// </summary>
		public float RotationFrequency
		{
			get
			{
				int rpm = Mvx.Resolve<IPreferencesService>().GetIntPreference(Constantes.PREF_RPM_VALUE);
				return rpm != 0 ? rpm / 60f : -1f;
			}
		}

		public IMvxCommand ChooseCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					Mvx.Resolve<IPreferencesService>().SetStringPreference(Constantes.PREF_REFERENCE_NAME_VALUE, Reference.ShowableName);
					Mvx.Resolve<IMvxNavigationService>().Navigate<MainViewModel>();
				});
			}
		}
	}
}
