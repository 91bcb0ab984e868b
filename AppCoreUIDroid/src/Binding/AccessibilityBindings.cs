/*
 * Binding targets that change how Android accessibility services describe a view. Most of them
 * replace the view's accessibility delegate with a ViewAccessibilityDelegate wrapping one or more
 * decorators: appended or prepended text, button role, checked or selected state, or a payload. A
 * view holds a single delegate, so among these bindings on one view, the one set last decides its
 * description. The image binding sets the content description and focusability directly, and the
 * view-state binding can also announce payload messages.
 */
using System;
using Android.Content;
using Android.Views;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.Target;
using AppCoreUI.Droid.Accessibility;
using AppCore.Accessibility;
using MvvmCross.Localization;
using Android.OS;

namespace AppCoreUI.Droid.Binding
{
    [Preserve(AllMembers = true)]
    public class AdaAppendBinding : MvxAndroidTargetBinding
    {
        private View View => Target as View;

        public AdaAppendBinding(View view) : base(view)
        {
        }

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            // A null value leaves the current delegate in place instead of clearing it.
            if (value == null)
            {
                return;
            }

            // For the value "Total", ", Total" is appended to what the view announces.
            View.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new AppendDecorator($", {value}")));
        }
    }

    [Preserve(AllMembers = true)]
    public class AdaButtonBinding : MvxAndroidTargetBinding
    {
        private View View => Target as View;

        public AdaButtonBinding(View view) : base(view)
        {
        }

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            // The bound value is unused; each update reinstalls the button-role decorator.
            View.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new ButtonTypeDecorator()));
        }
    }

    [Preserve(AllMembers = true)]
    public class AdaCheckedButtonBinding : MvxAndroidTargetBinding
    {
        public AdaCheckedButtonBinding(View view) : base(view)
        {
        }

        private View View => Target as View;

        public override Type TargetType => typeof(View);

        protected override void SetValueImpl(object target, object value)
        {
            // TryParse accepts "true" or "false" in any case; null or any other text leaves
            // isChecked false.
            bool.TryParse(value?.ToString(), out bool isChecked);

            // The checked decorator wraps the button decorator, so the view reports both its
            // checked state and the button role.
            View.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new CheckedDecorator(isChecked, new ButtonTypeDecorator())));
        }
    }

    [Preserve(AllMembers = true)]
    public class AdaImageViewBinding : MvxAndroidTargetBinding
    {
        public AdaImageViewBinding(View imageView) : base(imageView)
        {
        }

        private View View => Target as View;

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            // A non-string value clears the description.
            View.ContentDescription = value as string;
            // An empty or whitespace-only description makes the view non-focusable and unimportant
            // for accessibility; any other text makes it focusable and announced.
            View.Focusable = !string.IsNullOrWhiteSpace(View.ContentDescription);
            View.ImportantForAccessibility = View.Focusable ? ImportantForAccessibility.Yes : ImportantForAccessibility.No;
        }
    }

    [Preserve(AllMembers = true)]
    public class AdaPrependBinding : MvxAndroidTargetBinding
    {
        public AdaPrependBinding(View view) : base(view)
        {
        }

        private View View => Target as View;

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            if (value == null)
            {
                // A null value keeps the existing delegate.
                return;
            }

            // For the value "Step 2", the view's description is prefixed with "Step 2, ".
            View.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new PrependDecorator($"{value}, ")));
        }
    }

    [Preserve(AllMembers = true)]
    public class AdaPrependTextWithButtonBinding : MvxAndroidTargetBinding
    {
        public AdaPrependTextWithButtonBinding(View view) : base(view)
        {
        }

        private View View => Target as View;

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            if (value == null)
            {
                return;
            }

            // Same prefix as the prepend binding, with the button role added by the inner
            // decorator.
            View.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new PrependDecorator($"{value}, ", new ButtonTypeDecorator())));
        }
    }

    [Preserve(AllMembers = true)]
    public class AdaSelectedBinding : MvxAndroidTargetBinding
    {
        public AdaSelectedBinding(View view) : base(view)
        {
        }

        private View View => Target as View;

        public override Type TargetType => typeof(View);

        protected override void SetValueImpl(object target, object value)
        {
            // Parsed as in the checked binding: only text that parses as true marks the view
            // selected.
            bool.TryParse(value?.ToString(), out bool isSelected);

            View.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new SelectedDecorator(isSelected)));
        }
    }

    [Preserve(AllMembers = true)]
    public class AdaSelectedButtonBinding : MvxAndroidTargetBinding
    {
        public AdaSelectedButtonBinding(View view) : base(view)
        {
        }

        private View View => Target as View;

        public override Type TargetType => typeof(View);

        protected override void SetValueImpl(object target, object value)
        {
            bool.TryParse(value?.ToString(), out bool isSelected);

            // Combines the selected state with the button role.
            View.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new SelectedDecorator(isSelected, new ButtonTypeDecorator())));
        }
    }

    [Preserve(AllMembers = true)]
    public class AdaViewBinding : MvxAndroidTargetBinding
    {
        private View View => Target as View;

        public AdaViewBinding(View view) : base(view)
        {
        }

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            // The value is ignored; this installs a delegate with no decorators, replacing any
            // decorated delegate set earlier on the view.
            View.SetAccessibilityDelegate(new ViewAccessibilityDelegate());
        }
    }

#pragma warning disable CA1001
    [Preserve(AllMembers = true)]
    public class ADAViewStateBinding : MvxAndroidTargetBinding
    {
        protected View TargetView => (View)Target;

        private IMvxLanguageBinder _language;

        public ADAViewStateBinding(View target) : base(target)
        {
            // Resolved once at construction, so an IMvxLanguageBinder must already be registered
            // with MvvmCross.
            _language = Mvx.Resolve<IMvxLanguageBinder>();
        }

        public override MvvmCross.Binding.MvxBindingMode DefaultMode => MvvmCross.Binding.MvxBindingMode.OneWay;
        public override Type TargetType => typeof(View);

        protected override void SetValueImpl(object target, object value)
        {
            // Requires exactly AccessibilityPayload: null, other types and subclasses are ignored
            // and leave the view unchanged.
            if (value == null || value.GetType() != typeof(AccessibilityPayload))
            {
                return;
            }

            var payload = (AccessibilityPayload)value;

            // The payload's message becomes the content description, and the payload also goes to
            // the decorator along with the language binder.
            TargetView.ContentDescription = payload?.GetMessage();
            TargetView.SetAccessibilityDelegate(new ViewAccessibilityDelegate(new PayloadDecorator(_language, payload)));

            var message = payload.GetMessage();
            // Only a payload marked Initialized with a non-blank message is announced at once;
            // other payloads update the description and delegate silently.
            if (payload.Initialized == true && !string.IsNullOrWhiteSpace(message))
            {
                TargetView.AnnounceForAccessibility(message);
            }
        }
    }
#pragma warning restore CA1001
}
