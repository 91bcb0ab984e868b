/*
 * Tracks which callers have asked for a loading indicator and with what message, and drives one
 * shared display from that list. ShowIndicator records a (caller, message) pair and shows its
 * message. HideIndicator removes the matching pair and either hides the display or reshows the
 * message of the last remaining entry. All work runs under one lock, and both methods replace an
 * empty message with the localized default text, so a show and a hide with empty messages match.
 */
using System.Linq;
using System.Collections.Generic;
using MvvmCross.Localization;

namespace AppCore.Presentation
{
    public class LoadingIndicator : ILoadingIndicator
    {
        private const string DefaultLoadingMessage = "DefaultLoadingMessage";
        private readonly ILoadingIndicatorDisplay _indicatorDisplay;
        private readonly IMvxLanguageBinder _language;
        /// <summary>
        /// Callers are compared by reference and messages by string value. Each pair appears at
        /// most once, in the order it was first shown.
        /// </summary>
        private readonly List<(object caller, string message)> _loadingIndicatorsShowing = new List<(object caller, string message)>();
        private readonly object _lockObject = new object();

        public LoadingIndicator(ILoadingIndicatorDisplay indicatorDisplay, IMvxLanguageBinder language)
        {
            _indicatorDisplay = indicatorDisplay;
            _language = language;
        }

        public void ShowIndicator(object caller, string message = "")
        {
            lock (_lockObject)
            {
                if (string.IsNullOrEmpty(message))
                {
                    message = _language.GetText(DefaultLoadingMessage);
                }
                // A repeated show adds no second entry, so a single hide clears it; the display is
                // still refreshed.
                if (!IndicatorIsShowing(caller, message))
                    _loadingIndicatorsShowing.Add((caller, message));
                // If the default text itself is empty, nothing is displayed, but the entry is
                // still recorded.
                if (!string.IsNullOrEmpty(message))
                    _indicatorDisplay.ShowIndicator(message);
            }
        }

        public void HideIndicator(object caller, string message = "")
        {
            lock (_lockObject)
            {
                if (string.IsNullOrEmpty(message))
                    message = _language.GetText(DefaultLoadingMessage);

                // Hiding a pair that was never shown does nothing and leaves the display
                // unchanged.
                if (!IndicatorIsShowing(caller, message))
                    return;

                // Scans from the end and stops at the first match.
                for (var i = _loadingIndicatorsShowing.Count() - 1; i >= 0; i--)
                {
                    var indicator = _loadingIndicatorsShowing[i];
                    if (indicator.caller == caller && indicator.message == message)
                    {
                        _loadingIndicatorsShowing.RemoveAt(i);
                        break;
                    }
                }

                // The display is hidden only when no entry remains.
                if (!_loadingIndicatorsShowing.Any())
                {
                    _indicatorDisplay.HideIndicator();
                }
                else
                {
                    // For example, A shows "Loading" and then B shows "Saving". When B hides, the
                    // display shows "Loading" again, and when A hides, the display is hidden.
                    _indicatorDisplay.ShowIndicator(_loadingIndicatorsShowing.Last().message);
                }
            }
        }

        bool IndicatorIsShowing(object caller, string message) =>
            _loadingIndicatorsShowing.Any(val => val.caller == caller && val.message == message);
    }
}
