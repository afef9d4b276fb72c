/*
 * Sizes and highlights the rows of the side menu. MenuAdapter, used by a list view, sets each row
 * to 56 dp tall, or 84 dp on tablets. It greys the row whose view-model type matches the
 * presenter's current sub view model. MenuItemViewHolder applies the same sizing to recycler cells
 * at 64 dp, or 96 dp on tablets, and offers Select to apply the same grey by hand. Activity must
 * be set before any row is drawn, because GetView reads its view model.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using BearingChecker.Core.Models;
using BearingChecker.Core.ViewModels;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using Android.App;
using Android.Graphics;
using BearingChecker.Droid.Utils;

namespace BearingChecker.Droid.Views
{
    public class MenuAdapter : MvxAdapter
    {
        /// <summary>
        /// Set by the owning activity; GetView reads its ViewModel to find the menu items.
        /// </summary>
        private MvxActivity _activity;
        public MvxActivity Activity
        {
            get { return _activity; }
            set { _activity = value; }
        }

        public MenuAdapter(Context context) : base(context)
        {
        }

        public MenuAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
        {
        }

        protected MenuAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = base.GetView(position, convertView, parent);

            int itemHeight = 56;
            var res = Context.Resources;
            var layoutParameters = view.LayoutParameters;
            if (res.GetBoolean(Resource.Boolean.isTablet))
            {
                // Tablets get 1.5 times the height, so 56 dp becomes 84 dp, converted to pixels
                // with the display density; at density 2 that is 168 px.
                var theDp = (float)(itemHeight * 1.5);
                layoutParameters.Height = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, theDp, res.DisplayMetrics);
            }
            else
            {
                layoutParameters.Height = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, itemHeight, res.DisplayMetrics);
            }

            // position indexes vm.MenuItems directly, so the adapter's rows must follow that
            // list's order.
            if (Activity.ViewModel is MenuViewModel vm)
            {
                var item = vm.MenuItems[position];
                var presenter = Mvx.Resolve<IMvxAndroidViewPresenter>() as DroidPresenter;
                var other = presenter.CurrentSubViewModel;
                // Compares the runtime type of the presenter's current sub view model with the
                // item's ViewModel type.
                if (other.GetType().Equals(item.ViewModel))
                {
                    view.SetBackgroundColor(new Android.Graphics.Color(185, 186, 190));
                }
                else
                {
                    // A recycled convertView may still carry an old highlight, so non-matching
                    // rows are reset to transparent.
                    view.SetBackgroundColor(Android.Graphics.Color.Transparent);
                }
            }

            return view;
        }
    }

    public class MenuItemViewHolder : MvxRecyclerViewHolder
    {
        private readonly LinearLayout _itemContainer;

        public MenuItemViewHolder(View itemView, IMvxAndroidBindingContext context, Context cxt) : base(itemView, context)
        {
            _itemContainer = itemView.FindViewById<LinearLayout>(Resource.Id.menu_item_cell_container);


            // 64 dp on phones and 96 dp on tablets, converted to pixels from the context's display
            // metrics.
            int itemHeight = 64;
            var res = cxt.Resources;
            var layoutParameters = itemView.LayoutParameters;
            if (res.GetBoolean(Resource.Boolean.isTablet))
            {
                var theDp = (float)(itemHeight * 1.5);
                layoutParameters.Height = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, theDp, res.DisplayMetrics);
            }
            else
            {
                layoutParameters.Height = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, itemHeight, res.DisplayMetrics);
            }
        }

        /// <summary>
        /// Applies or clears the same grey highlight the list adapter uses, on the cell's
        /// container.
        /// </summary>
        public void Select(bool selected)
        {
            if (selected)
            {
                _itemContainer.SetBackgroundColor(new Android.Graphics.Color(185, 186, 190));
            }
            else
            {
                _itemContainer.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
    }
}
