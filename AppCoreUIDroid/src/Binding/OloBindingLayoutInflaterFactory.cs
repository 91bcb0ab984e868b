/*
 * Extends MvvmCross view binding so each inflated view also gets style-based setup after it is
 * bound. Buttons get their left compound drawable tinted. Text views get a font from their style,
 * and plain text views (neither buttons nor EditTexts) get further setup from their style. Image
 * views load an image from their style. The checks are independent, so a Button, being a TextView,
 * goes through both the button and text branches.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

using AppCoreUI.Droid.Extensions;
using MvvmCross.Platforms.Android.Binding.Binders;

namespace AppCoreUI.Droid.Binding
{
    public class OloBindingLayoutInflaterFactory : MvxBindingLayoutInflaterFactory
    {
        /// <summary>
        /// Marshmallow is SDK level 23.
        /// </summary>
        private static readonly int MarshmallowSdk = (int)BuildVersionCodes.M;

        public OloBindingLayoutInflaterFactory(object source) : base(source)
        {
        }

        public override View BindCreatedView(View view, Context context, IAttributeSet attrs)
        {
            var result = base.BindCreatedView(view, context, attrs);

            var button = result as Button;
            if (button != null)
            {
                button.TintDrawable(CompoundDrawableIndex.Left);
            }

            if (result is TextView textView)
            {
                textView.SetFontFromStyle(context, attrs);

                // Android doesn't support drawable tinting in API levels below 23 or compat librariers below 24.
                if (button != null && (int)Build.VERSION.SdkInt < MarshmallowSdk)
                {
                    // On these older levels a button is tinted a second time here, after its font
                    // has been set from the style.
                    button.TintDrawable(CompoundDrawableIndex.Left);
                }
                
                if (button == null && !(textView is EditText))
                {
                    textView.SetupTextViewFromStyle(context, attrs);
                }
            }

            if (result is ImageView imageView)
            {
                imageView.LoadImageFromStyle(context, attrs);
            }

            return result;
        }
    }
}
