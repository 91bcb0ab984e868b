using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace AppCore.ViewModels.Base
{
    public static class PresentationBundleFlagKeys
    {
        /// <summary>
        /// Flag keys read by the presenter from a presentation bundle. Their string values must
        /// stay unique.
        /// </summary>
        public const string ClearStack = "__CLEAR_STACK__";
        public const string NavigateBackOrInPlace = "__IN_PLACE__";
        public const string StartModalStack = "__START_MODAL_STACK__";
        public const string ClearModalStack = "__CLEAR_MODAL_STACK__";

        /// <summary>
        /// Navigates back to the first view of the Stack and clears the stack for subsequent views.
        /// </summary>
        public const string NavigateBackAndClearStack = "_NAVIGATE_BACK_CLEAR_STACK_";

        /// <summary>
        /// Clears the Modal Stack and fires the next MvxViewModelRequest
        /// </summary>
        public const string ClearModalStackAndContinue = "_CLEAR_MODAL_STACK_AND_CONTINUE_";
        /// <summary>
        /// Builds a fresh bundle on every access, so callers never share one instance. Only the
        /// key's presence carries the flag; its value is left empty.
        /// </summary>
        public static MvxBundle ClearModalStackAndContinueBundle => new MvxBundle(new Dictionary<string, string> { { ClearModalStackAndContinue, "" } });
    }
}
