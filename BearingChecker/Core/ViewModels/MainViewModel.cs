/*
 * Presents the shared device on the main screen. It shows four BCInformation rows for velocity,
 * acceleration, displacement and bearing defect, plus the three ratings of the stored record, and
 * flags that enable the play, record and chart buttons. It follows the device's and
 * DeviceManager's events only between Start or ViewAppeared and ViewDisappearing. On each
 * appearance it reads again any state that may have changed while it was hidden. Live values
 * arrive through AcquisitionIsReady and are converted to the unit setting; loading a record
 * toggles HideLoadingRecordValues and refreshes the ratings.
 */
using System.Collections.Generic;
using System.Linq;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;
using BearingChecker.Core.Services;
using BearingChecker.Core.Utils;
using BearingChecker.Core.WlsCore;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Core.ViewModels
{
	/// <summary>
	/// The main screen: the sensor's state, the live values per axis, the record and its ratings.
	/// </summary>
	public class MainViewModel : MvxViewModel
	{
		private readonly BCInformation _velocity = new BCInformation();
		private readonly BCInformation _acceleration = new BCInformation();
		private readonly BCInformation _displacement = new BCInformation();
		private readonly BCInformation _bearingDefect = new BCInformation();
		private bool _subscribed;
		private BCDeviceStatus _seenStatus;

		public MainViewModel()
		{
			// The list order is the display order of the four rows.
			Informations = new List<BCInformation> { _velocity, _acceleration, _displacement, _bearingDefect };
			_hideLoadingRecordValues = true;
			// Taking the current status here means a sensor already disconnected at creation
			// prompts no dialog until it has connected and been lost again.
			_seenStatus = Device.Status;
			UpdateUnits();
			UpdateRatings();
		}

		/// <summary>
		/// Resolved through the singleton on each read, so every screen sees the same device.
		/// </summary>
		public BearingCheckerDevice Device => DeviceManager.Instance.Device;

		public List<BCInformation> Informations { get; }

		/// <summary>
		/// These computed flags raise no change on their own; the event handlers and ViewAppeared
		/// raise them.
		/// </summary>
		public bool IsPlayMeasurement => Device.MeasurementMode == BCMeasurementMode.Live;

		public bool CanRecord => Device.Status == BCDeviceStatus.Connected;

		public bool CanOpenChart => Device.SpectrumValues != null;

		public bool TriaxisMode => DeviceManager.Instance.Settings.TriaxisMode;

		private bool _hideLoadingRecordValues;
		public bool HideLoadingRecordValues
		{
			get { return _hideLoadingRecordValues; }
			set { SetProperty(ref _hideLoadingRecordValues, value); }
		}

		private string _imagePath;
		public string ImagePath
		{
			get { return _imagePath; }
			set { SetProperty(ref _imagePath, value); }
		}

		private List<BCRating> _ratings;
		/// <summary>
		/// Velocity, bearing defect and other defect ratings of the last record.
		/// </summary>
		public List<BCRating> Ratings
		{
			get { return _ratings; }
			set { SetProperty(ref _ratings, value); }
		}

		#region Commands
		public IMvxCommand PlayCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					// From live the measurement is stopped; from any other mode, record included,
					// live starts.
					if (IsPlayMeasurement)
						Device.StopMeasurement(true);
					else
						Device.StartMeasurement(BCMeasurementMode.Live);
				});
			}
		}

		/// <summary>
		/// Starts a record; during or after one, goes back to live.
		/// </summary>
		public IMvxCommand RecordCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					if (Device.MeasurementMode == BCMeasurementMode.Record)
						Device.StartMeasurement(BCMeasurementMode.Live);
					else
						Device.StartMeasurement(BCMeasurementMode.Record);
				});
			}
		}

		public IMvxCommand ChartCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					if (CanOpenChart)
						Mvx.Resolve<IMvxNavigationService>().Navigate<FFTViewModel>();
				});
			}
		}
		#endregion

		#region Lifecycle
		public override void Start()
		{
			base.Start();
			Subscribe();
		}

		/// <summary>
		/// Device events are followed while the screen shows; what changed meanwhile is read again.
		/// </summary>
		public override void ViewAppeared()
		{
			base.ViewAppeared();
			Subscribe();
			OfferWifiSettingsIfDisconnected();
			UpdateUnits();
			UpdateRatings();
			RaisePropertyChanged(() => IsPlayMeasurement);
			RaisePropertyChanged(() => CanRecord);
			RaisePropertyChanged(() => CanOpenChart);
		}

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();
			// Removes the handlers from the app-wide device and manager, which would otherwise
			// keep updating and holding this hidden screen.
			if (_subscribed)
			{
				_subscribed = false;
				Device.StatusChanged -= Device_StatusChanged;
				Device.MeasurementModeChanged -= Device_MeasurementModeChanged;
				Device.AcquisitionIsReady -= Device_AcquisitionIsReady;
				Device.OnLoadingRecordValues -= Device_OnLoadingRecordValues;
				Device.OnLoadedRecordValues -= Device_OnLoadedRecordValues;
				DeviceManager.Instance.SettingsChanged -= DeviceManager_SettingsChanged;
			}
		}

		private void Subscribe()
		{
			// Start and ViewAppeared both call this; the flag keeps the handlers from being added
			// twice, which would run each one twice per event.
			if (!_subscribed)
			{
				_subscribed = true;
				Device.StatusChanged += Device_StatusChanged;
				Device.MeasurementModeChanged += Device_MeasurementModeChanged;
				Device.AcquisitionIsReady += Device_AcquisitionIsReady;
				Device.OnLoadingRecordValues += Device_OnLoadingRecordValues;
				Device.OnLoadedRecordValues += Device_OnLoadedRecordValues;
				DeviceManager.Instance.SettingsChanged += DeviceManager_SettingsChanged;
			}
		}
		#endregion

		#region Device events
		private void Device_StatusChanged(object sender, BCDeviceStatusEventArgs e)
		{
			RaisePropertyChanged(() => CanRecord);
			OfferWifiSettingsIfDisconnected();
		}

		/// <summary>
		/// Once per loss of the sensor, also when it was lost while the screen was hidden.
		/// </summary>
		private void OfferWifiSettingsIfDisconnected()
		{
			var status = Device.Status;
			// Example: Connected then Disconnected offers the dialog once. Further Disconnected
			// checks do not, since _seenStatus is then Disconnected, and a reconnect arms it
			// again.
			if (status == BCDeviceStatus.Disconnected && _seenStatus != BCDeviceStatus.Disconnected)
			{
				Mvx.Resolve<IDialogService>().ShowModalYesNo(answer =>
				{
					if (answer)
						Mvx.Resolve<IWifiService>().OpenWiFiSettings();
				}, "Sensor not connected", "Open the Wi-Fi settings to join the sensor's network?");
			}
			_seenStatus = status;
		}

		private void Device_MeasurementModeChanged(object sender, BearingCheckerMeasurementModeArgs e)
		{
			RaisePropertyChanged(() => IsPlayMeasurement);
		}

		private void Device_AcquisitionIsReady(BearingCheckerDevice sender, bool pIsReady)
		{
			// A false readiness leaves the last values on screen.
			if (pIsReady)
				UpdateValues();
		}

		private void Device_OnLoadingRecordValues(object sender, System.EventArgs e)
		{
			// Shows the loading indicator until OnLoadedRecordValues hides it.
			HideLoadingRecordValues = false;
		}

		private void Device_OnLoadedRecordValues(object sender, System.EventArgs e)
		{
			// After hiding the indicator, the ratings and chart availability are refreshed from
			// the stored record.
			HideLoadingRecordValues = true;
			UpdateRatings();
			RaisePropertyChanged(() => CanOpenChart);
		}

		private void DeviceManager_SettingsChanged(object sender, System.EventArgs e)
		{
			// Titles follow a unit change at once, but the numbers shown keep their old scale
			// until the next acquisition.
			UpdateUnits();
			RaisePropertyChanged(() => TriaxisMode);
		}
		#endregion

		private void UpdateUnits()
		{
			var setting = DeviceManager.Instance.Settings;
			_velocity.Title = "Velocity (" + UnitUtils.GetUnit(UnitsType.Velocity, setting) + ")";
			_acceleration.Title = "Acceleration (" + UnitUtils.GetUnit(UnitsType.Acceleration, setting) + ")";
			_displacement.Title = "Displacement (" + UnitUtils.GetUnit(UnitsType.Displacement, setting) + ")";
			_bearingDefect.Title = "Bearing defect (" + UnitUtils.GetUnit(UnitsType.DefaultFactor, setting) + ")";
		}

		/// <summary>
		/// Velocity in mm/s or inch/s, displacement in microns or mils, acceleration in g.
		/// </summary>
		private void UpdateValues()
		{
			var values = Device.LiveValues;
			// One factor serves both velocity and displacement, because mm to inch and micron to
			// mil are the same ratio. Example: 10 mm/s shows as 10 × MM_TO_INCH inch/s.
			double factor = DeviceManager.Instance.Settings.Unit == UnitType.Metric ? 1 : Constantes.MM_TO_INCH;
			SetAxes(_velocity, values.VelocityValues, factor);
			SetAxes(_acceleration, values.AccelerationValues, 1);
			SetAxes(_displacement, values.DisplacementValues, factor);
			SetAxes(_bearingDefect, values.BearingDefectValues, 1);
		}

		private static void SetAxes(BCInformation pInformation, float[] pValues, double pFactor)
		{
			// The arrays are indexed by the Axis values, so each needs an entry at every axis
			// index.
			pInformation.X = pValues[(int)Axis.X] * pFactor;
			pInformation.Y = pValues[(int)Axis.Y] * pFactor;
			pInformation.Z = pValues[(int)Axis.Z] * pFactor;
		}

		/// <summary>
		/// The velocity rating is the worst of the rated axes.
		/// </summary>
		private void UpdateRatings()
		{
			var record = Device.StoredRecordValues;
			// A record without spectrum values counts as none, and then all three ratings are
			// None.
			bool hasRecord = record.SpectrumValues != null;
			// Max compares the axis alarms by their AlarmState values.
			Ratings = new List<BCRating>
			{
				new BCRating("Velocity", hasRecord ? record.VelocityAlarm.Max() : AlarmState.None),
				new BCRating("Bearing defect", hasRecord ? record.BearingDefect : AlarmState.None),
				new BCRating("Other defect", hasRecord ? record.OtherDefect : AlarmState.None)
			};
		}
	}
}
