/*
 * Plots the view model's FFT spectrum as an orange area series on a Syncfusion chart, with a
 * frequency axis and an amplitude axis that is linear or logarithmic per the device setting.
 * Vertical lines for cursors and bearing frequencies are overlaid on the spectrum. The fragment
 * subscribes to two view-model events in OnCreate and removes them in OnDestroy. Both handlers
 * post their work to the main looper, so the chart is only touched on the UI thread. The
 * maximum-amplitude event rebuilds the amplitude axis and stores the range that annotation lines
 * span. Tapping a signal point sends its index to the view model's DidSelectSignalPoint command.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using BearingChecker.Core;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;
using BearingChecker.Core.Services;
using BearingChecker.Core.Utils;
using BearingChecker.Core.ViewModels;
using BearingChecker.Droid.Services;
using BearingChecker.Droid.Utils;
using Com.Syncfusion.Charts;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;
using MvvmCross.Platform;

namespace BearingChecker.Droid.Views
{
    /// <summary>
    /// Shown inside the content_frame of the main container.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainContainerViewModel), Resource.Id.content_frame, true)]
    public class FFTView : MvxFragment<FFTViewModel>
    {
        /// <summary>
        /// Label of the signal series; the selection handler compares against it to tell signal
        /// taps from taps on other series.
        /// </summary>
        public static readonly string SignalSerieKey = "Signal";
        public static readonly string CursorSerieKey = "Cursor_{0}";
        public static readonly string BearingFrequenciesSerieKey = "BearingFrequencies_{0}";
        private  RelativeLayout _chartContainer;
        private  RelativeLayout _body;
        private  SfChart _chart;
        private TextView _tempCursorTextView;
        private TextView _finalCursorTextView;
        private TextView _bearingFreqLegendOneTextView;
        private TextView _bearingFreqLegendTwoTextView;
        /// <summary>
        /// Last amplitude range received from the view model, spanned by every annotation line;
        /// both stay 0 until the first maximum-amplitude event arrives.
        /// </summary>
        private double _upperPoint;
        private double _minAxisValue;

        public FFTViewModel VM => ViewModel;

        #region View Life Cylce

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Subscribing here, before any view exists, is why both handlers check for a null
            // chart.
            VM.MaximumAmplitudeChangeEvent += VM_MaximumAmplitudeChangeEvent;
            VM.AnnotationDidChangeEvent += VM_AnnotationDidChangeEvent;
            // Forces landscape while this fragment is alive.
            Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.fft_view, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Only a DroidDialogService gets the current activity and shows the loading overlay;
            // any other implementation is skipped.
            var dialog = Mvx.Resolve<IDialogService>() as DroidDialogService;
            if (dialog != null)
            {
                dialog.TopActivity = Activity;
            }
            dialog?.ShowLoadingOverlay("Loading");
            SetupChart(view);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            VM.AnnotationDidChangeEvent -= VM_AnnotationDidChangeEvent;
            VM.MaximumAmplitudeChangeEvent -= VM_MaximumAmplitudeChangeEvent;
            // The chart is disposed and set to null; redraws posted before this skip a null chart.
            if (_chart != null)
            {
                _chart.Dispose();
                _chart = null;
            }
        }
        #endregion


        public override string UniqueImmutableCacheTag => "FFTView";

        /// <summary>
        /// Order matters: _chart must be created before ConstructSecondaryAxis runs, because that
        /// method assigns the new axis onto the chart.
        /// </summary>
        private void SetupChart(View pV)
        {
            _tempCursorTextView = pV.FindViewById<TextView>(Resource.Id.temp_legend_cursor);
            _finalCursorTextView = pV.FindViewById<TextView>(Resource.Id.final_legend_cursor);
            _bearingFreqLegendOneTextView = pV.FindViewById<TextView>(Resource.Id.bearing_freq_legend_one);
            _bearingFreqLegendTwoTextView = pV.FindViewById<TextView>(Resource.Id.bearing_freq_legend_two);
            _body = pV.FindViewById<RelativeLayout>(Resource.Id.chart_body);
            _chartContainer = pV.FindViewById<RelativeLayout>(Resource.Id.chart_container);
            _chart = new SfChart(Activity);
            _chart.SetBackgroundColor(Color.White);
            _chart.Legend.Visibility = Visibility.Visible;
            _chart.SelectionChanged += (object sender, SfChart.SelectionChangedEventArgs e) =>
            {
                // Only taps that land on the signal series reach the view model, with the selected
                // data point index passed as the command parameter.
                if (e.P1.SelectedSeries != null)
                {
                    var key = e.P1.SelectedSeries.Label;
                    var signalNearestValueIndex = e.P1.SelectedDataPointIndex;
                    if (key == SignalSerieKey)
                    {
                        VM.DidSelectSignalPoint.Execute(signalNearestValueIndex);
                    }
                }
            };

            // Primary - Frequency (Hz)
            var pAxisFrequency = new NumericalAxis();
            pAxisFrequency.Minimum = Constantes.CHART_X_AXIS_MINIMUM_VALUE;
            // The frequency axis is fixed at a 2100 Hz maximum, whatever data arrives.
            pAxisFrequency.Maximum = 2100;
            pAxisFrequency.Interval = Constantes.CHART_X_AXIS_STEP_VALUE;
            pAxisFrequency.Title.Text = "Hz";
            // The amplitude axis built next starts with the default range of 0 to 100, until the
            // first maximum-amplitude event replaces it.
            _chart.PrimaryAxis = pAxisFrequency;

            // Secondary - Amplitude
            ConstructSecondaryAxis(DeviceManager.Instance.Device.Setting.FFTAxis);

            // Pan & Zoom
            var panBehavior = new ChartZoomPanBehavior();
            // Zoom and pan act only along the frequency axis, and double-tap zoom is turned off.
            panBehavior.ZoomMode = ZoomMode.X;
            panBehavior.DoubleTapEnabled = false;
            _chart.Behaviors.Add(panBehavior);

            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            _chartContainer.AddView(_chart, layoutParams);

            var lineSerie = new AreaSeries();
            lineSerie.StrokeWidth = 2;
            lineSerie.StrokeColor = ColorUtils.BCColorToDroidColor(DroidConstantes.ORANGE_COLOR);
            lineSerie.Label = SignalSerieKey;
            lineSerie.DataPointSelectionEnabled = true;
            lineSerie.Color = ColorUtils.BCColorToDroidColor(DroidConstantes.ORANGE_LIGHT_COLOR);


            // Points are read from VM.Points, taking X from each item's Frequency property and Y
            // from its Amplitude property by name.
            lineSerie.ItemsSource = VM.Points;
            lineSerie.XBindingPath = "Frequency";
            lineSerie.YBindingPath = "Amplitude";

            _chart.Series.Add(lineSerie);
        }

        /// <summary>
        /// Replaces the chart's amplitude axis on every call. Linear mode uses the range as given.
        /// Logarithmic mode turns a minimum of 0 into 1, since a log axis cannot start at 0, and
        /// sets the interval to 0.2. For example, (Logarithmic, 0, 100) gives an axis from 1 to
        /// 100.
        /// </summary>
        private void ConstructSecondaryAxis(FFTAxisType type, double pMinValue = 0, double pMaxValue = 100)
        {
            if (type == FFTAxisType.FFTAxisLinear)
            {
                var pAxisAmplitude = new NumericalAxis();
                pAxisAmplitude.Minimum = pMinValue;
                pAxisAmplitude.Maximum = pMaxValue;
                pAxisAmplitude.Title.Text = UnitUtils.GetUnit(UnitsType.FTTDisplay, DeviceManager.Instance.Device.Setting);
                _chart.SecondaryAxis = pAxisAmplitude;
            }
            else
            {
                var pAxisAmplitude = new LogarithmicAxis();
                pAxisAmplitude.Minimum = (pMinValue == 0) ? 1 : pMinValue;
                pAxisAmplitude.Maximum = pMaxValue;
                pAxisAmplitude.Interval = 0.2;
                pAxisAmplitude.Title.Text = UnitUtils.GetUnit(UnitsType.FTTDisplay, DeviceManager.Instance.Device.Setting);
                _chart.SecondaryAxis = pAxisAmplitude;
            }
            // "0.00##" shows two to four decimals, so 2 reads 2.00 and 3.14159 reads 3.1416.
            _chart.SecondaryAxis.LabelStyle.LabelFormat = "0.00##";
            
        }

        /// <summary>
        /// Clears every annotation, then draws one vertical line per cursor and per bearing
        /// frequency, each running from _minAxisValue up to _upperPoint.
        /// </summary>
        private void ReloadAnnotations(List<BCChartPoint> cursors, List<BCChartPoint> bearingFrequencies)
        {
            if (_chart == null)
                return;
            _chart.Annotations.Clear();
            if (cursors != null && cursors.Count > 0)
            {
                var index = 0;
                foreach (var annotation in cursors)
                {
                    // Snaps the frequency to the nearest multiple of 0.625 Hz. For 100.4 Hz: 100.4
                    // / 0.625 = 160.64, adding 0.5 gives 161.14, truncating gives 161, and 161 ×
                    // 0.625 = 100.625.
                    double scaledPosition = (int)(annotation.Frequency / 0.625 + 0.5) * 0.625;
                    var verticalAnnotation = new LineAnnotation();
                    verticalAnnotation.X1 = scaledPosition;
                    verticalAnnotation.Y1 = _minAxisValue;
                    verticalAnnotation.X2 = scaledPosition;
                    verticalAnnotation.Y2 = _upperPoint;
                    verticalAnnotation.StrokeColor = ColorUtils.BCColorToDroidColor(FFTViewModel.GREEN_COLOR);

                    // The temporary cursor is the second cursor, or the only cursor once
                    // VM._hasPointedFirstCursor is set; it is drawn dashed in the temp colour, and
                    // every other cursor is solid green.
                    var isTempCursor = (VM._hasPointedFirstCursor && cursors.Count == 1) || index == 1;
                    if (isTempCursor)
                    {
                        verticalAnnotation.StrokeColor = ColorUtils.BCColorToDroidColor(FFTViewModel.CURSOR_TEMP_COLOR);
                        float[] dashWidths = { 2, 3 };
                        // Dash pattern of 2 on and 3 off, starting at phase 3.
                        DashPathEffect dashEffect = new DashPathEffect(dashWidths, 3);
                        verticalAnnotation.StrokeDashArray = dashEffect;
                    }
                    _chart.Annotations.Add(verticalAnnotation);
                    index++;
                }
            }
            if (bearingFrequencies != null && bearingFrequencies.Count > 0)
            {
                foreach (var annotation in bearingFrequencies)
                {
                    double scaledPosition = (int)(annotation.Frequency / 0.625 + 0.5) * 0.625;
                    var verticalAnnotation = new LineAnnotation();
                    verticalAnnotation.X1 = scaledPosition;
                    verticalAnnotation.Y1 = _minAxisValue;
                    verticalAnnotation.X2 = scaledPosition;
                    verticalAnnotation.Y2 = _upperPoint;
                    // Bearing-frequency lines are solid black and are never dashed.
                    verticalAnnotation.StrokeColor = Color.Black;
                    _chart.Annotations.Add(verticalAnnotation);
                }
            }
        }

        private void VM_AnnotationDidChangeEvent(object sender, FFTViewModel.AnnotationDidChangeArgs e)
        {
            // Posts to the main looper so the annotations are rebuilt on the UI thread.
            Handler handler = new Handler(Looper.MainLooper);
            handler.Post(() =>
            {
                ReloadAnnotations(e.Cursors, e.BearingFrequencies);
                
            });
        }

        private void VM_MaximumAmplitudeChangeEvent(object sender, FFTViewModel.MaximumAmplitudeChangeArgs e)
        {
            Handler handler = new Handler(Looper.MainLooper);
            handler.Post(() =>
            {
                // The post may run after OnDestroy has disposed the chart.
                if (_chart == null)
                    return;
                _upperPoint = e.Maximum;
                _minAxisValue = e.Minimum;
                // Rebuilds the amplitude axis with the new range; annotations drawn after this use
                // the stored range.
                ConstructSecondaryAxis(DeviceManager.Instance.Device.Setting.FFTAxis,_minAxisValue,_upperPoint);

                if (DeviceManager.Instance.Device.Setting.FFTAxis == FFTAxisType.FFTAxisLogarithmic)
                {
                    // On a log axis the frequency axis is made to cross at the amplitude minimum.
                    _chart.PrimaryAxis.CrossesAt = _minAxisValue;
                }
            });
        }
    }
}
