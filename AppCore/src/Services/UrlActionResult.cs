/*
 * A navigation result that either carries a view-model request to show or signals that nothing
 * should happen.
 */
using MvvmCross.ViewModels;

namespace AppCore.Services
{
    public class UrlActionResult
    {
        public MvxViewModelRequest Request { get; set; }
        public bool Navigate { get; private set; }

        /// <summary>
        /// The private constructor means instances come only from the two factory methods below.
        /// </summary>
        private UrlActionResult()
        {

        }

        public static UrlActionResult NavigateOp(MvxViewModelRequest request)
        {
            return new UrlActionResult { Request = request, Navigate = true };
        }

        public static UrlActionResult NoOp()
        {
            // Request stays null here, so callers should check Navigate before using it.
            return new UrlActionResult { Navigate = false };
        }
    }
}
