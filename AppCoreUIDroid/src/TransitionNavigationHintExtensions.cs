using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace AppCoreUI.Droid
{
    /// <summary>
    /// Carries the transition hint of a navigation in the request's presentation values, from
    /// Presenter.ShowFragment to OnFragmentChanging. A request without one goes forward.
    /// </summary>
    public static class TransitionNavigationHintExtensions
    {
        const string TransitionHintKey = "__TRANSITION_HINT__";

        public static void SetTransitionHint(this MvxViewModelRequest request, TransitionNavigationHint hint)
        {
            request.PresentationValues = request.PresentationValues ?? new Dictionary<string, string>();
            request.PresentationValues[TransitionHintKey] = hint.ToString();
        }

        public static TransitionNavigationHint GetTransitionHint(this MvxViewModelRequest request)
        {
            string value = null;
            return request?.PresentationValues?.TryGetValue(TransitionHintKey, out value) == true
                   && System.Enum.TryParse(value, out TransitionNavigationHint hint)
                ? hint
                : TransitionNavigationHint.Forward;
        }
    }
}
