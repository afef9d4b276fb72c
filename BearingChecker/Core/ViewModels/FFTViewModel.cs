/*
 * Shows a device spectrum as chart points with up to two frequency cursors and four bearing-defect
 * markers, and keeps the legend labels in step with them. On first appearance it builds the points
 * on a worker task and fills Points on the UI thread. It then reports the amplitude range and
 * places a cursor from the stored RPM, adding defect markers when a bearing reference is stored.
 * Taps add or replace cursors, and the RPM command stores the current cursor as the speed. Every
 * annotation change reaches listeners as copied lists through AnnotationDidChangeEvent.
 */
using System;
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;
using BearingChecker.Core.Models;
using System.Collections.ObjectModel;
using static BearingChecker.Core.WlsCore.Measurement;
using BearingChecker.Core.Services;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using BearingChecker.Core.Messages;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Utils;

namespace BearingChecker.Core.ViewModels
{
	public class FFTViewModel : MvxViewModel
	{
		/// <summary>
		/// Stays false until the first load attempt ends, so the cursor placed from the stored RPM
		/// during loading is never marked as a temporary tap.
		/// </summary>
		private bool _canSetChartPoint;
		/// <summary>
		/// True while the only cursor is a tap made after loading. UpdateCursorLegend shows it in
		/// the temporary legend, the next tap replaces it, and RPMAction clears the flag so the
		/// cursor stays as the speed cursor.
		/// </summary>
		public bool _hasPointedFirstCursor;

        public static readonly Colors CURSOR_TEMP_COLOR = new Colors(0, 0, 0);
        public static readonly Colors CURSOR_FINAL_COLOR = new Colors(0, 0, 0);
		private static readonly Colors DISABLE_COLOR = new Colors(190, 190, 190);
		public static readonly Colors GREEN_COLOR = new Colors(2, 140, 5);

		/// <summary>
		/// Makes the load in OnMessageReceived run only once per view model, even when it fails.
		/// </summary>
		private bool _needTryLoadData = true;

		private string _rpmAndHzLegendLabel, _mainLegendLabel, _tmpLegendLabel;
		private bool _notHasTmpLegend;
		private Colors _rpmStateColor;

		private ObservableCollection<BCChartPoint> _cursors;
		public ObservableCollection<BCChartPoint> Cursors
		{
			get { return _cursors; }
			set { SetProperty(ref _cursors, value); }
		}

		private ObservableCollection<BCChartPoint> _bearingFrequencies;
		public ObservableCollection<BCChartPoint> BearingFrequencies
		{
			get { return _bearingFrequencies; }
			set { SetProperty(ref _bearingFrequencies, value); }
		}


		private string _bearingFrequencyLegend1;
		public string BearingFrequencyLegend1
		{
			get { return _bearingFrequencyLegend1; }
			set { SetProperty(ref _bearingFrequencyLegend1, value); }
		}

		private string _bearingFrequencyLegend2;
		public string BearingFrequencyLegend2
		{
			get { return _bearingFrequencyLegend2; }
			set { SetProperty(ref _bearingFrequencyLegend2, value); }
		}


		private ObservableCollection<BCChartPoint> _points;
		public ObservableCollection<BCChartPoint> Points
		{
			get { return _points; }
			set { SetProperty(ref _points, value); }
		}

		private bool _hasData;
		public bool HasData
		{
			get { return _hasData; }
			set { SetProperty(ref _hasData, value); }
		}

		private bool _hiddenLegend;
		public bool HiddenLegend
		{
			get { return _hiddenLegend; }
			set { SetProperty(ref _hiddenLegend, value); }
		}

		public bool HasBearingSpeed
		{
			// A stored RPM of 0 counts as no known speed.
			get { return Mvx.Resolve<IPreferencesService>().GetIntPreference(Constantes.PREF_RPM_VALUE) != 0; }
		}
		public bool HasBearingReference
		{
			get { return !string.IsNullOrEmpty(Mvx.Resolve<IPreferencesService>().GetStringPreference(Constantes.PREF_REFERENCE_NAME_VALUE)); }
		}

		public FFTViewModel()
		{
			_hasData = false;
			_hiddenLegend = true;

			_rpmStateColor = DISABLE_COLOR;
			_rpmAndHzLegendLabel = "";
			_mainLegendLabel = "";
			_tmpLegendLabel = "";
			_points = new ObservableCollection<BCChartPoint> ();
			_cursors = new ObservableCollection<BCChartPoint> ();
			_cursors.CollectionChanged += (sender, e) => {
				UpdateCursorLegend();
			};
			_bearingFrequencies = new ObservableCollection<BCChartPoint> ();
			// Legends are filled only once all four markers are present, in the order RPMAction
			// adds them: BPFI, BPFO, FTF, BSF. Every Add fires this handler, so after the first
			// three both legends stay empty.
			_bearingFrequencies.CollectionChanged += (sender, e) => {
				BearingFrequencyLegend1 = "";
				BearingFrequencyLegend2 = "";
				if(BearingFrequencies.Count==4){
					double bpfi = BearingFrequencies[0].Frequency;
					double bpfo = BearingFrequencies[1].Frequency;
					double ftf = BearingFrequencies[2].Frequency;
					double bsf = BearingFrequencies[3].Frequency;
					BearingFrequencyLegend1 = string.Format(System.Globalization.CultureInfo.InvariantCulture, "FTF = {0:0.##} Hz, 2xBSF = {1:0.##} Hz", ftf, bsf);
					BearingFrequencyLegend2 = string.Format(System.Globalization.CultureInfo.InvariantCulture, "BPFO = {0:0.##} Hz, BPFI = {1:0.##} Hz", bpfo, bpfi);
				}
			};

		}

		public delegate void AnnotationDidChange(object sender, AnnotationDidChangeArgs e);
		public delegate void MaximumAmplitudeChange(object sender, MaximumAmplitudeChangeArgs e);

		public event AnnotationDidChange AnnotationDidChangeEvent;
		public event MaximumAmplitudeChange MaximumAmplitudeChangeEvent;
		public string RPMAndHzLegendLabel
		{
			get { return _rpmAndHzLegendLabel; }
			set { SetProperty(ref _rpmAndHzLegendLabel, value); }
		}

		public string MainLegendLabel
		{
			get { return _mainLegendLabel; }
			set { SetProperty(ref _mainLegendLabel, value); }
		}

		public string TempLegendLabel
		{
			get { return _tmpLegendLabel; }
			set { SetProperty(ref _tmpLegendLabel, value); }
		}

		public bool NotHasTempLegend
		{
			get { return _notHasTmpLegend; }
			set { SetProperty(ref _notHasTmpLegend, value); }
		}

		public Colors RPMStateColor
		{
			get { return _rpmStateColor; }
			set { SetProperty(ref _rpmStateColor, value); }
		}

		#region Commands
		public IMvxCommand RPMCommand
		{
			get
			{
				// The lambda becomes an async void action, so the command returns before RPMAction
				// finishes.
				return new MvxCommand(async () => {
					await RPMAction();
				});
			}
		}

		private async Task RPMAction()
		{
			_hasPointedFirstCursor = false;
			BearingFrequencies.Clear ();
			// With two cursors the first is dropped, so the latest tap becomes the speed cursor,
			// and the removal refreshes the legend through CollectionChanged. With one cursor only
			// the flag changed, so the legend must be refreshed by hand.
			if (_cursors.Count > 1) {
				Cursors.RemoveAt (0);
			} else {
				UpdateCursorLegend ();
			}
			if (_cursors.Count > 0) {
				// Hz to RPM, truncated: a cursor at 12.34 Hz stores 740.
				int cursorValue = (int)(_cursors[0].Frequency * 60);

				Mvx.Resolve<IPreferencesService>().SetIntPreference(Constantes.PREF_RPM_VALUE, cursorValue);

				if (HasBearingReference) {
					BearingReference findedBearingReference = null;
					string refBearingName = Mvx.Resolve<IPreferencesService> ().GetStringPreference (Constantes.PREF_REFERENCE_NAME_VALUE);
					if (refBearingName != null && refBearingName != "") {
						// The whole reference list is loaded and searched for the first entry
						// whose ShowableName matches. If none matches, no markers are added.
						var bearingsRefList = await BearingRefSearchViewModel.LoadBearingReferenceFromCSV ();
						foreach (BearingReference bearingRef in bearingsRefList) {
							if (bearingRef.ShowableName.Equals (refBearingName)) {
								findedBearingReference = bearingRef;
								break;
							}
						}
					}
					if (findedBearingReference != null) {
						// Each reference factor is scaled by the shaft speed in Hz, so a factor of
						// 5 at 1500 RPM gives 125 Hz. The Add order must match the indices the
						// CollectionChanged handler reads.
						float bpfi = findedBearingReference.BPFI * cursorValue / 60f ;
						BearingFrequencies.Add (new BCChartPoint (bpfi, 100));
						float bpfo = findedBearingReference.BPFO * cursorValue / 60f ;
						BearingFrequencies.Add (new BCChartPoint (bpfo, 100));
						float ftf = findedBearingReference.FTF * cursorValue / 60f ;
						BearingFrequencies.Add (new BCChartPoint (ftf, 100));
						float bsf = findedBearingReference.BSF * cursorValue / 60f ;
						BearingFrequencies.Add (new BCChartPoint (bsf, 100));
					}
				}
			}
			// Listeners get copies, so later changes to the collections do not alter what they
			// received.
			RaiseAnnotationChange (new List<BCChartPoint> (Cursors), new List<BCChartPoint> (BearingFrequencies));
		}

		public IMvxCommand ShowLegendCommand
		{
			get
			{
				return new MvxCommand(ShowLegendAction);
			}
		}

		private void ShowLegendAction()
		{
			// Toggles only when there is data and at least one cursor or marker to list.
			if (_hasData)
				if (Cursors.Count > 0 || BearingFrequencies.Count>0)
					HiddenLegend = !HiddenLegend;
		}

		public IMvxCommand DidSelectSignalPoint
		{
			get
			{
				return new MvxCommand<float>(DidSelectSignalAction);
			}
		}

		private void DidSelectSignalAction(float point)
		{
			// -1 is treated as no point selected.
			if (point == -1)
				return;
			
			// At most two cursors are kept, so a new tap replaces the previous second cursor.
			if (_cursors.Count == 2)
				_cursors.RemoveAt(1);

			if (_hasPointedFirstCursor && _cursors.Count == 1)
				_cursors.RemoveAt(0);

			// A cursor added to an empty list after loading is a temporary tap. One added before
			// _canSetChartPoint is set is final.
			_hasPointedFirstCursor = Cursors.Count == 0 && _canSetChartPoint;
			// point is in chart x units, and multiplying it by CHART_X_AXIS_RATIO gives the cursor
			// frequency.
			Cursors.Add(new BCChartPoint(point * Constantes.CHART_X_AXIS_RATIO, 100));
		
			RaiseAnnotationChange (new List<BCChartPoint> (Cursors), new List<BCChartPoint> (BearingFrequencies));
		}
		#endregion

		public override async void ViewAppeared()
		{
			base.ViewAppeared();

			// Loading runs on the calling UI thread; only building the points runs on a worker,
			// so the chart collections are changed on the UI thread.
			await OnMessageReceived(null);
		}

		private void ClearChart()
		{
			Points.Clear();
			Cursors.Clear();
			BearingFrequencies.Clear ();
		}

		private async Task LoadDataIfNeeded()
		{
			var device = DeviceManager.Instance.Device;
			// With no spectrum, the chart is left as it is and no amplitude event is raised.
			if (device.SpectrumValues != null)
			{
				// Both bounds start at 0, so the minimum is never above 0 and the maximum never
				// below 0. They are written on the worker and read only after the await.
				float maximumAmplitudeFound = 0;
                float minimumAmplitudeFound = 0;
				var wPoints = await Task.Run(() => 
				{
					List<BCChartPoint> _wPoints = new List<BCChartPoint>();
					for (int i = 0; i <= device.SpectrumValues.Length - 1; i++)
					{
						float _value = device.SpectrumValues[i];
						_wPoints.Add(new BCChartPoint(i * Constantes.CHART_X_AXIS_RATIO, _value));
						if(maximumAmplitudeFound < _value)
							maximumAmplitudeFound = _value;

						if(minimumAmplitudeFound > _value)
							minimumAmplitudeFound = _value;
					}
					return _wPoints;
				});

				// Points is replaced on the main thread because the view is bound to it. HasData
				// then enables the legend toggle.
				InvokeOnMainThread(() =>
				{
					Points.Clear();
					foreach (BCChartPoint _wPoint in wPoints)
						Points.Add(_wPoint);
					HasData = _points.Count > 0;

					UpdateCursorLegend();
				});

				// Raised after the points are handed to the UI.
				RaiseMaximumAmplitudeChange(minimumAmplitudeFound,maximumAmplitudeFound);
			}
		}

		private async Task ShowCursorIfNeeded()
		{
			if (HasBearingSpeed) {
				//  Cursor 1:
				float cursorValue = Mvx.Resolve<IPreferencesService> ().GetIntPreference (Constantes.PREF_RPM_VALUE);
				// Converts stored RPM to Hz, then to chart x units, so DidSelectSignalAction turns
				// it back into the same frequency. _canSetChartPoint is still false here, so this
				// cursor gets the RPM legend rather than the temporary one.
				cursorValue /= 60;

				DidSelectSignalAction (cursorValue / Constantes.CHART_X_AXIS_RATIO);

				if (HasBearingReference) {
					await RPMAction ();
				}
			} else {
			
				// With no known speed, listeners still receive empty annotation lists.
				RaiseAnnotationChange (null, null);
			
			}
		
		}

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();
		}

		private async Task OnMessageReceived(MenuClosedMessage pMsg)
		{
			// A failure is shown in a dialog. Either way, taps are enabled afterwards, the loading
			// overlay is hidden and loading is not tried again.
			if (_needTryLoadData)
			{
				try
				{
					await LoadDataIfNeeded();
					await ShowCursorIfNeeded();
				}
				catch (Exception e)
				{
					// A failed load is shown, and the overlay is still hidden below.
					Mvx.Resolve<IDialogService>().ShowModal("Loading failed", e.Message);
				}

				_canSetChartPoint = true;
				Mvx.Resolve<IDialogService>().HideLoadingOverlay();
				_needTryLoadData = false;
			}
		}

		private void UpdateCursorLegend()
		{
			// Every label is reset first, so with no cursors the legends are empty and the colour
			// is the disabled grey.
			RPMStateColor = DISABLE_COLOR;
			RPMAndHzLegendLabel = string.Empty;
			MainLegendLabel = string.Empty;
			TempLegendLabel = string.Empty;

			System.GC.GetTotalMemory(true);

			var unit = UnitUtils.GetUnit(UnitsType.Velocity, DeviceManager.Instance.Settings);
			if (Cursors.Count > 0)
			{
				double hz = Cursors[0].Frequency;
				int point = (int)hz;
				Axis axi = Axis.Z;
				double amplitude = 0;
				if (point < Constantes.CHART_X_AXIS_MAXIMUM_VALUE)
				{
					// Rounds the frequency to the nearest point index, so hz / ratio = 20.6 gives
					// index 21. Points and the stored axis values share that index; out of range,
					// amplitude stays 0 and the axis stays Z.
					int index = (int)((hz / Constantes.CHART_X_AXIS_RATIO) + 0.5);
					if (Points.Count > index)
					{
						amplitude = Points[index].Amplitude;
						axi = DeviceManager.Instance.Device.StoredRecordValues.ValueAxis[index];
					}
				}

				// A lone temporary tap goes to the temporary legend. A final cursor fills the RPM
				// and main legends, so 12.5 Hz shows "750 RPM - 12.5 Hz".
				if (Cursors.Count == 1 && _hasPointedFirstCursor)
				{
					NotHasTempLegend = false;
					TempLegendLabel = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##} Hz, {1:0.##} " + unit + " - " + axi.ToString(), hz, amplitude);
				}
				else
				{
					NotHasTempLegend = true;
					RPMAndHzLegendLabel = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0} RPM - {1:0.##} Hz", hz * 60, hz);
					MainLegendLabel = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##} " + unit + " - " + axi.ToString(), amplitude);
				}

				RPMStateColor = GREEN_COLOR;
			}

			// The second cursor always goes to the temporary legend.
			if (Cursors.Count > 1)
			{
				double hz = Cursors[1].Frequency;
				int point = (int)hz;
				Axis axi = Axis.Z;
				double amplitude = 0;
				if (point < Constantes.CHART_X_AXIS_MAXIMUM_VALUE)
				{
					int index = (int)((hz / Constantes.CHART_X_AXIS_RATIO) + 0.5);
					if (Points.Count > index)
					{
						amplitude = Points[index].Amplitude;
						axi = DeviceManager.Instance.Device.StoredRecordValues.ValueAxis[index];
					}
				}
				NotHasTempLegend = false;
				TempLegendLabel = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##} Hz, {1:0.##} " + unit + " - " + axi.ToString(), hz, amplitude);
			}
		}
			
		/// <summary>
		/// Copies both lists when constructed. A null list would throw here, which is why
		/// RaiseAnnotationChange replaces nulls with empty lists.
		/// </summary>
		public class AnnotationDidChangeArgs : EventArgs
		{
			public AnnotationDidChangeArgs (IList<BCChartPoint> cursors,IList<BCChartPoint> bearingFrequencies )
			{
				this._cursors = new List<BCChartPoint>(cursors);
				this._bearingFrequencies = new List<BCChartPoint>(bearingFrequencies);
			}

			private List<BCChartPoint> _cursors;
			public List<BCChartPoint> Cursors
			{
				get { return _cursors; }
			}

			private List<BCChartPoint> _bearingFrequencies;
			public List<BCChartPoint> BearingFrequencies
			{
				get { return _bearingFrequencies; }
			}
		}

		private void RaiseAnnotationChange (List<BCChartPoint> cursors,List<BCChartPoint> frequencies)
		{
			if (cursors == null)
				cursors = new List<BCChartPoint> ();
			if (frequencies == null)
				frequencies = new List<BCChartPoint> ();
			AnnotationDidChangeEvent?.Invoke (this, new AnnotationDidChangeArgs (cursors, frequencies));
		}

		public class MaximumAmplitudeChangeArgs : EventArgs
		{
            public MaximumAmplitudeChangeArgs(float minimum, float maximum)
			{
				this._maximum = maximum;
                this._minimum = minimum;
			}

			private float _maximum;
			public float Maximum
			{
				get { return _maximum; }
			}

            private float _minimum;
            public float Minimum
            {
                get { return _minimum; }
            }
		}

		private void RaiseMaximumAmplitudeChange(float minimum, float maximum)
		{
            // On a linear axis the lower bound is fixed at 0.
            if (DeviceManager.Instance.Device.Setting.FFTAxis == FFTAxisType.FFTAxisLinear)
                minimum = 0;
            else if (minimum == 0)
            {
                // 0.01 mm/s <=> 0.0004 inch/s
                minimum = 0.01f;

                // On non-linear axes a minimum of 0 becomes a floor of 0.01 mm/s, converted to
                // inches per second under imperial units.
                if (DeviceManager.Instance.Settings.Unit == UnitType.Imperial)
                    minimum *= Constantes.MM_TO_INCH;

                // When even the largest value is under the floor, the bound becomes a hundredth of
                // the maximum, so 0.005 gives 0.00005.
                if (maximum < minimum)
                    minimum = maximum / 100;
            }
            
            // Leaves 10% headroom above the peak, so 5 becomes 5.5.
            maximum *= 1.1f;
            MaximumAmplitudeChangeEvent?.Invoke(this, new MaximumAmplitudeChangeArgs(minimum, maximum));
		}
	}
}
