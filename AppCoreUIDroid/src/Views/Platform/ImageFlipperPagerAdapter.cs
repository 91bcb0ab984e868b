/*
 * Pager adapter that shows one asset image per page. Each page's ImageView is added to the
 * container at once with a theme background. The bitmap is decoded from the app's assets on a
 * background task and set on the UI thread only if the view is still in the container; otherwise
 * it is recycled. DestroyItem recycles the shown bitmap and removes the view.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Platform
{
	public class ImageFlipperPagerAdapter : PagerAdapter
	{
		private readonly string[] _images;
		private readonly Activity _activity;
		private readonly Color _imageBackground;

		public ImageFlipperPagerAdapter(Activity activity, string[] images)
		{
			_activity = activity;
			_images = images;
			// Read from the theme once and painted behind every page while its bitmap loads.
			_imageBackground = _activity.GetThemeColor(Resource.Attribute.olo_color_background);
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object @object)
		{
			// InstantiateItem returns the page's view as its key, so a reference comparison
			// identifies the page.
			return view == @object;
		}

		public override int Count => _images.Length;

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var imageView = new ImageView(_activity);
			container.AddView(imageView);

			Task.Run(() =>
			{
				Bitmap bmp;
				using (Stream stream = _activity.Assets.Open(_images[position]))
					bmp = BitmapFactory.DecodeStream(stream);

				_activity.RunOnUiThread(() =>
				{
					// The page may be destroyed before decoding ends. Checking membership avoids
					// showing a bitmap in a removed view and frees the bitmap instead.
					if (container.IndexOfChild(imageView) >= 0)
						imageView.SetImageBitmap(bmp);
					else
						bmp.Recycle();
				});
			});

			imageView.SetBackgroundColor(_imageBackground);

			return imageView;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			var imageView = (ImageView)@object;
			// Only bitmap drawables are recycled. A page whose decode has not finished has no
			// drawable yet, so nothing is freed.
			if (imageView.Drawable is BitmapDrawable bitmapDrawable)
				bitmapDrawable.Bitmap.Recycle();

			container.RemoveView(imageView);
		}
	}
}
