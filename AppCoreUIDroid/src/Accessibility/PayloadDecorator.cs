/*
 * Builds a view's accessibility description from a localized base message and an optional state
 * message, joined by a comma, and marks the node as not clickable.
 */
using System.Text;
using Android.Views;
using Android.Views.Accessibility;
using AppCore.Accessibility;
using MvvmCross.Localization;

namespace AppCoreUI.Droid.Accessibility
{
    public class PayloadDecorator : AccessibilityDecorator
    {
        private IMvxLanguageBinder _languageBinder;
        private AccessibilityPayload _payload;

        /// <summary>
        /// Null when no payload is set; it is recomputed on every read, so each node initialization
        /// uses the payload's current message.
        /// </summary>
        private string StateMessage => _payload?.GetMessage();

        public PayloadDecorator(IMvxLanguageBinder languageBinder,AccessibilityPayload payload, IAccessibilityDecorator decorator = null) : base(decorator)
        {
            _languageBinder = languageBinder;
            _payload = payload;
        }

        protected override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfo info)
        {
            info.Clickable = false;
            StringBuilder text = new StringBuilder(_languageBinder.GetText(_payload.BaseMessageKey));

            if (!string.IsNullOrWhiteSpace(StateMessage))
                AppendText(text, StateMessage);

            info.ContentDescription = text.ToString();
        }

        private void AppendText(StringBuilder text, string appendText)
        {
            if (string.IsNullOrWhiteSpace(appendText))
                return;

            // Example: base text "Pickup time" and state "selected" give "Pickup time, selected";
            // an empty base gives just "selected".
            if (text.Length > 0)
                text.Append(", " + appendText);
            else
                text.Append(appendText);
        }
    }
}
