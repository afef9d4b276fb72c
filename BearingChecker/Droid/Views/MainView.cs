/*
 * Drives the main measurement screen: after inflating a bound layout and finding its controls, the
 * fragment binds MainViewModel one way to its own properties, whose setters swap icons, toggle the
 * record and indicator panels, dim buttons and show or hide a loading overlay. InfoAdapter feeds
 * the information list, giving each InfoViewHolder its own binding context. On every bind the
 * adapter copies the view model's triaxis flag into the holder, which shows or hides its x and y
 * panels, and a triaxis change on the fragment rebinds all rows. Controls must be found before
 * SetBinding, because applying bindings calls the setters immediately.
 */
using BearingChecker.Core.Models;
using MvvmCross.Droid.Support.V4;
using Android.OS;
using Android.Views;
using Android.Widget;
using BearingChecker.Core.ViewModels;
using BearingChecker.Core.WlsCore;
using BearingChecker.Core.Contracts;
using MvvmCross.Droid.Views.Attributes;
using MvvmCross.Platform;
using BearingChecker.Core.Services;
using Android.Support.V7.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using BearingChecker.Core.Profile;

namespace BearingChecker.Droid.Views
{
    [MvxFragmentPresentationAttribute(typeof(MainContainerViewModel), Resource.Id.content_frame, true)]
    public class MainView : MvxFragment<MainViewModel>, IWhiteBurgerMenu
    {
        /// <summary>
        /// Created in SetBinding and null before OnViewCreated, which is why the TriaxisMode setter
        /// checks it.
        /// </summary>
        private InfoAdapter _informationAdapter;

        //*******************************
        //       Controllers
        //*******************************

        private ImageButton _playButton;
        private ImageButton _recordButton;
        private ImageButton _chartButton;
        private Android.Widget.LinearLayout _recordView;
        private ProgressBar _recordProgressBar;
        private MvvmCross.Binding.Droid.Views.MvxLinearLayout _indicatorView;
        private MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView _informationsListView;
        private ImageView _wifiStateImageView;
        private ImageView _headerImageView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Makes sure BindingContext exists before BindingInflate uses it and before SetBinding
            // hands it to the adapter.
            this.EnsureBindingContextIsSet();

            return this.BindingInflate(Resource.Layout.view_main, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Every control is found before SetBinding runs, since the IsPlayMeasurement and
            // MeasurementMode setters use these fields without null checks.
            _wifiStateImageView = view.FindViewById<ImageView>(Resource.Id.wifi_image);

            _playButton = view.FindViewById<ImageButton>(Resource.Id.playButton);
            _recordButton = view.FindViewById<ImageButton>(Resource.Id.record_button);
            _chartButton = view.FindViewById<ImageButton>(Resource.Id.Chart_button);
            _recordView = view.FindViewById<Android.Widget.LinearLayout>(Resource.Id.single_measure);
            _indicatorView = view.FindViewById<MvvmCross.Binding.Droid.Views.MvxLinearLayout>(Resource.Id.mainviewIndicatorView);
            _recordProgressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBarRecord);
            _informationsListView = view.FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.InformationMainViewListView);
            _headerImageView = view.FindViewById<ImageView>(Resource.Id.imageBearingRef);

            this.SetBinding();
        }

        public override string UniqueImmutableCacheTag
        {
            get { return "MainView"; }
        }

        private bool _isPlayMeasurement;
        /// <summary>
        /// The pause icon shows while playing or in Record mode, otherwise play; for example, value
        /// false with mode Record still gives pause, so in Record mode the play icon never appears.
        /// </summary>
        public bool IsPlayMeasurement
        {
            get { return _isPlayMeasurement; }
            set
            {
                Android.Util.Log.Info("BEARING", "IsPlay Pressed !!");
                var imageResourceId = Resource.Drawable.play;
                _isPlayMeasurement = value;
                if (_isPlayMeasurement || MeasurementMode == BCMeasurementMode.Record)
                {
                    imageResourceId = Resource.Drawable.pause;
                }

                _playButton.SetImageResource(imageResourceId);
            }
        }

        private BCMeasurementMode _measurementMode;
        /// <summary>
        /// Record mode shows the back icon and the single-measure panel and hides the indicator
        /// row; any other mode shows the record icon, hides the panel and shows the indicators.
        /// </summary>
        public BCMeasurementMode MeasurementMode
        {
            get
            {
                return _measurementMode;
            }
            set
            {
                var imageResourceId = Resource.Drawable.record;
                var isRecordMode = false;
                _measurementMode = value;
                if (value == BCMeasurementMode.Record)
                {
                    imageResourceId = Resource.Drawable.back;
                    isRecordMode = true;
                }

                _recordButton.SetImageResource(imageResourceId);
                _recordView.Visibility = isRecordMode ? ViewStates.Visible : ViewStates.Gone;
                _indicatorView.Visibility = isRecordMode ? ViewStates.Gone : ViewStates.Visible;
                // The play icon depends on the mode too, so it is worked out again.
                IsPlayMeasurement = _isPlayMeasurement;
            }
        }

        bool _triaxisMode;
        /// <summary>
        /// Only the adapter is refreshed here; rows read the flag from the view model in
        /// OnBindViewHolder, not from this property.
        /// </summary>
        public bool TriaxisMode
        {
            get => _triaxisMode;
            set
            {
                _triaxisMode = value;
                if (_informationAdapter != null)
                {
                    _informationAdapter.NotifyDataSetChanged();
                }
            }
        }

        private bool _canRecord;
        /// <summary>
        /// Dims the record button to half opacity when false; enabling and disabling is bound
        /// separately to the same view-model value in SetBinding.
        /// </summary>
        public bool CanRecord
        {
            get => _canRecord;
            set
            {
                _canRecord = value;
                if (_recordButton != null)
                {
                    _recordButton.Alpha = value ? 1 : 0.5f;
                }
            }
        }

        private bool _canOpenChart;
        /// <summary>
        /// Same dimming rule as CanRecord, applied to the chart button.
        /// </summary>
        public bool CanOpenChart
        {
            get => _canOpenChart;
            set
            {
                _canOpenChart = value;
                if (_chartButton != null)
                {
                    _chartButton.Alpha = value ? 1 : 0.5f;
                }
            }
        }

        private bool _hideLoadingRecordValues;
        /// <summary>
        /// True hides the loading overlay and false shows it with an empty message; since every set
        /// calls the dialog service, the initial value pushed by Apply already decides whether the
        /// overlay appears.
        /// </summary>
        public bool HideLoadingRecordValues
        {
            get { return _hideLoadingRecordValues; }
            set
            {
                _hideLoadingRecordValues = value;
                if (value)
                {
                    Mvx.Resolve<IDialogService>().HideLoadingOverlay();
                }
                else
                {
                    Mvx.Resolve<IDialogService>().ShowLoadingOverlay("");
                }
            }
        }

        void SetBinding()
        {
            #region Controller Binding
            // The adapter shares the fragment's binding context, and the view model is stored on
            // it so OnBindViewHolder can read TriaxisMode.
            _informationAdapter = new InfoAdapter(this.BindingContext as MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext);
            _informationAdapter.ViewModel = ViewModel;

            // With no item animator, rebinding all rows after a triaxis change redraws them
            // without change animations.
            _informationsListView.SetItemAnimator(null);
            _informationsListView.Adapter = _informationAdapter;
            var dividerItemDecoration = new DividerItemDecoration(_informationsListView.Context, DividerItemDecoration.Horizontal);
            _informationsListView.AddItemDecoration(dividerItemDecoration);

            var controllerSet = this.CreateBindingSet<MainView, MainViewModel>();

            // The source path runs through the view model's Device, so the mode comes from that
            // object rather than from the view model itself.
            controllerSet.Bind(this)
               .For(c => c.MeasurementMode)
               .To(vm => vm.Device.MeasurementMode)
               .OneWay();

            controllerSet.Bind(this)
              .For(c => c.IsPlayMeasurement)
              .To(vm => vm.IsPlayMeasurement)
              .OneWay();

            controllerSet.Bind(this)
             .For(c => c.CanRecord)
             .To(vm => vm.CanRecord)
             .OneWay();

            controllerSet.Bind(this)
            .For(c => c.CanOpenChart)
            .To(vm => vm.CanOpenChart)
            .OneWay();

            controllerSet.Bind(this)
            .For(c => c.TriaxisMode)
            .To(vm => vm.TriaxisMode)
            .OneWay();

            controllerSet.Bind(this)
            .For(c => c.HideLoadingRecordValues)
            .To(vm => vm.HideLoadingRecordValues)
            .OneWay();

            controllerSet.Bind(_informationAdapter)
            .For(x => x.ItemsSource)
            .To(vm => vm.Informations)
            .OneWay();

            // Enabled comes from the same values as CanRecord and CanOpenChart, so each button's
            // opacity and clickability stay in step.
            controllerSet.Bind(_recordButton)
           .To(vm => vm.CanRecord)
           .For(b => b.Enabled)
           .OneWay();

            controllerSet.Bind(_chartButton)
                .To(vm => vm.CanOpenChart)
                .For(b => b.Enabled)
                .OneWay();

            // Apply pushes the current view-model values into the setters above, so every control
            // field must already be assigned.
            controllerSet.Apply();
            #endregion


            // The view model's image path is filled from the user info service each time the view
            // is created.
            ViewModel.ImagePath = Mvx.Resolve<IUserInfo>().GetPathBearingCheckerPicture();

        }
    }

    public class InfoAdapter : MvxRecyclerAdapter
    {
        public MainViewModel ViewModel { get; set; }
        public InfoAdapter(MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each row gets a new binding context built from the parent's context and the
            // adapter's inflater holder, so row bindings are kept per holder rather than in the
            // fragment's context.
            var bindingContext = new MvvmCross.Binding.Droid.BindingContext.MvxAndroidBindingContext(parent.Context, this.BindingContext.LayoutInflaterHolder);
            var itemView = InflateViewForHolder(parent, viewType, bindingContext);
            var holder = new InfoViewHolder(itemView, bindingContext);
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            // After the base class binds the item, the row takes the view model's triaxis flag,
            // falling back to false when no view model is set, and applies it to its panels.
            if (holder is InfoViewHolder h)
            {
                h.TriaxisMode = ViewModel?.TriaxisMode ?? false;
                h.RefreshVisibility();
            }
        }
    }

    public class InfoViewHolder : MvxRecyclerViewHolder
    {
        private readonly RelativeLayout _xContainer, _yContainer;
        public bool TriaxisMode { get; set; }
        public InfoViewHolder(View itemView, MvvmCross.Binding.Droid.BindingContext.IMvxAndroidBindingContext context) : base(itemView, context)
        {
            _xContainer = itemView.FindViewById<RelativeLayout>(Resource.Id.layout_x);
            _yContainer = itemView.FindViewById<RelativeLayout>(Resource.Id.layout_y);
            // TriaxisMode is still false here, so a new row starts with both panels hidden until
            // OnBindViewHolder sets the flag.
            RefreshVisibility();
        }

        public void RefreshVisibility()
        {
            // Invisible rather than Gone keeps the panels' space in the layout, so the row layout
            // does not shift between modes.
            var visibility = this.TriaxisMode ? ViewStates.Visible : ViewStates.Invisible;
            _xContainer.Visibility = visibility;
            _yContainer.Visibility = visibility;
        }
    }
}
