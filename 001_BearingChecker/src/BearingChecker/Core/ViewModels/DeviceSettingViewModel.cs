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
		public BCDeviceSetting Setting => DeviceManager.Instance.Settings;

		public UnitType Unit
		{
			get { return Setting.Unit; }
			set
			{
				Setting.Unit = value;
				SettingChanged(nameof(Unit));
			}
		}

		public SpeedCategory Speed
		{
			get { return Setting.Speed; }
			set
			{
				Setting.Speed = value;
				SettingChanged(nameof(Speed));
			}
		}

		/// <summary>
		/// The two power buttons; unchecking one selects the other class.
		/// </summary>
		public bool IsLowPower
		{
			get { return Setting.Power == PowerType.Low; }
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
				SettingChanged(nameof(DefaultFactor), nameof(IsFactorNone), nameof(IsFactorStandard), nameof(IsFactorEDF));
			}
		}

		public bool IsFactorNone => Setting.DefaultFactor == DefaultFactorType.None;
		public bool IsFactorStandard => Setting.DefaultFactor == DefaultFactorType.Standard;
		public bool IsFactorEDF => Setting.DefaultFactor == DefaultFactorType.EDF;

		private void SetPower(PowerType pPower)
		{
			Setting.Power = pPower;
			SettingChanged(nameof(IsLowPower), nameof(IsHighPower));
		}

		private void SettingChanged(params string[] pPropertyNames)
		{
			foreach (var name in pPropertyNames)
				RaisePropertyChanged(name);
			_ = DeviceManager.Instance.SaveSettings();
		}
	}
}
