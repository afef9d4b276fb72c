/*
 * Binds the settings screen straight to the shared BCDeviceSetting. Every setter writes the value,
 * raises change notifications for the properties that depend on it, and calls SaveSettings. Saving
 * raises SettingsChanged, which reinitializes the measurement and updates the main screen.
 */
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;
using MvvmCross.Core.ViewModels;
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Core.ViewModels
{
	/// <summary>
	/// Settings screen; each change is saved and applied to the measurement at once.
	/// </summary>
	public class DeviceSettingViewModel : MvxViewModel
	{
		/// <summary>
		/// Read through DeviceManager each time, so it follows a settings object that LoadSettings
		/// has replaced.
		/// </summary>
		public BCDeviceSetting Setting => DeviceManager.Instance.Settings;

		public UnitType Unit
		{
			get { return Setting.Unit; }
			set
			{
				Setting.Unit = value;
				RaisePropertyChanged(() => Unit);
				SettingChanged();
			}
		}

		public SpeedCategory Speed
		{
			get { return Setting.Speed; }
			set
			{
				Setting.Speed = value;
				RaisePropertyChanged(() => Speed);
				SettingChanged();
			}
		}

		/// <summary>
		/// The two power buttons; unchecking one selects the other class.
		/// </summary>
		public bool IsLowPower
		{
			get { return Setting.Power == PowerType.Low; }
			// Example: setting IsLowPower to false selects High, so IsHighPower turns true.
			set { SetPower(value ? PowerType.Low : PowerType.High); }
		}

		public bool IsHighPower
		{
			get { return Setting.Power == PowerType.High; }
			set { SetPower(value ? PowerType.High : PowerType.Low); }
		}

		public DefaultFactorType DefaultFactor
		{
			get { return Setting.DefaultFactor; }
			set
			{
				Setting.DefaultFactor = value;
				RaisePropertyChanged(() => DefaultFactor);
				// The three flags are derived from DefaultFactor, so each one is raised for its
				// radio button to follow.
				RaisePropertyChanged(() => IsFactorNone);
				RaisePropertyChanged(() => IsFactorStandard);
				RaisePropertyChanged(() => IsFactorEDF);
				SettingChanged();
			}
		}

		public bool IsFactorNone => Setting.DefaultFactor == DefaultFactorType.None;
		public bool IsFactorStandard => Setting.DefaultFactor == DefaultFactorType.Standard;
		public bool IsFactorEDF => Setting.DefaultFactor == DefaultFactorType.EDF;

		private void SetPower(PowerType pPower)
		{
			Setting.Power = pPower;
			RaisePropertyChanged(() => IsLowPower);
			RaisePropertyChanged(() => IsHighPower);
			SettingChanged();
		}

		private void SettingChanged()
		{
			// The save is started but not awaited, so the setter returns before the file is
			// written.
			DeviceManager.Instance.SaveSettings();
		}
	}
}
