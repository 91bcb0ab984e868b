/*
 * Fragment that pages through a menu item's images with a ViewPager and a row of dot indicators.
 * GetInstance stores the image file names and title in the arguments bundle, and OnCreate reads
 * them back. OnCreateView inflates the layout, attaches the page listener and the pager adapter,
 * draws the dots for the current page and sets the title bar. The listener rebuilds the whole dot
 * row on every page selection, highlighting the selected one.
 */
using System.Linq;

using AppCore.Configuration;

using AppCoreUI.Droid.Extensions;
using AppCoreUI.Droid.Views.Generic;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Platform
{
    public class ImageFlipperViewFragment : Fragment
    {
        private ViewPager _viewPager;
        private string[] _images;
        private string _title;

        /// <summary>
        /// Outside code can create instances only through GetInstance, which fills Arguments.
        /// </summary>
        private ImageFlipperViewFragment()
        {
        }

        public static ImageFlipperViewFragment GetInstance(ImageFlipperMenuItem menu)
        {
            var bundle = new Bundle();
            // Values go into Arguments, which the platform keeps when it re-creates the fragment,
            // so OnCreate can always read them back.
            bundle.PutStringArray("images", menu.ImageFileNames.ToArray());
            bundle.PutString("title", menu.Text);

            return new ImageFlipperViewFragment {Arguments = bundle};
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _images = Arguments.GetStringArray("images");
            _title = Arguments.GetString("title");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated with a null root, so the root element's layout parameters are not resolved
            // against a parent.
            var view = inflater.Inflate(Resource.Layout.Platform_ImageFlipper, null);
            var linearLayout = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutPageIndicator);
            _viewPager = view.FindViewById<ViewPager>(Resource.Id.ViewPager);

            // The listener gets the page count up front because it draws one dot per image.
            var pageListener = new OnPageChangeListener(Activity, linearLayout, _images.Length);
            _viewPager.SetOnPageChangeListener(pageListener);

            _viewPager.Adapter = new ImageFlipperPagerAdapter(Activity, _images);
            // Calling OnPageSelected directly draws the dots for the starting page straight away.
            pageListener.OnPageSelected(_viewPager.CurrentItem);

            Activity.UpdateTitleBar(_title);
            return view;
        }

        private class OnPageChangeListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
        {
            private readonly LinearLayout _linearLayout;
            private readonly int _totalPages;
            private readonly Context _context;
            private readonly Drawable _pageIndicator;
            private readonly Drawable _currentPageIndicator;

            public OnPageChangeListener(Context context, LinearLayout linearLayout, int totalPages)
            {
                _linearLayout = linearLayout;
                _totalPages = totalPages;
                _context = context;

                _pageIndicator =
                    _context.Resources.GetDrawable(Resource.Drawable.ImageFlipper_PageIndicator);
                // Both dot drawables are tinted from theme colours once. Every dot in the row
                // shares one of these two instances.
                _pageIndicator.SetLegacyTint(_context.GetThemeColor(Resource.Attribute.olo_color_body_text));

                _currentPageIndicator =
                    _context.Resources.GetDrawable(Resource.Drawable.ImageFlipper_PageIndicatorCurrent);
                _currentPageIndicator.SetLegacyTint(_context.GetThemeColor(Resource.Attribute.olo_color_body_accent));
            }

            /// <summary>
            /// Scroll callbacks are left empty because only a selection changes the dots.
            /// </summary>
            public void OnPageScrollStateChanged(int state)
            {
            }

            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
            {
            }

            public void OnPageSelected(int position)
            {
                // Clears and rebuilds every dot rather than updating two of them. For example, 3
                // pages at position 1 give plain, current, plain.
                _linearLayout.RemoveAllViews();
                for (int i = 0; i < _totalPages; i++)
                {
                    var imageView = new ImageView(_context);
                    // Each dot is 20 dp square with half that on each side as margin, so
                    // neighbouring dots sit 20 dp apart.
                    int dotSize = _context.DpToPx(20);
                    var layoutParams = new LinearLayout.LayoutParams(dotSize, dotSize) {LeftMargin = dotSize / 2, RightMargin = dotSize / 2};
                    imageView.LayoutParameters = layoutParams;
                    imageView.SetImageDrawable(position == i ? _currentPageIndicator : _pageIndicator);
                    _linearLayout.AddView(imageView);
                }
            }
        }
    }
}
