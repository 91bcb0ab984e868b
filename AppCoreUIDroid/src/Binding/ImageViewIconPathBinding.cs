/*
 * Binds a string path to an ImageView by resolving it to a drawable with GetDrawableByPath and
 * passing that drawable to the base drawable binding.
 */
using System;

using Android.Widget;

using AppCoreUI.Droid.Extensions;

namespace AppCoreUI.Droid.Binding
{
	public class ImageViewIconPathBinding : ImageViewDrawableBinding
	{
		public ImageViewIconPathBinding(ImageView imageView) : base(imageView)
		{
		}

		public override Type TargetType => typeof(string);

		protected override void SetValueImpl(object target, object value)
		{
			base.SetValueImpl(target, View.Context.GetDrawableByPath((string) value));
		}
	}
}
